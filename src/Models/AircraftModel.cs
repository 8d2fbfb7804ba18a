using System.Collections.Generic;

namespace KneeboardBuilder.Models
{
    /// <summary>
    /// An aircraft the program can build kneeboards for, with its folders, variants and kneeboard
    /// types.
    /// </summary>
    public class AircraftModel
    {
        public string AircraftFullName { get; set; }
        public string AircraftAlternateName { get; set; }
        public string AircraftPath { get; set; }
        public string DefaultKneeboardPath { get; set; }
        public List<string> Variants { get; set; }
        public List<string> KneeboardTypes { get; set; }
    }
}
