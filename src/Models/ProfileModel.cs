namespace KneeboardBuilder.Models
{
    /// <summary>
    /// One saved kneeboard profile: size, position, offsets and colours for an aircraft ("All" or
    /// an AircraftFullName). Written to and read from the .prof files with XmlSerializer.
    /// </summary>
    public class ProfileModel
    {
        public string ProfileName { get; set; }
        //relative to the program folder: Config\<aircraft>\<name>.prof
        public string ProfilePath { get; set; }
        public string AircraftName { get; set; }
        public string ImagePath { get; set; }
        public bool DefaultProfile { get; set; }

        public int KneeX { get; set; }
        public int KneeY { get; set; }
        public int KneePosX { get; set; }
        public int KneePosY { get; set; }
        public int DcsXoffset { get; set; }
        public int DcsYoffset { get; set; }

        public int LineColorA { get; set; }
        public int LineColorR { get; set; }
        public int LineColorG { get; set; }
        public int LineColorB { get; set; }
        public int ObjectColorA { get; set; }
        public int ObjectColorR { get; set; }
        public int ObjectColorG { get; set; }
        public int ObjectColorB { get; set; }
        public int SelfColorA { get; set; }
        public int SelfColorR { get; set; }
        public int SelfColorG { get; set; }
        public int SelfColorB { get; set; }
        public int FontColorA { get; set; }
        public int FontColorR { get; set; }
        public int FontColorG { get; set; }
        public int FontColorB { get; set; }
    }
}
