using System;
using System.Linq;

namespace LiteDBDriver
{
    /// <summary>
    /// Аттрибут содержащий имя теста
    /// </summary>
    public class GroupNameAttribute : Attribute
    {
        /// <summary>
        /// Имя теста
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="groupName">Имя теста</param>
        public GroupNameAttribute(string groupName)
        {
            GroupName = groupName;
        }
    }
    /// <summary>
    /// Reads the name from GroupNameAttribute, including one inherited from a base type.
    /// </summary>
    public static class AttributeUtil
    {
        public static string GetGroupName(this Type t)
        {
            var at = t.GetCustomAttributes(typeof(GroupNameAttribute), true).FirstOrDefault() as GroupNameAttribute;
            // Returns null when the type has no GroupNameAttribute.
            return at?.GroupName;
        }

        /// <summary>
        /// A DTO type's collection is named after the type, as LiteDB names a collection by default.
        /// </summary>
        public static string GetCollectionName(Type t)
        {
            return t.Name;
        }
    }
}
