namespace NetExamCDB.SharedDTO.Versioning
{
    /// <summary>
    /// One record per applied database version.
    /// </summary>
    public class DbVersionInfo
    {
        public int VersionNumber { get; set; }
    }
}
