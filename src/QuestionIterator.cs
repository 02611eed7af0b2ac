/*
 * Walks a list of questions one at a time for callers of IQuestionIterator. GetNext advances the
 * enumerator and returns false at the end, and each getter reads the current question.
 */
using System.Collections.Generic;

namespace LiteDBDriver
{
	class QuestionIterator : IQuestionIterator
	{
		/// <summary>
		/// When Current is null, for example before the first GetNext on a list, the getters fall
		/// back to defaults: "" for text, 0 for the ordinal, -1 for the card number and null for
		/// answers.
		/// </summary>
		readonly IEnumerator<Question> _questionsIter;

		public QuestionIterator(IEnumerable<Question> questions)
		{
			_questionsIter = questions.GetEnumerator();
		}

		public string GetQuestionId()
		{
			if(_questionsIter.Current != null)
				return _questionsIter.Current.Id;
			return "";
		}

		public string GetQuestion()
		{
			if(_questionsIter.Current != null)
				return _questionsIter.Current.Text;
			return "";
		}

		public string GetQuestionSubjectId()
		{
			if(_questionsIter.Current != null)
				return _questionsIter.Current.SubjectId;
			return "";
		}

		public string GetComment()
		{
			if(_questionsIter.Current != null)
				return _questionsIter.Current.Comment;
			return "";
		}

		public int GetOrdinalNum()
		{
			if(_questionsIter.Current != null)
				return _questionsIter.Current.OrdinalNum;
			return 0;
		}

		public int GetCardNum()
		{
			if(_questionsIter.Current != null)
				return _questionsIter.Current.CardNum;
			return -1;
		}

		public IAnswerIterator GetAnswerIterator()
		{
			if(_questionsIter.Current == null)
				return null;
			var question = _questionsIter.Current;
			return new AnswerIterator(question.Answers);
		}

		public string GetImageId()
		{
			if(_questionsIter.Current != null)
				return _questionsIter.Current.Image;
			return "";
		}

		public bool GetNext()
		{
			return _questionsIter.MoveNext();
		}
	}
}
