/*
 * Holds answer data and walks a list of answers for IAnswerIterator callers. The iterator wraps
 * the list's enumerator, so GetNext must be called before reading, and the getters fall back to an
 * empty string and false when the current answer is null.
 */
using System.Collections.Generic;

namespace LiteDBDriver
{
    /// <summary>
    /// Дто ответа
    /// </summary>
    public class Answer
    {
        /// <summary>
        /// Текст ответа
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Ответ правильный?
        /// </summary>
        public bool IsCorrect { get; set; }
    }

    internal class AnswerIterator : IAnswerIterator
    {
        /// <summary>
        /// The iterator's only state is its position in the list; it cannot be rewound, so a second
        /// pass needs a new AnswerIterator.
        /// </summary>
        private readonly IEnumerator<Answer> _answersEnumerator;

        public AnswerIterator(IList<Answer> answersList)
        {
            _answersEnumerator = answersList.GetEnumerator();
        }

        #region Члены IAnswerIterator

        public string GetAnswer()
        {
            if (_answersEnumerator.Current != null)
                return _answersEnumerator.Current.Text;

            return "";
        }

        public bool IsCorrectAnswer()
        {
            if (_answersEnumerator.Current != null)
                return _answersEnumerator.Current.IsCorrect;
            return false;
        }

        /// <summary>
        /// Returns false once the list is exhausted, so callers loop while it returns true.
        /// </summary>
        public bool GetNext()
        {
            return _answersEnumerator.MoveNext();
        }

        #endregion
    }
}
