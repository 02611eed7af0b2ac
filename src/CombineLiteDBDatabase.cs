/*
 * Opens the combine-operator test database, picking its theme group by the name from its GroupName
 * attribute and loading every leaf group.
 */
using System.Linq;
using LiteDB;

namespace LiteDBDriver
{
    /// <summary>
    /// Класс db теста по комбайнам
    /// </summary>
    [GroupName("Подготовка операторов комбайна. Тестовые вопросы")]
    public class CombineLiteDBDatabase : LiteDBDatabase
    {
        public CombineLiteDBDatabase(string strConnect)
            : base(strConnect)
        {
            _themGroup = _groups.FindOne(f => f.Name == AttributeUtil.GetGroupName(typeof (CombineLiteDBDatabase)));
            _themsLeafGroups = _leafGroup.FindAll().ToList();
        }

        /// <summary>
        /// Returns null for an unknown name; otherwise returns only the group's first child leaf
        /// group, converted and renamed to the parent's name. First throws if the group has no
        /// child leaf groups.
        /// </summary>
        public override Group GetGroup(string groupName)
        {
            var group = _groups.FindOne(Query.EQ("Name", groupName));
            if (group == null)
                return null;

            var leafGroup = _leafGroup.FindOne(Query.EQ("StableId", group.ChildLeafGroups.First()));
            var tempGroup = ToGroup(leafGroup);
            tempGroup.Name = group.Name;
            return tempGroup;
        }
    }
}
