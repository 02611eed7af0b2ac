/*
 * Cursor over groups, each giving child groups or questions; GetNext advances.
 */
namespace LiteDBDriver
{
    public interface IGroupIterator
    {
        string GetGroup();
        bool IsLeafGroup();
        IGroupIterator GetChildGroups();
        IQuestionIterator GetQuestions();
        bool GetNext();
    }
}
