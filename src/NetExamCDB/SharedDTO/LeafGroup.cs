using System;
using System.Collections.Generic;

namespace NetExamCDB.SharedDTO
{
    /// <summary>
    /// A ticket or a subject; QuestionList holds the StableIds of its questions in order.
    /// </summary>
    public class LeafGroup : VersioningElementBase
    {
        public string Name { get; set; }
        public List<Guid> QuestionList { get; set; } = new List<Guid>();
    }
}
