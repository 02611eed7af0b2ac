/*
 * Contract exposing database version numbers, a migration step and closing.
 */
namespace Forward.NetExam
{
    public interface IMigrationLiteDBService
    {
        bool HasIncrementalDB { get; }
        int CurrentDbVersion { get; }
        int LastAvailableVersion { get; }
        void Migrate();
        void Close();
    }
}
