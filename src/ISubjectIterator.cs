/*
 * Cursor over subjects giving id and name; GetNext advances it.
 */
namespace LiteDBDriver
{
    public interface ISubjectIterator
    {
        string GetSubjectId();
        string GetSubject();
        bool GetNext();
    }
}
