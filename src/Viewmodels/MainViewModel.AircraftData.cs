/*
 * Scans the game's install and Saved Games mods folders for aircraft modules and turns each into
 * an AircraftModel with its variants and default kneeboard folder. It then builds the aircraft,
 * group and menu lists the view binds to. One of the SetPaths overloads must run first: it fills
 * DCSpath, DCSSavedGamesPath, KneeboardDir and OutputDir, and SetStaticPaths fills PathDict.
 * LoadAircraftData then fills AvailableAircraft, which the two menu builders read and from which
 * LoadData lists groups for the selected aircraft. ReloadExistingKneeboardGroups picks the folder
 * the game reads pages from for the current aircraft, variant and kneeboard type, and
 * LoadExistingKneeboardGroups marks the groups already present there. Default pages are backed up
 * while aircraft load, and MiG-21 and dynamic base files are put in place from backup folders or
 * archives.
 */
#region Using
using KneeboardBuilder.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
 
using System.Windows;
 
 
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using MessageBox = System.Windows.MessageBox;
using Ookii.Dialogs.Wpf;
 
 
#endregion
 
namespace KneeboardBuilder.Viewmodels
{
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Outside lite mode, Mig21KeepClear swaps the full default pages for the images-only set;
        /// otherwise the full backup is restored.
        /// </summary>
        private void CleanMig21DefaultKneeboard()
        {
            // Both branches work on the indicator folder under the aircraft's KNEEBOARD folder.
            // CONTENT is the live page set, CONTENT_orig the full backup and
            // CONTENT_orig_imagesonly the reduced set.
            if (Mig21KeepClear && !LiteMode)
            {
                DirectoryInfo mig21OriginalFullDir = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT_orig"));
                DirectoryInfo mig21CurrentFullDir = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT"));
                DirectoryInfo mig21OriginalDir = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT_orig_imagesonly"));
                // Runs only when both the full backup and the live folder exist. If either is
                // missing, the live folder is left untouched.
                if (mig21OriginalFullDir.Exists && mig21CurrentFullDir.Exists)
                {
                    // Deletes from the live folder every file whose name also appears in the full
                    // backup, matching names exactly and case-sensitively. Files found only in the
                    // live folder are kept. The live folder is listed again for each backup file.
                    foreach (var fsub in mig21OriginalFullDir.GetFiles())
                    {
                        foreach (var fmain in mig21CurrentFullDir.GetFiles())
                        {
                            if (fmain.Name == fsub.Name)
                            {
                                File.Delete(fmain.FullName);
                            }
                        }
                    }
                    if (mig21OriginalDir.Exists)
                    {
                        foreach (var foldero in mig21OriginalDir.GetFiles())
                        {
                            // File.Copy is called without overwrite, so it throws IOException if a
                            // file of that name is still in CONTENT after the deletions above.
                            File.Copy(foldero.FullName, Path.Combine(mig21CurrentFullDir.FullName, foldero.Name));
                        }

                    }
                }
 
            }
            else
            {
                // Restores by copying every file of the full backup over the live folder with
                // overwrite on. Files present only in CONTENT are not removed.
                DirectoryInfo mig21OriginalDir = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT_orig"));
                DirectoryInfo mig21CurrentDir = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT"));
                DirectoryInfo mig21OriginalMinus = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT_orig_imagesonly"));
 
                if (mig21OriginalDir.Exists && mig21CurrentDir.Exists)
                {
                    foreach(var foldero in mig21OriginalDir.GetFiles())
                    {
                        foldero.CopyTo(Path.Combine(mig21CurrentDir.FullName, foldero.Name), true);
                    }
                }
            }
 
 
        }
 
 
        /// <summary>
        /// Rebuilds AvailableAircraft from scratch: the two pseudo entries, one entry per module
        /// folder, FC3 sub-aircraft and, optionally, user mods. It then sorts the list and pins the
        /// pseudo entries on top. Variants is emptied first so no earlier variant list survives the
        /// reload.
        /// </summary>
        private void LoadAircraftData()
        {
            Variants = new string[0];
            AvailableAircraft.Clear();
 
            List<AircraftModel> Aircraft = new List<AircraftModel>();
            string AircraftFolder = "aircraft";
            // PriorVersion selects the older "aircrafts" folder name. The same name is used under
            // both the install and the Saved Games mods folders.
            if (PriorVersion)
            {
                AircraftFolder = "aircrafts";
            }
            else
            {
                AircraftFolder = "aircraft";
            }
            string path = Path.Combine(DCSpath, "Mods", AircraftFolder);
            string userPath = Path.Combine(DCSSavedGamesPath, "Mods", AircraftFolder);
            DirectoryInfo dir = new DirectoryInfo(path);
            DirectoryInfo userDir = new DirectoryInfo(userPath);
            // The two pseudo entries have an empty AircraftPath and set no Variants. LoadData,
            // ReloadExistingKneeboardGroups and the menu builders recognise them by these exact
            // full and alternate names.
            var worldModel = new AircraftModel()
            {
                AircraftFullName = "General DCS World Kneeboard",
                AircraftAlternateName = "General DCS World",
                AircraftPath = "",
 
            };
            AvailableAircraft.Add(worldModel);
 
            var defaultModel = new AircraftModel()
            {
 
                AircraftFullName = "Default Kneeboard",
                AircraftAlternateName = "Default",
                AircraftPath = "",
 
            };
            AvailableAircraft.Add(defaultModel);
 
            // Everything below, including the sort and the assignment to _availableAircraftStatic,
            // runs only when the install mods folder exists. Otherwise AvailableAircraft keeps
            // just the two pseudo entries in insertion order.
            if (dir.Exists)
            {
 
                foreach (var di in dir.EnumerateDirectories())
                {
                    // Folder names are matched exactly. The L-39C case differs from the default
                    // case in its fixed full name and in backing up only the single aircraft-wide
                    // pages folder.
                    switch (di.Name)
                    {
                        case "L-39C":
                            AircraftModel _l39Model = new AircraftModel
                            {
                                AircraftFullName = "L-39",
                                AircraftAlternateName = GetKneeboardName(di.FullName, di.Name),
                                AircraftPath = di.FullName,
                                Variants = GetAircraftVariants(di.FullName),
                                DefaultKneeboardPath = GetDefaultAircraftKneeboardPath(Path.Combine(di.FullName, "cockpit"), "pages")
                            };
                            if (_l39Model.DefaultKneeboardPath != null)
                            {
                                _l39Model.KneeboardTypes = new List<string>() { "Custom", "Default" };
                                BackupAircraftDefaultGroups(_l39Model.DefaultKneeboardPath);
                            }
                            AvailableAircraft.Add(_l39Model);
                            continue;
 
                        case "Flaming Cliffs":
                            // One folder holds several aircraft here. Each type string from its
                            // entry.lua becomes its own entry sharing the folder path, with a
                            // one-item variant list and no default kneeboard, so it gets no
                            // Custom/Default choice.
                            foreach (var m in GetAircraftVariants(di.FullName).ToArray())
                            {
                                AircraftModel _multiModel = new AircraftModel
                                {
                                    AircraftFullName = m + " (FC3)",
                                    AircraftAlternateName = m,
                                    AircraftPath = di.FullName,
                                    Variants = new List<string>() { m },
                                    DefaultKneeboardPath = null,
 
                                };
                                if (_multiModel.Variants != null)
                                {
                                    AvailableAircraft.Add(_multiModel);
                                }
                            }
                            continue;
                        // These two folders produce no aircraft entry.
                        case "jsAvionics":
                            continue;
                        case "GCBase":
                            continue;
                        default:
                            // Any other folder becomes an entry named after the folder, with its
                            // alternate name read from entry.lua. DefaultKneeboardPath is the
                            // first pages folder under its cockpit folder whose path contains
                            // KNEEBOARD, or null.
                            AircraftModel _aircraftModel = new AircraftModel
                            {
 
                                AircraftFullName = di.Name,
                                AircraftAlternateName = GetKneeboardName(di.FullName, di.Name),
                                AircraftPath = di.FullName,
                                Variants = GetAircraftVariants(di.FullName),
                                DefaultKneeboardPath = GetDefaultAircraftKneeboardPath(Path.Combine(di.FullName, "cockpit"), "pages")
 
                            };
                            // Only aircraft with a default pages folder get the Custom/Default
                            // choice and a backup of their default pages.
                            if (_aircraftModel.DefaultKneeboardPath != null)
                            {
                                _aircraftModel.KneeboardTypes = new List<string>() { "Custom", "Default" };
                                // For a multi-variant aircraft, each variant is looked up as a
                                // subfolder name under Cockpit. When found, that variant's own
                                // pages folder is backed up. Otherwise the aircraft-wide folder is
                                // backed up again for that variant.
                                if (_aircraftModel.Variants.Count > 1)
                                {
                                    foreach (string f in _aircraftModel.Variants)
                                    {
                                        // Searches under the aircraft's own folder, so the
                                        // PriorVersion mods folder is followed.
                                        string variantPath = GetDefaultAircraftKneeboardPath(Path.Combine(_aircraftModel.AircraftPath, "Cockpit"), f);
                                        if (variantPath != null)
                                        {
                                            var _pagesVarPath = GetDefaultAircraftKneeboardPath(variantPath, "pages");
                                            BackupAircraftDefaultGroups(_pagesVarPath);
 
                                        }
                                        else
                                        {
                                            BackupAircraftDefaultGroups(_aircraftModel.DefaultKneeboardPath);
                                        }
 
                                    }
                                }
                                else
                                {
                                    BackupAircraftDefaultGroups(_aircraftModel.DefaultKneeboardPath);
                                }
                            }
                            // GetAircraftVariants returns a list in every case, so each folder
                            // that reaches this point is added.
                            if (_aircraftModel.Variants != null)
                            {
 
                                AvailableAircraft.Add(_aircraftModel);
                                continue;
                            }
                            break;
                    }
                }
                // User mods from Saved Games are read only when UserMods is on. They use the
                // folder name as both names and get no KneeboardTypes, so no default-page backup
                // is made for them.
                if (userDir.Exists && UserMods)
                {
                    foreach (var ud in userDir.EnumerateDirectories())
                    {
                        AircraftModel _userAircraft = new AircraftModel
                        {
 
                            AircraftFullName = ud.Name,
                            AircraftAlternateName = ud.Name,
                            AircraftPath = ud.FullName,
                            Variants = GetAircraftVariants(ud.FullName),
                            DefaultKneeboardPath = GetDefaultAircraftKneeboardPath(Path.Combine(ud.FullName, "cockpit"), "pages")
                        };
                        if (_userAircraft.Variants != null)
                        {
                            AvailableAircraft.Add(_userAircraft);
                        }
                    }
                }
 
                // Sorting by AircraftAlternateName replaces the collection instance rather than
                // reordering it. Anything still holding the old reference keeps the unsorted list.
                AvailableAircraft = new ObservableCollection<AircraftModel>(AvailableAircraft.OrderBy(a => a.AircraftAlternateName));
 
 
                // The pseudo entries are moved by reference: Default goes to index 0, then General
                // DCS World goes in front of it. Example: sorted [A-10C, Default, F-16C, General
                // DCS World] becomes [Default, A-10C, F-16C, General DCS World], then [General DCS
                // World, Default, A-10C, F-16C].
                int oldDefaultIndex = AvailableAircraft.IndexOf(defaultModel);
                AvailableAircraft.Move(oldDefaultIndex, 0);
 
                int oldWorldIndex = AvailableAircraft.IndexOf(worldModel);
                AvailableAircraft.Move(oldWorldIndex, 0);
 
                // The static field is given this same sorted collection instance.
                _availableAircraftStatic = AvailableAircraft;
            }
 
 
 
        }
 
