/*
 * Opens the dangerous-goods test database, picking its theme group by the name from its GroupName
 * attribute and loading every leaf group.
 */
using System.Linq;
using LiteDB;

namespace LiteDBDriver
{
    /// <summary>
    /// Класс db теста по перевозкам опасных грузов 
    /// </summary>
    [GroupName("Перевозка опасных грузов")]
    public class DopogLiteDBDatabase : LiteDBDatabase
    {
        public DopogLiteDBDatabase(string strConnect)
            : base(strConnect)
        {
            _themGroup = _groups.FindOne(f => f.Name == AttributeUtil.GetGroupName(typeof(DopogLiteDBDatabase)));
            _themsLeafGroups = _leafGroup.FindAll().ToList();
        }
    }
}
