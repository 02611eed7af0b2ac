using System;
using System.Collections.Generic;

namespace NetExamCDB.SharedDTO
{
    /// <summary>
    /// A stored question; CorrectAnswer is the 1-based position of the correct answer.
    /// </summary>
    public class Question : VersioningElementBase
    {
        public string Text { get; set; }
        public string Comment { get; set; }
        public List<string> Answers { get; set; } = new List<string>();
        public int CorrectAnswer { get; set; }
        public Guid? ImageInfoId { get; set; }
    }
}
