/*
 * Builds the tray icon's context menu from the available profiles and applies the profile picked
 * from it. The menu is rebuilt at construction and on the profile-changed events of
 * PositionViewModel and MainViewModel. When MainViewModel signals that loading is ready, the first
 * default profile is applied through SetProfileCommand. Normally the menu is a "Profiles" item
 * with one submenu per aircraft name listing its profiles, then a separator, Open and Exit; lite
 * mode, read from the LiteMode app setting, keeps only Open and Exit. Choosing a profile calls
 * MainViewModel.SetupKneeboard, moves the Default flags in the menu and shows a balloon tip.
 */
using Hardcodet.Wpf.TaskbarNotification;
using KneeboardBuilder.Models;
using KneeboardBuilder.Viewmodels.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace KneeboardBuilder.Viewmodels
{
    public class NotifyIconViewModel : BaseViewModel
    {
        /// <summary>
        /// Fetched from the "NotifyIcon" application resource only when a balloon is shown.
        /// </summary>
        public TaskbarIcon MyNotifyIcon { get; private set; }

        public NotifyIconViewModel()
        {
            // Static events: these subscriptions are not removed here, so the instance stays
            // reachable through them.
            PositionViewModel.OnProfileChanged += OnProfileChanged;
            MainViewModel.OnProfileChanged += OnProfileChanged;
            MainViewModel.OnProfileLoadingReady += OnProfileLoadingReady;
            LoadCommands();
            // Replaced again inside LoadContextMenu; this keeps the property non-null before the
            // first build.
            ContextMenuAircraft = new ObservableCollection<ProfileMenuModel>();
            LiteMode = GetLiteModeSetting();
            LoadContextMenu();
        }
        /// <summary>
        /// A missing or blank value means false. Otherwise bool.Parse accepts "true" or "false" in
        /// any case with surrounding whitespace; a value such as "yes" throws FormatException.
        /// </summary>
        private bool GetLiteModeSetting()
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            if (String.IsNullOrWhiteSpace(appSettings["LiteMode"]))
            {
                return false;
            }
            return bool.Parse(appSettings["LiteMode"]);                
        }

        /// <summary>
        /// Lite mode is read again before rebuilding, because it decides whether the Profiles item
        /// is added.
        /// </summary>
        private void OnProfileChanged()
        {
            LiteMode = GetLiteModeSetting();
            LoadContextMenu();
        }

        /// <summary>
        /// Applies only the first profile flagged as default; with none flagged, nothing happens.
        /// In lite mode the command applies nothing.
        /// </summary>
        private void OnProfileLoadingReady()
        {
            foreach (var profile in AvailableProfiles)
            {
                if (profile.DefaultProfile)
                {
                    SetProfileCommand.Execute(profile);
                    break;
                }
            }
        }
        private string _DCSpath { get; set; }

        /// <summary>
        /// Holds the menu entry matched by the most recent selection.
        /// </summary>
        private ProfileMenuModel CurrentProfile { get; set; }
        public ProfileModel SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                _selectedProfile = value;
                OnPropertyChanged("SelectedProfile");
            }
        }

        /// <summary>
        /// Reassigned for each aircraft while the menu is built, so afterwards it holds the last
        /// aircraft's list.
        /// </summary>
        public ObservableCollection<ProfileMenuModel> SubMenuProfileList
        {
            get { return _subMenuProfileList; }
            set
            {
                _subMenuProfileList = value;
                OnPropertyChanged("SubMenuProfileList");
            }
        }

        public ObservableCollection<ProfileMenuModel> ContextMenuAircraft
        {
            get { return _contextMenuAircraft; }
            set
            {
                _contextMenuAircraft = value;
                OnPropertyChanged("ContextMenuAircraft");
            }
        }
        /// <summary>
        /// Distinct aircraft names in order of first appearance, with "All" moved to the front.
        /// </summary>
        public ObservableCollection<string> MenuAircraft
        {
            get { return _menuAircraft; }
            set
            {
                _menuAircraft = value;
                OnPropertyChanged("MenuAircraft");
            }
        }

        public bool LiteMode
        {
            get
            {
                return _liteMode;
            }
            set
            {
                _liteMode = value;
                OnPropertyChanged("LiteMode");
            }
        }

        private ProfileModel _selectedProfile;
        private ObservableCollection<ProfileMenuModel> _subMenuProfileList;
        private ObservableCollection<ProfileMenuModel> _contextMenuAircraft;
        private ObservableCollection<string> _menuAircraft;
        private bool _liteMode;

        /// <summary>
        /// Reloads profiles from _configLocation and builds new collections each time, so entries
        /// from the previous build are dropped, along with their Default flags.
        /// </summary>
        private void LoadContextMenu()
        {            
            LoadProfiles(_configLocation);

            MenuAircraft = new ObservableCollection<string>();
            ContextMenuAircraft = new ObservableCollection<ProfileMenuModel>();

            //Get List of available aircraft
            foreach (var item in AvailableProfiles)
            {
                // Null entries are skipped. Example: profiles for A-10C, All, F-18C, A-10C give
                // A-10C, All, F-18C, which the block below turns into All, A-10C, F-18C.
                if (item != null)
                {
                    var itemRetrieved = MenuAircraft.FirstOrDefault(i => i == item.AircraftName);
                    if (itemRetrieved == null)
                    {
                        MenuAircraft.Add(item.AircraftName);
                    }
                }
            }
            if (MenuAircraft.Count > 0)
            {
                int index = MenuAircraft.IndexOf("All");
                if (index > -1)
                {
                    MenuAircraft.Move(index, 0);
                }
            }

            //Add each aircraft as a submenu of "Profiles", with submenus of its own per profile for that aircraft         
            var subMenuTempProfile = new ObservableCollection<ProfileMenuModel>();

            foreach (var aircraft in MenuAircraft)
            {
                // A fresh list for each aircraft, filled by exact, case-sensitive name equality.
                SubMenuProfileList = new ObservableCollection<ProfileMenuModel>();
                foreach (var profile in AvailableProfiles)
                {
                    if (aircraft == profile.AircraftName)
                    {
                        ProfileMenuModel temp = new ProfileMenuModel
                        {
                            Name = profile.ProfileName,
                            Command = SetProfileCommand,
                            CommandParameter = profile,
                            Default = profile.DefaultProfile,
                            SubMenus = null
                        };
                        SubMenuProfileList.Add(temp);
                    }
                }
                // The aircraft node carries no command; it only opens its submenu.
                ProfileMenuModel profileSubMenuTemp = new ProfileMenuModel
                {
                    Name = aircraft,
                    Command = null,
                    CommandParameter = null,
                    Default = false,
                    SubMenus = SubMenuProfileList
                };
                subMenuTempProfile.Add(profileSubMenuTemp);
            }

            // In lite mode the aircraft submenus are still built, but nothing links them into the
            // menu.
            if(!LiteMode)
            {
                ProfileMenuModel profile = new ProfileMenuModel
                {
                    Name = "Profiles",
                    Command = null,
                    CommandParameter = null,
                    Default = false,
                    SubMenus = subMenuTempProfile
                };
                ContextMenuAircraft.Add(profile);
                //Add a separator
                ContextMenuAircraft.Add(null);
            }
            //Add static commands for the main window to the context menu
            ProfileMenuModel openMenuItem = new ProfileMenuModel
            {
                Name = "Open",
                Command = OpenCommand,
                CommandParameter = null,
                Default = false
            };
            // Open and Exit are always appended, whatever the mode.
            ContextMenuAircraft.Add(openMenuItem);
            ProfileMenuModel exitMenuItem = new ProfileMenuModel
            {
                Name = "Exit",
                Command = CloseCommand,
                CommandParameter = null,
                Default = false
            };
            ContextMenuAircraft.Add(exitMenuItem);
        }

        public DelegateCommandParameter SetProfileCommand { get; private set; }
        public DelegateCommandParameter RefreshProfiles { get; private set; }
        /// <summary>
        /// Static, so every new instance overwrites the commands built by the previous one.
        /// </summary>
        public static DelegateCommandParameter icCompliantCommand { get; private set; }
        public static DelegateCommandParameter OpenCommand { get; private set; }
        public DelegateCommandParameter CloseCommand { get; private set; }

        private void LoadCommands()
        {
            SetProfileCommand = new DelegateCommandParameter((p) =>
            {
                // The parameter must be a ProfileModel, or the cast throws InvalidCastException.
                ProfileModel temp = (ProfileModel)p;
                // Lite mode has no Profiles item, so the lookup below is skipped. No profile is
                // applied, so no balloon is shown either.
                if (!LiteMode)
                {
                    SetProfile((ProfileModel)p);
                    //Removes the current default flag and sets the new default flag in ContextMenu after a selection is made
                    foreach (var aircraft in ContextMenuAircraft.FirstOrDefault(i => i.Name == "Profiles").SubMenus)
                    {
                        // Entries are matched by profile name only, across every aircraft node.
                        // Example: choosing "Night" for F-18C sets F-18C's "Night" as Default and
                        // clears the others under F-18C; other aircraft keep their flags unless
                        // they also hold a "Night" entry.
                        if (aircraft != null && aircraft.SubMenus != null)
                        {
                            if (aircraft.SubMenus.FirstOrDefault(i => i.Name == temp.ProfileName) != null)
                            {
                                ProfileMenuModel selectedSubmenu = aircraft.SubMenus.FirstOrDefault(i => i.Name == temp.ProfileName);
                                // A profile under "All" becomes the single default: flags are set
                                // within All, then every entry under every other aircraft is
                                // cleared.
                                if (aircraft.Name == "All")
                                {
                                    foreach (var a in aircraft.SubMenus)
                                    {
                                        if (a != null)
                                        {
                                            if (a.Name == selectedSubmenu.Name)
                                            {
                                                a.Default = true;
                                            }
                                            else
                                            {
                                                a.Default = false;
                                            }
                                        }
                                    }
                                    foreach(var aircraft2 in ContextMenuAircraft.FirstOrDefault(i => i.Name == "Profiles").SubMenus)
                                    {
                                        if (aircraft2.Name != "All" && aircraft2.SubMenus != null)
                                        {
                                            foreach (var b in aircraft2.SubMenus)
                                            {
                                                if (b != null)
                                                {
                                                    b.Default = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var a in aircraft.SubMenus)
                                    {
                                        if (a != null)
                                        {
                                            if (a.Name == selectedSubmenu.Name)
                                            {
                                                a.Default = true;
                                            }
                                            else
                                            {
                                                a.Default = false;
                                            }
                                        }
                                    }
                                }
                                // With several nodes matching, the last match is kept.
                                CurrentProfile = selectedSubmenu;
                            }
                            
                        } 
                    }
                }
                // Lite mode shows no balloon.
                if (LiteMode)
                    return;
                string BalloonTipTitle = temp.ProfileName + " Profile";
                string BalloonTipText = "Set for " + temp.AircraftName;
                // Later checks override the text; for MiG-21bis a fixed notice replaces it.
                if (temp.AircraftName == "All")
                {
                    BalloonTipText = "Set for all aircraft";
                }
                if (temp.AircraftName == "MiG-21bis")
                {
                    BalloonTipText = temp.AircraftName + " Custom Kneeboard settings are disabled in this build due to instability. My apologies for the inconvenience.";
                }
                // The resource is looked up on every selection; FindResource throws if the
                // "NotifyIcon" key is absent.
                MyNotifyIcon = (TaskbarIcon)Application.Current.FindResource("NotifyIcon");
                MyNotifyIcon.ShowBalloonTip(BalloonTipTitle, BalloonTipText, MyNotifyIcon.Icon, true);
            }, () => { return true; });
            // Rebuilds the whole menu, including reloading profiles, on request.
            RefreshProfiles = new DelegateCommandParameter((p) =>
            {
                LoadContextMenu();
            }, () => { return true; });
            icCompliantCommand = new DelegateCommandParameter((p) =>
            {
                SetIcCompliant();
            }, () => { return true; });

            // Available only while MainViewModel reports the main window minimized; it shows the
            // window and restores it to normal size.
            OpenCommand = new DelegateCommandParameter((p) =>
            {
                Application.Current.MainWindow.Show();
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }, () => { return MainViewModel.MainViewMinimized; });
            CloseCommand = new DelegateCommandParameter((p) =>
            {
                Application.Current.Shutdown();
            }, () => { return true; });
        }

        /// <summary>
        /// A null profile is ignored; otherwise the shared DCS and saved-games paths are used with
        /// the profile's aircraft name.
        /// </summary>
        private void SetProfile(ProfileModel _selectedProfile)
        {
            if (_selectedProfile != null)
            {
                MainViewModel.SetupKneeboard(_staticDCSpath, _staticSavedGamesPath, _selectedProfile.AircraftName, _selectedProfile);
            }
        }

        /// <summary>
        /// Passes straight through to MainViewModel.ResetICcompliant.
        /// </summary>
        private void SetIcCompliant()
        {
            MainViewModel.ResetICcompliant();
        }
    }
}
