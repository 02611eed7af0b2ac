/*
 * Reads exam content (groups, tickets, subjects, questions, answers and images) from a LiteDB file
 * and turns stored records into the Question, Group and Subject objects the caller uses.
 * NewDatabase probes a file for a known root group name and builds the matching derived class; the
 * constructor opens the file, binds the collections and, unless read-only, ensures indexes.
 * Records carry both a database _id and a StableId, and most lookups prefer the current version,
 * the one with no ReplacedById. Category, ticket and subject lookups use protected fields this
 * class never assigns, so while they are null those methods return empty lists, null or -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using NetExamCDB.SharedDTO;
using NetExamCDB.SharedDTO.Versioning;
using NLog;

namespace LiteDBDriver
{
	public class LiteDBDatabase
	{
		/// <summary>
		/// Maps each database kind's group name, read from an attribute on the derived type, to
		/// that type. NewDatabase searches these keys, so each derived type must expose a
		/// constructor taking one connection string.
		/// </summary>
		private static IDictionary<string, Type> _databasesDictionary = new Dictionary<string, Type>
		{
			{ AttributeUtil.GetGroupName(typeof(OfficialLiteDBDatabase)), typeof(OfficialLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(MedicalLiteDBDatabase)), typeof(MedicalLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(DopogLiteDBDatabase)), typeof(DopogLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(CombineLiteDBDatabase)), typeof(CombineLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(SelfPropelledCLiteDBDatabase)), typeof(SelfPropelledCLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(SelfPropelledDLiteDBDatabase)), typeof(SelfPropelledDLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(SelfPropelledELiteDBDatabase)), typeof(SelfPropelledELiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(SelfPropelledFLiteDBDatabase)), typeof(SelfPropelledFLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(SelfPropelledPddLiteDBDatabase)), typeof(SelfPropelledPddLiteDBDatabase) },
			{ AttributeUtil.GetGroupName(typeof(TractorLiteDBDatabase)), typeof(TractorLiteDBDatabase) },
		};

		/// <summary>
		/// Owned by this instance and released only by Close.
		/// </summary>
		private LiteDatabase _database;
		protected LiteCollection<NetExamCDB.SharedDTO.Group> _groups;
		protected LiteCollection<ImageInfo> _images;
		protected LiteCollection<LeafGroup> _leafGroup;
		protected LiteCollection<NetExamCDB.SharedDTO.Question> _questions;

		private readonly LiteCollection<DbVersionInfo> _versions;
		/// <summary>
		/// This class never assigns this or the four fields below. While _themsLeafGroups is null,
		/// subject lookups return empty or null, and GetSubjects also reads _themGroup.
		/// </summary>
		protected NetExamCDB.SharedDTO.Group _themGroup;
		protected IEnumerable<LeafGroup> _themsLeafGroups;

		protected IEnumerable<NetExamCDB.SharedDTO.Group> _ticketGroups;
		protected IEnumerable<NetExamCDB.SharedDTO.Group> _ABCDCategories;
		protected NetExamCDB.SharedDTO.Group _categories;

		public LiteCollection<NetExamCDB.SharedDTO.Group> Groups { get => _groups; }
		public LiteCollection<ImageInfo> Images { get => _images; }
		public LiteCollection<LeafGroup> LeafGroup { get => _leafGroup; }
		public LiteCollection<NetExamCDB.SharedDTO.Question> Questions { get => _questions; }
		public LiteCollection<DbVersionInfo> Versions { get => _versions; }
		public LiteStorage FileStorage { get => _database.FileStorage; }

		/// <summary>
		/// Opens the file only to probe it; the probing connection is disposed on leaving the using
		/// block, including after the early return.
		/// </summary>
		public static LiteDBDatabase NewDatabase(string format)
		{
			using (var database = new LiteDatabase(format))
			{
				var groups = database.GetCollection<NetExamCDB.SharedDTO.Group>(AttributeUtil.GetCollectionName(typeof(NetExamCDB.SharedDTO.Group)));
				foreach (KeyValuePair<string, Type> pair in _databasesDictionary)
				{
					// The first key enumerated that names an existing group decides the type; the
					// new instance opens its own connection from the same string.
					if (groups.Exists(Query.EQ("Name", pair.Key)))
					{
						return (LiteDBDatabase)Activator.CreateInstance(pair.Value, new object[] { format });
					}
				}
			}
			// No known root group was found, so the caller gets null instead of an instance.
			return null;
		}

		/// <summary>
		/// Field initializers run before the constructor body, so the logger exists when the
		/// Logging handler below first forwards a LiteDB message to it at Info level.
		/// </summary>
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Getter-only, so only the constructor can set it.
		/// </summary>
		public bool IsOpen { get; } = false;

		public LiteDBDatabase(string strConnect)
		{
			_database = new LiteDatabase(strConnect);
			_database.Log.Logging += s =>
			{
				_logger.Info(s);
			};

			_groups = _database.GetCollection<NetExamCDB.SharedDTO.Group>(AttributeUtil.GetCollectionName(typeof(NetExamCDB.SharedDTO.Group)));
			_leafGroup = _database.GetCollection<LeafGroup>(AttributeUtil.GetCollectionName(typeof(LeafGroup)));
			_questions = _database.GetCollection<NetExamCDB.SharedDTO.Question>(AttributeUtil.GetCollectionName(typeof(NetExamCDB.SharedDTO.Question)));
			_images = _database.GetCollection<ImageInfo>(AttributeUtil.GetCollectionName(typeof(ImageInfo)));
			_versions = _database.GetCollection<DbVersionInfo>(AttributeUtil.GetCollectionName(typeof(DbVersionInfo)));

			var conn = new ConnectionString(strConnect);
			// Indexes are built only when writing is allowed. The "[*]" expressions index each
			// element of an array, so a Query.In on QuestionList finds every leaf group that lists
			// a given question.
			if (conn.Mode != LiteDB.FileMode.ReadOnly)
			{
				_groups.EnsureIndex(x => x.Id, unique: true);
				_groups.EnsureIndex(x => x.Name);
				_groups.EnsureIndex(x => x.StableId);
				_groups.EnsureIndex(x => x.ChildGroups, "$.ChildGroups[*]");
				_groups.EnsureIndex(x => x.ChildLeafGroups, "$.ChildLeafGroups[*]");

				_questions.EnsureIndex(x => x.Id, unique: true);
				_questions.EnsureIndex(x => x.StableId);

				_leafGroup.EnsureIndex(x => x.Id, unique: true);
				_leafGroup.EnsureIndex(x => x.StableId);
				_leafGroup.EnsureIndex(x => x.QuestionList, "$.QuestionList[*]");

				_images.EnsureIndex(x => x.Id, true);
				_images.EnsureIndex(x => x.StableId);
				_versions.EnsureIndex(v => v.VersionNumber, "MAX($." + nameof(DbVersionInfo.VersionNumber) + ")");
				IsOpen = true;
			}
			else
			{
				// In read-only mode, opening is reported as successful only if the file exists.
				IsOpen = File.Exists(conn.Filename);
			}
		}

		/// <summary>
		/// Concatenates the per-category lists in category order. A question reached through
		/// several categories appears once per category.
		/// </summary>
		public IList<Question> GetQuestions()
		{
			var questions = new List<Question>();
			if (_ABCDCategories == null) { return questions; }
			foreach (NetExamCDB.SharedDTO.Group category in _ABCDCategories)
			{
				questions.AddRange(GetQuestionsByCategory(category.Name));
			}
			return questions;
		}

		public IList<Question> GetQuestionsByCategory(string categoryName)
		{
			_logger.Trace("GetQuestionsByCategory " + categoryName);
			if (_ABCDCategories == null) { return new List<Question>(); }
			// Matching is exact and case-sensitive.
			var category = _ABCDCategories.FirstOrDefault(c => c.Name.Equals(categoryName));
			if (category == null) { return new List<Question>(); }
			// Questions are ordered by their position within their subject. A question with no
			// subject gets -1 and sorts first.
			return GetQuestionsByTicketCategory(category.StableId)
				.OrderBy(o => GetSubjectByQuestionId(o.StableId)?.QuestionList.IndexOf(o.StableId) ?? -1)
				.Select(ToQuestion).ToList();
		}

		private Question ToQuestion(NetExamCDB.SharedDTO.Question question)
		{
			return new Question
			{
				Id = question.StableId.ToString(),
				Text = question.Text,
				Comment = question.Comment,
				Answers = GetAnswers(question).ToList(),
				Image = GetImage(question),
				SubjectId = GetSubjectId(question),
				OrdinalNum = GetOrdinalNum(question),
				CardNum = GetCardNum(question),
			};
		}

		/// <summary>
		/// Gives a 1-based card number: a ticket at index 2 of its ticket group's ChildLeafGroups
		/// gives 3. A null ticket returns -1 before First runs. A ticket found by
		/// GetTicketByQuestionId is always listed in some ticket group, so First finds a match.
		/// </summary>
		private int GetCardNum(NetExamCDB.SharedDTO.Question question)
		{
			LeafGroup ticket = GetTicketByQuestionId(question.StableId);
			if (ticket == null) { return -1; }
			var ticketGroup = _ticketGroups.First(s => s.ChildLeafGroups.Any(id => id == ticket.StableId));
			return ticketGroup.ChildLeafGroups.IndexOf(ticket.StableId) + 1;
		}

		private string GetSubjectId(NetExamCDB.SharedDTO.Question question)
		{
			LeafGroup subject = GetSubjectByQuestionId(question.StableId);
			// A question with no current subject gets the all-zero Guid string instead of null.
			return subject != null ? subject.StableId.ToString() : System.Guid.Empty.ToString();
		}

		/// <summary>
		/// Gives the 1-based position of the question in its ticket, or -1 when no ticket lists it.
		/// </summary>
		private int GetOrdinalNum(NetExamCDB.SharedDTO.Question question)
		{
			LeafGroup ticket = GetTicketByQuestionId(question.StableId);
			return ticket == null ? -1 : ticket.QuestionList.IndexOf(question.StableId) + 1;
		}

		private string GetImage(NetExamCDB.SharedDTO.Question question)
		{
			if (!question.ImageInfoId.HasValue) { return ""; }
			// The current version, matched by StableId with no ReplacedById, comes first. If there
			// is none, the record whose _id equals the stored id is used, whatever its version.
			ImageInfo image = _images.FindOne(Query.And(Query.In("StableId", new BsonValue(question.ImageInfoId.Value)), Query.EQ("ReplacedById", null))) ??
				_images.FindOne(Query.In("_id", new BsonValue(question.ImageInfoId.Value)));
			return image == null ? "" : image.LargeName;
		}

		/// <summary>
		/// Stored files use the id "$" plus the path with backslashes turned to slashes, so
		/// "img\a.png" becomes "$img/a.png". A missing file throws FileNotFoundException; otherwise
		/// the file is read whole into memory.
		/// </summary>
		public byte[] GetImage(string strImageId)
		{
			string fileId = "$" + strImageId.Replace("\\", "/");
			if (!_database.FileStorage.Exists(fileId)) { throw new FileNotFoundException(); }
			using (var stream = new MemoryStream())
			{
				_database.FileStorage.Download(fileId, stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Uses the same id mapping as GetImage and returns the upload date as a Windows file time.
		/// </summary>
		public long GetImageUploadFileTime(string strImageId)
		{
			string fileId = "$" + strImageId.Replace("\\", "/");
			if (!_database.FileStorage.Exists(fileId)) { throw new FileNotFoundException(); }
			LiteFileInfo fileInfo = _database.FileStorage.FindById(fileId);
			return fileInfo.UploadDate.ToFileTime();
		}

		/// <summary>
		/// Uses the same id mapping as GetImage, but reports absence instead of throwing.
		/// </summary>
		public bool HasImage(string strImageId)
		{
			string fileId = "$" + strImageId.Replace("\\", "/");
			return _database.FileStorage.Exists(fileId);
		}

		/// <summary>
		/// Runs lazily, once per enumeration. CorrectAnswer is 1-based: a value of 2 marks the
		/// answer at index 1, and a value of 0 marks none.
		/// </summary>
		private IEnumerable<Answer> GetAnswers(NetExamCDB.SharedDTO.Question question)
		{
			_logger.Trace("GetAnswers " + question.Text);
			var answers = question.Answers.ToList();
			foreach (string text in answers)
			{
				var answer = new Answer
				{
					Text = text,
					IsCorrect = answers.IndexOf(text) == question.CorrectAnswer - 1,
				};
				_logger.Trace(string.Format("GetAnswers {0}, IsCorrect {1}", answer.Text, answer.IsCorrect));
				yield return answer;
			}
		}

		public IList<Subject> GetSubjects()
		{
			if (_themsLeafGroups == null) { return new List<Subject>(); }
			// Orders subjects by their position in _themGroup.ChildLeafGroups; a subject not
			// listed there gets -1 and sorts first.
			return _themsLeafGroups.OrderBy(g => _themGroup.ChildLeafGroups.IndexOf(g.StableId)).Select(s => new Subject
			{
				Id = s.StableId.ToString(),
				Name = s.Name,
			}).ToList();
		}

		/// <summary>
		/// Matches only on Name and takes the first match, whatever its version.
		/// </summary>
		public virtual Group GetGroup(string groupName)
		{
			var group = _groups.FindOne(Query.EQ("Name", groupName));
			if (group == null) { return null; }
			return ToGroup(group);
		}

		/// <summary>
		/// Builds the whole subtree at once, because GetChildGroups calls back into this overload
		/// for each child group.
		/// </summary>
		protected Group ToGroup(NetExamCDB.SharedDTO.Group group)
		{
			return group == null ? null : new Group
			{
				Id = group.StableId.ToString(),
				Name = group.Name,
				ChildGroups = GetChildGroups(group.Id),
				Questions = new List<Question>(),
			};
		}

		/// <summary>
		/// A leaf group becomes a Group with no children, holding its current questions.
		/// </summary>
		protected Group ToGroup(LeafGroup leafGroup)
		{
			return new Group
			{
				Id = leafGroup.StableId.ToString(),
				Name = leafGroup.Name,
				ChildGroups = new List<Group>(),
				Questions = GetQuestions(leafGroup.Id),
			};
		}

		/// <summary>
		/// Takes the leaf group's _id, not its StableId. Returns only current question versions, in
		/// the order of QuestionList.
		/// </summary>
		private IList<Question> GetQuestions(System.Guid leafGroupId)
		{
			LeafGroup leafGroup = _leafGroup.FindById(leafGroupId);
			return _questions.Find(
				Query.And(
					Query.In("StableId", leafGroup.QuestionList.Select(s => new BsonValue(s))),
					Query.EQ("ReplacedById", null))).OrderBy(o => leafGroup.QuestionList.IndexOf(o.StableId)).Select(ToQuestion).ToList();
		}

		/// <summary>
		/// Matches the current version by StableId first, then any record whose _id equals the
		/// value, so an old version's own id still resolves.
		/// </summary>
		public Question GetQuestionById(System.Guid questionId)
		{
			NetExamCDB.SharedDTO.Question question = _questions.FindOne(Query.And(Query.EQ("StableId", questionId), Query.EQ("ReplacedById", null))) ??
				_questions.FindOne(Query.EQ("_id", questionId));
			return question == null ? null : ToQuestion(question);
		}

		/// <summary>
		/// Takes the parent's _id. Children come in three runs: current child groups in ChildGroups
		/// order, then current leaf groups in ChildLeafGroups order, then unreplaced ticket groups
		/// whose StableId appears in ChildLeafGroups.
		/// </summary>
		private IEnumerable<Group> GetChildGroups(System.Guid groupId)
		{
			var group = _groups.FindById(groupId);
			var childGroups = group.ChildGroups.Select(guid => new BsonValue(guid));
			var listChildLeafGroups = group.ChildLeafGroups.Select(guid => new BsonValue(guid));

			var child = _groups.Find(Query.And(
				Query.In("StableId", childGroups),
				Query.EQ("ReplacedById", BsonValue.Null))).OrderBy(o => group.ChildGroups.IndexOf(o.StableId)).Select(ToGroup).ToList();
			child.AddRange(_leafGroup.Find(Query.And(
					Query.In("StableId", listChildLeafGroups),
					Query.EQ("ReplacedById", BsonValue.Null))).OrderBy(o => group.ChildLeafGroups.IndexOf(o.StableId)).Select(ToGroup));

			if (_ticketGroups != null) child.AddRange(_ticketGroups.Where(g => group.ChildLeafGroups.Contains(g.StableId) && !g.ReplacedById.HasValue).Select(ToGroup));

			return child;
		}

		private IEnumerable<NetExamCDB.SharedDTO.Question> GetQuestionsByTicketCategory(System.Guid ticketCategoryId)
		{
			// INFO: Для работы с выборкой вопросов выбранной категории ABCD, получаем стебельки из билетов разделенных по категориям.
			IList<BsonValue> stebilkiInCategoryABCD = _ABCDCategories.Where(w => ticketCategoryId == w.StableId && !w.ReplacedById.HasValue).SelectMany(g => g.ChildGroups).Select(s => new BsonValue(s)).ToList();
			// Keeps only current child groups of the category that are named "Билеты".
			var ticketsGroup = _groups.Find(Query.And(Query.In("StableId", stebilkiInCategoryABCD), Query.EQ("Name", "Билеты"), Query.EQ("ReplacedById", null))).ToList();

			// INFO: получаем последние версии билетов из стебельков.
			var tickets = _leafGroup.Find(Query.And(
				Query.In("StableId", ticketsGroup.SelectMany(sm => sm.ChildLeafGroups).Select(s => new BsonValue(s))),
				Query.EQ("ReplacedById", null))).ToList();

			// INFO: Получаем идентификаторы вопросов в этих последних версиях билетов.
			var ticketsIds = tickets.SelectMany(lf => lf.QuestionList).ToList();

			// Question ids are gathered across tickets without removing duplicates.
			return GetQuestionsByIds(ticketsIds);
		}

		/// <summary>
		/// Runs lazily: no query runs until the result is enumerated, and each enumeration queries
		/// again.
		/// </summary>
		private IEnumerable<NetExamCDB.SharedDTO.Question> GetQuestionsByIds(IEnumerable<System.Guid> questionsIds)
		{
			var ids = questionsIds.Select(s => new BsonValue(s)).ToArray();
			// The second query matches on _id as well. It skips a question already found by its
			// StableId, so one whose StableId equals its own _id is returned once.
			var questions = _questions.Find(Query.And(Query.In("StableId", ids), Query.EQ("ReplacedById", null))).ToList();
			questions.AddRange(_questions.Find(Query.In("_id", ids)).Where(q => questions.All(f => f.StableId != q.StableId)).ToList());

			foreach (NetExamCDB.SharedDTO.Question q in questions)
			{
				_logger.Trace(
					"LiteDBDatabase.GetQuestionsByIds() id == {0} text == {1}, replacedby == {2}, stable == {3}", q.Id, q.Text, q.ReplacedById, q.StableId);

				yield return q;
			}
		}

		/// <summary>
		/// Finds every leaf group whose QuestionList holds the id, at any version, and returns the
		/// first one that a ticket group lists as a child.
		/// </summary>
		public LeafGroup GetTicketByQuestionId(System.Guid questionId)
		{
			if (_ticketGroups == null) { return null; }
			_logger.Trace("LiteDBDatabase.GetTicketByQuestionId({0})", questionId);

			var ticketsWithCurrentQuest = _leafGroup.Find(Query.In("QuestionList", new BsonValue(questionId))).ToList();

			var ticketsIds = _ticketGroups.SelectMany(s => s.ChildLeafGroups).ToList();
			return ticketsWithCurrentQuest.FirstOrDefault(f => ticketsIds.Contains(f.StableId));
		}

		public LeafGroup GetSubjectByQuestionId(System.Guid questionId)
		{
			if (_themsLeafGroups == null) { return null; }

			var themsWithCurrentQuest = _leafGroup.Find(Query.In("QuestionList", new BsonValue(questionId))).ToList();

			// Unlike the ticket lookup, a subject counts only if its entry in _themsLeafGroups has
			// not been replaced.
			return themsWithCurrentQuest.FirstOrDefault(s => _themsLeafGroups.Any(t => t.StableId == s.StableId && !t.ReplacedById.HasValue));
		}
		
		public int GetDbVersionNumber()
		{
			// Reads the largest VersionNumber in the versions collection.
			return _versions.Max(v => v.VersionNumber).AsInt32;
		}

		public DbVersionInfo GetDbVersion()
		{
			var verNum = GetDbVersionNumber();
			// First throws if no record has that number; if several share it, the first found is
			// returned.
			return _versions.Find(Query.EQ(nameof(DbVersionInfo.VersionNumber), verNum)).First();
		}

		/// <summary>
		/// Closes the file; the collections and FileStorage must not be used after this.
		/// </summary>
		public void Close()
		{
			_database.Dispose();
		}
	}
}
