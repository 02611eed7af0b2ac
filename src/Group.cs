/*
 * Defines question-group data and an iterator that walks a sequence of groups for IGroupIterator
 * callers. GroupIterator wraps the sequence's enumerator, so GetNext must be called before
 * reading. The current group's children and questions are exposed as fresh iterators over its
 * ChildGroups and Questions.
 */
using System.Collections.Generic;
using System.Linq;

namespace LiteDBDriver
{
    /// <summary>
    /// ДТО группы вопросов
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Id группы
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Имя группы
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Список дочерних групп
        /// </summary>
        public IEnumerable<Group> ChildGroups { get; set; }

        /// <summary>
        /// Список вопросов группы
        /// </summary>
        public IEnumerable<Question> Questions { get; set; }
    }

    internal class GroupIterator : IGroupIterator
    {
        private readonly IEnumerator<Group> _groupIterator;

        public GroupIterator(IEnumerable<Group> groupList)
        {
            _groupIterator = groupList.GetEnumerator();
        }

        #region Члены IGroupIterator

        public string GetGroup()
        {
            if (_groupIterator.Current != null)
                return _groupIterator.Current.Name;

            return "";
        }

        /// <summary>
        /// A group is a leaf only when it has at least one question, whether or not it has child
        /// groups.
        /// </summary>
        public bool IsLeafGroup()
        {
            if (_groupIterator.Current != null)
                return _groupIterator.Current.Questions.Any();

            return false;
        }

        /// <summary>
        /// Returns a new iterator over the current group's children, positioned before the first
        /// child, or null when there is no current group.
        /// </summary>
        public IGroupIterator GetChildGroups()
        {
            if (_groupIterator.Current != null)
                return new GroupIterator(_groupIterator.Current.ChildGroups);
            return null;
        }

        /// <summary>
        /// Returns null for groups without questions, so callers get a question iterator only from
        /// leaf groups.
        /// </summary>
        public IQuestionIterator GetQuestions()
        {
            if (!IsLeafGroup())
                return null;

            if (_groupIterator.Current != null)
                return new QuestionIterator(_groupIterator.Current.Questions);
            return null;
        }

        public bool GetNext()
        {
            return _groupIterator.MoveNext();
        }

        #endregion
    }
}
