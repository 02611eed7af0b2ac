/*
 * Builds the driving-school structure. From the root group named by the attribute, it takes the
 * direct children named "Категории" and "Темы" and loads the category groups and the topic leaf
 * groups. It then collects the "Билеты" groups found under each category.
 */
using System.Linq;
using LiteDB;

namespace LiteDBDriver
{
	[GroupName("Интерактивная автошкола")]
	public class OfficialLiteDBDatabase : LiteDBDatabase
	{
		public OfficialLiteDBDatabase(string strConnect) : base(strConnect)
		{
			var grp = _groups.FindOne(f => f.Name == AttributeUtil.GetGroupName(typeof(OfficialLiteDBDatabase)));
			var rootChildGroupIds = grp.ChildGroups.Select(s => new BsonValue(s)).ToArray();
			// Query.And with the root's child ids limits the name match to that root's direct
			// children.
			_categories = _groups.FindOne(Query.And(Query.In("StableId", rootChildGroupIds), Query.EQ("Name", "Категории")));
			_ABCDCategories = _groups.Find(Query.In("StableId", _categories.ChildGroups.Select(s => new BsonValue(s)))).ToList();
			_themGroup = _groups.FindOne(Query.And(Query.In("StableId", rootChildGroupIds), Query.EQ("Name", "Темы")));
			_themsLeafGroups = _leafGroup.Find(Query.In("StableId", _themGroup.ChildLeafGroups.Select(s => new BsonValue(s)))).ToList();
			var categoryChildGroupIds = _ABCDCategories.SelectMany(g => g.ChildGroups).Select(s => new BsonValue(s)).ToList();
			_ticketGroups = _groups.Find(Query.And(Query.In("StableId", categoryChildGroupIds), Query.EQ("Name", "Билеты"))).ToList();
		}
	}
}