        /// <summary>
        /// Returns the quoted value from the first entry.lua line that mentions type (but not
        /// type(v)) and contains a double quote. Falls back to defaultName when the file is missing
        /// or no line qualifies. The test is a plain substring match, so any line containing the
        /// letters type counts, even inside a longer word or a Lua comment.
        /// </summary>
        private string GetKneeboardName(string dir, string defaultName)
        {
            var file = Path.Combine(dir, "entry.lua");
            var name = defaultName;
            if (File.Exists(file))
            {
                var lines = File.ReadAllLines(file);
                foreach (var l in lines)
                {
                    if (l.Contains("type") && !l.Contains("type(v)"))
                    {
                        // Index 1 is the text inside the first pair of quotes. Example:
                        // type = "A-10C", splits to ["type = ", "A-10C", ","] and gives A-10C. A
                        // line with a single quote gives the rest of the line after it.
                        if (l.Split('"').Length > 1)
                        {
                            name = l.Split('"')[1];
                            return name;
                        }
                    }
                }
            }
            return name;
        }
 
 
        /// <summary>
        /// Collects the first quoted value of every entry.lua line that contains type but neither
        /// info nor type(v). Values are kept in file order, duplicates included. Returns an empty
        /// list when the file is missing. The Count of this list decides elsewhere whether an
        /// aircraft is handled as multi-variant (more than one) or single.
        /// </summary>
        private List<string> GetAircraftVariants(string dir)
        {
            var file = Path.Combine(dir, "entry.lua");
            var variants = new List<string>();
            if (File.Exists(file))
            {
                var lines = File.ReadAllLines(file);
                foreach (var l in lines)
                {
                    if (l.Contains("type") && !l.Contains("info") && !l.Contains("type(v)") && l.Split('"').Length>1 && l.Split('"')[1] !=null)
                    {
                        variants.Add(l.Split('"')[1]);
                    }
                }
            }
            return variants;
        }
        /// <summary>
        /// Searches dir recursively for subfolders matching _searchString, which is a file-system
        /// pattern, so wildcards apply. In kneeboard mode it returns the first hit, in
        /// GetDirectories order, whose full path contains KNEEBOARD (case-sensitive). Otherwise it
        /// returns the first hit. Returns null when dir is null or missing, or when nothing
        /// qualifies, so callers can chain it safely on a null result.
        /// </summary>
        private string GetDefaultAircraftKneeboardPath(string dir, string _searchString, bool _isKneeboard = true)
        {
 
            if (Directory.Exists(dir))
            {
                string[] folders = Directory.GetDirectories(dir, _searchString, SearchOption.AllDirectories);
                if (folders.Length > 0)
                {
                    if (_isKneeboard)
                    {
                        foreach (var f in folders)
                        {
                            // Example: under a cockpit folder, a pages folder at
                            // Cockpit\KNEEBOARD\indicator\pages is returned. A pages folder
                            // elsewhere, without KNEEBOARD in its path, is skipped.
                            if (f.Contains("KNEEBOARD"))
                            {
                                return f;
                            }
                        }
                    }
                    else
                    {
                        return folders[0];
                    }
                }
            }
            return null;
        }
 
