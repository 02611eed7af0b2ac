using System.IO;
using LiteDBDriver;
using Xunit;

namespace LiteDBDriver.Tests
{
    public class LiteDBDriverTests
    {
        private static ISubjectIterator OpenAndGetSubjects(string dir, out bool initialized)
        {
            var driver = new LiteDBDriverImp();
            driver.LoadDBFiles(dir + "/*.db");
            initialized = driver.Initialize(ExamDb.Password, new WaitDialog());
            return driver.GetSubjects();
        }

        [Fact]
        public void Initialize_OpensEveryFile_AndFailsOnAFileOfNoKnownKind()
        {
            var dir = ExamDb.NewFolder();
            ExamDb.Small(Path.Combine(dir, "main.db")).Db.Close();
            bool initialized;
            var subjects = OpenAndGetSubjects(dir, out initialized);
            Assert.True(initialized);
            Assert.True(subjects.GetNext());

            var other = new ExamDb(Path.Combine(dir, "other.db"));
            other.Group("Неизвестная группа");
            other.Db.Close();
            subjects = OpenAndGetSubjects(dir, out initialized);
            Assert.False(initialized);
            Assert.True(subjects.GetNext());
            Assert.Equal("Тема 1", subjects.GetSubject());
            Assert.False(subjects.GetNext());
        }
    }
}
