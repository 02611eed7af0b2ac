/*
 * Reads the first-aid database. The constructor finds the group named by the class's GroupName
 * attribute, keeps one of its leaf groups and caches that leaf group's questions. GetGroup
 * resolves a named group through its first child leaf group.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace LiteDBDriver
{
	[GroupName("Первая помощь при ДТП")]
	public class MedicalLiteDBDatabase : LiteDBDatabase
	{
		private IList<NetExamCDB.SharedDTO.Question> _questionList;

		public MedicalLiteDBDatabase(string strConnect) : base(strConnect)
		{
			// The group must exist, because _themGroup is dereferenced next.
			_themGroup = _groups.FindOne(f => f.Name == AttributeUtil.GetGroupName(typeof(MedicalLiteDBDatabase)));
			var childLeafGroupIds = _themGroup.ChildLeafGroups.Select(s => new BsonValue(s)).ToArray();
			_themsLeafGroups = new List<NetExamCDB.SharedDTO.LeafGroup> { _leafGroup.FindOne(Query.In("StableId", childLeafGroupIds)) };
			_questionList = _questions.Find(Query.In("StableId", _themsLeafGroups.First().QuestionList.Select(s => new BsonValue(s)))).ToList();
		}

		public override Group GetGroup(string groupName)
		{
			var group = _groups.FindOne(Query.EQ("Name", groupName));
			if(group == null)
				return null;
			var leafGroup = _leafGroup.FindOne(Query.EQ("StableId", group.ChildLeafGroups.First()));
			var result = ToGroup(leafGroup);
			// Replaces the leaf group's name with the parent group's name.
			result.Name = group.Name;

			return result;
		}

	}
}
