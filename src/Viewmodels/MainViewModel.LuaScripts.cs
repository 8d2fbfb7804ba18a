/*
 * Installs and reverts the kneeboard customisation by rewriting Lua scripts under the game
 * install. For each aircraft, the live device_init.lua is first backed up beside itself as
 * device_init_original.lua. It is then regenerated from that backup, with its kneeboard
 * declaration pointed at a per-aircraft folder under lfs.writedir(), and UpdateAll or UpdateAllFC3
 * fills a per-aircraft config directory with edited copies of the common
 * declare_kneeboard_device.lua, init.lua, ViewportHandling.lua and objects_page.lua. Every rewrite
 * follows one pattern: stream the source line by line, swap lines that equal a known string
 * exactly, write to a temporary file, then delete and replace the target with it.
 * RevertAllKneeboards walks the aircraft list and hands each live file and its backup to
 * RestoreDefaultFile. Because edits always start from the backup rather than the live file,
 * running an update again regenerates the same output instead of stacking changes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using KneeboardBuilder.Models;
using KneeboardBuilder.Views;
using Ookii.Dialogs.Wpf;
using Xceed.Wpf.Toolkit;
using static KneeboardBuilder.Viewmodels.BaseViewModel;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace KneeboardBuilder.Viewmodels
{
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Hands the live script and its backup for every aircraft in the list to
        /// RestoreDefaultFile, then shows one completion box. The box appears after the loop
        /// whatever happened for each aircraft. The switch below picks, by aircraft name, which
        /// file pairs are handed over.
        /// </summary>
        public static void RevertAllKneeboards(string _dcsPath, string _dcsSavedGamesPath, ObservableCollection<AircraftModel> _allAircraft)
        {
            // Candidate paths are rebuilt for every aircraft, even though each switch case uses
            // only some of them.
            foreach (var _aircraft in _allAircraft)
            {

                var configPath = new DirectoryInfo(Path.Combine(_dcsPath, "Mods", "aircraft", _aircraft.AircraftFullName.Replace(" (FC3)", ""), "Cockpit", "Scripts", "Kneeboard Builder Config"));
                // Removing the " (FC3)" suffix makes the name match the module folder. For
                // example, "A-10A (FC3)" becomes "A-10A", giving
                // <install>/Mods/aircraft/A-10A/Cockpit/Scripts/device_init.lua.
                var deviceInitPath = Path.Combine(_dcsPath, "Mods", "aircraft", _aircraft.AircraftFullName.Replace(" (FC3)", ""), "Cockpit", "Scripts", "device_init.lua");
                var deviceInitBackup = Path.Combine(_dcsPath, "Mods", "aircraft", _aircraft.AircraftFullName, "Cockpit", "Scripts", "device_init_original.lua");
                var configPathFC3 = new DirectoryInfo(Path.Combine(_dcsPath, "Mods", "aircraft", _aircraft.AircraftFullName.Replace(" (FC3)", ""), "Cockpit", "Kneeboard Builder Config"));
                // These pairs sit directly under Cockpit, with no Scripts level. The Hawk, M-2000C
                // and SA342 cases use them; for example, "M-2000C" gives
                // <install>/Mods/aircraft/M-2000C/Cockpit/device_init.lua.
                var deviceInitPathFC3 = Path.Combine(_dcsPath, "Mods", "aircraft", _aircraft.AircraftFullName.Replace(" (FC3)", ""), "Cockpit", "device_init.lua");
                var deviceInitBackupFC3 = Path.Combine(_dcsPath, "Mods", "aircraft", _aircraft.AircraftFullName.Replace(" (FC3)", ""), "Cockpit", "device_init_original.lua");
                // The left and right kneeboard scripts in the shared "Flaming Cliffs" cockpit
                // folder are common to most FC3 cases below. With several such aircraft in the
                // list, the same two pairs are restored once per aircraft.
                var deviceInitPathFCLeft = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardLeft", "device_init.lua");
                var deviceInitBackupFCLeft = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardLeft", "device_init_original.lua");
                var deviceInitPathFCRight = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardRight", "device_init.lua");
                var deviceInitBackupFCRight = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardRight", "device_init_original.lua");

                // Matching is on the exact full name, including the " (FC3)" suffix and its case.
                // Any name not listed falls to the default branch.
                switch (_aircraft.AircraftFullName)
                {

                    case "C-101EB":
                        {
                            // The C-101EB scripts are a subfolder of the C-101 module's Cockpit
                            // folder, so the path is the module folder plus the aircraft's full
                            // name.
                            var deviceInit = Path.Combine(_dcsPath, "Mods", "aircraft", "C-101", "Cockpit", _aircraft.AircraftFullName, "device_init.lua");
                            var deviceInitBackupPath = Path.Combine(_dcsPath, "Mods", "aircraft", "C-101", "Cockpit", _aircraft.AircraftFullName, "device_init_original.lua");
                            RestoreDefaultFile(deviceInit, deviceInitBackupPath);
                            break;
                        }

                    // The Hawk uses the Cockpit-level pair built above, not the Scripts-level one.
                    case "Hawk":
                        {
                            RestoreDefaultFile(deviceInitPathFC3, deviceInitBackupFC3);
                            break;
                        }

                    case "L-39":
                        {
                            // The L-39 case looks in the "L-39C" folder rather than one named
                            // after the aircraft's full name.
                            var deviceInit = Path.Combine(_dcsPath, "Mods", "aircraft", "L-39C", "Cockpit", "device_init.lua");
                            var originalInit = Path.Combine(_dcsPath, "Mods", "aircraft", "L-39C", "Cockpit", "device_init_original.lua");
                            RestoreDefaultFile(deviceInit, originalInit);

                            break;
                        }
                    case "M-2000C":
                        {
                            RestoreDefaultFile(deviceInitPathFC3, deviceInitBackupFC3);
                            break;
                        }
                    case "MiG-21bis":
                        {
                            // Both device_init and init are restored for this aircraft. The paths
                            // come from PathDict keys made of the lowercased name plus a suffix:
                            // "MiG-21bis" gives "mig-21bisdeviceinit",
                            // "mig-21bisbackupdeviceinit", "mig-21bisinit" and
                            // "mig-21bisbackupinit". An absent key leaves its variable at its
                            // default value, which is still passed to RestoreDefaultFile.
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "deviceinit", out var deviceInitFile);
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "backupdeviceinit", out var deviceInitBackupFile);
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "init", out var aircraftInitFile);
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "backupinit", out var aircraftInitBackupFile);
                            RestoreDefaultFile(deviceInitFile, deviceInitBackupFile);
                            RestoreDefaultFile(aircraftInitFile, aircraftInitBackupFile);
                            break;
                        }
                    case "AJS37":
                        {
                            // This is the same four-key lookup as the MiG-21bis case, with keys
                            // such as "ajs37deviceinit" and "ajs37backupinit".
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "deviceinit", out var deviceInitFile);
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "backupdeviceinit", out var deviceInitBackupFile);
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "init", out var aircraftInitFile);
                            PathDict.TryGetValue(_aircraft.AircraftFullName.ToLower() + "backupinit", out var aircraftInitBackupFile);
                            RestoreDefaultFile(deviceInitFile, deviceInitBackupFile);
                            RestoreDefaultFile(aircraftInitFile, aircraftInitBackupFile);
                            break;
                        }
                    case "SA342":
                        {
                            RestoreDefaultFile(deviceInitPathFC3, deviceInitBackupFC3);
                            break;
                        }
                    case "A-10A (FC3)":
                        {
                            // A-10A has its own A10A cockpit folder inside the shared FC3 folder,
                            // so it restores that pair instead of the left/right kneeboard
                            // scripts.
                            var deviceInit = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "A10A", "device_init.lua");
                            var deviceInitBackupPath = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "A10A", "device_init_original.lua");
                            RestoreDefaultFile(deviceInit, deviceInitBackupPath);
                            break;
                        }
                    case "F-15C (FC3)":
                        {
                            // Both sides are restored because UpdateFC3 rewrites both the left and
                            // the right device_init.
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    case "MiG-29A (FC3)":
                        {
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    case "MiG-29G (FC3)":
                        {
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    case "MiG-29S (FC3)":
                        {
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    case "Su-27 (FC3)":
                        {
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    case "Su-25 (FC3)":
                        {
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    case "Su-33 (FC3)":
                        {
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    case "J-11A (FC3)":
                        {
                            RestoreDefaultFile(deviceInitPathFCLeft, deviceInitBackupFCLeft);
                            RestoreDefaultFile(deviceInitPathFCRight, deviceInitBackupFCRight);
                            break;
                        }
                    default:
                        {
                            // An aircraft whose path contains the saved-games path has its pair
                            // rebuilt from the saved-games root instead of the install root.
                            // Contains is a plain, case-sensitive substring test on the stored
                            // path.
                            if (_aircraft.AircraftPath.Contains(_dcsSavedGamesPath))
                            {
                                RestoreDefaultFile(
                                    Path.Combine(_dcsSavedGamesPath, "Mods", "aircraft", _aircraft.AircraftFullName, "Cockpit", "Scripts", "device_init.lua"),
                                    Path.Combine(_dcsSavedGamesPath, "Mods", "aircraft", _aircraft.AircraftFullName, "Cockpit", "Scripts", "device_init_original.lua"));
                            }
                            else
                            {
                                // Any other unlisted aircraft uses the standard Cockpit/Scripts
                                // pair under the install root.
                                RestoreDefaultFile(deviceInitPath, deviceInitBackup);
                            }
                            break;
                        }
                }


            }
            MessageBox.Show("All aircraft kneeboards have been reset to their defaults.", "Reset Complete", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// FC3 aircraft share one left and one right device_init in the "Flaming Cliffs" cockpit
        /// folder, so both are rewritten, each through the full UpdateAllFC3 sequence. The
        /// per-aircraft config steps therefore run twice against the same _configPath, and the
        /// second pass overwrites the first with identical inputs.
        /// </summary>
        private static void UpdateFC3(string _dcsPath, string _savedGamesPath, ProfileModel _selectedProfile, DirectoryInfo _configPath, string aircraftname)
        {
            var deviceInitLeft = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardLeft", "device_init.lua");
            var deviceInitBackupLeft = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardLeft", "device_init_original.lua");

            var deviceInitRight = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardRight", "device_init.lua");
            var deviceInitBackupRight = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "KneeboardRight", "device_init_original.lua");
            // Left is processed before right; each call backs up and rewrites only its own
            // device_init.
            UpdateAllFC3(_dcsPath, _configPath, deviceInitLeft, deviceInitBackupLeft, _selectedProfile, aircraftname);
            UpdateAllFC3(_dcsPath, _configPath, deviceInitRight, deviceInitBackupRight, _selectedProfile, aircraftname);
        }

        /// <summary>
        /// This is the same sequence as UpdateAll, except the device_init rewrite inserts a
        /// run-time lookup by aircraft type instead of a fixed aircraft name. That lets one shared
        /// device_init serve every FC3 aircraft while the config files below still go to this
        /// aircraft's _configPath.
        /// </summary>
        private static void UpdateAllFC3(string _dcsPath, DirectoryInfo _configPath, string _deviceInitPath, string _deviceIntBackupPath, ProfileModel _selectedProfile, string _aircraftName)
        {
            ModifyFC3DeviceInit(_deviceInitPath, _deviceIntBackupPath, _aircraftName);
            CreateDirectory(_configPath);
            AddDeviceInit(_dcsPath, _configPath, _aircraftName);
            AddInit(_dcsPath, _configPath, _aircraftName);
            UpdateKneeboardPosition(_dcsPath, _selectedProfile, _configPath, false);
            UpdateObjectPage(_dcsPath, _selectedProfile, _configPath);
            UpdateOverlayPage(_dcsPath, _selectedProfile, _configPath, _aircraftName);
        }

        /// <summary>
        /// Builds one aircraft's full customisation as a chain of files. device_init is redirected
        /// to declare_kneeboard_device.lua in the custom folder, which AddDeviceInit writes. That
        /// file loads init.lua, which AddInit writes. init.lua in turn loads ViewportHandling.lua
        /// and the page files that the last three calls produce. The false argument selects the
        /// short ViewportHandling header.
        /// </summary>
        private static void UpdateAll(string _dcsPath, DirectoryInfo _configPath, string _deviceInitPath, string _deviceIntBackupPath, ProfileModel _selectedProfile, string _aircraftName)
        {
            ModifyDeviceInit(_deviceInitPath, _deviceIntBackupPath, _aircraftName);
            // The config directory must exist before the following steps copy into it, because
            // File.Copy into a missing directory throws DirectoryNotFoundException.
            CreateDirectory(_configPath);
            AddDeviceInit(_dcsPath, _configPath, _aircraftName);
            AddInit(_dcsPath, _configPath, _aircraftName);
            UpdateKneeboardPosition(_dcsPath, _selectedProfile, _configPath, false);
            UpdateObjectPage(_dcsPath, _selectedProfile, _configPath);
            UpdateOverlayPage(_dcsPath, _selectedProfile, _configPath, _aircraftName);
        }

        /// <summary>
        /// Rebuilds the live device_init from its backup, with the kneeboard declaration redirected
        /// to lfs.writedir() .. "Data/Kneeboard Builder Config/Custom Kneeboard
        /// Settings/&lt;aircraft&gt;/declare_kneeboard_device.lua". That is the folder
        /// AddDeviceInit fills when the config path matches it.
        /// </summary>
        private static void ModifyDeviceInit(string _origInitPath, string _backupPath, string _aircraftname)
        {
            var deviceInitPath = _origInitPath;
            var deviceInitBackupPath = _backupPath;
            // The backup is taken only when the live file exists and no backup does yet. Later
            // runs keep that first copy, so the untouched original survives repeated updates and
            // is what every rewrite reads.
            if (File.Exists(deviceInitPath))
            {
                if (!File.Exists(deviceInitBackupPath))
                {
                    File.Copy(deviceInitPath, deviceInitBackupPath);
                }
            }

            // All output goes to a temporary file first. The live file is replaced only after the
            // whole pass completes, so a read or write error leaves it as it was.
            var deviceInitTmpPath = CreateTmpFile();
            //if that aicraft is AJS37
            if (_aircraftname == "AJS37" && !_origInitPath.Contains("OpenBeta"))
            {
                // This branch is taken for the AJS37 when the path does not contain "OpenBeta". It
                // edits by line position rather than by content; any other aircraft or path takes
                // the content-matching branch below.
                try
                {
                    using var deviceInitStreamWriter = File.AppendText(deviceInitTmpPath);
                    // iCounter is the zero-based index of the line just read. Case 40 therefore
                    // blanks the 41st line, and case 74 replaces the 75th line with two lines: the
                    // kneeboard_implementation assignment and the redirected dofile. These
                    // positions assume the backup's exact line layout; any other layout gets the
                    // edits at whatever lines sit at those indexes.
                    var iCounter = 0;
                    string line;
                    // The source is the backup, not the live file, so a second run starts from the
                    // original content.
                    using var deviceInitStreamReader = new StreamReader(deviceInitBackupPath);
                    while ((line = deviceInitStreamReader.ReadLine()) != null)
                    {
                        switch (iCounter)
                        {
                            case 40:
                                line = "";
                                deviceInitStreamWriter.WriteLine(line);

                                break;
                            case 74:
                                line = "kneeboard_implementation = \"AJS37::KneeboardIndicator\"";
                                deviceInitStreamWriter.WriteLine(line);

                                line = "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname +
                                       "/declare_kneeboard_device.lua\")";
                                deviceInitStreamWriter.WriteLine(line);
                                break;
                            default:
                                deviceInitStreamWriter.WriteLine(line);
                                break;
                        }

                        iCounter++;
                    }
                    deviceInitStreamReader.Close();
                    deviceInitStreamWriter.Flush();
                    deviceInitStreamWriter.Close();
                }
                catch (Exception e)
                {
                    // On any exception, the message is shown and the method returns before the
                    // live file is touched.
                    MessageBox.Show(e.Message);
                    return;
                }
            }
            else
            {
                try
                {
                    using var deviceInitStreamWriter = File.AppendText(deviceInitTmpPath);
                    string line;
                    using var deviceInitStreamReader = new StreamReader(deviceInitBackupPath);
                    while ((line = deviceInitStreamReader.ReadLine()) != null)
                    {
                        // Lines are matched whole and verbatim, so each known spelling of the
                        // declaration needs its own case: with and without spaces around the ..
                        // operator, and the _left variant. All three become the same per-aircraft
                        // declare_kneeboard_device.lua path. A line differing by even one space or
                        // by indentation is copied unchanged.
                        switch (line)
                        {
                            case @"dofile(LockOn_Options.common_script_path..""KNEEBOARD/declare_kneeboard_device.lua"")":
                                line = "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname +
                                       "/declare_kneeboard_device.lua\")";
                                deviceInitStreamWriter.WriteLine(line);

                                break;
                            case @"dofile(LockOn_Options.common_script_path .. ""KNEEBOARD/declare_kneeboard_device.lua"")":
                                line = "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname +
                                       "/declare_kneeboard_device.lua\")";
                                deviceInitStreamWriter.WriteLine(line);

                                break;
                            case @"dofile(LockOn_Options.common_script_path..""KNEEBOARD/declare_kneeboard_device_left.lua"")":
                                line = "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname +
                                       "/declare_kneeboard_device.lua\")";
                                deviceInitStreamWriter.WriteLine(line);

                                break;
                            default:
                                deviceInitStreamWriter.WriteLine(line);
                                break;
                        }

                    }
                    deviceInitStreamReader.Close();
                    deviceInitStreamWriter.Flush();
                    deviceInitStreamWriter.Close();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    return;
                }
            }


            // Deleting and then copying replaces the live file with the finished temp file. The
            // temp file is removed afterwards.
            if (File.Exists(deviceInitPath))
            {
                File.Delete(deviceInitPath);
            }

            File.Copy(deviceInitTmpPath, deviceInitPath);
            DeleteTmpFile(deviceInitTmpPath);
        }


        /// <summary>
        /// Uses the same backup, temp-file and replace steps as ModifyDeviceInit. Here the
        /// declaration is replaced with a Lua block that reads get_aircraft_type() at run time and
        /// loads that aircraft's custom declare_kneeboard_device.lua when lfs.attributes finds it,
        /// or the original default otherwise. No aircraft name is written into the output.
        /// </summary>
        private static void ModifyFC3DeviceInit(string _origInitPath, string _backupPath, string _aircraftname)
        {
            var deviceInitPath = _origInitPath;
            var deviceInitBackupPath = _backupPath;
            if (File.Exists(deviceInitPath))
            {
                if (!File.Exists(deviceInitBackupPath))
                {
                    File.Copy(deviceInitPath, deviceInitBackupPath);
                }
            }

            var deviceInitTmpPath = CreateTmpFile();

            try
            {
                using var deviceInitStreamWriter = File.AppendText(deviceInitTmpPath);
                string line;
                // This reads _backupPath directly; it is the same value as deviceInitBackupPath
                // above.
                using var deviceInitStreamReader = new StreamReader(_backupPath);
                while ((line = deviceInitStreamReader.ReadLine()) != null)
                {
                    switch (line)
                    {
                        case @"dofile(LockOn_Options.common_script_path..""KNEEBOARD/declare_kneeboard_device.lua"")":
                            // In Lua, nil or '' yields '', so the concatenation below still
                            // produces a string when no aircraft type is reported. The path then
                            // simply won't exist, and the else branch runs.
                            line = "local aircraft = get_aircraft_type() or ''";
                            deviceInitStreamWriter.WriteLine(line);

                            // For an aircraft type of "Su-27", newpath ends in "Custom Kneeboard
                            // Settings/Su-27/declare_kneeboard_device.lua". That is the file
                            // UpdateFC3 places there when the config path points at that folder.
                            line = "local newpath = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/\"..aircraft..\"/declare_kneeboard_device.lua\"";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "if lfs.attributes(newpath) then";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "\tdofile(newpath)";
                            deviceInitStreamWriter.WriteLine(line);
                            
                            line = "else";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "\tdofile(LockOn_Options.common_script_path..\"KNEEBOARD/declare_kneeboard_device.lua\") -- use default";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "end";
                            deviceInitStreamWriter.WriteLine(line);
                            break;

                        // For the left-side declaration, the fallback keeps the _left default
                        // script. The custom lookup still targets declare_kneeboard_device.lua in
                        // the aircraft folder.
                        case @"dofile(LockOn_Options.common_script_path..""KNEEBOARD/declare_kneeboard_device_left.lua"")":

                            line = "local aircraft = get_aircraft_type() or ''";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "local newpath = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/\"..aircraft..\"/declare_kneeboard_device.lua\"";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "if lfs.attributes(newpath) then";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "\tdofile(newpath)";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "else";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "    dofile(LockOn_Options.common_script_path..\"KNEEBOARD/declare_kneeboard_device_left.lua\") -- use default";
                            deviceInitStreamWriter.WriteLine(line);

                            line = "end";
                            deviceInitStreamWriter.WriteLine(line);
                            break;

                        default:
                            deviceInitStreamWriter.WriteLine(line);
                            break;
                    }

                }
                deviceInitStreamReader.Close();
                deviceInitStreamWriter.Flush();
                deviceInitStreamWriter.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }


            if (File.Exists(deviceInitPath))
            {
                File.Delete(deviceInitPath);
            }

            File.Copy(deviceInitTmpPath, deviceInitPath);
            DeleteTmpFile(deviceInitTmpPath);
        }

        /// <summary>
        /// DirectoryInfo.Create also creates any missing parent folders, and the Exists check skips
        /// the call when the folder is already there.
        /// </summary>
        private static void CreateDirectory(DirectoryInfo _configPath)
        {
            if (!_configPath.Exists)
            {
                _configPath.Create();
            }
        }

        /// <summary>
        /// Rewrites the FC3 entry.lua so each listed aircraft's make_flyable call names a cockpit
        /// folder of its own instead of the shared KneeboardLeft or KneeboardRight folder. For
        /// example, MiG-29A moves from /Cockpit/KneeboardLeft/ to /Cockpit/MiG-29A/. Like the
        /// device_init rewrites, it keeps entry_original.lua as a once-only backup and always reads
        /// from it.
        /// </summary>
        private static void AddFc3Support(string _dcsPath)
        {
            var entryPath = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "entry.lua");
            var entryPathBackup = Path.Combine(_dcsPath, "Mods", "aircraft", "Flaming Cliffs", "entry_original.lua");
            if (File.Exists(entryPath))
            {
                if (!File.Exists(entryPathBackup))
                {
                    File.Copy(entryPath, entryPathBackup);
                }
            }
            var entryInitTmpPath = CreateTmpFile();

            try
            {
                using var entryInitStreamWriter = File.AppendText(entryInitTmpPath);
                string line;
                // Reading the backup means aircraft already moved by an earlier run are matched
                // again from their original lines.
                using var entryStreamReader = new StreamReader(entryPathBackup);
                while ((line = entryStreamReader.ReadLine()) != null)
                {
                    switch (line)
                    {
                        // Each case compares the whole line exactly, including the spacing after
                        // the name. The F-15C pattern expects four spaces while its replacement
                        // writes a tab, so that output line differs in whitespace from its source.
                        case @"make_flyable('F-15C'    , current_mod_path..'/Cockpit/KneeboardRight/',F15FM, current_mod_path..'/Comm/F-15C.lua')":
                            line = "make_flyable('F-15C'\t, current_mod_path..'/Cockpit/F-15C/',F15FM, current_mod_path..'/Comm/F-15C.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        case "make_flyable('MiG-29A'\t, current_mod_path..'/Cockpit/KneeboardLeft/', nil, current_mod_path..'/Comm/MiG-29A.lua')":
                            line = "make_flyable('MiG-29A'\t, current_mod_path..'/Cockpit/MiG-29A/', nil, current_mod_path..'/Comm/MiG-29A.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        case "make_flyable('MiG-29G'\t, current_mod_path..'/Cockpit/KneeboardLeft/', nil, current_mod_path..'/Comm/MiG-29G.lua')":
                            line = "make_flyable('MiG-29G'\t, current_mod_path..'/Cockpit/MiG-29G/', nil, current_mod_path..'/Comm/MiG-29G.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        case "make_flyable('MiG-29S'\t, current_mod_path..'/Cockpit/KneeboardLeft/', nil, current_mod_path..'/Comm/MiG-29S.lua')":
                            line = "make_flyable('MiG-29S'\t, current_mod_path..'/Cockpit/MiG-29S/', nil, current_mod_path..'/Comm/MiG-29S.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        case "make_flyable('Su-25'\t, current_mod_path..'/Cockpit/KneeboardRight/', nil, current_mod_path..'/Comm/Su-25.lua')":
                            line = "make_flyable('Su-25'\t, current_mod_path..'/Cockpit/Su-25/', nil, current_mod_path..'/Comm/Su-25.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        // Only the cockpit path changes; the third argument, {self_ID,'Su27',old =
                        // true}, and the Comm script path are written back as they were.
                        case "make_flyable('Su-27'\t, current_mod_path..'/Cockpit/KneeboardLeft/', {self_ID,'Su27',old = true}, current_mod_path..'/Comm/Su-27.lua')":
                            line = "make_flyable('Su-27'\t, current_mod_path..'/Cockpit/Su-27/', {self_ID,'Su27',old = true}, current_mod_path..'/Comm/Su-27.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        case "make_flyable('Su-33'\t, current_mod_path..'/Cockpit/KneeboardLeft/', nil, current_mod_path..'/Comm/Su-33.lua')":
                            line = "make_flyable('Su-33'\t, current_mod_path..'/Cockpit/Su-33/', nil, current_mod_path..'/Comm/Su-33.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        case "make_flyable('J-11A'\t, current_mod_path..'/Cockpit/KneeboardLeft/', nil, current_mod_path..'/Comm/J-11A.lua')":
                            line = "make_flyable('J-11A'\t, current_mod_path..'/Cockpit/J-11A/', nil, current_mod_path..'/Comm/J-11A.lua')";
                            entryInitStreamWriter.WriteLine(line);

                            break;
                        default:
                            entryInitStreamWriter.WriteLine(line);
                            break;
                    }

                }
                entryStreamReader.Close();
                entryInitStreamWriter.Flush();
                entryInitStreamWriter.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }


            if (File.Exists(entryPath))
            {
                File.Delete(entryPath);
            }

            File.Copy(entryInitTmpPath, entryPath);
            DeleteTmpFile(entryInitTmpPath);
        }

        /// <summary>
        /// Copies the install's common declare_kneeboard_device.lua into configPath, replacing its
        /// two init_script lines so the device loads the per-aircraft init.lua that AddInit writes
        /// into the same folder. Every other line is copied unchanged.
        /// </summary>
        private static void AddDeviceInit(string _dcsPath, DirectoryInfo configPath, string _aircraftname, string[] _optionalInitParams = null)
        {
            var dcsPath = Path.Combine(_dcsPath, "Scripts", "Aircrafts", "_Common", "Cockpit", "KNEEBOARD", "declare_kneeboard_device.lua");
            var deviceInitPath = Path.Combine(configPath.FullName, "declare_kneeboard_device.lua");

            if (File.Exists(dcsPath))
            {

                var deviceInitTmpPath = CreateTmpFile();
                string init_script;
                string isLeft;
                // With no optional parameters, both lines point at the same per-aircraft init.lua,
                // so left and right kneeboards share one init. If parameters are given, element 0
                // replaces the init_script line and element 1 the is_left line, so the array needs
                // at least two entries.
                if (_optionalInitParams == null)
                {
                    init_script = "local \t\t\tinit_script = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname + "/init.lua\"";
                    isLeft = @"if is_left then init_script = lfs.writedir()..""Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname + @"/init.lua"" end";
                }
                else
                {
                    init_script = _optionalInitParams[0];
                    isLeft = _optionalInitParams[1];

                }
                try
                {
                    using var deviceInitStreamWriter = File.AppendText(deviceInitTmpPath);
                    string line;
                    using var deviceInitStreamReader = new StreamReader(dcsPath);
                    while ((line = deviceInitStreamReader.ReadLine()) != null)
                    {
                        switch (line)
                        {
                            // The match includes the three tab characters between local and
                            // init_script; a source file spaced differently keeps its default
                            // line.
                            case "local \t\t\tinit_script = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/init.lua\"":
                                line = init_script;
                                deviceInitStreamWriter.WriteLine(line);

                                break;
                            case @"if is_left then init_script = LockOn_Options.common_script_path..""KNEEBOARD/indicator/init_left.lua"" end":
                                line = isLeft;
                                deviceInitStreamWriter.WriteLine(line);
                                break;
                            default:
                                deviceInitStreamWriter.WriteLine(line);
                                break;
                        }
                    }
                    deviceInitStreamReader.Close();
                    deviceInitStreamWriter.Flush();
                    deviceInitStreamWriter.Close();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    return;
                }

                // The existing custom copy is deleted only after the temp file is complete, then
                // replaced with it.
                if (File.Exists(deviceInitPath))
                {
                    File.Delete(deviceInitPath);
                }
                File.Copy(deviceInitTmpPath, deviceInitPath);
                DeleteTmpFile(deviceInitTmpPath);
            }
            else
            {
                // Nothing is written when the common source is missing; the box names the path
                // that was expected.
                Xceed.Wpf.Toolkit.MessageBox.Show("Could not find the file in the DCS World Directory at: " + dcsPath,
                    "Declare_kneeboard_device.lua Not Found", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Copies the common indicator init.lua into configPath. It points the ViewportHandling
        /// include and the OVERLAY and OBJECTS page entries at per-aircraft files in the same
        /// Custom Kneeboard Settings folder: ViewportHandling.lua from UpdateKneeboardPosition,
        /// objects_page.lua from UpdateObjectPage, and overlay_page.lua.
        /// </summary>
        private static void AddInit(string _dcsPath, DirectoryInfo configPath, string _aircraftName)
        {
            var initPathDcs = Path.Combine(_dcsPath, "Scripts", "Aircrafts", "_Common", "Cockpit", "KNEEBOARD", "indicator", "init.lua");
            var initPathCustom = Path.Combine(configPath.FullName, "init.lua");

            if (File.Exists(initPathDcs))
            {

                var customInitTmpPath = CreateTmpFile();
                try
                {
                    using var customInitStreamWriter = File.AppendText(customInitTmpPath);
                    string line;
                    using var customInitStreamReader = new StreamReader(initPathDcs);
                    while ((line = customInitStreamReader.ReadLine()) != null)
                    {
                        switch (line)
                        {
                            // Redirecting this include is what makes the profile's knee size and
                            // position, written by UpdateKneeboardPosition, take effect.
                            case "dofile(LockOn_Options.common_script_path..\"ViewportHandling.lua\")":
                                line = "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName + "/ViewportHandling.lua\")";
                                customInitStreamWriter.WriteLine(line);

                                break;

                            case "\t[OVERLAY]  = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/overlay_page.lua\",":
                                line = "\t[OVERLAY]  = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName +
                                       "/overlay_page.lua\",";
                                customInitStreamWriter.WriteLine(line);

                                break;
                            // This custom_overlays line is redirected only for AJS37. For any
                            // other aircraft it is written unchanged.
                            case "\t[OVERLAY]  =LockOn_Options.script_path\t\t  ..\"KNEEBOARD/indicator/custom_overlays.lua\", --LockOn_Options.common_script_path..\"KNEEBOARD/indicator/overlay_page.lua\",":
                                if (_aircraftName == "AJS37")
                                {
                                    line = "\t[OVERLAY]  = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName +
                                           "/overlay_page.lua\",";
                                    customInitStreamWriter.WriteLine(line);

                                    break;
                                }
                                customInitStreamWriter.WriteLine(line);

                                break;
                            // The AJS37 mask line is redirected to custom_overlay_mask.lua in the
                            // aircraft folder; for any other aircraft the line is written
                            // unchanged.
                            case "\t[OVERLAY2] = LockOn_Options.script_path\t\t  ..\"KNEEBOARD/indicator/custom_overlay_mask.lua\",":
                                if (_aircraftName == "AJS37")
                                {
                                    line = "\t[OVERLAY2]  = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName +
                                           "/custom_overlay_mask.lua\",";
                                    customInitStreamWriter.WriteLine(line);

                                    break;
                                }
                                customInitStreamWriter.WriteLine(line);

                                break;
                            case "\t[OVERLAY2] = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/overlay2_page.lua\",":
                                // This check lowercases the name, so any casing of "mig-21bis"
                                // matches, unlike the exact-case AJS37 checks above. The standard
                                // OVERLAY2 page is redirected to the aircraft's
                                // custom_overlay_mask.lua.
                                if (_aircraftName.ToLower() == "mig-21bis")
                                {
                                    line = "\t[OVERLAY2]  = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName +
                                           "/custom_overlay_mask.lua\",";
                                    customInitStreamWriter.WriteLine(line);

                                    break;
                                }
                                customInitStreamWriter.WriteLine(line);

                                break;
                            // The objects page is redirected for every aircraft whose init.lua
                            // contains this exact line, pairing with the objects_page.lua that
                            // UpdateObjectPage writes.
                            case "\t[OBJECTS]  = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/objects_page.lua\",":
                                line = "\t[OBJECTS]  = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName + "/objects_page.lua\",";
                                customInitStreamWriter.WriteLine(line);

                                break;
                            default:
                                customInitStreamWriter.WriteLine(line);
                                break;
                        }
                    }
                    customInitStreamReader.Close();
                    customInitStreamWriter.Flush();
                    customInitStreamWriter.Close();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    return;
                }

                // The custom init.lua is replaced only after the full pass; on an exception, the
                // return above leaves the previous copy in place.
                if (File.Exists(initPathCustom))
                {
                    File.Delete(initPathCustom);
                }
                File.Copy(customInitTmpPath, initPathCustom);
                DeleteTmpFile(customInitTmpPath);
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Could not find the file in the DCS World Directory at: " + initPathDcs, "init.lua Not Found", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Writes configPath/ViewportHandling.lua. A header of Lua locals from the profile goes
        /// into a temp file, and that temp file and the common ViewportHandling.lua are then handed
        /// to UpdateTmpFileWithOldFile. A null profile makes the call do nothing, without a
        /// message.
        /// </summary>
        public static void UpdateKneeboardPosition(string _dcsPath, ProfileModel _selectedProfile, DirectoryInfo configPath, bool _extraLines)
        {
            var viewportHandlingDcsPath = Path.Combine(_dcsPath, "Scripts", "Aircrafts", "_Common", "Cockpit", "ViewportHandling.lua");
            var viewportHandlingPath = Path.Combine(configPath.FullName, "ViewportHandling.lua");

            if (_selectedProfile != null)
            {
                if (File.Exists(viewportHandlingDcsPath))
                {
                    var viewportHandlingFileTempPath = CreateTmpFile();
                    string[] initText = null;
                    // _extraLines adds aspect, zoom_value and default_width assignments after the
                    // four knee locals. UpdateAll and UpdateAllFC3 both pass false.
                    if (_extraLines)
                    {
                        initText = new[]
                            {
                            "local kneeY = " + _selectedProfile.KneeY.ToString(),
                            "local kneeX = " + _selectedProfile.KneeX.ToString(),
                            "local kneePosY = " + _selectedProfile.KneePosY * 3,
                            "local kneePosX = " + _selectedProfile.KneePosX * 3,
                            "aspect = 2/3",
                            "zoom_value = 0.5",
                            "default_width = 0.25 * LockOn_Options.screen.height",
                        };
                    }
                    else
                    {
                        // Sizes are written as stored, but positions are multiplied by 3 before
                        // concatenation. For example, a KneePosY of 2 becomes "local kneePosY = 6"
                        // and a KneeY of 2 stays "local kneeY = 2".
                        initText = new[]
                        {
                            "local kneeY = " + _selectedProfile.KneeY.ToString(),
                            "local kneeX = " + _selectedProfile.KneeX.ToString(),
                            "local kneePosY = " + _selectedProfile.KneePosY * 3,
                            "local kneePosX = " + _selectedProfile.KneePosX * 3,
                        };
                    }

                    // The header lines go in first, before the common file is handed to
                    // UpdateTmpFileWithOldFile.
                    UpdateTmpFileMultipleLines(viewportHandlingFileTempPath, initText);
                    // A false result stops here, before the existing custom ViewportHandling.lua
                    // is deleted.
                    if (!UpdateTmpFileWithOldFile(viewportHandlingFileTempPath, viewportHandlingDcsPath))
                    {
                        return;
                    }
                    // File.Delete does not throw when the file is absent, so a first run needs no
                    // existence check here, provided configPath itself exists.
                    File.Delete(viewportHandlingPath);
                    File.Copy(viewportHandlingFileTempPath, viewportHandlingPath);
                    DeleteTmpFile(viewportHandlingFileTempPath);
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Could not find the file in the DCS World Directory at: " + viewportHandlingDcsPath,
                        "ViewportHandling.lua Not Found", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Writes configPath/objects_page.lua the same way. A header of colour locals from the
        /// profile goes into a temp file, and that temp file and the common objects_page.lua are
        /// then handed to UpdateTmpFileWithOldObjectsFile. The profile's colour properties are read
        /// without a null check, so callers must pass a profile.
        /// </summary>
        public static void UpdateObjectPage(string _dcsPath, ProfileModel _selectedProfile, DirectoryInfo configPath)
        {
            var objectsPageDcsPath = Path.Combine(_dcsPath, "Scripts", "Aircrafts", "_Common", "Cockpit", "KNEEBOARD", "indicator", "objects_page.lua");
            var objectsPagePath = Path.Combine(configPath.FullName, "objects_page.lua");

            if (File.Exists(objectsPageDcsPath))
            {
                var objectsPageFileTempPath = CreateTmpFile();

                // Each colour group (objects, self, font) is four R, G, B, A locals, separated by
                // blank lines. SELF_OBJECTS is built from the self colour locals, so it has to
                // come after them in the header.
                var initText = new[]
                {
                "local objectsR = " + _selectedProfile.ObjectColorR.ToString(),
                "local objectsG = " + _selectedProfile.ObjectColorG.ToString(),
                "local objectsB = " + _selectedProfile.ObjectColorB.ToString(),
                "local objectsA = " + _selectedProfile.ObjectColorA.ToString(),
                "",
                "local selfR = " + _selectedProfile.SelfColorR.ToString(),
                "local selfG = " + _selectedProfile.SelfColorG.ToString(),
                "local selfB = " + _selectedProfile.SelfColorB.ToString(),
                "local selfA = " + _selectedProfile.SelfColorA.ToString(),
                "",
                "local fontR = " + _selectedProfile.FontColorR.ToString(),
                "local fontG = " + _selectedProfile.FontColorG.ToString(),
                "local fontB = " + _selectedProfile.FontColorB.ToString(),
                "local fontA = " + _selectedProfile.FontColorA.ToString(),
                "",
                @"local SELF_OBJECTS = MakeMaterial(""Bazar/Textures/AvionicsCommon/kneeboard_indication.tga"",{selfR,selfG,selfB,selfA})",
                ""
            };

                UpdateTmpFileMultipleLines(objectsPageFileTempPath, initText);
                // A false result returns without deleting or replacing the existing
                // objects_page.lua.
                if (!UpdateTmpFileWithOldObjectsFile(objectsPageFileTempPath, objectsPageDcsPath))
                {
                    return;
                }

                if (File.Exists(objectsPagePath))
                {
                    File.Delete(objectsPagePath);
                }
                // The delete-then-copy replaces any earlier custom objects page with the newly
                // built one.
                File.Copy(objectsPageFileTempPath, objectsPagePath);
                DeleteTmpFile(objectsPageFileTempPath);
            }
            else
            {
                if (objectsPageDcsPath != null)
                    Xceed.Wpf.Toolkit.MessageBox.Show(
                        "Could not find the file Objects Page file in the DCS World Directory at: " + objectsPageDcsPath +
                        " \n\n" + "Please confirm the DCS Install Directory in Options-> Preferences",
                        "Object Page File Not Found", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
            }
        }
    }
}
