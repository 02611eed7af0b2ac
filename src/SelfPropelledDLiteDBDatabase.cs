/*
 * The topic group comes from this class's GroupName attribute, and every leaf group in the file
 * becomes a topic leaf group.
 */
using System.Linq;
using LiteDB;

namespace LiteDBDriver
{
	[GroupName("Официальные экзаменационные билеты по категории «D» для самоходных машин")]
	public class SelfPropelledDLiteDBDatabase : LiteDBDatabase
	{
		public SelfPropelledDLiteDBDatabase(string strConnect) : base(strConnect)
		{
			_themGroup = _groups.FindOne(f => f.Name == AttributeUtil.GetGroupName(typeof(SelfPropelledDLiteDBDatabase)));
			_themsLeafGroups = _leafGroup.FindAll().ToList();
		}
	}
}
