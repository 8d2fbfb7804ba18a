namespace KneeboardBuilder.Models
{
    /// <summary>
    /// Where the program looks for updates; written with XmlSerializer.
    /// </summary>
    public class UpdateSettingsModel
    {
        public string UpdateUrl { get; set; }
        public string LiteUpdateUrl { get; set; }
        public string VersionUrl { get; set; }
        public string ChangelogUrl { get; set; }
    }
}
