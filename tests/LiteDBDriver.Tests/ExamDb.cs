using System;
using System.IO;
using System.Linq;
using LiteDBDriver;
using NetExamCDB.SharedDTO;
using NetExamCDB.SharedDTO.Versioning;

namespace LiteDBDriver.Tests
{
    /// <summary>
    /// Writes an exam database with the project's own LiteDBDatabase; each record gets its own Id
    /// and StableId, and is stored as soon as it is made.
    /// </summary>
    internal class ExamDb
    {
        public const string Password = "пароль";

        public readonly LiteDBDatabase Db;

        public ExamDb(string path)
        {
            Db = new LiteDBDatabase($"filename={path};Password={Password};");
        }

        /// <summary>
        /// Opens every database in the folder as a caller does, and returns Initialize's result.
        /// </summary>
        public static bool Open(string dir, IPleaseWaitDlg dialog, out LiteDBDriverImp driver)
        {
            driver = new LiteDBDriverImp();
            driver.LoadDBFiles(dir + "/*.db");
            return driver.Initialize(Password, dialog);
        }

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static T NewRecord<T>(T record) where T : VersioningElementBase
        {
            record.Id = Guid.NewGuid();
            record.StableId = Guid.NewGuid();
            return record;
        }

        public NetExamCDB.SharedDTO.Question Question(string text, int correctAnswer, params string[] answers)
        {
            var question = NewRecord(new NetExamCDB.SharedDTO.Question { Text = text, CorrectAnswer = correctAnswer, Answers = answers.ToList() });
            Db.Questions.Insert(question);
            return question;
        }

        public LeafGroup Leaf(string name, params NetExamCDB.SharedDTO.Question[] questions)
        {
            var leaf = NewRecord(new LeafGroup { Name = name, QuestionList = questions.Select(q => q.StableId).ToList() });
            Db.LeafGroup.Insert(leaf);
            return leaf;
        }

        public NetExamCDB.SharedDTO.Group Group(string name, NetExamCDB.SharedDTO.Group[] groups = null, LeafGroup[] leaves = null)
        {
            var group = NewRecord(new NetExamCDB.SharedDTO.Group
            {
                Name = name,
                ChildGroups = (groups ?? new NetExamCDB.SharedDTO.Group[0]).Select(g => g.StableId).ToList(),
                ChildLeafGroups = (leaves ?? new LeafGroup[0]).Select(l => l.StableId).ToList(),
            });
            Db.Groups.Insert(group);
            return group;
        }

        /// <summary>
        /// The main kind's layout: the root group holds "Категории", whose categories each hold
        /// "Билеты" with the tickets, and "Темы" with the subjects.
        /// </summary>
        public void Official(NetExamCDB.SharedDTO.Group[] categories, LeafGroup[] subjects)
        {
            Group(AttributeUtil.GetGroupName(typeof(OfficialLiteDBDatabase)), new[] { Group("Категории", categories), Group("Темы", leaves: subjects) });
        }

        public NetExamCDB.SharedDTO.Group Category(string name, params LeafGroup[] tickets)
        {
            return Group(name, new[] { Group("Билеты", leaves: tickets) });
        }

        public void Version(int number)
        {
            Db.Versions.Insert(new DbVersionInfo { VersionNumber = number });
        }

        /// <summary>
        /// Stores an image record and its three files, each holding the given bytes.
        /// </summary>
        public ImageInfo Image(string largeName, string previewName, string smallName, byte[] bytes)
        {
            var image = NewRecord(new ImageInfo { LargeName = largeName, PreviewName = previewName, SmallName = smallName });
            Db.Images.Insert(image);
            foreach (var name in new[] { largeName, previewName, smallName })
            {
                Db.FileStorage.Upload("$" + name.Replace("\\", "/"), name, new MemoryStream(bytes));
            }
            return image;
        }

        /// <summary>
        /// Writes a database of the main kind, version 1: category "B" with one ticket and one
        /// subject, both holding the questions Q1 and Q2. Returns Q1.
        /// </summary>
        public static NetExamCDB.SharedDTO.Question WriteSmall(string path)
        {
            var exam = new ExamDb(path);
            var q1 = exam.Question("Q1", 2, "a", "b");
            var q2 = exam.Question("Q2", 1, "c", "d");
            exam.Official(new[] { exam.Category("B", exam.Leaf("Билет 1", q1, q2)) }, new[] { exam.Leaf("Тема 1", q1, q2) });
            exam.Version(1);
            exam.Db.Close();
            return q1;
        }
    }

    internal class WaitDialog : IPleaseWaitDlg
    {
        public int Shown;
        public int Hidden;

        public void Show()
        {
            Shown++;
        }

        public void Hide()
        {
            Hidden++;
        }
    }
}
