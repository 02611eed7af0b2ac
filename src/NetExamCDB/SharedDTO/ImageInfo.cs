namespace NetExamCDB.SharedDTO
{
    /// <summary>
    /// File names of one image's three sizes in FileStorage.
    /// </summary>
    public class ImageInfo : VersioningElementBase
    {
        public string LargeName { get; set; }
        public string PreviewName { get; set; }
        public string SmallName { get; set; }
    }
}
