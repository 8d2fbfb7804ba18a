namespace KneeboardBuilder.Models
{
    /// <summary>
    /// An image file shown in a list: its names, its path and the preview to show for it.
    /// </summary>
    public class ImageModel
    {
        public string FullFileName { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string ImagePath { get; set; }
        public bool MarkedForDeletion { get; set; }
    }
}
