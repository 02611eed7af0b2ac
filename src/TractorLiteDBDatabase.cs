/*
 * Connects through the base database, then picks the group whose Name equals the value
 * GetGroupName returns for this type, and caches all leaf groups as a list.
 */
using NetExamCDB.SharedDTO;
using System.Linq;

namespace LiteDBDriver
{
    [GroupName("Официальные экзаменационные билеты по эксплуатации машин и оборудования для квалификации тракториста-машиниста")]
    public class TractorLiteDBDatabase : LiteDBDatabase
    {
        public TractorLiteDBDatabase(string strConnect) : base(strConnect) 
        {
            _themGroup = _groups.FindOne(f => f.Name == typeof(TractorLiteDBDatabase).GetGroupName());
            _themsLeafGroups = _leafGroup.FindAll().ToList();
        }
    }
}
