/*
 * Part of the main view model that builds the window's commands and runs the housekeeping and
 * settings work around them. LoadCommands gives each DelegateCommand two lambdas: an action to
 * run, and a can-execute check that reads the current selections, list counts, or whether a file
 * or folder exists. Long jobs (converting files, building a custom kneeboard, inserting into
 * missions) go through worker dialogs whose title and options are set just before ShowDialog.
 * Dialog commands create a fresh child view model, subscribe its Save, Cancel or Reset events to
 * handlers here, and then show the window modally. Other helpers delete leftover files from the
 * install and DCS folders, and read and write the update-source settings as XML.
 */
using Ookii.Dialogs.Wpf;
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using KneeboardBuilder.Models;
using KneeboardBuilder.Viewmodels.Common;
using KneeboardBuilder.Views;
using Application = System.Windows.Application;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;

namespace KneeboardBuilder.Viewmodels
{
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Puts the application's icon in the system tray, and shows a custom balloon first when
        /// the Notifications preference is on.
        /// </summary>
        private void ShowTaskbarNotification()
        {
            // Both branches make the tray icon visible. The balloon is shown only when
            // notifications are enabled.
            if (Notifications)
            {
                // If the balloon's resources cannot be resolved, the exception is swallowed and
                // the visibility assignment after ShowCustomBalloon in this branch does not run.
                try
                {
                    var balloon = new FancyBalloon
                    {
                        BalloonText = "Kneeboard Builder"
                    };
                    // The balloon slides in and closes itself after a timeout of 6000
                    // milliseconds.
                    MyNotifyIcon.ShowCustomBalloon(
                        balloon, PopupAnimation.Slide, 6000);
                    MyNotifyIcon.Visibility = Visibility.Visible;
                }
                catch (System.Windows.ResourceReferenceKeyNotFoundException)
                {
                }
            }
            else
            {
                MyNotifyIcon.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Deletes stale files and folders left in the application folder, the DCS install and
        /// Saved Games. Every step first checks that its target exists, so a target that is missing
        /// is simply skipped.
        /// </summary>
        private void RemoveOldFiles()
        {
            DirectoryInfo fileLocation = new DirectoryInfo(assemblyLocation);
            if (fileLocation.Exists)
            {

                // EnumerateFiles with no pattern lists only the top level of the application
                // folder, so subfolders are not searched for these names.
                foreach (FileInfo file in fileLocation.EnumerateFiles())
                {
                    // Names must match exactly, including case, because this is a string switch.
                    switch (file.Name)
                    {
                        case "readme.txt":
                            file.Delete();
                            break;
                        case "Ghostscript.NET.xml":
                            file.Delete();
                            break;
                        case "Hardcodet.Wpf.TaskbarNotification.pdb":
                            file.Delete();
                            break;
                        case "Hardcodet.Wpf.TaskbarNotification.xml":
                            file.Delete();
                            break;
                        case "KneeboardBuilder.pdb":
                            // Only this one deletion is guarded. A failure here is ignored and the
                            // loop moves on, while failures on the other names propagate out of
                            // RemoveOldFiles.
                            try
                            {
                                file.Delete();
                            }
                            catch (Exception) { }
                            break;
                        case "NReco.PdfGenerator.xml":
                            file.Delete();
                            break;
                        case "Updater.pdb":
                            file.Delete();
                            break;
                        default:
                            // `continue` moves on to the next file. Here it behaves the same as
                            // break, since nothing follows the switch inside the loop.
                            continue;
                    }
                }


            }

            //remove legacy kneeboard builder config files
            fileLocation = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft"));
            if (fileLocation.Exists)
            {
                // Searches every depth under Mods\aircraft, so a config folder is found whichever
                // aircraft module it sits in.
                foreach (DirectoryInfo directory in fileLocation.EnumerateDirectories("*.*", SearchOption.AllDirectories))
                {
                    if (directory.Name == "Kneeboard Builder Config")
                    {
                        try
                        {
                            // The recursive delete removes the folder along with all of its
                            // contents.
                            directory.Delete(true);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // OK is the only button offered. Confirming the dialog therefore ends
                            // the process with exit code 0, and the remaining cleanup steps never
                            // run.
                            if (MessageBox.Show("Kneeboard Builder is lacking permissions to modify DCS files.  Please try running Kneeboard Builder as an Administrator",
                                    "Invalid Permissions",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error) == MessageBoxResult.OK)
                            {
                                Environment.Exit(0);
                            }
                        }
                    }
                }
            }


            var updaterZip = new FileInfo(Path.Combine(assemblyLocation, "resources", "LatestUpdater.zip"));
            if (updaterZip.Exists)
            {
                updaterZip.Delete();
            }


            var a10Base = new FileInfo(Path.Combine(assemblyLocation, "Images", "a10.png"));
            if (a10Base.Exists)
            {
                a10Base.Delete();
            }

            // A temporary mission file kept under the user's local application data, in Temp\DCS.
            var tempMiz = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "DCS", "tempMission.miz"));
            if (tempMiz.Exists)
            {
                tempMiz.Delete();
            }

            var dataFolder = new DirectoryInfo(Path.Combine(DCSSavedGamesPath, "Data", "KneeboardData"));
            if (dataFolder.Exists)
            {
                // The whole KneeboardData folder under Saved Games\Data is removed, including
                // everything inside it.
                dataFolder.Delete(true);
            }



            // The MiG-21bis backup init script is deleted from the kneeboard device folder of the
            // DCS install.
            var mig21Init = new FileInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "device", "init-original.lua"));
            if (mig21Init.Exists)
            {
                mig21Init.Delete();
            }

            // The path comes from PathDict. If the key is absent, TryGetValue returns false and
            // this step is skipped.
            if (PathDict.TryGetValue("MIG-21bisObjectsPagePath", out string objectsPage))
            {
                var objects = new FileInfo(objectsPage);
                if (objects.Exists)
                {
                    objects.Delete();
                }
            }

            // This lookup uses the lowercased key. It matches only if PathDict stores the key in
            // lowercase or compares keys without regard to case.
            if (PathDict.TryGetValue("MIG-21bisBackupObjectsPagePath".ToLower(), out string objectsBackup))
            {
                var objectsback = new FileInfo(objectsBackup);
                if (objectsback.Exists)
                {
                    objectsback.Delete();
                }
            }



            //remove legacy overlay script
            var eventsLua = new FileInfo(Path.Combine(DCSpath, "Scripts", "net", "events-original.lua"));
            if (eventsLua.Exists)
            {
                eventsLua.Delete();
            }

            //remove backup files
            if (PathDict.TryGetValue("backupViewportHandling", out string viewportBackup))
            {

                if (File.Exists(viewportBackup))
                {
                    File.Delete(viewportBackup);
                }

            }

            if (PathDict.TryGetValue("backupObjectsPage", out string objectsPageBackup))
            {

                if (File.Exists(objectsPageBackup))
                {
                    File.Delete(objectsPageBackup);
                }

            }


            if (PathDict.TryGetValue("backupOverlayPage", out string overlayBackup))
            {

                if (File.Exists(overlayBackup))
                {
                    File.Delete(overlayBackup);
                }

            }


        }

        /// <summary>
        /// Writes one UpdateSettingsModel to updateSettingsPath as XML, wrapped in a single-item
        /// collection.
        /// </summary>
        private void SaveToXML(UpdateSettingsModel _updateSettings)
        {
            // Serialising a collection, not the bare model, gives the same
            // ArrayOfUpdateSettingsModel root element that FindUpdateSettings reads back as a
            // List.
            var _updateSettingsList = new ObservableCollection<UpdateSettingsModel>();
            _updateSettingsList.Add(_updateSettings);
            XmlSerializer ser = new XmlSerializer(typeof(ObservableCollection<UpdateSettingsModel>));
            // Serialising into memory first means the target file is opened only after Serialize
            // has succeeded.
            MemoryStream memoryStream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(memoryStream))
            {
                ser.Serialize(writer, _updateSettingsList);
                writer.Flush();
                writer.Close();
            }

            using (memoryStream)
            {
                // FileMode.Create makes the file if it is missing and truncates it if it exists,
                // so the previous settings are replaced completely.
                using (var file = new FileStream(updateSettingsPath, FileMode.Create, FileAccess.Write))
                {
                    memoryStream.WriteTo(file);
                    file.Dispose();
                }
                memoryStream.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when the file is absent. In that case updateURL, versionURL and
        /// changeLogURL keep whatever values they already had.
        /// </summary>
        internal void LoadUpdateSettings(String _settingsPath)
        {
            var file = new FileInfo(_settingsPath);
            if (file.Exists)
            {
                FindUpdateSettings(file.FullName);
            }
        }

        /// <summary>
        /// Reads the settings list from the XML file and copies the update, version and changelog
        /// URLs from its first entry.
        /// </summary>
        internal void FindUpdateSettings(String _updateSettingsXml)
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<UpdateSettingsModel>));
            using (XmlReader reader = XmlReader.Create(_updateSettingsXml))
            {

                // The file's root must be a list of UpdateSettingsModel, which is the shape
                // SaveToXML writes.
                var foundUpdateSettings = (ser.Deserialize(reader) as List<UpdateSettingsModel>)
                        .Select(d => d).ToList();


                // An empty list leaves the three URL fields unchanged. When there are several
                // entries, only the first is used.
                if (foundUpdateSettings.Count() > 0)
                {
                    var foundSettings = foundUpdateSettings.FirstOrDefault();
                    updateURL = foundSettings.UpdateUrl;
                    versionURL = foundSettings.VersionUrl;
                    changeLogURL = foundSettings.ChangelogUrl;
                }

            }
        }

        /// <summary>
        /// Returns false as soon as any queued file has no aircraft assigned. An empty FileList
        /// returns true, so ConvertCommand also checks the count separately.
        /// </summary>
        private bool ReadyToConvert()
        {
            foreach (var obj in FileList)
            {
                if (obj.Aircraft == null)
                {
                    return false;
                }
            }
            return true;
        }

        #region Commands
        /// <summary>
        /// Set only in LoadCommands through the private setters. Until LoadCommands runs, each of
        /// these is null.
        /// </summary>
        public DelegateCommand ConvertCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand AddFileCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand RemoveCommand { get; private set; }
        public DelegateCommandParameter RemoveFromQueueCommand { get; private set; }
        public DelegateCommand BuildCommand { get; private set; }
        public DelegateCommand RemoveFileCommand { get; private set; }
        public DelegateCommand MoveUpCommand { get; private set; }
        public DelegateCommand MoveDownCommand { get; private set; }
        public DelegateCommand InsertToMizCommand { get; private set; }
        public DelegateCommand NewGroupCommand { get; private set; }
        public DelegateCommand DeleteGroupCommand { get; private set; }
        public DelegateCommand CopyGroupCommand { get; private set; }
        public DelegateCommand ModifyGroupCommand { get; private set; }
        public DelegateCommand ExitCommand { get; private set; }
        public DelegateCommand OpenFolderCommand { get; private set; }
        public DelegateCommand OpenDcsInstallCommand { get; private set; }
        public DelegateCommand OpenDcsSavedCommand { get; private set; }
        public DelegateCommand OpenReadmeCommand { get; private set; }
        public DelegateCommand OpenManualCommand { get; private set; }
        public DelegateCommand OpenTutorialsCommand { get; private set; }
        public DelegateCommand OpenWebsiteCommand { get; private set; }
        public DelegateCommand CheckForUpdateCommand { get; private set; }
        public DelegateCommandParameter OpenAircraftFolderCommand { get; private set; }
        public DelegateCommandParameter OpenAircraftManualCommand { get; private set; }
        public DelegateCommand PreferencesCommand { get; private set; }
        public DelegateCommand PositionCommand { get; private set; }
        public DelegateCommand ColorsCommand { get; private set; }
        public DelegateCommand RestoreCommand { get; private set; }
        #endregion



        /// <summary>
        /// Creates every command. For each, the first lambda is the action and the second is the
        /// can-execute check.
        /// </summary>
        void LoadCommands()
        {
            ConvertCommand = new DelegateCommand(
                    (() =>
                    {
                        // The options are set on every run, before the dialog opens. With the
                        // cancel button hidden, a conversion cannot be stopped from the dialog.
                        ImportWorker.ShowTimeRemaining = true;
                        ImportWorker.ShowCancelButton = false;
                        ImportWorker.WindowTitle = "Converting Files to Images";

                        ImportWorker.ShowDialog();

                    }),
                    (() =>
                    {
                        // Enabled only when files are queued, no import is running, and every
                        // queued file has an aircraft, for example two files with aircraft set and
                        // the worker idle.
                        return FileList.Count > 0 && !ImportWorker.IsBusy && ReadyToConvert();

                    })
             );

            AddFileCommand = new DelegateCommand(
                    (() =>
                    {

                        // The file browser starts in the user's Documents folder
                        // (SpecialFolder.Personal).
                        BrowseForFile(Environment.GetFolderPath(Environment.SpecialFolder.Personal));


                    }),
                    (() =>
                    {

                        return true;
                    })
             );

            CancelCommand = new DelegateCommand(
                    (() =>
                    {
                        // Calls Cancel with this view model as the sender and a new, empty
                        // EventArgs.
                        Cancel(this, new EventArgs());

                    }),
                    (() =>
                    {
                        return true;
                    })
             );

            AddCommand = new DelegateCommand(
                    (() =>
                    {

                        AddGroup();

                    }),
                    (() =>
                    {
                        // Adding needs a group selected in the list of available groups.
                        return SelectedAvailableGroup != null;
                    })
             );

            RemoveCommand = new DelegateCommand(
                    (() =>
                    {

                        RemoveGroup();

                    }),
                    (() =>
                    {
                        // Removing, like moving up and down below, needs a selection in the list
                        // of groups to add.
                        return SelectedGroupToAdd != null;
                    })
             );

            BuildCommand = new DelegateCommand(
                    (() =>
                    {
                        CustomKneeboardWorker.ShowTimeRemaining = true;
                        CustomKneeboardWorker.ShowCancelButton = false;
                        CustomKneeboardWorker.WindowTitle = "Building Custom Kneeboard";

                        CustomKneeboardWorker.ShowDialog();

                    }),
                    (() =>
                    {
                        // Building needs an aircraft to be selected.
                        return SelectedAircraft != null;
                    })
             );

            RemoveFileCommand = new DelegateCommand(
                    (() =>
                    {
                        RemoveFile();
                    }),
                    (() =>
                    {
                        return true;
                    })
             );

            RemoveFromQueueCommand = new DelegateCommandParameter(
                    ((p) =>
                    {
                        // The binding parameter is cast straight to string. Any other type throws
                        // InvalidCastException, and null is passed on unchanged.
                        string input = (string)p;
                        RemoveFile(input);

                    }),
                    (() =>
                    {
                        return true;
                    })
             );


            OpenFolderCommand = new DelegateCommand(
                    (() =>
                    {
                        // Hands the output folder path to Process.Start, which opens it in the
                        // shell. The can-execute check requires the folder to exist.
                        Process.Start(OutputDir);

                    }),
                    (() =>
                    {

                        return Directory.Exists(OutputDir);
                    })
             );

            OpenReadmeCommand = new DelegateCommand(
                    (() =>
                    {

                        // The readme and manual commands open their files the same way, and are
                        // enabled only while the file exists.
                        Process.Start(readme);
                    }),
                    (() =>
                    {

                        return File.Exists(readme);
                    })
             );

            OpenManualCommand = new DelegateCommand(
                    (() =>
                    {

                        Process.Start(manual);
                    }),
                    (() =>
                    {

                        return File.Exists(manual);
                    })
             );

            OpenTutorialsCommand = new DelegateCommand(
                (() =>
                {

                    // Opens the tutorials web page through the shell, which normally uses the
                    // default browser.
                    Process.Start(@"http://www.flight-pages.example/tutorials.html");
                }),
                (() =>
                {

                    return true;
                })
            );

            OpenWebsiteCommand = new DelegateCommand(
                    (() =>
                    {

                        Process.Start(@"http://www.flight-pages.example");
                    }),
                    (() =>
                    {

                        return true;
                    })
             );
            CheckForUpdateCommand = new DelegateCommand(
                    (() =>
                    {
                        CheckForUpdates(true);

                    }),
                    (() =>
                    {

                        return true;
                    })
            );
            OpenDcsSavedCommand = new DelegateCommand(
                    (() =>
                    {

                        // Opens the kneeboard folder under Saved Games. The command is enabled
                        // only while that folder exists.
                        Process.Start(KneeboardDir);
                    }),
                    (() =>
                    {

                        return Directory.Exists(KneeboardDir);
                    })
             );

            OpenAircraftFolderCommand = new DelegateCommandParameter(
                    ((p) =>
                    {
                        // Passes the raw command parameter on. OpenFolder works out which folder
                        // to open from its string form.
                        OpenFolder(p);
                    }),
                    (() =>
                    {
                        return true;
                    })
            );

            OpenAircraftManualCommand = new DelegateCommandParameter(
                    ((p) =>
                    {
                        OpenManualFolder(p);
                    }),
                    (() =>
                    {
                        return true;
                    })
            );

            OpenDcsInstallCommand = new DelegateCommand(
                    (() =>
                    {
                        // Opens the Caucasus terrain's kneeboard folder inside the DCS install.
                        // The can-execute check builds the same path to confirm it exists.
                        Process.Start(Path.Combine(DCSpath, "Mods", "terrains", "CaucasusBase", "Kneeboard"));
                    }),
                    (() =>
                    {

                        return Directory.Exists(Path.Combine(DCSpath, "Mods", "terrains", "CaucasusBase", "Kneeboard"));
                    })
             );

            ExitCommand = new DelegateCommand(
                    (() =>
                    {
                        Application.Current.MainWindow.Close();
                    }),
                    (() =>
                    {

                        return true;
                    })
             );
            PreferencesCommand = new DelegateCommand(
                    (() =>
                    {

                        // A new view model is built every time, seeded with the current values of
                        // all settings. Its Save event is wired to PreferencesViewModelOnSave,
                        // which writes the values back.
                        PreferencesViewModel = new PreferencesViewModel(DCSpath, SavedGamesPath, Dpi, PriorVersion, PriorComponents, AllowUpdate, DCSversion, KeepClear, Mig21KeepClear, UseDefaultKneeboardMig21, Notifications, UltraMfcd, LiteMode, UserMods);
                        PreferencesViewModel.Save += PreferencesViewModelOnSave;
                        var pref = new Preferences(PreferencesViewModel);
                        pref.ShowDialog();


                    }),
                    (() =>
                    {

                        return true;
                    })
             );
            DeleteGroupCommand = new DelegateCommand(
                    (() =>
                    {

                        DeleteGroup();
                    }),
                    (() =>
                    {

                        // Deleting a group, like modifying one below, is enabled by
                        // CheckIsEnabled.
                        return CheckIsEnabled();
                    })
             );
            CopyGroupCommand = new DelegateCommand(
                    (() =>
                    {

                        // The CopyGroupViewModel property is replaced before the dialog opens.
                        // CopyGroupViewModelOnSave reads this instance's name, copy flag and
                        // aircraft when Save is raised.
                        CopyGroupViewModel = new CopyGroupViewModel(SelectedAvailableGroup.GroupName, AvailableAircraft);
                        CopyGroupViewModel.Save += CopyGroupViewModelOnSave;
                        var copy = new CopyGroup(CopyGroupViewModel);
                        copy.ShowDialog();
                    }),
                    (() =>
                    {

                        return SelectedAvailableGroup != null;
                    })
             );
            NewGroupCommand = new DelegateCommand(
                    (() =>
                    {

                        // Uses the same dialog and view model type as copying, but built from the
                        // selected aircraft and wired to NewGroupViewModelOnSave, so saving
                        // creates a new group.
                        CopyGroupViewModel = new CopyGroupViewModel(SelectedAircraft);
                        CopyGroupViewModel.Save += NewGroupViewModelOnSave;
                        var copy = new CopyGroup(CopyGroupViewModel);
                        copy.ShowDialog();
                    }),
                    (() =>
                    {

                        return SelectedAircraft != null;
                    })
             );

            ModifyGroupCommand = new DelegateCommand(
                  (() =>
                  {

                      // Built from the selected available group. Changes are applied by
                      // ModifyGroupViewModelSave when the dialog raises Save.
                      ModifyGroupViewModel = new ModifyGroupViewModel(SelectedAvailableGroup);
                      ModifyGroupViewModel.Save += ModifyGroupViewModelSave;
                      var modify = new ModifyGroup(ModifyGroupViewModel);
                      modify.ShowDialog();

                  }),
                  (() =>
                  {

                      return CheckIsEnabled();
                  })
           );


            MoveUpCommand = new DelegateCommand(
                    (() =>
                    {


                        MoveUp();


                    }),
                    (() =>
                    {

                        return SelectedGroupToAdd != null;
                    })
            );

            MoveDownCommand = new DelegateCommand(
                  (() =>
                  {


                      MoveDown();


                  }),
                  (() =>
                  {

                      return SelectedGroupToAdd != null;
                  })
           );

            InsertToMizCommand = new DelegateCommand(
                    (() =>
                    {

                        // MissionFiles is stored on the view model before the worker runs. A null
                        // result skips the insertion entirely.
                        MissionFiles = SelectMizFiles();
                        if (MissionFiles != null)
                        {
                            InsertKneeboardWorker.ShowTimeRemaining = true;
                            InsertKneeboardWorker.ShowCancelButton = false;
                            InsertKneeboardWorker.WindowTitle = "Modifying Mission(s) Kneeboard";

                            InsertKneeboardWorker.ShowDialog();
                        }

                    }),
                    (() =>
                    {

                        // Enabled only while at least one group is queued to add.
                        return GroupstoAdd.Count > 0;
                    })
             );

            PositionCommand = new DelegateCommand(
                    (() =>
                    {
                        // Cancel and Reset from the position dialog go to handlers in this view
                        // model.
                        PositionViewModel = new PositionViewModel(DCSSavedGamesPath, DCSpath, AvailableAircraft);
                        PositionViewModel.Cancel += PositionViewModelOnCancel;
                        PositionViewModel.Reset += PositionViewModelOnReset;
                        var positionWindow = new Position(PositionViewModel);
                        // The main window is hidden before ShowDialog, because that call blocks
                        // until the position window closes.
                        MainWindowVisible = false;
                        positionWindow.ShowDialog();
                        // Closed by its title bar, the dialog raised no Cancel; bring the main
                        // window back as Cancel does.
                        if (!MainWindowVisible)
                            PositionViewModelOnCancel(this, EventArgs.Empty);


                    }),
                    (() =>
                    {
                        // If the key is missing, viewport stays null and File.Exists returns
                        // false. The command is then disabled, as it is when Saved
                        // Games\Config\options.lua is missing.
                        PathDict.TryGetValue("viewportHandling", out string viewport);
                        return File.Exists(viewport) && File.Exists(Path.Combine(DCSSavedGamesPath, "Config", "options.lua"));
                    })
            );

            RestoreCommand = new DelegateCommand(
                    (() =>
                    {
                        // Only a Yes answer resets the kneeboards. No leaves everything unchanged.
                        if (MessageBox.Show("Do you wish to reset all aircraft kneeboards to their default size and position?  Your custom profiles will not be affected.",
                                        "Reset to Kneeboards to Default",
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            RevertAllKneeboards(DCSpath, DCSSavedGamesPath, AvailableAircraft);
                        }
                    }),
                    (() =>
                    {
                        return true;
                    })
            );

            ColorsCommand = new DelegateCommand(
                    (() =>
                    {
                        // The colours dialog gets the DCS install path, and its Save and Reset
                        // events are handled here.
                        ColorsViewModel = new ColorsViewModel(DCSpath);
                        ColorsViewModel.Save += ColorsViewModelOnSave;
                        ColorsViewModel.Reset += ColorsViewModelOnReset;
                        var colorsWindow = new Colors(ColorsViewModel);
                        colorsWindow.ShowDialog();

                    }),
                    (() =>
                    {
                        // Enabled only when at least one profile is available.
                        return AvailableProfiles.Count > 0;
                    })
            );
        }

        /// <summary>
        /// Opens a kneeboard folder chosen from the parameter's text. A plain name is looked up
        /// among the default terrain kneeboards, and otherwise taken as a folder under
        /// KneeboardDir. Text containing "Default" or "Custom" is split on commas.
        /// </summary>
        private void OpenFolder(object p)
        {
            string groupPath = p.ToString();

            // Contains is a case-sensitive substring test, so any name that includes "Custom" or
            // "Default" anywhere takes the comma-split branches below.
            if (!groupPath.Contains("Custom") && !groupPath.Contains("Default"))
            {
                // An exact-match membership test. For a terrain listed in DefaultKneeboardsArray,
                // the path used is Mods\terrains\<name>\Kneeboard in the DCS install.
                if (DefaultKneeboardsArray.Where(x => x == groupPath).FirstOrDefault() != null)
                {
                    string defaultPath = Path.Combine(DCSpath, "Mods", "terrains", groupPath, "Kneeboard");
                    if (Directory.Exists(defaultPath))
                    {
                        Process.Start(defaultPath);
                    }


                }
                else
                {

                    // A name not in the default list is treated as a folder directly under
                    // KneeboardDir, which is opened only if it exists.
                    string groupName = Path.Combine(KneeboardDir, groupPath);
                    if (Directory.Exists(groupName))
                    {
                        Process.Start(groupName);
                    }
                }
            }
            else if (groupPath.Contains("Default"))
            {

                // Expected shape "Default,<aircraft path>,<cockpit subfolder pattern>". With
                // exactly three parts, <part 1>\Cockpit is searched for part 2 and
                // then "pages" below it. If part 2 is not found, "pages" directly under Cockpit is
                // tried.
                var split = groupPath.Split(',');
                if (split.Length == 3)
                {
                    // Part 1 plus "Cockpit" is searched for part 2. A non-null result leads to a
                    // search for "pages" beneath it.
                    var documentsSubDirectory = GetDefaultAircraftKneeboardPath(Path.Combine(split[1], "Cockpit"), split[2], false);
                    if (documentsSubDirectory != null)
                    {

                        var defaultAircraftKneeboard = GetDefaultAircraftKneeboardPath(documentsSubDirectory, "pages", true);

                        if(Directory.Exists(defaultAircraftKneeboard)){
                            Process.Start(defaultAircraftKneeboard);
                        }
                    }
                    else
                    {
                        documentsSubDirectory = GetDefaultAircraftKneeboardPath(Path.Combine(split[1], "Cockpit"), "pages", false);
                        if (Directory.Exists(documentsSubDirectory))
                        {
                            Process.Start(documentsSubDirectory);
                        }
                    }

                }
                else
                {

                    // A "Default" value that does not have three parts falls back to opening its
                    // second part as a folder under KneeboardDir.
                    string groupName = Path.Combine(KneeboardDir, split[1]);
                    if (Directory.Exists(groupName))
                    {
                        Process.Start(groupName);
                    }
                }
            }
            else
            {
                // "Custom" values name their folder in the second comma part. For example,
                // "Custom,Night Ops" opens KneeboardDir\Night Ops if it exists. With fewer than
                // two parts, nothing happens.
                var split = groupPath.Split(',');
                if (split.Length > 1)
                {
                    string groupName = Path.Combine(KneeboardDir, split[1]);
                    if (Directory.Exists(groupName))
                    {
                        Process.Start(groupName);
                    }
                }

            }
        }

        /// <summary>
        /// Opens the documentation folder of an aircraft module: a folder matching Doc* under
        /// Mods\aircraft\&lt;name&gt;. Any name containing "FC3" uses the Flaming Cliffs module
        /// instead.
        /// </summary>
        private void OpenManualFolder(object p)
        {
            string fcPath = Path.Combine(DCSpath, "Mods", "aircraft", "Flaming Cliffs");
            string[] Variants = GetAircraftVariants(fcPath).ToArray();
            string groupPath = p.ToString();

            if (!groupPath.Contains("FC3"))
            {
                // "L-39" is changed to "L-39C" before the module path is built. Every other name
                // is used unchanged as the folder name.
                if (groupPath == "L-39")
                {
                    groupPath = "L-39C";
                }

                var documentsSubDirectory = GetDefaultAircraftKneeboardPath(Path.Combine(DCSpath, "Mods", "aircraft", groupPath), "Doc*", false);
                if (Directory.Exists(documentsSubDirectory))
                {
                    Process.Start(documentsSubDirectory);
                }

            }
            else
            {
                // All FC3 aircraft share the single documentation folder of the Flaming Cliffs
                // module.
                var documentsSubDirectory = GetDefaultAircraftKneeboardPath(Path.Combine(DCSpath, "Mods", "aircraft", "Flaming Cliffs"), "Doc*", false);

                if (Directory.Exists(documentsSubDirectory))
                {
                    Process.Start(documentsSubDirectory);
                }

            }




        }


        /// <summary>
        /// Saves each preference from the dialog as an app setting string, together with the
        /// detected DCS executable version. It then calls Initilization, reverts all kneeboards
        /// when LiteMode is on, and raises OnProfileChanged, in that order.
        /// </summary>
        private void PreferencesViewModelOnSave(object sender, EventArgs e)
        {

            AddUpdateAppSettings("DpiSetting", PreferencesViewModel.Resolution.ToString());
            AddUpdateAppSettings("DCSpath", PreferencesViewModel.DCSpath);
            AddUpdateAppSettings("SavedGamesPath", PreferencesViewModel.SavedPath);
            AddUpdateAppSettings("PriorVersion", PreferencesViewModel.PriorVersion.ToString());
            AddUpdateAppSettings("PriorComponents", PreferencesViewModel.PriorComponents.ToString());
            AddUpdateAppSettings("AllowUpdate", PreferencesViewModel.AutoUpdates.ToString());
            AddUpdateAppSettings("Notifications", PreferencesViewModel.Notifications.ToString());
            AddUpdateAppSettings("DCSVersion", PreferencesViewModel.DCSversion);
            AddUpdateAppSettings("KeepClear", PreferencesViewModel.KeepClear.ToString());
            AddUpdateAppSettings("Mig21KeepClear", PreferencesViewModel.Mig21KeepClear.ToString());
            AddUpdateAppSettings("Mig21DefaultKneeboard", PreferencesViewModel.UseDefaultKneeboardMig21.ToString());
            AddUpdateAppSettings("LiteMode", PreferencesViewModel.LiteMode.ToString());
            AddUpdateAppSettings("UserMods", PreferencesViewModel.UserMods.ToString());
            // This value comes from _currentDCSinstallVersion, not from the dialog.
            AddUpdateAppSettings("DCSexeVersion", _currentDCSinstallVersion);

            Initilization();

            // LiteMode is read after Initilization has run, so this check sees whatever value that
            // call leaves behind.
            if (LiteMode)
            {
                RevertAllKneeboards(DCSpath, DCSSavedGamesPath, AvailableAircraft);
            }
            OnProfileChanged();

        }

        /// <summary>
        /// Writes the same settings as PreferencesViewModelOnSave, but restarts the application
        /// instead of reinitialising in place.
        /// </summary>
        private void PreferencesViewModelOnFirstSave(object sender, EventArgs e)
        {
            AddUpdateAppSettings("DpiSetting", PreferencesViewModel.Resolution.ToString());
            AddUpdateAppSettings("DCSpath", PreferencesViewModel.DCSpath);
            AddUpdateAppSettings("SavedGamesPath", PreferencesViewModel.SavedPath);
            AddUpdateAppSettings("PriorVersion", PreferencesViewModel.PriorVersion.ToString());
            AddUpdateAppSettings("PriorComponents", PreferencesViewModel.PriorComponents.ToString());
            AddUpdateAppSettings("AllowUpdate", PreferencesViewModel.AutoUpdates.ToString());
            AddUpdateAppSettings("Notifications", PreferencesViewModel.Notifications.ToString());
            AddUpdateAppSettings("DCSVersion", PreferencesViewModel.DCSversion);
            AddUpdateAppSettings("KeepClear", PreferencesViewModel.KeepClear.ToString());
            AddUpdateAppSettings("Mig21KeepClear", PreferencesViewModel.Mig21KeepClear.ToString());
            AddUpdateAppSettings("Mig21DefaultKneeboard", PreferencesViewModel.UseDefaultKneeboardMig21.ToString());
            AddUpdateAppSettings("LiteMode", PreferencesViewModel.LiteMode.ToString());
            AddUpdateAppSettings("UserMods", PreferencesViewModel.UserMods.ToString());
            AddUpdateAppSettings("DCSexeVersion", _currentDCSinstallVersion);
            if (
                          MessageBox.Show("Kneeboard Builder will now restart.",
                              "Restart Program",
                              MessageBoxButton.OK,
                              MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                // The new process is started before this one exits with code 0, so the application
                // comes back up with the saved settings.
                Process.Start(Path.Combine(assemblyLocation, "KneeboardBuilder.exe"));
                Environment.Exit(0);

            }

        }

        /// <summary>
        /// Cancelling this preferences dialog ends the whole process with exit code 0.
        /// </summary>
        private void PreferencesViewModelOnCancel(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Reads from the CopyGroupViewModel property, which holds the view model of the most
        /// recently opened copy or new-group dialog.
        /// </summary>
        private void CopyGroupViewModelOnSave(object sender, EventArgs e)
        {
            CopyGroup(CopyGroupViewModel.NewGroupName, CopyGroupViewModel.isCopyChecked, CopyGroupViewModel.SelectedAircraft);
        }

        /// <summary>
        /// Creates the group from the name and aircraft entered in the dialog opened by
        /// NewGroupCommand.
        /// </summary>
        private void NewGroupViewModelOnSave(object sender, EventArgs e)
        {
            NewGroup(CopyGroupViewModel.NewGroupName, CopyGroupViewModel.SelectedAircraft);
        }

    }

}
