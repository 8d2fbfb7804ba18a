/*
 * Provides the shared base for view models: change notification, attribute-driven validation
 * through IDataErrorInfo, fixed application paths, app-settings and registry lookups, and reading
 * and writing XML profile files. The constructor makes sure the Config folder exists and then
 * calls LoadProfiles, which walks it recursively and passes each .prof file to FindProfiles to
 * fill AvailableProfiles. SaveToXML writes one profile per file under the application folder.
 * ConvertLegacyProfiles reads the top-level .prof files in Config, rewrites each one through
 * SaveLegacyProfile into Config\All, and then deletes the top-level originals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using KneeboardBuilder.Annotations;
using KneeboardBuilder.Models;
using KneeboardBuilder.Validation;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

namespace KneeboardBuilder.Viewmodels
{
    public class BaseViewModel : INotifyPropertyChanged, IDataErrorInfo 
    {
        //handle property changed events, to be applied to all child's
        #region INotifyPropertyChanged method
        //property changed function
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        //method used for Idata errorinfo
        public string Error
        {
            // Error holds the messages for the last property passed to Validate, not for the whole
            // object, and it is reset on every Validate call.
            get;
             private set;
        }
        //method to check if a property is valid (property validation), implimented from IDataErrorInfo
        public string this[string columnName]
        {
            // Bindings that use IDataErrorInfo query this indexer once per bound property, so each
            // query re-runs Validate and overwrites Error.
            get { return Validate(columnName); }
        }

       

        //validat proprty based on the iDateErrorInfo, to use this the viewmodel must have an indexer [string columnName]
        protected string Validate(string propertyName)
        {
            //get propertyname fromthe intended property
            PropertyInfo propInfo = GetType().GetProperty(propertyName);
            //if it doesn't exist, throw exception
            if (propInfo == null)
                throw new ArgumentException("propertyName must indicate a valid property on the object");

            //clear the error status
            Error = null;
            //use reflection to get the custom validation attributes
            foreach (ValidPropertyAttribute validationAttribute in propInfo.GetCustomAttributes(typeof(ValidPropertyAttribute), true))
            {
                //call the ValidateProperty method defined in the validation attribute, adding any failures to the error property
                var sError = validationAttribute.ValidateProperty(propInfo.GetValue(this, null));
                // A null result from an attribute means that attribute passed, and nothing is
                // added.
                if (sError != null)
                {
                    //if the error is null, set the error property to the intended error
                    if (Error == null)
                    {
                        Error = sError;
                    }
                    //if error isn't null, it means there has already been errors found, add them to the list
                    else
                    {
                        // Example: two attributes that return "Required" and "Too long" leave
                        // Error as "Required\r\nToo long".
                        Error += string.Format("\r\n{0}", sError);
                    }
                }
            }
            // This is null when the property has no ValidPropertyAttribute or every attribute
            // passed.
            return Error;
        }

        //checks the given properties for errors
        public bool IsValid(string[] validateProperties)
        {
            //use selected properties to validate against the error indexer
            foreach (var sPropName in validateProperties)
            {
                // Stops at the first invalid property, so later properties go unchecked and Error
                // keeps only that property's messages. An empty array returns true, and an unknown
                // name throws through Validate.
                if (Validate(sPropName) != null)
                    return false;
            }
            //no standard errors found, is valid
            return true;
        }

        //file paths, to be used elsewhere in the program
        internal static string assemblyLocation = Path.GetDirectoryName(Application.ResourceAssembly.Location);
        /// <summary>
        /// These static paths are computed once, on first use of the type, and all are relative to
        /// the folder of Application.ResourceAssembly.
        /// </summary>
        internal static string basefilesLocation = Path.Combine(assemblyLocation, "resources", "base.resc");
        internal static string kneeboardfilesLocation = Path.Combine(assemblyLocation, "resources", "kneeboards.resc");
        internal static string currentFilesLocation = Path.Combine(assemblyLocation, "resources", "current.resc");
        internal static string legacyFilesLocation = Path.Combine(assemblyLocation, "resources", "legacy.resc");
        
        internal static string savedObjectPageColorLocation = Path.Combine(assemblyLocation, "Config","objectPagecolors.txt");
        internal static string savedOverlayPageColorLocation = Path.Combine(assemblyLocation, "Config","overlayPagecolors.txt");
        internal static string savedPositionLocation = Path.Combine(assemblyLocation, "Config","kneeboardPosition.txt");
        internal static string _configLocation = Path.Combine(assemblyLocation, "Config");
        /// <summary>
        /// Creating a DirectoryInfo does not create the folder on disk.
        /// </summary>
        internal static DirectoryInfo tempImageFolder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "imagelist"));
        
        //default image path
        internal static string _imagePath = Path.Combine(assemblyLocation, "Images", "Cockpits");
        /// <summary>
        /// The key is opened read-only when the type is initialized. Its subkeys are the uninstall
        /// entries that carry DisplayName and InstallLocation, which makes it a fit parentKey for
        /// FindByDisplayName.
        /// </summary>
        internal static RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
        //properties
        private BindingList<ProfileModel> _availableProfiles;
        /// <summary>
        /// These static members are shared by every view model instance, unlike the instance
        /// properties below.
        /// </summary>
        public static Dictionary<string, string> PathDict { get; set; }
        public static string _staticDCSpath { get; set; }
        public static string _staticSavedGamesPath { get; set; }
        
        public BindingList<ProfileModel> AvailableProfiles
        {
            get { return _availableProfiles; }
            // Only replacing the list raises this notification. Adding or removing items is
            // reported by BindingList's own ListChanged.
            set { _availableProfiles = value; OnPropertyChanged("AvailableProfiles"); }
        }
        //static list of profiles
        public static BindingList<ProfileModel> AvailableProfilesStatic;

        //backing fields
        string _dcsPath;
        string _dcsSavedGamesPath;
        string _savedGamesPath;
        string _kneeboardDir;

        //path used to detect dcs versions
        public string DCSpath { get { return _dcsPath; } set { _dcsPath = value; OnPropertyChanged("DCSpath"); } }
        //setter for path to saved games directory
        public string DCSSavedGamesPath { get { return _dcsSavedGamesPath; } set { _dcsSavedGamesPath = value; OnPropertyChanged("DCSSavedGamesPath"); } }
        //where are our saved games
        public string SavedGamesPath { get { return _savedGamesPath; } set { _savedGamesPath = value; OnPropertyChanged("SavedGamesPath"); } }
        //where does our kneeboard go
        public string KneeboardDir { get { return _kneeboardDir; } set { _kneeboardDir = value; OnPropertyChanged("KneeboardDir"); } }

        /// <summary>
        /// Every new instance touches the disk and builds its own fresh AvailableProfiles list from
        /// Config.
        /// </summary>
        public BaseViewModel()
        {
            //make sure the config directory exists, then load the profiles
            if (!Directory.Exists(_configLocation)) {
                Directory.CreateDirectory(_configLocation);
            }
            LoadProfiles(_configLocation);

        }

        internal void AddUpdateAppSettings(string key, string value)
        {
            try
            {
                // Opens the executable's own configuration file, not a per-user file.
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                // Saves only changed entries, then refreshes the section so later reads of
                // ConfigurationManager.AppSettings see the new value instead of a cached one.
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                // Only ConfigurationErrorsException is caught here; other exceptions propagate to
                // the caller.
                Console.WriteLine("Error writing app settings");
            }
        }

        internal void RemoveUpdateAppSettings(string key)
        {
            try
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] != null)
                {
                    // A key that is absent is a no-op, but the file is still saved.
                    settings.Remove(key);
                }
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
            catch (ConfigurationErrorsException)
            {
                Console.WriteLine("Error writing app settings");
            }
        }

        internal string FindByDisplayName(RegistryKey parentKey, string name)
        {
            // Subkeys are scanned in order, and the first DisplayName match wins.
            string[] nameList = parentKey.GetSubKeyNames();
            for (int i = 0; i < nameList.Length; i++)
            {
                using RegistryKey regKey = parentKey.OpenSubKey(nameList[i]);
                try
                {
                    // A subkey without DisplayName or InstallLocation throws a
                    // NullReferenceException, which the empty catch swallows so the scan moves on
                    // to the next subkey.
                    if (regKey.GetValue("DisplayName").ToString() == name)
                    {
                        return regKey.GetValue("InstallLocation").ToString();
                    }
                }
                catch
                {
                    //do nothing
                }
            }
            // Returns an empty string rather than null when nothing matches.
            return "";
        }

        public string GetFileVersion(string programPath)
        {
            if (!File.Exists(programPath))
            {
                // If the file is missing, the user sees a message and the method returns null, so
                // callers must handle null.
                MessageBox.Show("DCS World not installed at '" + programPath + "'");
                return null;
            }
            var fileVersion = FileVersionInfo.GetVersionInfo(programPath);
            return fileVersion.FileVersion;
        }

        internal void LoadProfiles(string profilePath)
        {
            // A new list is assigned before scanning, so a reload drops previously loaded profiles
            // and bindings switch to the new list.
            AvailableProfiles = new BindingList<ProfileModel>();
            //now make use of built in xml serializer--but only with a valid directory and files existing
            var directory = new DirectoryInfo(profilePath);
            // The search is recursive and includes aircraft subfolders such as Config\All. The
            // extension check is case-sensitive, so ".PROF" is skipped.
            foreach (var file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                if (Path.GetExtension(file.FullName) == ".prof")
                {
                    FindProfiles(file.FullName);
                }
            }
        }

        internal ObservableCollection<ProfileModel> LoadLegacyProfiles(string profilePath)
        {
            //handle legacy profiles for convert function (simple)
            ObservableCollection<ProfileModel> _availableProfiles = new ObservableCollection<ProfileModel>();
            var directory = new DirectoryInfo(profilePath);
            // Only the top level of the folder is read, unlike LoadProfiles. That is what limits
            // this to legacy files lying directly in Config.
            foreach (var file in directory.EnumerateFiles())
            {
                if (Path.GetExtension(file.FullName) == ".prof")
                {
                    var serializer = new XmlSerializer(typeof(List<ProfileModel>));
                    using (XmlReader reader = XmlReader.Create(file.FullName))
                    {
                        var profile = (serializer.Deserialize(reader) as List<ProfileModel>).Select(d => d);
                        foreach (var p in profile)
                        {
                            _availableProfiles.Add(p);
                        }
                    }
                }
            }
            return _availableProfiles;

        }

        /// <summary>
        /// Does not recurse into subfolders. It returns the number of files deleted, and the match
        /// on the extension is case-sensitive.
        /// </summary>
        private int DeleteAllFilesInDirectory(string _directoryPath, string _extension)
        {
            var directory = new DirectoryInfo(_directoryPath);
            int i=0;
            foreach (var file in directory.EnumerateFiles())
            {
                if (Path.GetExtension(file.FullName) == _extension)
                { 
                    file.Delete();
                    i++;
                }
            }
            return i;
        }
        
        internal void FindProfiles(string ProfileXml)
        {
            var serializer = new XmlSerializer(typeof(List<ProfileModel>));
            using (XmlReader reader = XmlReader.Create(ProfileXml))
            {
                // SaveToXML serializes an ObservableCollection while this reads a List.
                // XmlSerializer gives both the same ArrayOfProfileModel root, so files written
                // there load here.
                var profile = (serializer.Deserialize(reader) as List<ProfileModel>).Select(d => d);
                foreach (var p in profile)
                {
                    // A profile without an aircraft is treated as belonging to "All", the same
                    // folder name that SaveLegacyProfile uses.
                    if (p.AircraftName == null) {
                        p.AircraftName = "All";
                    }
                    AvailableProfiles.Add(p);
                }
            }
        }

        internal bool ProfileExists(string _profileName)
        {
            // Exact, case-sensitive match against the in-memory list only; files on disk that are
            // not loaded are not checked.
            if (AvailableProfiles.FirstOrDefault(i => i.ProfileName == _profileName) != null) {
                return true;
            }
            else {
                return false;  
            }            
        }
        
        private void SaveLegacyProfile(ProfileModel _selectedProfile)
        {
            // The old location is resolved before ProfilePath is overwritten below, so the old
            // file can still be deleted after the new one is written.
            string currentFilePath = Path.Combine(assemblyLocation, _selectedProfile.ProfilePath);
            _selectedProfile.AircraftName = "All";
            // Example: ProfileName "F18" gives Config\All\F18.prof, relative to the application
            // folder.
            _selectedProfile.ProfilePath = Path.Combine("Config", _selectedProfile.AircraftName, _selectedProfile.ProfileName+".prof");
            _selectedProfile.DefaultProfile = false;
            // The save happens before the delete, so an exception while saving leaves the original
            // file in place.
            SaveToXML(_selectedProfile);
            if (File.Exists(currentFilePath))
            {
                File.Delete(currentFilePath);
            }
            
        }

        public void SaveToXML(ProfileModel _selectedProfile)
        {
            //create the profile including the selectedprofile
            var profileListSave = new ObservableCollection<ProfileModel>();
            // A single profile is wrapped in a one-element list so the file matches the list shape
            // FindProfiles reads; each file holds one profile.
            profileListSave.Add(_selectedProfile);
            //save all profiles inside of a list
            var serializer = new XmlSerializer(typeof(ObservableCollection<ProfileModel>));
            //need to use memory stream, so we don't break anything.
            MemoryStream memoryStream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(memoryStream))
            {
                serializer.Serialize(writer, profileListSave);
                writer.Flush();
                writer.Close();
            }
            using (memoryStream)
            {
                //receive the directory we're going to use to save to, defined in the profile
                DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(Path.Combine(assemblyLocation, _selectedProfile.ProfilePath)));
                if (!di.Exists)
                {
                    //create it, since it obviously doesn't exist if this is satisfied
                    di.Create();
                }

                // FileMode.Create overwrites any existing file at this path.
                using (FileStream fs = new FileStream(Path.Combine(assemblyLocation, _selectedProfile.ProfilePath), FileMode.Create, FileAccess.Write))
                {
                    //hardcoded filepath--saves the entire prof file it will be within the Profile file explorer 
                    memoryStream.WriteTo(fs);
                    fs.Dispose();
                }
                memoryStream.Dispose();
            }
        }

        public void ConvertLegacyProfiles()
        {
            ObservableCollection<ProfileModel> _legacyProfile = new ObservableCollection<ProfileModel>();
            _legacyProfile = LoadLegacyProfiles(_configLocation);
            foreach (var profile in _legacyProfile) { 
                SaveLegacyProfile(profile);
            }
            
            _legacyProfile.Clear();

            // After the rewrites into Config\All, every top-level .prof in Config is deleted,
            // including files that yielded no profiles. Subfolders are untouched, and the returned
            // count is ignored.
            DeleteAllFilesInDirectory(_configLocation, ".prof");
        }

        public static bool ShowTaskDialog(string _title, string _messageInstruction, string _messageContent, string _notes)
        {
            // Uses a TaskDialog when the OS supports one and falls back to a MessageBox otherwise.
            if (TaskDialog.OSSupportsTaskDialogs)
            {
                using (var dlg = new TaskDialog())
                {
                    dlg.WindowTitle = _title;
                    dlg.MainInstruction = _messageInstruction;
                    dlg.Content = _messageContent;
                    dlg.ExpandedInformation = _notes;
                    TaskDialogButton tdbYes = new TaskDialogButton(ButtonType.Yes);
                    TaskDialogButton tdbNo = new TaskDialogButton(ButtonType.No);
                    dlg.Buttons.Add(tdbYes);
                    dlg.Buttons.Add(tdbNo);
                    // Only the Yes button returns true; No or closing the dialog returns false.
                    if (dlg.ShowDialog() == tdbYes)
                    {
                        return true;
                    }
                    else return false;
                }
            }
            else
            {
                // The fallback joins instruction and content with a space, drops the notes, and
                // always uses the caption "Update Available" instead of _title.
                if (MessageBox.Show(_messageInstruction +" "+_messageContent, "Update Available", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {   
                    return true;
                }
                else { return false; }
            }
        }
        public static void SetAccessRule(string directory)
        {
            DirectorySecurity sec = Directory.GetAccessControl(directory);
            FileSystemAccessRule accRule = new FileSystemAccessRule(Environment.UserDomainName + "\\" + Environment.UserName, FileSystemRights.FullControl, AccessControlType.Allow);
            sec.AddAccessRule(accRule);
            // Changes to the security object take effect only when they are written back here.
            Directory.SetAccessControl(directory, sec);
        }

    }

}
