/*
 * Wraps subject records in a forward-only cursor over one enumerator obtained at construction.
 * Call GetNext before reading; it returns false when no subjects remain.
 */
using System.Collections.Generic;

namespace LiteDBDriver 
{
   public class Subject
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class SubjectIterator : ISubjectIterator
    {
        private readonly IEnumerator<Subject> _subjectsLeafGroups;

        internal SubjectIterator(IEnumerable<Subject> subjectsLeafGroups) 
        {
            _subjectsLeafGroups = subjectsLeafGroups.GetEnumerator();
        }

        public string GetSubjectId() 
        {
            // Yields an empty string when there is no current subject.
            if (_subjectsLeafGroups.Current != null)
                return _subjectsLeafGroups.Current.Id;
            return "";
        }

        /// <summary>
        /// Explicit implementation, reachable only through an ISubjectIterator reference.
        /// </summary>
        string ISubjectIterator.GetSubject() 
        {
            if (_subjectsLeafGroups.Current != null)
                return _subjectsLeafGroups.Current.Name;
            return "";
        }

        bool ISubjectIterator.GetNext() 
        {
            return _subjectsLeafGroups.MoveNext();
        }
    }
}
