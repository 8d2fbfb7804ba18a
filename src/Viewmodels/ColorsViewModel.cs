/*
 * Edits the colours that a kneeboard profile stores for map objects, the route line, the
 * own-position marker and the text. Each colour is held twice in the view model: as four 0–255
 * channel properties, and as an "#AARRGGBB" string that HexConverter builds and HexToColor reads
 * back. Selecting a profile copies its channels into the properties and rebuilds the strings.
 * Saving goes the other way, from the strings into the profile, and writes that profile to its own
 * XML file. The constructor also keeps first-run backups of two page files that Restore can later
 * copy back, and the parse methods can read channel values from those pages' "local name = value"
 * lines.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using KneeboardBuilder.Viewmodels.Common;
using KneeboardBuilder.Models;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Xml;

namespace KneeboardBuilder.Viewmodels
{
    public class ColorsViewModel : BaseViewModel
    {
        /// <summary>
        /// The profile whose colours are shown. The setter reloads every colour from it.
        /// </summary>
        private ProfileModel _selectedProfile;
        /// <summary>
        /// Hex strings, one per colour group. Objects map to the waypoint string, self to position,
        /// font to timestamp, and line to line.
        /// </summary>
        private string _selectedWaypointColor;
        private string _selectedLineColor;
        private string _selectedPositionColor;
        private string _selectedTimeStampColor;

        /// <summary>
        /// Channel values for the objects colour. The other three blocks below hold the line, self
        /// and font colours. No setter checks the 0–255 range, but Color.FromArgb throws
        /// ArgumentException for any value outside it when a hex string is built.
        /// </summary>
        private int _objectsR;
        private int _objectsG;
        private int _objectsB;
        private int _objectsA;

        private int _lineR;
        private int _lineG;
        private int _lineB;
        private int _lineA;

        private int _selfR;
        private int _selfG;
        private int _selfB;
        private int _selfA;

        private int _fontR;
        private int _fontG;
        private int _fontB;
        private int _fontA;

        #region COnstructors and Variables

        /// <summary>
        /// Cancel and Reset are invoked directly by the commands, without a null check, so the
        /// owner must subscribe before those commands run. Save is not raised anywhere in this
        /// class.
        /// </summary>
        public event EventHandler Save;
        public event EventHandler Cancel;
        public event EventHandler Reset;

        /// <summary>
        /// Builds only the commands. No profile, colours or backups are set up, so the reset and
        /// save commands stay disabled until SelectedProfile is assigned.
        /// </summary>
        public ColorsViewModel()
        {
            LoadCommands();
        }

        /// <summary>
        /// Constructor for the viewmodel
        /// </summary>
        public ColorsViewModel(string _dcsPath)
        {
            //Backup the current pages
            PathDict.TryGetValue("backupObjectsPage", out string _backupObjectsPagePath);
            // A key that is missing from PathDict leaves its path null.
            PathDict.TryGetValue("objectsPage", out string _objectsPagePath);
            PathDict.TryGetValue("backupOverlayPage", out string _backupOverlayPagePath);
            PathDict.TryGetValue("overlayPage", out string _overlayPagePath);

            // The backups are taken before anything else, while the pages still hold their current
            // colours. CreateBackup skips a backup that already exists, so the first copy ever
            // made is kept.
            CreateBackup(_objectsPagePath, _backupObjectsPagePath);
            CreateBackup(_overlayPagePath, _backupOverlayPagePath);

            // The path is stored as given. Nothing in this class reads it afterwards.
            _DCSpath = _dcsPath;
            LoadCommands();
            LoadProfiles(_configLocation); //Load the profiles from the config file into the viewmodel
            // With no profiles saved yet this is null, and SetCurrentColors then sets nothing.
            SelectedProfile = AvailableProfiles.FirstOrDefault();
            SetCurrentColors();
        }

        #endregion

        #region Properties

        public string _DCSpath { get; set; }

        /// <summary>
        /// Assigning a profile runs SetCurrentColors at once. Any channel or hex edits not yet
        /// saved are overwritten by the new profile's values, and assigning null leaves the
        /// previous values on screen.
        /// </summary>
        public ProfileModel SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                _selectedProfile = value;
                OnPropertyChanged("SelectedProfile");
                SetCurrentColors();
            }
        }
        /// <summary>
        /// Holds the hex of ARGB (255, 100, 0, 255), which is "#FF6400FF". It has a private setter
        /// and raises no change notification. ParseOverlayPage falls back to it, so it must have
        /// been set before that method runs.
        /// </summary>
        public string DefaultColor{ get; private set; }

        /// <summary>
        /// Setting a hex string does not change the channel properties. SaveProfile reads only
        /// these strings, so they are what gets stored.
        /// </summary>
        public string SelectedWaypointColor
        {
            get { return _selectedWaypointColor; }
            set
            {
                _selectedWaypointColor = value;
                OnPropertyChanged("SelectedWaypointColor");
            }

        }
        public string SelectedLineColor
        {
            get { return _selectedLineColor; }
            set
            {
                _selectedLineColor = value;
                OnPropertyChanged("SelectedLineColor");
            }
        }
        public string SelectedPositionColor
        {
            get { return _selectedPositionColor; }
            set
            {
                _selectedPositionColor = value;
                OnPropertyChanged("SelectedPositionColor");
            }
        }
        public string SelectedTimeStampColor
        {
            get { return _selectedTimeStampColor; }
            set
            {

                _selectedTimeStampColor = value;
                OnPropertyChanged("SelectedTimeStampColor");
            }

        }

        /// <summary>
        /// Channel properties change only through SetCurrentColors, ResetColors or the parse
        /// methods. Editing a hex string does not flow back into them.
        /// </summary>
        public int ObjectsR
        {
            get { return _objectsR; }
            set
            {
                _objectsR = value;
                OnPropertyChanged("ObjectsR");
            }
        }
        public int ObjectsG
        {
            get { return _objectsG; }
            set
            {
                _objectsG = value;
                OnPropertyChanged("ObjectsG");
            }
        }

        public int ObjectsB
        {
            get { return _objectsB; }
            set
            {
                _objectsB = value;
                OnPropertyChanged("ObjectsB");
            }
        }

        public int ObjectsA
        {
            get { return _objectsA; }
            set
            {
                _objectsA = value;
                OnPropertyChanged("ObjectsA");
            }
        }


        public int LineR
        {
            get { return _lineR; }
            set
            {
                _lineR = value;
                OnPropertyChanged("LineR");
            }
        }
        public int LineG
        {
            get { return _lineG; }
            set
            {
                _lineG = value;
                OnPropertyChanged("LineG");
            }
        }

        public int LineB
        {
            get { return _lineB; }
            set
            {
                _lineB = value;
                OnPropertyChanged("LineB");
            }
        }

        public int LineA
        {
            get { return _lineA; }
            set
            {
                _lineA = value;
                OnPropertyChanged("LineA");
            }
        }


        public int SelfR
        {
            get { return _selfR; }
            set
            {
                _selfR = value;
                OnPropertyChanged("SelfR");
            }
        }
        public int SelfG
        {
            get { return _selfG; }
            set
            {
                _selfG = value;
                OnPropertyChanged("SelfG");
            }
        }
        public int SelfB
        {
            get { return _selfB; }
            set
            {
                _selfB = value;
                OnPropertyChanged("SelfB");
            }
        }
        public int SelfA
        {
            get { return _selfA; }
            set
            {
                _selfA = value;
                OnPropertyChanged("SelfA");
            }
        }



        public int FontR
        {
            get { return _fontR; }
            set
            {
                _fontR = value;
                OnPropertyChanged("FontR");
            }
        }
        public int FontG
        {
            get { return _fontG; }
            set
            {
                _fontG = value;
                OnPropertyChanged("FontG");
            }
        }
        public int FontB
        {
            get { return _fontB; }
            set
            {
                _fontB = value;
                OnPropertyChanged("FontB");
            }
        }
        public int FontA
        {
            get { return _fontA; }
            set
            {
                _fontA = value;
                OnPropertyChanged("FontA");
            }
        }

        #endregion

        #region Bussiness Logic

        #region Color Logic

        /// <summary>
        /// The objects page must be parsed first. ParseOverlayPage rebuilds the waypoint, position
        /// and timestamp strings from the channel fields that ParseObjectPage fills in, and on a
        /// malformed overlay page it falls back to the DefaultColor that ParseObjectPage sets.
        /// </summary>
        private void SetCurrentColors(string _objectsPath, string _overlayPath)
        {
            ParseObjectPage(_objectsPath);
            ParseOverlayPage(_overlayPath);
        }
        private void SetCurrentColors()
        {
            // Does nothing without a SelectedProfile. Copies the stored channels into the view
            // fields, then derives the hex strings from those fields.
            if (SelectedProfile == null)
                return;
            // Each group is copied in the order A, R, G, B. Every assignment raises its own change
            // notification.
            LineA = SelectedProfile.LineColorA;
            LineR = SelectedProfile.LineColorR;
            LineG = SelectedProfile.LineColorG;
            LineB = SelectedProfile.LineColorB;

            ObjectsA = SelectedProfile.ObjectColorA;
            ObjectsR = SelectedProfile.ObjectColorR;
            ObjectsG = SelectedProfile.ObjectColorG;
            ObjectsB = SelectedProfile.ObjectColorB;

            FontA = SelectedProfile.FontColorA;
            FontR = SelectedProfile.FontColorR;
            FontG = SelectedProfile.FontColorG;
            FontB = SelectedProfile.FontColorB;

            SelfA = SelectedProfile.SelfColorA;
            SelfR = SelectedProfile.SelfColorR;
            SelfG = SelectedProfile.SelfColorG;
            SelfB = SelectedProfile.SelfColorB;

            // The hex strings are built only after all sixteen channels are set. For example,
            // A=255, R=100, G=0, B=255 gives "#FF6400FF".
            SelectedWaypointColor = HexConverter(Color.FromArgb(ObjectsA,ObjectsR,ObjectsG,ObjectsB));
            SelectedPositionColor = HexConverter(Color.FromArgb(SelfA,SelfR,SelfG,SelfB));
            SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA,FontR,FontG,FontB));
            SelectedLineColor = HexConverter(Color.FromArgb(LineA,LineR,LineG,LineB));
            // DefaultColor has no notification, so it is recomputed here on every profile change.
            DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
        }
        /// <summary>
        /// The save command allows this only when SelectedProfile is not null. HexToColor throws
        /// FormatException on a non-hex digit, and in that case nothing is written to disk.
        /// </summary>
        private void SaveProfile()
        {
                    // The Selected*Color hex strings are the source for saving; the R/G/B/A fields
                    // are not read here. A six- or three-digit string is stored opaque.
                    Color initialMapColor = HexToColor(SelectedWaypointColor);
                    // An 8-digit string keeps its own alpha. For example, "#80FF0000" stores
                    // A=128, R=255, G=0, B=0.
                    SelectedProfile.ObjectColorA = initialMapColor.A;
                    SelectedProfile.ObjectColorB = initialMapColor.B;
                    SelectedProfile.ObjectColorG = initialMapColor.G;
                    SelectedProfile.ObjectColorR = initialMapColor.R;

                    Color selfIndicatorColor = HexToColor(SelectedPositionColor);
                    SelectedProfile.SelfColorA = selfIndicatorColor.A;
                    SelectedProfile.SelfColorB = selfIndicatorColor.B;
                    SelectedProfile.SelfColorG = selfIndicatorColor.G;
                    SelectedProfile.SelfColorR = selfIndicatorColor.R;

                    Color timestampColor = HexToColor(SelectedTimeStampColor);
                    SelectedProfile.FontColorA = timestampColor.A;
                    SelectedProfile.FontColorB = timestampColor.B;
                    SelectedProfile.FontColorG = timestampColor.G;
                    SelectedProfile.FontColorR = timestampColor.R;

                    Color lineColor = HexToColor(SelectedLineColor);
                    SelectedProfile.LineColorA = lineColor.A;
                    SelectedProfile.LineColorB = lineColor.B;
                    SelectedProfile.LineColorG = lineColor.G;
                    SelectedProfile.LineColorR = lineColor.R;

                    // Only the selected profile is written, and only to its own ProfilePath.
                    SaveToXML(SelectedProfile);
        }

        /// <summary>
        /// Wraps the single profile in a one-item ObservableCollection, so the file has the same
        /// collection shape the serializer produces for a profile list.
        /// </summary>
        private void SaveToXML(ProfileModel _selectedProfile)
        {
            ObservableCollection<ProfileModel> _profileList = new ObservableCollection<ProfileModel>();
            _profileList.Add(_selectedProfile);

            XmlSerializer x = new XmlSerializer(_profileList.GetType());

            // The XML is serialized into memory first. The target file is opened only after
            // serialization has finished, so an exception from Serialize leaves the existing file
            // untouched.
            using (MemoryStream memoryStream = new MemoryStream()) //Create the XML file
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream))
                {
                    x.Serialize(xmlWriter, _profileList);

                    // Flushing before the writer closes puts every byte into the memory stream
                    // before WriteTo copies it.
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }

                using (memoryStream)
                {
                    // FileMode.Create replaces any existing file at ProfilePath, or creates a new
                    // one.
                    using (FileStream fs = new FileStream(_selectedProfile.ProfilePath, FileMode.Create, FileAccess.Write))
                    {
                        memoryStream.WriteTo(fs);
                        fs.Dispose();
                    }

                    memoryStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Resets one colour group to ARGB (255, 100, 0, 255), which is "#FF6400FF". The chained
        /// assignments write the same value to the profile and to the view property. Only the four
        /// strings used by the commands ("Circle", "Line", "Position", "Font") match a case, and
        /// any other string changes nothing. The change stays in memory until SaveProfile writes
        /// the profile.
        /// </summary>
        private void ResetColors(string _type)
        {
            switch (_type)
            {
                case "Circle":
                    // "Circle" resets the objects channels, and that hex string is the waypoint
                    // colour.
                    ObjectsA = SelectedProfile.ObjectColorA = 255;
                    ObjectsR = SelectedProfile.ObjectColorR = 100;
                    ObjectsG = SelectedProfile.ObjectColorG = 0;
                    ObjectsB = SelectedProfile.ObjectColorB = 255;
                    SelectedWaypointColor = HexConverter(Color.FromArgb(ObjectsA, ObjectsR, ObjectsG, ObjectsB));
                    break;
                case "Line":
                    LineA = SelectedProfile.LineColorA = 255;
                    LineR = SelectedProfile.LineColorR = 100;
                    LineG = SelectedProfile.LineColorG = 0;
                    LineB = SelectedProfile.LineColorB = 255;
                    SelectedLineColor = HexConverter(Color.FromArgb(LineA, LineR, LineG, LineB));
                    break;
                case "Position":
                    SelfA = SelectedProfile.SelfColorA = 255;
                    SelfR = SelectedProfile.SelfColorR = 100;
                    SelfG = SelectedProfile.SelfColorG = 0;
                    SelfB = SelectedProfile.SelfColorB = 255;
                    SelectedPositionColor = HexConverter(Color.FromArgb(SelfA, SelfR, SelfG, SelfB));
                    break;
                case "Font":
                    FontA = SelectedProfile.FontColorA = 255;
                    FontR = SelectedProfile.FontColorR = 100;
                    FontG = SelectedProfile.FontColorG = 0;
                    FontB = SelectedProfile.FontColorB = 255;
                    SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA, FontR, FontG, FontB));
                    break;
            }
        }

        /// <summary>
        /// Reads the objects, self and font channels from a page made of "local name = value,"
        /// lines. The first line must contain "local objectsR", or all parsing is skipped.
        /// </summary>
        private void ParseObjectPage(string _objectsPath)
        {
            #region Old Code - Modify it's colour
            if (File.Exists(_objectsPath))
            {

                StreamReader file = new StreamReader(_objectsPath);
                // The objectsR line is read separately because the structure check uses it. The
                // loop below starts from the second line.
                string line = file.ReadLine();

                //Look for "local objectsR = ..." and read it's color value
                if (!line.Contains("local objectsR"))
                {
                    // On a page with the wrong structure, three hex strings and DefaultColor are
                    // set to "#FF6400FF". The channel properties keep their earlier values.
                    SelectedWaypointColor =
                    SelectedPositionColor =
                    SelectedTimeStampColor = DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
                    return; //Assume the file has the wrong structure. Default the color
                }
                // Only the text between the first and second '=' is used, with commas removed. For
                // example, "local objectsR = 100," gives " 100," and then 100. Non-numeric text
                // makes int.Parse throw FormatException.
                string[] splitter = line.Split('=');
                if (splitter.Length > 1)
                {
                    string newText = splitter[1].Replace(",", "").Trim();
                    ObjectsR = int.Parse(newText);
                }

                //Look for each desired local objects variable
                //And read it's color value
                while ((line = file.ReadLine()) != null)
                {
                    // Each line is matched by substring, and only the first name it contains is
                    // read. Lines matching no name are ignored, and a name that never appears
                    // keeps its earlier value.
                    if (line.Contains("local objectsG"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            ObjectsG = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local objectsB"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            ObjectsB = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local objectsA"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            ObjectsA = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local selfR"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            SelfR = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local selfG"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            SelfG = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local selfB"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            SelfB = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local selfA"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            SelfA = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local fontR"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            FontR = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local fontG"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            FontG = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local fontB"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            FontB = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local fontA"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            FontA = int.Parse(newText);
                        }
                        else { }
                    }
                    else { }
                }

                file.Close();

                // The line colour belongs to the overlay page, so its hex string is not touched
                // here.
                SelectedWaypointColor = HexConverter(Color.FromArgb(ObjectsA, ObjectsR, ObjectsG, ObjectsB));
                SelectedPositionColor = HexConverter(Color.FromArgb(SelfA, SelfR, SelfG, SelfB));
                SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA, FontR, FontG, FontB));

                DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
            }
        }
            #endregion

        /// <summary>
        /// Reads the line channels from the overlay page in the same "local name = value," format.
        /// The first line must contain "local lineR".
        /// </summary>
        private void ParseOverlayPage(string _overlayPath)
        {
            #region Old Code - Modify it's colour
            if (File.Exists(_overlayPath))
            {

                StreamReader file = new StreamReader(_overlayPath);
                string line = file.ReadLine();

                //Find the colors and read them
                if (!line.Contains("local lineR"))
                {
                    // This takes whatever DefaultColor already holds. It is empty until
                    // SetCurrentColors or ParseObjectPage has run.
                    SelectedLineColor = DefaultColor;
                    return; //Assume the file has the wrong structure. Default the color
                }
                string[] splitter = line.Split('=');
                if (splitter.Length > 1)
                {
                    // The same splitting as in ParseObjectPage applies. For example, "local lineR
                    // = 100," gives 100.
                    string newText = splitter[1].Replace(",", "").Trim();
                    LineR = int.Parse(newText);
                }
                while ((line = file.ReadLine()) != null)
                {
                    if (line.Contains("local lineG"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            LineG = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local lineB"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            LineB = int.Parse(newText);
                        }
                        else { }
                    }
                    else if (line.Contains("local lineA"))
                    {
                        string[] splitter2 = line.Split('=');
                        if (splitter2.Length > 1)
                        {
                            string newText = splitter2[1].Replace(",", "").Trim();
                            LineA = int.Parse(newText);
                        }
                        else { }
                    }
                    else { }
                }

                file.Close();
                // All four hex strings are rebuilt here. The objects, self and font ones come from
                // the channel values that ParseObjectPage left in the fields.
                SelectedWaypointColor = HexConverter(Color.FromArgb(ObjectsA, ObjectsR, ObjectsG, ObjectsB));
                SelectedLineColor = HexConverter(Color.FromArgb(LineA, LineR, LineG, LineB));
                SelectedPositionColor = HexConverter(Color.FromArgb(SelfA, SelfR, SelfG, SelfB));
                SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA, FontR, FontG, FontB));
                DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
            }
        }

            #endregion

        /// <summary>
        /// Copies each backup back over its page. A pair whose backup file does not exist is left
        /// as it is.
        /// </summary>
        private void ResetDefault(string _objectsPagePath, string _backupObjectsPagePath, string _overlayPath, string _backupOverlayPath)
        {
            Restore(_objectsPagePath, _backupObjectsPagePath);
            Restore(_overlayPath, _backupOverlayPath);
        }

        /// <summary>
        /// Produces "#" followed by two uppercase hex digits each for A, R, G and B. For example,
        /// (255, 100, 0, 255) gives "#FF6400FF".
        /// </summary>
        private static string HexConverter(Color c)
        {
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
        /// <summary>
        /// Every '#' is removed first, so "#FF6400FF" and "FF6400FF" parse the same way. Eight
        /// digits are read as AARRGGBB, so "FF6400FF" gives A=255, R=100, G=0, B=255, the inverse
        /// of HexConverter. Any length other than 8, 6 or 3 leaves all four values at 0, which is
        /// fully transparent black.
        /// </summary>
        public static Color HexToColor(string hexColor)
        {
            if (hexColor.IndexOf('#') != -1)
                hexColor = hexColor.Replace("#", "");

            int red = 0, green = 0, blue = 0, alpha = 0;
            if (hexColor.Length == 8)
            {
                alpha = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                red = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                green = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                blue = int.Parse(hexColor.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            // Six digits are RRGGBB and three digits are RGB with each digit doubled ("F0A" gives
            // R=255, G=0, B=170). Both are opaque (alpha 255). A non-hex digit makes int.Parse
            // throw FormatException.
            if (hexColor.Length == 6)
            {
                alpha = 255;
                red = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                green = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                blue = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else if (hexColor.Length == 3)
            {
                alpha = 255;
                red = int.Parse(hexColor[0].ToString() + hexColor[0].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                green = int.Parse(hexColor[1].ToString() + hexColor[1].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
                blue = int.Parse(hexColor[2].ToString() + hexColor[2].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            return Color.FromArgb(alpha, red, green, blue);
        }

        /// <summary>
        /// A backup that already exists is never overwritten, so the copy from the first run
        /// survives later edits to the page. File.Copy throws if origPath does not exist.
        /// </summary>
        private void CreateBackup(string origPath, string backupPath)
        {
            if (!File.Exists(backupPath))
                File.Copy(origPath, backupPath); //Create a backup
        }
        /// <summary>
        /// The page is deleted first because File.Copy without overwrite throws when the
        /// destination exists.
        /// </summary>
        private void Restore(string origPath, string backupPath)
        {
            if (File.Exists(backupPath))
            {
                if (File.Exists(origPath))
                    File.Delete(origPath);

                File.Copy(backupPath, origPath); //Restore from copy
            }
        }
        #endregion
        #endregion

        #region Commands

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public DelegateCommand ResetLineCommand { get; private set; }
        public DelegateCommand ResetCircleCommand { get; private set; }
        public DelegateCommand ResetPositionCommand { get; private set; }
        public DelegateCommand ResetFontCommand { get; private set; }
        public DelegateCommand ResetDefaultCommand { get; private set; }

        /// <summary>
        /// Every command is created here, and both constructors call it first, so the command
        /// properties are never null after construction.
        /// </summary>
        private void LoadCommands()
        {
            this.SaveCommand = new DelegateCommand(
            () =>
                {
                    SaveProfile();
                },
            () =>
                {
                    // Saving and the per-group resets write into SelectedProfile, so they are
                    // enabled only while a profile is selected.
                    return SelectedProfile != null;
                }
            );

            this.CancelCommand = new DelegateCommand(
            () =>
                {
                    Cancel(this, new EventArgs());
                },
            () =>
                {
                    return true;
                }
            );

            this.ResetLineCommand = new DelegateCommand(
            () =>
                {
                    ResetColors("Line");
                },
            () =>
                {
                    return SelectedProfile != null;
                }
            );

            this.ResetCircleCommand = new DelegateCommand(
            () =>
            {
                ResetColors("Circle");
            },
            () =>
            {
                return SelectedProfile != null;
            }
            );

            this.ResetPositionCommand = new DelegateCommand(
            () =>
                {
                    ResetColors("Position");
                },
            () =>
                {
                    return SelectedProfile != null;
                }
            );

            this.ResetFontCommand = new DelegateCommand(
            () =>
                {
                    ResetColors("Font");
                },
            () =>
                {
                    return SelectedProfile != null;
                }
            );

            // Always enabled. It only asks for confirmation, and the restore itself is left to
            // whoever handles the Reset event.
            this.ResetDefaultCommand = new DelegateCommand(
            () =>
                {
                    ConfirmReset();
                },
            () =>
                {
                    return true;
                }
            );
        }
        #endregion

        #region Methods
        /// <summary>
        /// Answering Yes raises Reset. No closes the dialog and changes nothing.
        /// </summary>
        private void ConfirmReset()
        {
            MessageBoxResult result = MessageBox.Show("Do you wish to restore the Default Kneeboard Color Scheme?", "Confirm Reset to Default Colors", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                Reset(this, new EventArgs());
            }
        }
        #endregion
    }
}
