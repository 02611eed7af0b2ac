using System;

namespace NetExamCDB.SharedDTO
{
    /// <summary>
    /// A stored revision: Id is the revision's own id (stored as _id), StableId is the same
    /// across revisions, and ReplacedById is set on an old revision to the Id of its successor.
    /// </summary>
    public class VersioningElementBase
    {
        public Guid Id { get; set; }
        public Guid StableId { get; set; }
        public Guid? ReplacedById { get; set; }
    }
}