        /// <summary>
        /// Refills AvailableGroups for the chosen aircraft. It adds a Default group pointing at the
        /// backed-up default pages when one applies, then one group per subfolder of
        /// OutputDir\&lt;AircraftFullName&gt;, and finally marks the groups already present in the
        /// live folder. A null argument changes nothing. The later steps read SelectedAircraft, so
        /// it must hold the same aircraft.
        /// </summary>
        private void LoadData(AircraftModel _selectedAir)
        {
 
            if (_selectedAir != null)
            {
                AvailableGroups.Clear();
                var dir = new DirectoryInfo(Path.Combine(OutputDir, _selectedAir.AircraftFullName));
                if (_selectedAir.AircraftFullName == "Default Kneeboard")
                {
                    // For Default Kneeboard the variant is a terrain name. The first entry of
                    // DefaultKneeboardsArray is used when none is selected.
                    if (SelectedVariant == null)
                    {
                        SelectedVariant = DefaultKneeboardsArray.FirstOrDefault();
                    }
                    DirectoryInfo defKneeboardOrg = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "terrains", SelectedVariant, "Kneeboard_orig"));
                    // An empty Kneeboard_orig backup folder is deleted instead of listed. The
                    // Default group therefore appears only when the terrain backup holds files.
                    if (defKneeboardOrg.Exists && defKneeboardOrg.GetFiles().Length == 0)
                    {
                        defKneeboardOrg.Delete();
                    }
                    else
                    {
                        if (defKneeboardOrg.Exists)
                        {
                            GroupModel defaultGroup = new GroupModel() { GroupName = "Default", GroupPath = defKneeboardOrg.FullName };
                            AvailableGroups.Add(defaultGroup);
                        }
 
                    }
                }
                else
                {
                    // Aircraft with KneeboardTypes start on the first type, Custom, and show the
                    // type selector. Aircraft without them clear both the type list and the
                    // selection.
                    if (SelectedAircraft.KneeboardTypes != null)
                    {
                        KneeboardTypes = SelectedAircraft.KneeboardTypes.ToArray();
                        SelectedKneeboardType = KneeboardTypes[0];
                        KneeboardTypesVisible = true;
                    }
                    else
                    {
                        KneeboardTypes = null;
                        SelectedKneeboardType = null;
 
                    }
                }
 
