namespace KneeboardBuilder.Models
{
    /// <summary>
    /// A group of kneeboard pages: its name and its folder.
    /// </summary>
    public class GroupModel
    {
        public string GroupName { get; set; }
        public string GroupPath { get; set; }
    }
}
