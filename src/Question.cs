/*
 * Plain data holder for one question and its answers, with ids that link it to a subject and an
 * image.
 */
using System.Collections.Generic;

namespace LiteDBDriver
{
    public class Question
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Comment { get; set; }
        public int OrdinalNum { get; set; }
        public int CardNum { get; set; }
        public string Image { get; set; }
        public string SubjectId { get; set; }
        public IList<Answer> Answers { get; set; }
    }
}