                // The Default group reads its pages from the path returned by
                // GetAircraftDefaultBackupPath. With a variant selected, the variant's own pages
                // folder is searched first, and a failed search leaves GroupPath null instead of
                // throwing.
                if (SelectedAircraft.KneeboardTypes != null)
                {
                    if (SelectedVariant != null)
                    {
                        string _defvarSearch = GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "Cockpit"), SelectedVariant);
                        string _defKneeboardPath = GetDefaultAircraftKneeboardPath(_defvarSearch, "pages");
                        // The group reads the pages_orig backup beside it, since a Default build
                        // empties the live pages folder.
                        GroupModel defaultGroup = new GroupModel() { GroupName = "Default", GroupPath = _defKneeboardPath == null ? null : GetAircraftDefaultBackupPath(_defKneeboardPath) };
 
                        AvailableGroups.Add(defaultGroup);
                    }
                    else
                    {
                        GroupModel defaultGroup = new GroupModel() { GroupName = "Default", GroupPath = GetAircraftDefaultBackupPath(SelectedAircraft.DefaultKneeboardPath) };
 
                        AvailableGroups.Add(defaultGroup);
                    }
                }
 
                // Each subfolder of the aircraft's folder in OutputDir is a saved group named
                // after the folder.
                if (dir.Exists)
                {
                    foreach (var di in dir.EnumerateDirectories())
                    {
                        GroupModel groupModel = new GroupModel()
                        {
                            GroupName = di.Name,
                            GroupPath = di.FullName,
                        };
                        AvailableGroups.Add(groupModel);
                    }
                }
 
                // Runs after AvailableGroups is filled, because it matches file names in the live
                // folder against these group names.
                ReloadExistingKneeboardGroups();
 
 
            }
        }
 
 
        /// <summary>
        /// Chooses the folder the game reads kneeboard pages from for the current selection, then
        /// loads its groups. In UltraMfcd mode it does nothing. The Default type points at the
        /// aircraft's own pages folder. Custom, and any other type, point at
        /// KneeboardDir\&lt;variant&gt;, or at KneeboardDir\&lt;alternate name&gt; when no variant
        /// is selected.
        /// </summary>
        private void ReloadExistingKneeboardGroups()
        {
            if (!UltraMfcd)
            {
                DirectoryInfo kneeboardSortDir;
                switch (SelectedAircraft.AircraftFullName)
                {
                    // The default label covers every real aircraft. The two pseudo entries are
                    // matched by full name below.
                    default:
                        if (SelectedVariant != null)
                        {
                            switch (SelectedKneeboardType)
                            {
                                case "Default":
                                    // A variant that is a real subfolder of cockpit uses its own
                                    // pages folder, otherwise the aircraft-wide one is used. The
                                    // DirectoryInfo constructor throws on a null path, so a
                                    // Default selection needs a pages folder under KNEEBOARD to
                                    // exist.
                                    if (Directory.Exists(Path.Combine(SelectedAircraft.AircraftPath, "cockpit", SelectedVariant)))
                                    {
                                        kneeboardSortDir = new DirectoryInfo(GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "cockpit", SelectedVariant), "pages"));
                                    }
                                    else
                                    {
                                        kneeboardSortDir = new DirectoryInfo(GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "cockpit"), "pages"));
                                    }
 
                                    break;
                                case "Custom":
                                    kneeboardSortDir = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedVariant));
                                    break;
                                default:
                                    kneeboardSortDir = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedVariant));
                                    break;
                            }
 
 
                        }
                        else
                        {
                            switch (SelectedKneeboardType)
                            {
                                case "Default":
                                    kneeboardSortDir = new DirectoryInfo(GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "cockpit"), "pages"));
                                    break;
                                case "Custom":
                                    kneeboardSortDir = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedAircraft.AircraftAlternateName));
                                    break;
                                default:
                                    kneeboardSortDir = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedAircraft.AircraftAlternateName));
                                    break;
                            }
                        }
                        break;
                    case "General DCS World Kneeboard":
                        // The general kneeboard is the root of KneeboardDir itself.
                        kneeboardSortDir = new DirectoryInfo(KneeboardDir);
                        break;
                    case "Default Kneeboard":
                        if (SelectedVariant == null)
                        {
                            SelectedVariant = DefaultKneeboardsArray.FirstOrDefault();
                        }
                        // Terrain pages are read from the terrain's live Kneeboard folder, the
                        // counterpart of the Kneeboard_orig backup that LoadData lists.
                        kneeboardSortDir = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "Terrains", SelectedVariant, "Kneeboard"));
                        break;
 
                }
 
                LoadExistingKneeboardGroups(kneeboardSortDir);
            }
        }
        /// <summary>
        /// Rebuilds GroupstoAdd from every AvailableGroups entry whose name matches a file in the
        /// folder, compared case-insensitively. The folder is created when missing, so the
        /// enumeration that follows does not fail on it.
        /// </summary>
        private void LoadExistingKneeboardGroups(DirectoryInfo _kneeboardDir)
        {
            GroupstoAdd.Clear();
            if (!_kneeboardDir.Exists)
            {
                _kneeboardDir.Create();
            }
 
            foreach (var fi in _kneeboardDir.EnumerateFiles())
            {
                var groupName = fi.Name;
                // The group name comes from the file name: the part after the first hyphen when
                // there is one, otherwise the whole name with its extension. Example:
                // 03-approach-ILS.png splits to [03, approach, ILS.png] and gives approach.
                // map.png stays map.png.
                var names = groupName.Split('-');
                if (names.Length > 1)
                {
                    groupName = names[1];
                }
                else
                {
                    groupName = names[0];
                }
                // Known base names map to the dynamic group names. The two stock image names map
                // to "default", which matches a group named Default.
                switch (groupName)
                {
 
                    case "missionbriefing":
                        groupName = "dynamic mission briefing";
                        break;
                    case "caucasus":
                        groupName = "dynamic caucasus beacons";
                        break;
                    case "nevada":
                        groupName = "dynamic nevada beacons";
                        break;
                    case "persian":
                        groupName = "dynamic persian gulf beacons";
                        break;
                    case "00_07_General_Map.png":
                        groupName = "default";
                        break;
                    case "1_Radio_template.jpg":
                        groupName = "default";
                        break;
                }
                // File names without a matching group are ignored. A group matched by several
                // files is added only once.
                GroupModel gmodel = AvailableGroups.FirstOrDefault(i => i.GroupName.ToLower() == groupName.ToLower());
                if (gmodel != null)
                {
                    if (!GroupstoAdd.Contains(gmodel))
                    {
                        GroupstoAdd.Add(gmodel);
                    }
                }
 
            }
        }
 
        /// <summary>
        /// Makes sure KneeboardDir has a folder for each variant of each real aircraft, and builds
        /// the kneeboard menu. Each aircraft gets one entry with Custom/Default items, the entries
        /// are sorted by name, and the general and terrain default entries are pinned on top.
        /// Aircraft entries are appended to whatever KneeboardFolders already holds.
        /// </summary>
        private void CreateAircraftKneeboardDirectory()
        {
            foreach (AircraftModel a in AvailableAircraft)
            {
                // A fresh submenu collection is made for each aircraft, so each aircraft's menu
                // keeps its own children.
                KneeboardSubFolders = new ObservableCollection<MenuModel>();
                // The pseudo entries are excluded by alternate name and get fixed menu entries
                // after the loop.
                if (a.AircraftAlternateName != "Default" && a.AircraftAlternateName != "General DCS World")
                {
                    foreach (string _var in a.Variants)
                    {
                        string _dir = Path.Combine(KneeboardDir, _var);
                        if (!Directory.Exists(_dir))
                        {
                            // A failure to create a folder is logged with its path, and the loop
                            // carries on with the next variant.
                            try
                            {
                                Directory.CreateDirectory(_dir);
                            }
                            catch (Exception e)
                            {
                                var errormessage = "Path Caused Error:  " + _dir;
                                _logWriter = new KneeboardBuilder.Helpers.LogWriter($"Creating directory at: {_dir}");
                                _logWriter.LogWrite(errormessage);
 
                            }
                        }
                    }
                    // Parameter formats: "Custom,<variant>" and "Default,<aircraft path>,<variant>"
                    // for multi-variant aircraft; "Custom,<alternate name>" and "Default,<path>"
                    // for single ones.
                    if(a.Variants.Count > 1)
                    {
                        foreach(string _var in a.Variants)
                        {
                            ObservableCollection<MenuModel> _submenu = new ObservableCollection<MenuModel>();
                            if (a.DefaultKneeboardPath != null)
                            {
                                var customKB = new MenuModel()
                                {
                                    Name = "Custom Kneeboard",
                                    Command = OpenAircraftFolderCommand,
                                    CommandParameter = "Custom," + _var,
                                    SubMenus = null
 
                                };
                                var defKB = new MenuModel()
                                {
                                    Name = "Default Kneeboard",
                                    Command = OpenAircraftFolderCommand,
                                    CommandParameter = "Default," + a.AircraftPath + "," + _var,
                                    SubMenus = null
 
                                };
                                _submenu.Add(customKB);
                                _submenu.Add(defKB);
 
                            }
 
                            MenuModel m = new MenuModel()
                            {
                                Name = _var,
                                Command = OpenAircraftFolderCommand,
                                CommandParameter = _var,
                                SubMenus = _submenu
 
                            };
                            KneeboardSubFolders.Add(m);
 
                        }
                    }
                    else
                    {
                        // A single-variant aircraft puts Default before Custom directly in its own
                        // submenu. Without a default folder that submenu stays empty.
                        if (a.DefaultKneeboardPath != null)
                        {
                            var customKB = new MenuModel()
                            {
                                Name = "Custom Kneeboard",
                                Command = OpenAircraftFolderCommand,
                                CommandParameter = "Custom," + a.AircraftAlternateName,
                                SubMenus = null
 
                            };
                            var defKB = new MenuModel()
                            {
                                Name = "Default Kneeboard",
                                Command = OpenAircraftFolderCommand,
                                CommandParameter = "Default," + a.DefaultKneeboardPath,
                                SubMenus = null
 
                            };
                            KneeboardSubFolders.Add(defKB);
                            KneeboardSubFolders.Add(customKB);
 
                        }
                    }
 
                    // The aircraft entry passes its alternate name as the command parameter.
                    var _mainModel = new MenuModel()
                    {
                        Name = a.AircraftFullName + " Kneeboard",
                        Command = OpenAircraftFolderCommand,
                        CommandParameter = a.AircraftAlternateName,
                        SubMenus = KneeboardSubFolders
                    };
                    KneeboardFolders.Add(_mainModel);
 
                }
 
 
            }
            // The list is sorted by display name before the fixed entries are added, and the
            // collection instance is replaced. Afterwards General DCS World is moved to index 0
            // and Default Kneeboard to index 1.
            KneeboardFolders = new ObservableCollection<MenuModel>(KneeboardFolders.OrderBy(a => a.Name));
            var worldMenu = new MenuModel()
            {
                Name = "General DCS World Kneeboard",
                Command = OpenAircraftFolderCommand,
                CommandParameter = "",
                SubMenus = null
            };
            KneeboardFolders.Add(worldMenu);
 
            KneeboardSubFolders = new ObservableCollection<MenuModel>();
            // Default Kneeboard gets one child per terrain name in DefaultKneeboardsArray, each
            // passing just that name.
            foreach (string d in DefaultKneeboardsArray)
            {
                var _mm = new MenuModel()
                {
                    Name = d,
                    Command = OpenAircraftFolderCommand,
                    CommandParameter = d,
                    SubMenus = null
                };
                KneeboardSubFolders.Add(_mm);
            }
 
 
            var defaultMenu = new MenuModel()
            {
                Name = "Default Kneeboard",
                Command = OpenAircraftFolderCommand,
                CommandParameter = "Default",
                SubMenus = KneeboardSubFolders
            };
 
            KneeboardFolders.Add(defaultMenu);
 
 
            int oldWorldIndex = KneeboardFolders.IndexOf(worldMenu);
            KneeboardFolders.Move(oldWorldIndex, 0);
            int oldDefaultIndex = KneeboardFolders.IndexOf(defaultMenu);
            KneeboardFolders.Move(oldDefaultIndex, 1);
 
 
 
        }
 
        /// <summary>
        /// Adds one manual menu item per real aircraft, passing the aircraft's full name, so FC3
        /// entries include the " (FC3)" suffix. The collection is then replaced by a copy sorted by
        /// item name.
        /// </summary>
        private void CreateAircraftManualsDirectory()
        {
            foreach (AircraftModel a in AvailableAircraft)
            {
                if (a.AircraftAlternateName != "Default" && a.AircraftAlternateName != "General DCS World")
                {
                    var _mainModel = new MenuModel()
                    {
                        Name = a.AircraftFullName + " Manual",
                        Command = OpenAircraftManualCommand,
                        CommandParameter = a.AircraftFullName,
                        SubMenus = null
                    };
                    AircraftManualFolders.Add(_mainModel);
 
                }
 
 
            }
 
            AircraftManualFolders = new ObservableCollection<MenuModel>(AircraftManualFolders.OrderBy(a => a.Name));
        }
 
        /// <summary>
        /// Unpacks the base-files archive into Kneeboard Data under Saved Games, replacing only
        /// older files. A nested images.zip is then unpacked into an images subfolder and deleted.
        /// Nothing happens when the base archive is missing.
        /// </summary>
        private void CopyDynamicKneeboardBaseFiles()
        {
 
            global::Helpers.Compression compression = new global::Helpers.Compression();
            string folderpath = Path.Combine(DCSSavedGamesPath, "Data", "Kneeboard Builder Config", "Kneeboard Data");
            if (File.Exists(basefilesLocation))
            {
                var result = compression.ImprovedExtractToDirectory(basefilesLocation, folderpath, global::Helpers.Compression.Overwrite.IfNewer);
                // images.zip is handled only when the first extraction reports success.
                if (result == true)
                {
                    if (File.Exists(Path.Combine(folderpath, "images.zip")))
                    {
                        compression.ImprovedExtractToDirectory(Path.Combine(folderpath, "images.zip"), Path.Combine(folderpath, "images"), global::Helpers.Compression.Overwrite.IfNewer);
                        File.Delete(Path.Combine(folderpath, "images.zip"));
                    }
                }
                // With PriorComponents, the legacy archive is extracted into a temp folder,
                // overwriting what is there. Only its drawingdefinitions.lua is copied over the
                // base copy, and then the temp folder is removed.
                if (PriorComponents)
                {
                    string temp = Path.Combine(GetTempDirectory(), "KneeboardTemp");
                    if (File.Exists(legacyFilesLocation))
                    {
                        var resultLegacy = compression.ImprovedExtractToDirectory(legacyFilesLocation, temp, global::Helpers.Compression.Overwrite.Always);
                        if (resultLegacy == true)
                        {
                            File.Copy(Path.Combine(temp, "drawingdefinitions.lua"), Path.Combine(folderpath, "drawingdefinitions.lua"), true);
                            Directory.Delete(temp, true);
                        }
                    }
 
 
                }
 
            }
 
        }
 
 
        /// <summary>
        /// Sets paths from the DCSversion setting. The Saved Games subfolder depends on the
        /// version, and the three named versions look up the install folder with FindByDisplayName
        /// under regKey. Custom sets no install path, so DCSpath keeps its previous value.
        /// KneeboardDir, the docs, OutputDir and PathDict are then derived.
        /// </summary>
        private void SetPaths()
        {
            SavedGamesPath = GetSavedGamesPath();
 
 
            switch (DCSversion)
            {
                case "Standard":
                    DCSSavedGamesPath = Path.Combine(SavedGamesPath, "DCS");
                    DCSpath = FindByDisplayName(regKey, "DCS World");
                    break;
                case "OpenAlpha":
                    DCSpath = FindByDisplayName(regKey, "DCS World 2 OpenAlpha");
                    DCSSavedGamesPath = Path.Combine(SavedGamesPath, "DCS.openalpha");
                    break;
                case "OpenBeta":
                    DCSSavedGamesPath = Path.Combine(SavedGamesPath, "DCS.openbeta");
                    DCSpath = FindByDisplayName(regKey, "DCS World OpenBeta");
                    break;
                case "Custom":
                    DCSSavedGamesPath = SavedGamesPath;
                    break;
            }
            KneeboardDir = Path.Combine(DCSSavedGamesPath, "Kneeboard");
 
            readme = Path.Combine(assemblyLocation, "Docs", "readme.txt");
            manual = Path.Combine(assemblyLocation, "Docs", "Kneeboard Builder Manual.pdf");
            OutputDir = Path.Combine(assemblyLocation, "Kneeboard Groups");
            if (!Directory.Exists(OutputDir))
            {
 
                Directory.CreateDirectory(OutputDir);
            }
            SetStaticPaths();
 
 
        }
 
        /// <summary>
        /// Same derivation, but from folders given by the caller. It also handles the Standard
        /// 1.5.8 Saved Games name. An unmatched DCSversion leaves DCSSavedGamesPath unchanged.
        /// </summary>
        private void SetPaths(string savedGamesPath, string dcsPath)
        {
            SavedGamesPath = savedGamesPath;
            DCSpath = dcsPath;
            switch (DCSversion)
            {
                case "Standard":
                    DCSSavedGamesPath = Path.Combine(SavedGamesPath, "DCS");
                    break;
                case "Standard 1.5.8":
                    DCSSavedGamesPath = Path.Combine(SavedGamesPath, "DCS.1_5");
                    break;
                case "OpenAlpha":
                    DCSSavedGamesPath = Path.Combine(SavedGamesPath, "DCS.openalpha");
                    break;
                case "OpenBeta":
                    DCSSavedGamesPath = Path.Combine(SavedGamesPath, "DCS.openbeta");
                    break;
                case "Custom":
                    DCSSavedGamesPath = SavedGamesPath;
                    break;
            }
            KneeboardDir = Path.Combine(DCSSavedGamesPath, "Kneeboard");
            readme = Path.Combine(assemblyLocation, "Docs", "readme.txt");
            manual = Path.Combine(assemblyLocation, "Docs", "Kneeboard Builder Manual.pdf");
            // Makes the open-manual and open-readme commands re-evaluate their availability
            // against the new doc paths.
            OpenManualCommand.RaiseCanExecuteChanged();
            OpenReadmeCommand.RaiseCanExecuteChanged();
 
 
 
 
            // Here OutputDir is based on the folder of the WPF resource assembly, not on
            // assemblyLocation.
            string path = System.IO.Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);
            OutputDir = Path.Combine(path, "Kneeboard Groups");
            if (!Directory.Exists(OutputDir))
            {
 
                Directory.CreateDirectory(OutputDir);
            }
            SetStaticPaths();
 
 
 
        }
 
        /// <summary>
        /// Replaces PathDict with a new dictionary of the shared kneeboard and viewport Lua scripts
        /// under Scripts\Aircrafts\_Common, plus their backup names. It also copies DCSpath and
        /// DCSSavedGamesPath into static fields. Because PathDict is new, entries added earlier by
        /// SetSpecialAircraftPaths are dropped, so that method must run after this one.
        /// </summary>
        private void SetStaticPaths()
        {
            PathDict = new Dictionary<string, string>();
            _staticDCSpath = DCSpath;
            _staticSavedGamesPath = DCSSavedGamesPath;
            PathDict.Add("objectsPage", Path.Combine(DCSpath, "Scripts", "Aircrafts", "_Common", "Cockpit", "KNEEBOARD", "indicator", "objects_page.lua"));
            PathDict.Add("backupObjectsPage", Path.Combine(DCSpath, "Scripts", "Aircrafts", "_Common", "Cockpit", "KNEEBOARD", "indicator", "objects_page_original.lua"));
 
            PathDict.Add("overlayPage", Path.Combine(DCSpath, "Scripts", "Aircrafts", "_Common", "Cockpit", "KNEEBOARD", "indicator", "overlay_page.lua"));
            PathDict.Add("backupOverlayPage", Path.Combine(DCSpath, "Scripts", "Aircrafts", "_Common", "Cockpit", "KNEEBOARD", "indicator", "overlay_page_original.lua"));
 
            PathDict.Add("viewportHandling", Path.Combine(DCSpath, "Scripts", "Aircrafts", "_Common", "Cockpit", "ViewportHandling.lua"));
 
            PathDict.Add("backupViewportHandling", Path.Combine(DCSpath, "Scripts", "Aircrafts", "_Common", "Cockpit", "ViewportHandling_orig.lua"));
        }
 
        /// <summary>
        /// Adds per-aircraft entries to PathDict, keyed by the lower-cased aircraft name plus a
        /// suffix. Example: MiG-21Bis gives keys mig-21bisdeviceinit, mig-21bisbackupdeviceinit,
        /// mig-21bisinit and so on. Dictionary.Add throws on an existing key, so a second call for
        /// the same aircraft needs SetStaticPaths to run in between.
        /// </summary>
        private void SetSpecialAircraftPaths(string _aircraftName)
        {
 
            string deviceinit = FindLuaFile(Path.Combine(DCSpath, "Mods"), "device_init.lua", _aircraftName, "none");
            PathDict.Add(_aircraftName.ToLower() + "deviceinit", deviceinit);
            // Backup names sit in the same folder as the found file, with an _original suffix.
            PathDict.Add(_aircraftName.ToLower() + "backupdeviceinit", Path.Combine(Path.GetDirectoryName(deviceinit), "device_init_original.lua"));
 
            ///Add Aircraft Init to Pathdictionary
            string init = FindLuaFile(Path.Combine(DCSpath, "Mods"), "init.lua", _aircraftName, "indicator");
            PathDict.Add(_aircraftName.ToLower() + "init", init);
            PathDict.Add(_aircraftName.ToLower() + "backupinit", Path.Combine(Path.GetDirectoryName(init), "init_original.lua"));
            ///Add MiG-21 Objects Page to Pathdictionary
            string objectsPath = FindLuaFile(Path.Combine(DCSpath, "Scripts", "Aircrafts", "_Common"), "mig21_objects_page.lua", _aircraftName, "none");
            PathDict.Add(_aircraftName.ToLower() + "objectspath", objectsPath);
            // The objects-page backup key is added only when the file was found. The overlay and
            // overlay-mask entries below get no backup keys.
            if (objectsPath != null)
            {
                PathDict.Add(_aircraftName.ToLower() + "backupobjectspath", Path.Combine(Path.GetDirectoryName(objectsPath), "mig21_objects_page_original.lua"));
 
            }
            ///Add MiG-21 Overlay Page to Pathdictionary
            string overlayPath = FindLuaFile(Path.Combine(DCSpath, "Mods"), "custom_overlays.lua", _aircraftName, "indicator");
            PathDict.Add(_aircraftName.ToLower() + "overlay", overlayPath);
            string overlayMaskPath = FindLuaFile(Path.Combine(DCSpath, "Mods"), "custom_overlay_mask.lua", _aircraftName, "indicator");
            PathDict.Add(_aircraftName.ToLower() + "overlaymask", overlayMaskPath);
 
        }
    }
}
