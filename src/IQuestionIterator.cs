/*
 * Cursor over questions exposing per-question fields, answers and an image id; GetNext advances to
 * the next.
 */
namespace LiteDBDriver
{
    public interface IQuestionIterator
    {
        string GetQuestionId();
        string GetQuestionSubjectId();
        string GetQuestion();
        string GetComment();
        int GetOrdinalNum();
        int GetCardNum();
        IAnswerIterator GetAnswerIterator();
        string GetImageId();
        bool GetNext();
    }
}
