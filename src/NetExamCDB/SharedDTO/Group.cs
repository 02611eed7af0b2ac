using System;
using System.Collections.Generic;

namespace NetExamCDB.SharedDTO
{
    /// <summary>
    /// A group of groups; both lists hold StableIds.
    /// </summary>
    public class Group : VersioningElementBase
    {
        public string Name { get; set; }
        public List<Guid> ChildGroups { get; set; } = new List<Guid>();
        public List<Guid> ChildLeafGroups { get; set; } = new List<Guid>();
    }
}
