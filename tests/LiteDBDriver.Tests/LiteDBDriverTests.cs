/*
 * Builds three temporary databases once, through the Exams fixture, and opens each with its own
 * LiteDBDriverImp. The tests then flatten what the iterators give into strings with Describe,
 * Texts, Subjects and Tree, and compare those strings whole. Initialize's handling of files is
 * tested on folders that each test writes for itself. One is a folder that also holds a file of no
 * known kind. Others add an incremental .inc update beside main.db.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LiteDBDriver;
using NetExamCDB.SharedDTO;
using Xunit;

namespace LiteDBDriver.Tests
{
    /// <summary>
    /// Databases written once for the read-only jobs: one of the main kind, one of
    /// MedicalLiteDBDatabase and one of CombineLiteDBDatabase, each opened by its own driver.
    /// </summary>
    public class Exams
    {
        public readonly LiteDBDriverImp Official;
        public readonly LiteDBDriverImp Medical;
        public readonly LiteDBDriverImp Combine;
        public readonly NetExamCDB.SharedDTO.Question Q1;
        public readonly NetExamCDB.SharedDTO.Question OldQ1;
        public readonly LeafGroup Subject1;
        public readonly LeafGroup Subject2;
        public readonly LeafGroup MedicalSubject;
        /// <summary>
        /// UploadedFrom is set one second before the image upload and UploadedTo just after it,
        /// giving the range that the upload-time test checks against.
        /// </summary>
        public readonly DateTime UploadedFrom;
        public readonly DateTime UploadedTo;

        public Exams()
        {
            // Each database gets a fresh folder of its own, because Open loads every *.db file in
            // the folder it is given.
            var dir = ExamDb.NewFolder();
            var exam = new ExamDb(Path.Combine(dir, "official.db"));
            Q1 = exam.Question("Q1", 2, "a1", "a2");
            var q2 = exam.Question("Q2", 1, "b1", "b2");
            UploadedFrom = DateTime.Now.AddSeconds(-1);
            var image = exam.Image("img\\a.jpg", "img\\p.jpg", "img\\s.jpg", new byte[] { 1, 2, 3 });
            UploadedTo = DateTime.Now;
            // Q3 points at the image by the image's StableId, and the category test expects Q3's
            // image id to be the large file's name, img\a.jpg.
            var q3 = ExamDb.NewRecord(new NetExamCDB.SharedDTO.Question { Text = "Q3", CorrectAnswer = 1, Answers = { "c1" }, ImageInfoId = image.StableId });
            exam.Db.Questions.Insert(q3);
            // QC was never revised and keeps its StableId as its Id; QN is in a ticket but in no subject.
            var qc = ExamDb.NewRecord(new NetExamCDB.SharedDTO.Question { Text = "QC", CorrectAnswer = 1, Answers = { "d1" } });
            qc.Id = qc.StableId;
            exam.Db.Questions.Insert(qc);
            var qn = exam.Question("QN", 1, "n1");
            // OldQ1 shares Q1's StableId and is marked as replaced by Q1's Id. A lookup by
            // StableId should therefore give Q1, while OldQ1's own Id still reaches the old text.
            OldQ1 = ExamDb.NewRecord(new NetExamCDB.SharedDTO.Question { Text = "Q1 old", Answers = { "x" }, ReplacedById = Q1.Id });
            OldQ1.StableId = Q1.StableId;
            exam.Db.Questions.Insert(OldQ1);
            // Subject2 is inserted before Subject1, but the subject group lists Subject1 first,
            // and the tests expect that list's order, not the order of insertion.
            Subject2 = exam.Leaf("Тема 2", Q1);
            Subject1 = exam.Leaf("Тема 1", q3, q2, qc);
            // Category B holds Билет 1 (Q1, Q2) and Билет 2 (Q3); category C holds Билет C (QC,
            // QN).
            exam.Official(
                new[] { exam.Category("B", exam.Leaf("Билет 1", Q1, q2), exam.Leaf("Билет 2", q3)), exam.Category("C", exam.Leaf("Билет C", qc, qn)) },
                new[] { Subject1, Subject2 });
            exam.Db.Close();
            Assert.True(ExamDb.Open(dir, new WaitDialog(), out Official));

            dir = ExamDb.NewFolder();
            var medical = new ExamDb(Path.Combine(dir, "medical.db"));
            // The medical database has no categories: its root group, named after
            // MedicalLiteDBDatabase, holds one leaf directly.
            medical.Group(AttributeUtil.GetGroupName(typeof(MedicalLiteDBDatabase)), leaves: new[] { MedicalSubject = medical.Leaf("Первая помощь", medical.Question("M1", 1, "m")) });
            medical.Db.Close();
            Assert.True(ExamDb.Open(dir, new WaitDialog(), out Medical));

            dir = ExamDb.NewFolder();
            var combine = new ExamDb(Path.Combine(dir, "combine.db"));
            // Two leaves are stored here, yet the tree test expects only K1, reported under the
            // root group's own name.
            combine.Group(AttributeUtil.GetGroupName(typeof(CombineLiteDBDatabase)), leaves: new[] { combine.Leaf("K1", combine.Question("K1", 1, "k")), combine.Leaf("K2", combine.Question("K2", 1, "k")) });
            combine.Db.Close();
            Assert.True(ExamDb.Open(dir, new WaitDialog(), out Combine));
        }
    }

    /// <summary>
    /// xUnit builds the Exams fixture once and hands the same instance to every test in this class.
    /// </summary>
    public class LiteDBDriverTests : IClassFixture<Exams>
    {
        private readonly Exams _exams;

        public LiteDBDriverTests(Exams exams)
        {
            _exams = exams;
        }

        /// <summary>
        /// Each question as "text card ordinal subject image answers", the correct answer marked with *.
        /// </summary>
        private static List<string> Describe(IQuestionIterator questions)
        {
            var result = new List<string>();
            while (questions.GetNext())
            {
                var answers = new List<string>();
                var answer = questions.GetAnswerIterator();
                while (answer.GetNext())
                {
                    answers.Add(answer.GetAnswer() + (answer.IsCorrectAnswer() ? "*" : ""));
                }
                // An empty image id leaves two spaces in a row, as the expected strings such as
                // "Q1 1 1 s2  a1,a2*" show.
                result.Add(string.Join(" ", questions.GetQuestion(), questions.GetCardNum(), questions.GetOrdinalNum(),
                    questions.GetQuestionSubjectId(), questions.GetImageId(), string.Join(",", answers)));
            }
            return result;
        }

        private static List<string> Texts(IQuestionIterator questions)
        {
            var result = new List<string>();
            while (questions.GetNext())
            {
                result.Add(questions.GetQuestion());
            }
            return result;
        }

        /// <summary>
        /// The tree as "name(children)", a leaf group as "name{question texts}".
        /// </summary>
        private static string Tree(IGroupIterator groups)
        {
            var result = new List<string>();
            while (groups.GetNext())
            {
                // Recurses into child groups; a leaf group ends the recursion with its question
                // texts in braces.
                result.Add(groups.GetGroup() + (groups.IsLeafGroup()
                    ? "{" + string.Join(",", Texts(groups.GetQuestions())) + "}"
                    : "(" + Tree(groups.GetChildGroups()) + ")"));
            }
            return string.Join(" ", result);
        }

        [Fact]
        public void Initialize_OpensEveryFile_AndFailsOnAFileOfNoKnownKind()
        {
            var dir = ExamDb.NewFolder();
            ExamDb.WriteSmall(Path.Combine(dir, "main.db"));
            LiteDBDriverImp driver;
            Assert.True(ExamDb.Open(dir, new WaitDialog(), out driver));
            Assert.True(driver.GetSubjects().GetNext());

            // A database whose root group name matches no known kind makes Initialize return
            // false, yet the driver still serves main.db, whose only subject is Тема 1.
            var other = new ExamDb(Path.Combine(dir, "other.db"));
            other.Group("Неизвестная группа");
            other.Db.Close();
            Assert.False(ExamDb.Open(dir, new WaitDialog(), out driver));
            var subjects = driver.GetSubjects();
            Assert.True(subjects.GetNext());
            Assert.Equal("Тема 1", subjects.GetSubject());
            Assert.False(subjects.GetNext());
        }

        /// <summary>
        /// Writes main.db at version 1 and a main.inc beside it. The .inc holds an image and a new
        /// revision of Q1 with the same StableId, a new Id and the text "Q1 new", and it records
        /// version incVersion. The folder is then opened with the given dialog.
        /// </summary>
        private static LiteDBDriverImp InitializeWithUpdate(int incVersion, WaitDialog dialog, out string incPath)
        {
            var dir = ExamDb.NewFolder();
            var q1 = ExamDb.WriteSmall(Path.Combine(dir, "main.db"));
            incPath = Path.Combine(dir, "main.inc");
            var inc = new ExamDb(incPath);
            var image = inc.Image("new\\l.jpg", "new\\p.jpg", "new\\s.jpg", new byte[] { 7, 8 });
            inc.Db.Questions.Insert(new NetExamCDB.SharedDTO.Question { Id = Guid.NewGuid(), StableId = q1.StableId, Text = "Q1 new", Answers = q1.Answers, CorrectAnswer = 1, ImageInfoId = image.StableId });
            inc.Version(incVersion);
            inc.Db.Close();

            LiteDBDriverImp driver;
            Assert.True(ExamDb.Open(dir, dialog, out driver));
            return driver;
        }

        [Fact]
        public void Initialize_AppliesANewerIncrementalUpdate_AndLeavesOneOfTheSameVersion()
        {
            var dialog = new WaitDialog();
            string incPath;
            // Version 2 is newer than main.db's 1, so the update is applied: Q1 is replaced, the
            // new image can be read, main.inc is removed and the dialog is shown once.
            var driver = InitializeWithUpdate(2, dialog, out incPath);
            Assert.Equal(new[] { "Q1 new", "Q2" }, Texts(driver.GetQuestionsByCategory("B")));
            Assert.Equal(new byte[] { 7, 8 }, driver.GetImage("new\\l.jpg"));
            Assert.False(File.Exists(incPath));
            // The dialog is hidden after the update's event is set, so Initialize may return first.
            Assert.True(SpinWait.SpinUntil(() => dialog.Hidden == 1, 10000));
            Assert.Equal(1, dialog.Shown);

            dialog = new WaitDialog();
            // An .inc of the same version is skipped: the old texts stay, the image is absent, the
            // file is kept and the dialog is never shown.
            driver = InitializeWithUpdate(1, dialog, out incPath);
            Assert.Equal(new[] { "Q1", "Q2" }, Texts(driver.GetQuestionsByCategory("B")));
            Assert.Null(driver.GetImage("new\\l.jpg"));
            Assert.True(File.Exists(incPath));
            Assert.Equal(0, dialog.Shown);
        }

        [Fact]
        public void GetQuestionsByCategory_OrdersBySubjectPosition_AndReportsTicketAnswersAndImage()
        {
            // Worked case: "Q2 1 2 s1" means Q2 is the second question of card 1 (Билет 1), its
            // subject is Тема 1 and its correct answer is b1. It comes last because it stands
            // second in its subject, while Q1 and Q3 each stand first in theirs.
            string s1 = _exams.Subject1.StableId.ToString(), s2 = _exams.Subject2.StableId.ToString();
            Assert.Equal(new[]
            {
                $"Q1 1 1 {s2}  a1,a2*",
                $"Q3 2 1 {s1} img\\a.jpg c1*",
                $"Q2 1 2 {s1}  b1*,b2",
            }, Describe(_exams.Official.GetQuestionsByCategory("B")));
            // QN is in no subject, so its subject id is Guid.Empty, and it comes before QC, which
            // stands third in Тема 1.
            Assert.Equal(new[] { $"QN 1 2 {Guid.Empty}  n1*", $"QC 1 1 {s1}  d1*" }, Describe(_exams.Official.GetQuestionsByCategory("C")));
            // An unknown category gives an iterator that is empty from the start.
            Assert.False(_exams.Official.GetQuestionsByCategory("Z").GetNext());
        }

        [Fact]
        public void GetQuestions_ReturnsEveryCategoryInTurn()
        {
            // Category B's questions in the order tested above, then category C's.
            Assert.Equal(new[] { "Q1", "Q3", "Q2", "QN", "QC" }, Texts(_exams.Official.GetQuestions()));
        }

        [Fact]
        public void GetQuestionById_FindsTheCurrentRevisionByStableId_AndARevisionByItsOwnId()
        {
            // The StableId gives the current revision Q1 rather than OldQ1, OldQ1's own Id gives
            // the old text, and an unknown Guid gives nothing.
            Assert.Equal(new[] { "Q1" }, Texts(_exams.Official.GetQuestionById(_exams.Q1.StableId.ToString())));
            Assert.Equal(new[] { "Q1 old" }, Texts(_exams.Official.GetQuestionById(_exams.OldQ1.Id.ToString())));
            Assert.Empty(Texts(_exams.Official.GetQuestionById(Guid.NewGuid().ToString())));
        }

        private static List<string> Subjects(ISubjectIterator subjects)
        {
            var result = new List<string>();
            while (subjects.GetNext())
            {
                result.Add(subjects.GetSubjectId() + " " + subjects.GetSubject());
            }
            return result;
        }

        [Fact]
        public void GetSubjects_FollowsTheOrderOfTheSubjectGroup_AndGivesTheMedicalLeafGroup()
        {
            // Subject ids are the leaf groups' StableIds, and the order follows the subject
            // group's list.
            Assert.Equal(new[] { _exams.Subject1.StableId + " Тема 1", _exams.Subject2.StableId + " Тема 2" }, Subjects(_exams.Official.GetSubjects()));
            Assert.Equal(new[] { _exams.MedicalSubject.StableId + " Первая помощь" }, Subjects(_exams.Medical.GetSubjects()));
        }

        [Fact]
        public void GetGroupByName_BuildsTheTree_AndGivesALeafGroupUnderItsParentsName()
        {
            var official = AttributeUtil.GetGroupName(typeof(OfficialLiteDBDatabase));
            // Leaf groups list their questions in stored order, so Тема 1 shows Q3,Q2,QC here,
            // unlike the ordering by subject position that GetQuestionsByCategory gives.
            Assert.Equal(official + "(Категории(B(Билеты(Билет 1{Q1,Q2} Билет 2{Q3})) C(Билеты(Билет C{QC,QN}))) Темы(Тема 1{Q3,Q2,QC} Тема 2{Q1}))",
                Tree(_exams.Official.GetGroupByName(official)));
            var medical = AttributeUtil.GetGroupName(typeof(MedicalLiteDBDatabase));
            Assert.Equal(medical + "{M1}", Tree(_exams.Medical.GetGroupByName(medical)));
            var combine = AttributeUtil.GetGroupName(typeof(CombineLiteDBDatabase));
            Assert.Equal(combine + "{K1}", Tree(_exams.Combine.GetGroupByName(combine)));
            Assert.False(_exams.Official.GetGroupByName("Нет такой группы").GetNext());
        }

        [Fact]
        public void GetImage_FindsAFileByItsBackslashName_AndGivesNullForAnUnknownOne()
        {
            // ExamDb uploaded this file under the id $img/a.jpg, and the driver finds it from the
            // backslash name.
            Assert.Equal(new byte[] { 1, 2, 3 }, _exams.Official.GetImage("img\\a.jpg"));
            Assert.Null(_exams.Official.GetImage("img\\none.jpg"));
        }

        [Fact]
        public void GetImageUploadFileTime_GivesTheUploadTimeAsAFileTime_AndThrowsForAnUnknownImage()
        {
            var time = DateTime.FromFileTime(_exams.Official.GetImageUploadFileTime("img\\a.jpg"));
            // The file time is turned back into local time, to compare with the DateTime.Now
            // bounds taken around the upload.
            Assert.InRange(time, _exams.UploadedFrom, _exams.UploadedTo);
            Assert.Throws<FileNotFoundException>(() => _exams.Official.GetImageUploadFileTime("img\\none.jpg"));
        }
    }
}
