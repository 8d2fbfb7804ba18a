/*
 * Most of the code regenerates Lua scripts through one pattern. A temporary file gets a block of
 * generated Lua lines first, the source script is appended line by line with exact-match lines
 * swapped for new text, and the result is copied over a target before the temporary file is
 * deleted. The order matters because the copy opens the temporary file with File.AppendText, so
 * the generated block ends up ahead of the copied lines. The same class also carries settings over
 * from an older config and runs the update check, which flows through CheckForUpdates,
 * ShowTaskDialog and then ApplyUpdate or CleanUpdate. It also runs the import workflow, where
 * BrowseForFile fills FileList, the worker converts it and the completion handler clears FileList
 * and reports _conversionErrors.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Hardcodet.Wpf.TaskbarNotification;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using System.Windows;
using Ookii.Dialogs.Wpf;
using KneeboardBuilder.Models;
using KneeboardBuilder.Helpers;
using NReco.PdfGenerator;

namespace KneeboardBuilder.Viewmodels
{
    public partial class MainViewModel: BaseViewModel
    {
        /// <summary>
        /// Builds overlay_page.lua inside configPath from a source overlay script, with the line
        /// colour of the selected profile declared at the top. When the source file is missing,
        /// nothing is written and no message is shown.
        /// </summary>
        public static void UpdateOverlayPage(string _dcsPath, ProfileModel _selectedProfile, DirectoryInfo configPath, string aircraftName)
        {
            // This is the default source, used for every aircraft except AJS37.
            string origPath = Path.Combine(new[] { _dcsPath,
                    "Scripts", "Aircrafts", "_Common",
                    "Cockpit", "KNEEBOARD", "indicator",
                    "overlay_page.lua"});

            // For AJS37 the source path comes from PathDict. If the "ajs37overlay" key is absent,
            // TryGetValue leaves temp null, File.Exists(null) returns false, and the method does
            // nothing.
            if (aircraftName == "AJS37")
            {
                string temp;
                BaseViewModel.PathDict.TryGetValue("ajs37overlay", out temp);
                origPath = temp;
            }

            // Any earlier overlay_page.lua in configPath is replaced once the copy below succeeds.
            string kneeboardFile = Path.Combine(configPath.FullName, "overlay_page.lua");

            if (File.Exists(origPath))
            {
                string tmpKneeboardFile = CreateTmpFile();
                // These lines become the head of the generated file and declare LINE_COLOR, which
                // the flight_plan_line substitution refers to. For example, a LineColorR of 255
                // produces "local lineR = 255".
                string[] lines = new string[]
                    {
                        "local lineR = " + _selectedProfile.LineColorR.ToString(),
                        "local lineG = " + _selectedProfile.LineColorG.ToString(),
                        "local lineB = " + _selectedProfile.LineColorB.ToString(),
                        "local lineA = " + _selectedProfile.LineColorA.ToString(),
                        "",
                        "local LINE_COLOR = MakeMaterial(nil,{lineR,lineG,lineB,lineA})",
                        ""
                    };
                // This is written before the source is appended, so the colour locals are defined
                // before the copied script uses LINE_COLOR.
                UpdateTmpFileMultipleLines(tmpKneeboardFile, lines);
                // On a read or write failure the user has already seen the message, and the
                // existing overlay_page.lua in configPath is left as it was.
                if (!UpdateTmpFileWithOldOverlayFile(tmpKneeboardFile, origPath))
                {
                    return;
                }
                // File.Copy without the overwrite flag throws when the target exists, so the old
                // file is removed first.
                if (File.Exists(kneeboardFile))
                {
                    File.Delete(kneeboardFile);
                }
                File.Copy(tmpKneeboardFile, kneeboardFile);
                DeleteTmpFile(tmpKneeboardFile);

                // Each aircraft gets its own mask as custom_overlay_mask.lua: the AJS37 mask for
                // AJS37 and the MiG-21 mask for MiG-21bis.
                string ajs37ovMask;
                // A missing PathDict key yields null, and File.Exists(null) is false, so the copy
                // is skipped instead of throwing.
                BaseViewModel.PathDict.TryGetValue("ajs37overlaymask", out ajs37ovMask);
                if (aircraftName == "AJS37" && File.Exists(ajs37ovMask))
                {
                    File.Copy(ajs37ovMask, Path.Combine(configPath.FullName, "custom_overlay_mask.lua"), true);
                }
                string mig21ovMask;
                BaseViewModel.PathDict.TryGetValue("mig-21bisoverlaymask", out mig21ovMask);
                if (aircraftName == "MiG-21bis" && File.Exists(mig21ovMask))
                {
                    File.Copy(mig21ovMask, Path.Combine(configPath.FullName, "custom_overlay_mask.lua"), true);
                }
            }
        }
        /// <summary>
        /// This appends currentFile to tmpFile line by line and rewrites three exact lines. A line
        /// that differs in any whitespace is copied unchanged. Returns false when reading or
        /// writing fails.
        /// </summary>
        static private bool UpdateTmpFileWithOldObjectsFile(string tmpFile, string currentFile)
        {
            // The switch compares whole lines, tabs and spaces included.
            try
            {
                using StreamWriter sw = File.AppendText(tmpFile);

                string line;
                using StreamReader sr = new StreamReader(currentFile);
                // ReadLine returns null only at end of stream, which ends the loop.
                while ((line = sr.ReadLine()) != null)
                {
                    if (line != null)
                    {
                        switch (line)
                        {
                            // The replacement uses objectsR, objectsG, objectsB and objectsA,
                            // which this method does not declare. They resolve only if the text
                            // already in tmpFile defines them.
                            case "local OBJECTS\t  = MakeMaterial(\"Bazar/Textures/AvionicsCommon/kneeboard_indication.tga\",MARK_COLOR)":
                                string newObjectsMaterial = "local OBJECTS\t  = MakeMaterial(\"Bazar/Textures/AvionicsCommon/kneeboard_indication.tga\",{objectsR,objectsG,objectsB,objectsA})";
                                sw.WriteLine(newObjectsMaterial);
                                break;
                            // The same applies here to fontR, fontG, fontB and fontA, which
                            // replace MARK_COLOR as the font colour.
                            case "local FONT_   = MakeFont({used_DXUnicodeFontData = \"font_dejavu_lgc_sans_22\"},MARK_COLOR)":
                                string newFontMaterial = "local FONT_   = MakeFont({used_DXUnicodeFontData = \"font_dejavu_lgc_sans_22\"},{fontR,fontG,fontB,fontA})";
                                sw.WriteLine(newFontMaterial);
                                break;
                            // The only change is a fourth argument, SELF_OBJECTS, added to the
                            // element_40x40 call.
                            case "el_self_mark_point \t\t\t\t\t = element_40x40(\"el_self_mark_point\",204,4)":
                                string newMarkPointLine = "el_self_mark_point \t\t\t\t\t = element_40x40(\"el_self_mark_point\",204,4,SELF_OBJECTS)";
                                sw.WriteLine(newMarkPointLine);
                                break;
                            default:
                                sw.WriteLine(line);
                                break;
                        }
                    }


                }
                sr.Close();

                sw.Flush();
                sw.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user but not rethrown. The caller gets false and keeps
                // its file instead of copying the partly written temporary file over it.
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This appends currentFile to tmpFile. Only the exact flight_plan_line material line is
        /// rewritten to use LINE_COLOR. Returns false when reading or writing fails.
        /// </summary>
        static private bool UpdateTmpFileWithOldOverlayFile(string tmpFile, string currentFile)
        {
            // Lines are written back one by one with WriteLine, so the output uses the writer's
            // newline sequence whatever the source file used.
            try
            {
                using StreamWriter sw = File.AppendText(tmpFile);

                string line;
                using StreamReader sr = new StreamReader(currentFile);
                while ((line = sr.ReadLine()) != null)
                {
                    // The match needs exactly two tab characters before "= TST". For example,
                    // "flight_plan_line.material\t\t= TST" becomes "flight_plan_line.material\t\t=
                    // LINE_COLOR", and a version with spaces is copied as it is.
                    if (line != null && line == "flight_plan_line.material\t\t= TST")
                    {
                        string newLine = "flight_plan_line.material\t\t= LINE_COLOR";
                        sw.WriteLine(newLine);
                    }
                    else
                    {
                        sw.WriteLine(line);
                    }
                }
                sr.Close();

                sw.Flush();
                sw.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the listed appSettings keys from the config file at xmlpath and writes each
        /// non-blank value into the running application's settings through AddUpdateAppSettings.
        /// Keys that are missing or blank in the old file keep their current values.
        /// </summary>
        private void RetrieveSettingsAfterUpdate(string xmlpath)
        {

            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();

            fileMap.ExeConfigFilename = xmlpath;

            // Opening the mapped file happens outside the try block, so a failure to open or parse
            // it reaches the caller.
            var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            // Any exception in the block stops the rest of the copy. Keys already written stay
            // written, and the later ones are not carried over. Both catch clauses swallow the
            // exception.
            try
            {
                // Every key is read before any value is written back. A key missing from the old
                // file reads as null and is skipped below, so the other settings are still carried
                // over.
                var strDPI = config.AppSettings.Settings["DpiSetting"]?.Value;
                var strDCSpath = config.AppSettings.Settings["DCSpath"]?.Value;
                var strSavedGamesDCSpath = config.AppSettings.Settings["SavedGamesPath"]?.Value;
                // Settings
                var strPriorVersion = config.AppSettings.Settings["PriorVersion"]?.Value;
                var strPriorComponents = config.AppSettings.Settings["PriorComponents"]?.Value;
                var strAllowUpdate = config.AppSettings.Settings["AllowUpdate"]?.Value;
                var strNotifications = config.AppSettings.Settings["Notifications"]?.Value;
                var strOpenBeta = config.AppSettings.Settings["OpenBeta"]?.Value;
                var strKeepClear = config.AppSettings.Settings["KeepClear"]?.Value;
                var strMig21KeepClear = config.AppSettings.Settings["Mig21KeepClear"]?.Value;
                var strMig21Kneeboard = config.AppSettings.Settings["UseDefaultKneeboardMig21"]?.Value;

                // The first three keys are tested with IsNullOrEmpty and the rest with
                // IsNullOrWhiteSpace. A value of "   " for DCSpath is therefore carried over,
                // while the same value for OpenBeta is skipped.
                if (!string.IsNullOrEmpty(strDPI))
                {
                    AddUpdateAppSettings("DpiSetting", strDPI);
                }
                if (!string.IsNullOrEmpty(strDCSpath))
                {
                    AddUpdateAppSettings("DCSpath", strDCSpath);
                }
                if (!string.IsNullOrEmpty(strSavedGamesDCSpath))
                {
                    AddUpdateAppSettings("SavedGamesPath", strSavedGamesDCSpath);
                }
                if (!string.IsNullOrWhiteSpace(strPriorVersion))
                {
                    AddUpdateAppSettings("PriorVersion", strPriorVersion);
                }
                if (!string.IsNullOrWhiteSpace(strPriorComponents))
                {
                    AddUpdateAppSettings("PriorComponents", strPriorComponents);
                }
                if (!string.IsNullOrWhiteSpace(strAllowUpdate))
                {
                    AddUpdateAppSettings("AllowUpdate", strAllowUpdate);
                }
                if (!string.IsNullOrWhiteSpace(strNotifications))
                {
                    AddUpdateAppSettings("Notifications", strNotifications);
                }
                if (!string.IsNullOrWhiteSpace(strOpenBeta))
                {
                    AddUpdateAppSettings("OpenBeta", strOpenBeta);
                }
                if (!string.IsNullOrWhiteSpace(strKeepClear))
                {
                    AddUpdateAppSettings("KeepClear", strKeepClear);
                }
                if (!string.IsNullOrWhiteSpace(strMig21KeepClear))
                {
                    AddUpdateAppSettings("Mig21KeepClear", strMig21KeepClear);
                }
                if (!string.IsNullOrWhiteSpace(strMig21Kneeboard))
                {
                    AddUpdateAppSettings("UseDefaultKneeboardMig21", strMig21Kneeboard);
                }
            }
            catch (NullReferenceException e)
            {
                string er = e.Message;
            }
            catch (Exception ee)
            {
                string er = ee.Message;
            }
        }

        /// <summary>
        /// Rewrites findmission.lua in place only while its first line is still the commented-out
        /// mdir placeholder. A local mdir assignment pointing at the user's temp DCS folder is
        /// inserted ahead of the original text.
        /// </summary>
        private void ModifyFSlua(string _kneeboardDataPath)
        {
            string origPath = Path.Combine(_kneeboardDataPath, "findmission.lua");
            if (File.Exists(origPath))
            {
                bool needsToCopy = false;
                using (StreamReader sr = new StreamReader(origPath))
                {
                    // Only the first line is checked. After a rewrite the first line is the new
                    // local mdir assignment, so later calls leave the file alone.
                    if(sr.ReadLine() == "--local mdir = '' --Enter your 'AppData\\Local\\Temp\\DCS' folderpath here and uncomment this line")
                    {
                        needsToCopy = true;
                    }
                }

                if (needsToCopy)
                {
                    string tmpFile = CreateTmpFile();
                    string currentTempDir = Path.Combine(System.IO.Path.GetTempPath(), "DCS");
                    // Backslashes are doubled for the single-quoted Lua string literal. For
                    // example, C:\Temp\DCS is written as 'C:\\Temp\\DCS', which Lua reads back as
                    // C:\Temp\DCS.
                    currentTempDir = currentTempDir.Replace(@"\", @"\\");
                    string[] lines = new string[]
                        {
                        $"local mdir = '{currentTempDir}'"
                        };
                    UpdateTmpFileMultipleLines(tmpFile, lines);
                    // The rest of the file goes through UpdateTmpFileWithOldObjectsFile, so any of
                    // its three exact lines found here are rewritten too. Every other line,
                    // including the original placeholder, is copied unchanged below the new mdir
                    // line.
                    if (!UpdateTmpFileWithOldObjectsFile(tmpFile, origPath))
                    {
                        return;
                    }

                    // The original is deleted only after the temporary file is complete, because
                    // File.Copy without overwrite throws on an existing target.
                    File.Delete(origPath);
                    File.Copy(tmpFile, origPath);

                    DeleteTmpFile(tmpFile);
                }
            }
        }

        /// <summary>
        /// Switches the MIG-21bis device init file between the kneeboard-builder setup and its
        /// backed-up original, depending on UseDefaultKneeboardMig21 and LiteMode. Nothing happens
        /// when PathDict has no device-init path for the aircraft.
        /// </summary>
        private void FixMig21Kneeboard()
        {
            string aircraftName = "MIG-21bis";
            // The key is built and then lowercased, so "MIG-21bisDeviceInitPath" is looked up as
            // "mig-21bisdeviceinitpath". PathDict entries must be stored under lowercase keys.
            if (PathDict.TryGetValue($"{aircraftName}DeviceInitPath".ToLower(), out var origPath))
            {
                PathDict.TryGetValue($"{aircraftName}BackupDeviceInitPath".ToLower(), out var backupPath);
                if (UseDefaultKneeboardMig21 && !LiteMode)
                {
                    // The backup is taken only when none exists, so later runs never overwrite the
                    // first saved copy with an already modified file.
                    if (File.Exists(origPath) && !File.Exists(backupPath))
                    {
                        File.Copy(origPath, backupPath, true);
                    }
                    var dataLinesToAdd = new[] {
                        $"dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/{aircraftName}/declare_kneeboard_device.lua\")"
                    };

                    // The original file, two marker strings and the dofile line are handed to
                    // ReplaceSpecialAircraftKneeboardFiles, which decides how they are applied.
                    ReplaceSpecialAircraftKneeboardFiles(origPath, "--/N/ feb 2014", "}", dataLinesToAdd);
                }
                else
                {
                    // Without a backup there is nothing to restore, and the current file is left
                    // as it is.
                    if (File.Exists(backupPath))
                    {
                        if (File.Exists(origPath))
                        {
                            // Resetting the attributes to Normal clears a read-only flag, which
                            // would otherwise make the overwriting File.Copy fail.
                            File.SetAttributes(origPath, FileAttributes.Normal);
                        }
                        File.Copy(backupPath, origPath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the MIG-21bis kneeboard device init.lua with the common one, but only when both
        /// files exist and the aircraft file still begins with the geo_center line. The aircraft's
        /// own file is saved as init-original.lua first.
        /// </summary>
        private void ModifyMig21KneeboardInit()
        {
            string mig21InitPath = Path.Combine(DCSpath, "Mods\\aircraft\\MIG-21bis\\Cockpit\\KNEEBOARD\\device\\init.lua");
            string commonInitPath = Path.Combine(DCSpath, "Scripts\\Aircrafts\\_Common\\Cockpit\\KNEEBOARD\\device\\init.lua");

            if (File.Exists(mig21InitPath) && File.Exists(commonInitPath))
            {
                bool needsToCopy = false;
                using (StreamReader sr = new StreamReader(mig21InitPath))
                {
                    // The comparison expects a tab before "= lo_to_geo_coords(0,0)". Any other
                    // first line, or an empty file where ReadLine returns null, leaves needsToCopy
                    // false.
                    if (sr.ReadLine() == "local geo_center \t= lo_to_geo_coords(0,0)")
                    {
                        needsToCopy = true;
                    }
                }

                if (needsToCopy)
                {
                    // Unlike the device-init backup in FixMig21Kneeboard, this backup is refreshed
                    // on every replacement because the old one is deleted first.
                    string mig21InitBackupPath = Path.Combine(DCSpath, "Mods\\aircraft\\MIG-21bis\\Cockpit\\KNEEBOARD\\device\\init-original.lua");
                    if (File.Exists(mig21InitBackupPath))
                    {
                        File.Delete(mig21InitBackupPath);
                    }
                    File.Copy(mig21InitPath, mig21InitBackupPath);

                    File.Delete(mig21InitPath);
                    File.Copy(commonInitPath, mig21InitPath);
                }
            }
        }

        /// <summary>
        /// Points the OBJECTS entry of the MIG-21bis indicator init.lua at mig21_objects_page.lua,
        /// after keeping a one-time copy named init_original.lua.
        /// </summary>
        private void ModifyMiG21InitLua(string _dcsPath)
        {
            string origPath = Path.Combine(new[] { _dcsPath,
                    "Mods", "aircraft", "MIG-21bis",
                    "Cockpit", "KNEEBOARD", "indicator",
                    "init.lua"});

            string backupPath = Path.Combine(new[] { _dcsPath,
                    "Mods", "aircraft", "MIG-21bis",
                    "Cockpit", "KNEEBOARD", "indicator",
                    "init_original.lua"});

            if (File.Exists(origPath))
            {
                // The backup is made only once, so it keeps the file as it was before the first
                // edit.
                if (!File.Exists(backupPath))
                {
                    File.Copy(origPath, backupPath);
                }

                // Line numbers start at 1, so a lineToAlter of 0 means that no line matched.
                int lineNumber = 1;
                int lineToAlter = 0;
                using (StreamReader sr = new StreamReader(origPath))
                {
                    while (!sr.EndOfStream)
                    {
                        // Each match overwrites lineToAlter, so if the line appears more than
                        // once, only the last match is changed. A match on the third line gives
                        // lineToAlter = 3.
                        if (sr.ReadLine() == "\t[OBJECTS]  = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/objects_page.lua\",")
                        {
                            lineToAlter = lineNumber;
                        }
                        lineNumber++;
                    }
                }

                // The 1-based number is handed to UpdateFileSingleLine together with the new text.
                // Once altered, the line no longer matches, so a second call finds nothing and
                // skips this step.
                if (lineToAlter != 0)
                {
                    // Line to change to not just use objects without default options
                    UpdateFileSingleLine(origPath, "\t[OBJECTS]  = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/mig21_objects_page.lua\",", lineToAlter);
                }
            }
        }
        /// <summary>
        /// Writes init.lua into configPath as a copy of the common indicator init.lua. Its
        /// ViewportHandling, overlay and objects references are redirected to the MiG-21bis files
        /// under lfs.writedir(). A missing source produces an error box and writes nothing.
        /// </summary>
        private static void AddMig21Init(string _dcsPath, DirectoryInfo configPath)
        {
            string origPath = Path.Combine(new[] { _dcsPath,
                    "Scripts", "Aircrafts", "_Common",
                    "Cockpit", "KNEEBOARD", "indicator",
                    "init.lua"});

            string kneeboardFile = Path.Combine(configPath.FullName, "init.lua");

            // The temporary file is created only when the source exists, so the not-found branch
            // leaves nothing behind.
            if (File.Exists(origPath))
            {
                string tmpKneeboardFile = CreateTmpFile();
                try
                {
                    using StreamWriter sw = File.AppendText(tmpKneeboardFile);

                    string line;
                    using StreamReader sr = new StreamReader(origPath);
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line != null)
                        {
                            // Each case must match a whole line exactly, including the leading tab
                            // and trailing comma of the table entries.
                            switch (line)
                            {
                                case "dofile(LockOn_Options.common_script_path..\"ViewportHandling.lua\")":
                                    string newViewportHandlingFile = "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/MiG-21bis/ViewportHandling.lua\")";
                                    sw.WriteLine(newViewportHandlingFile);
                                    break;
                                case "\t[OVERLAY]  = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/overlay_page.lua\",":
                                    string newOverlayFile = "\t[OVERLAY]  = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/MiG-21bis/overlay_page.lua\",";
                                    sw.WriteLine(newOverlayFile);
                                    break;
                                case "\t[OBJECTS]  = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/objects_page.lua\",":
                                    string newObjectsFile = "\t[OBJECTS]  = lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/MiG-21bis/objects_page.lua\",";
                                    sw.WriteLine(newObjectsFile);
                                    break;
                                default:
                                    sw.WriteLine(line);
                                    break;
                            }
                        }



                    }
                    sr.Close();

                    sw.Flush();
                    sw.Close();

                }
                catch (Exception ex)
                {
                    // A failure is reported and the existing file is kept, so no partly written
                    // temporary file is copied over it.
                    MessageBox.Show(ex.Message);
                    return;
                }


                // The copy happens after the try block has closed both streams, so the temporary
                // file is complete when it is copied.
                if (File.Exists(kneeboardFile))
                {
                    File.Delete(kneeboardFile);
                }
                File.Copy(tmpKneeboardFile, kneeboardFile);
                DeleteTmpFile(tmpKneeboardFile);
            }
            else
            {
                MessageBox.Show($"Could not find the file in the DCS World Directory at: {origPath}", "init.lua Not Found", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Writes declare_kneeboard_device.lua into configPath from the common copy, with both
        /// init_script assignments switched from common_script_path to script_path.
        /// </summary>
        private static void AddMig21DeviceInit(string _dcsPath, DirectoryInfo configPath)
        {
            string origPath = Path.Combine(new[] { _dcsPath,
                    "Scripts", "Aircrafts", "_Common",
                    "Cockpit", "KNEEBOARD",
                    "declare_kneeboard_device.lua"});

            string kneeboardFile = Path.Combine(configPath.FullName, "declare_kneeboard_device.lua");

            if (File.Exists(origPath))
            {
                string tmpKneeboardFile = CreateTmpFile();
                try
                {
                    using StreamWriter sw = File.AppendText(tmpKneeboardFile);

                    string line;
                    using StreamReader sr = new StreamReader(origPath);
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line != null)
                        {
                            switch (line)
                            {
                                // The init_script lookup moves from the common script folder to
                                // the aircraft's own script_path, while the relative path stays
                                // KNEEBOARD/indicator/init.lua.
                                case "local \t\t\tinit_script = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/init.lua\"":
                                    string newInitFile = "local \t\t\tinit_script = LockOn_Options.script_path..\"KNEEBOARD/indicator/init.lua\"";
                                    sw.WriteLine(newInitFile);
                                    break;
                                // Both the left and the default device now load the same init.lua,
                                // because init_left.lua is replaced by init.lua here.
                                case "if is_left then init_script = LockOn_Options.common_script_path..\"KNEEBOARD/indicator/init_left.lua\" end":
                                    string newInitLeftFile = "if is_left then init_script = LockOn_Options.script_path..\"KNEEBOARD/indicator/init.lua\" end";
                                    sw.WriteLine(newInitLeftFile);
                                    break;
                                default:
                                    sw.WriteLine(line);
                                    break;
                            }
                        }



                    }
                    sr.Close();

                    sw.Flush();
                    sw.Close();

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }

                if (File.Exists(kneeboardFile))
                {
                    File.Delete(kneeboardFile);
                }
                File.Copy(tmpKneeboardFile, kneeboardFile);
                DeleteTmpFile(tmpKneeboardFile);
            }
            else
            {
                MessageBox.Show($"Could not find the file in the DCS World Directory at: {origPath}", "Declare_kneeboard_device.lua Not Found", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Generates ViewportHandling.lua in configPath, with the kneeboard size and position of
        /// the selected profile declared at the top and the dedicated_viewport line rewritten to
        /// use them.
        /// </summary>
        public static void UpdateMig21KneeboardPosition(string _dcsPath, ProfileModel _selectedProfile, DirectoryInfo configPath)
        {
            string origPath = Path.Combine(new[] { _dcsPath,
                    "Scripts", "Aircrafts", "_Common",
                    "Cockpit", "ViewportHandling.lua"});

            string kneeboardFile = Path.Combine(configPath.FullName, "ViewportHandling.lua");

            // With no profile selected, the method returns without writing anything and without a
            // message.
            if (_selectedProfile != null)
            {
                if (File.Exists(origPath))
                {
                    string tmpKneeboardFile = CreateTmpFile();
                    // Both position values are multiplied by 3 and the size values are not. A
                    // KneePosX of 40 and a KneeX of 200 produce "local kneePosX = 120" and "local
                    // kneeX = 200".
                    string[] lines = new string[]
                        {
                        "local kneeY = " + (_selectedProfile.KneeY).ToString(),
                        "local kneeX = " + (_selectedProfile.KneeX).ToString(),
                        "local kneePosY = " + (_selectedProfile.KneePosY * 3).ToString(),
                        "local kneePosX = " + (_selectedProfile.KneePosX * 3).ToString(),
                        "aspect = 2/3",
                        "zoom_value = 0.5",
                        "default_width = 0.25 * LockOn_Options.screen.height"
                        };
                    UpdateTmpFileMultipleLines(tmpKneeboardFile, lines);

                    try
                    {
                        using StreamWriter sw = File.AppendText(tmpKneeboardFile);

                        string line;
                        using StreamReader sr = new StreamReader(origPath);
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Contains is used here instead of whole-line equality, so indentation
                            // or trailing text around the assignment still matches, and the whole
                            // line is replaced by the new one.
                            if (line.Contains("dedicated_viewport \t\t  = {default_x,default_y,default_width,default_height}"))
                            {
                                string newLine = "    dedicated_viewport = {kneePosX,kneePosY,kneeX,kneeY}";
                                sw.WriteLine(newLine);
                            }
                            else
                            {
                                sw.WriteLine(line);
                            }
                        }
                        sr.Close();

                        sw.Flush();
                        sw.Close();

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }

                    // File.Delete does not throw when the file is absent, so the first generation
                    // of ViewportHandling.lua also works here.
                    File.Delete(kneeboardFile);
                    File.Copy(tmpKneeboardFile, kneeboardFile);
                    DeleteTmpFile(tmpKneeboardFile);
                }
                else
                {
                    MessageBox.Show($"Could not find the file in the DCS World Directory at: {origPath}", "ViewportHandling.lua Not Found", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Creates the MiG-21 objects page at origPath only when it does not exist yet. The page is
        /// built from defaultPath, or from the PathDict "backupObjectsPage" file when that exists,
        /// with a scale local declared at the top.
        /// </summary>
        public static void CreateMig21ObjectPage(string origPath, string defaultPath)
        {
            // An existing backup takes priority over the defaultPath the caller passed in.
            if (PathDict.TryGetValue("backupObjectsPage", out var backupPath))
            {
                if (File.Exists(backupPath))
                {
                    defaultPath = backupPath;
                }
            }

            // An existing origPath is never regenerated, so user changes to that file survive
            // repeated calls.
            if (!File.Exists(origPath) && File.Exists(defaultPath))
            {
                string tmpObjectsFile = CreateTmpFile();
                // The generated scale local is what the stringdefs rewrite in
                // UpdateTmpFileWithOldMig21ObjectsFile multiplies by.
                string[] lines = new string[]
                    {
                        "local scale = .5"
                    };
                UpdateTmpFileMultipleLines(tmpObjectsFile, lines);
                if (!UpdateTmpFileWithOldMig21ObjectsFile(tmpObjectsFile, defaultPath))
                {
                    return;
                }

                if (File.Exists(origPath))
                {
                    File.SetAttributes(origPath, FileAttributes.Normal);
                }

                // The overwrite flag lets the copy replace a file that appeared at origPath after
                // the existence check.
                File.Copy(tmpObjectsFile, origPath, true);
                DeleteTmpFile(tmpObjectsFile);
            }
        }


        /// <summary>
        /// Both sizes in each waypoint-name stringdefs line are multiplied by scale, which the
        /// caller's header declares. Returns false when reading or writing fails.
        /// </summary>
        static private bool UpdateTmpFileWithOldMig21ObjectsFile(string tmpFile, string currentFile)
        {
            try
            {
                using StreamWriter sw = File.AppendText(tmpFile);

                string line;
                using StreamReader sr = new StreamReader(currentFile);
                while ((line = sr.ReadLine()) != null)
                {
                    if (line != null)
                    {
                        switch (line)
                        {
                            // With scale at .5, the sizes become 0.008 * 0.5 = 0.004 and 0.3 *
                            // 0.008 * 0.5 = 0.0012.
                            case "el_waypoint_name.stringdefs\t\t\t\t= {0.008,0.3 * 0.008,0,0}":
                                string newWaypointNameDefs = "el_waypoint_name.stringdefs\t\t\t\t= {0.008 * scale,0.3 * 0.008 * scale,0,0}";
                                sw.WriteLine(newWaypointNameDefs);
                                break;
                            case "el_waypoint_name2.stringdefs\t\t\t= {0.008,0.3 * 0.008,0,0}":
                                string newWaypointName2Defs = "el_waypoint_name2.stringdefs\t\t\t= {0.008 * scale,0.3 * 0.008 * scale,0,0}";
                                sw.WriteLine(newWaypointName2Defs);
                                break;
                            default:
                                sw.WriteLine(line);
                                break;
                        }
                    }


                }
                sr.Close();

                sw.Flush();
                sw.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rewrites Scripts/net/events.lua only while its first line is "--[[". The original is
        /// saved as events-original.lua, and the new file starts with the lfs require and the
        /// userPath assignment, followed by the output of UpdateTmpFileWithPlayerInfoEvents.
        /// </summary>
        private void ModifyEventsLua(string _dcsPath)
        {
            string origPath = Path.Combine(_dcsPath, "Scripts", "net", "events.lua");
            if (File.Exists(origPath))
            {
                bool needsToCopy = false;
                using (StreamReader sr = new StreamReader(origPath))
                {
                    // An empty file makes ReadLine return null, so it counts as already handled.
                    if (sr.ReadLine() == "--[[")
                    {
                        needsToCopy = true;
                    }
                }

                if (needsToCopy)
                {
                    // The overwrite flag means each qualifying run refreshes events-original.lua
                    // with the file as it was just before that run.
                    string eventsBackupPath = Path.Combine(_dcsPath, "Scripts", "net", "events-original.lua");
                    File.Copy(origPath, eventsBackupPath, true);
                    string tmpEventFile = CreateTmpFile();
                    // The C# literal '\\\\' writes '\\' into the Lua source, which Lua reads as a
                    // single backslash. userPath therefore ends in Data\KneeboardData\.
                    string[] lines = new string[]
                        {
                        "local lfs = require('lfs')",
                        "userPath = lfs.writedir()..'Data\\\\KneeboardData\\\\'"
                        };
                    UpdateTmpFileMultipleLines(tmpEventFile, lines);
                    // When the copy fails, the method returns before deleting events.lua, so the
                    // original stays in place. The backup made above remains as well.
                    if (!UpdateTmpFileWithPlayerInfoEvents(tmpEventFile, origPath))
                    {
                        return;
                    }

                    File.Delete(origPath);
                    File.Copy(tmpEventFile, origPath);

                    DeleteTmpFile(tmpEventFile);
                }
            }
        }

        /// <summary>
        /// Returns true only for a successful echo reply within 3000 milliseconds. Timeouts, other
        /// reply statuses and any exception thrown by Send all give false.
        /// </summary>
        private bool PingServer(string webAddress)
        {
            Ping pingSender = new Ping();
            try
            {
                PingReply reply = pingSender.Send(webAddress, 3000);
                if(reply.Status == IPStatus.Success)
                {
                    return true;
                }             
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Checks a URL with a HEAD request, so only headers are fetched. True needs an exact 200
        /// status.
        /// </summary>
        private bool RemoteFileExists(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                // GetResponse throws for error statuses such as 404, and network failures also
                // throw, so every such case ends here as false.
                return false;
            }
        }

        /// <summary>
        /// Automatic checks obey the AllowUpdate setting and manual checks always run. Both show
        /// the same update prompt when a newer version is found, but only a manual check reports
        /// that no update exists.
        /// </summary>
        private void CheckForUpdates(bool manualCheck)
        {
            bool canCheckForUpdates = true;
            if (!manualCheck)
            {
                System.Collections.Specialized.NameValueCollection appSettings = ConfigurationManager.AppSettings;
                // A missing or blank AllowUpdate setting allows the check.
                if (string.IsNullOrWhiteSpace(appSettings["AllowUpdate"]))
                {
                    canCheckForUpdates = true;
                }
                else
                {
                    // bool.Parse accepts "True" or "false" in any letter case and ignores
                    // surrounding whitespace. Any other text throws, and nothing in this method
                    // catches it.
                    canCheckForUpdates = bool.Parse(appSettings["AllowUpdate"]);
                }
            }

            if (canCheckForUpdates)
            {
                //update method for application
                UpdateHelpers updateHelper = new UpdateHelpers();
                // The version URL is probed before any version calls are made, so an offline
                // machine or an unreachable file ends the check with no message.
                if (UpdateHelpers.IsNetworkAvailable() && RemoteFileExists(versionURL))
                {

                    if (updateHelper.checkversion(versionURL, Version))
                    {
                        string _currentVersion = updateHelper.Getversion(versionURL, Version);

                        // Both branches build the same prompt. The automatic branch returns
                        // straight after it, while the manual branch falls through to the end of
                        // the method.
                        if (!manualCheck)
                        {
                            string _messageInstruction = $"Version {_currentVersion} is available.";
                            string _messageContent = $"Do you wish to download and install the update?";
                            string _changelog = updateHelper.getChangelog(changeLogURL, changelogFilePath);

                            ShowTaskDialog(_messageInstruction, _messageContent, _changelog);
                            return;
                        }
                        else
                        {
                            string _messageInstruction = $"Version {_currentVersion} is available.";
                            string _messageContent = $"Do you wish to download and install the update?";
                            string _changelog = updateHelper.getChangelog(changeLogURL, changelogFilePath);

                            ShowTaskDialog(_messageInstruction, _messageContent, _changelog);
                        }
                    }

                    //if no update detected by manual search
                    else if (manualCheck)
                    {
                        // Only a manual check with no newer version reaches this point. It also
                        // removes the local version file.
                        MessageBox.Show("You have the current version.", "No Update Available", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        if (File.Exists(versionFilePath))
                        {
                            File.Delete(versionFilePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks whether to install the update, then calls ApplyUpdate on Yes and CleanUpdate on any
        /// other outcome.
        /// </summary>
        private void ShowTaskDialog(string _messageInstruction, string _messageContent, string _changelog)
        {
            // Only the task dialog shows the changelog, as expandable text. The MessageBox
            // fallback shows the instruction and content joined by a space.
            if (TaskDialog.OSSupportsTaskDialogs)
            {
                using (TaskDialog dialog = new TaskDialog())
                {
                    dialog.WindowTitle = "Update Available";
                    dialog.MainInstruction = _messageInstruction;
                    dialog.Content = _messageContent;
                    dialog.ExpandedInformation = _changelog;
                    TaskDialogButton yesButton = new TaskDialogButton(ButtonType.Yes);
                    TaskDialogButton noButton = new TaskDialogButton(ButtonType.No);
                    dialog.Buttons.Add(yesButton);
                    dialog.Buttons.Add(noButton);
                    // ShowDialog returns the button that was pressed, so comparing it with
                    // yesButton separates Yes from No or a closed dialog.
                    if (dialog.ShowDialog() == yesButton)
                    {
                        ApplyUpdate();
                    }
                    else
                    {
                        CleanUpdate();
                    }
                }
            }
            else
            {
                if (MessageBox.Show(_messageInstruction + " " + _messageContent, "Update Available", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ApplyUpdate();
                }
                else
                {
                    CleanUpdate();
                }
            }
        }

        /// <summary>
        /// Removes the version and changelog files left from the check after an update is declined.
        /// Each file is deleted only if it exists.
        /// </summary>
        private void CleanUpdate()
        {
            if (File.Exists(versionFilePath))
            {
                File.Delete(versionFilePath);
            }
            if (File.Exists(changelogFilePath))
            {
                File.Delete(changelogFilePath);
            }
        }

        /// <summary>
        /// Starts updater.exe from the application's own folder and ends the process. Before that
        /// it saves a copy of the current config and downloads the prior-version file.
        /// </summary>
        private void ApplyUpdate()
        {

            //file location
            string localPath = Path.GetDirectoryName(Application.ResourceAssembly.Location);

            //full path + filename
            string fileName = Path.Combine(localPath, "updater.exe");
            //starts updater to install update
            if (File.Exists(fileName))
            {

                // The config is copied to tempSettingsPath only when SavedGamesPath already has a
                // value. Any older copy is deleted first, because File.Copy here does not
                // overwrite.
                if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["SavedGamesPath"]))
                {
                    string settingsPath = Path.Combine(Path.GetDirectoryName(Application.ResourceAssembly.Location), "KneeboardBuilder.exe.Config");
                    if (File.Exists(tempSettingsPath))
                    {
                        File.Delete(tempSettingsPath);
                    }
                    File.Copy(settingsPath, tempSettingsPath);
                }

                UpdateHelpers updateHelper = new UpdateHelpers();
                // The download runs before the updater starts, on the calling thread.
                updateHelper.downloadpriorversion(priorversionURL, priorversionFilePath);

                //starts updater
                System.Diagnostics.Process.Start(fileName);

                //exits application
                Environment.Exit(0);
            }
            else
            {
                MessageBox.Show("Error Loading Updater", "Update Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ImportWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // StartConversion reads FileList directly, and nothing is taken from the event
            // arguments.
            StartConversion(FileList);
        }
        /// <summary>
        /// Runs after the conversion. It clears the progress text and FileList, selects the first
        /// available aircraft if there is one, and reports success or every recorded error.
        /// </summary>
        private void ImportWorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleanup
            ProgressStatus = null;
            ProgressDescription = null;
            FileList.Clear();
            if (AvailableAircraft.Count > 0)
            {
                SelectedAircraft = AvailableAircraft[0];
            }

            // Display completion
            if (_conversionErrors.Count == 0)
            {
                // Success
                string _messageInstructions = $"Conversion Complete";
                string _messageContent = $"All files successfully converted!";
                // With Notifications on, success is reported as a tray balloon instead of a
                // message box. A missing resource when showing the balloon is ignored, so
                // completion still finishes.
                if (Notifications)
                {
                    try
                    {
                        MyNotifyIcon.ShowBalloonTip(_messageInstructions, _messageContent, BalloonIcon.Info);
                    }
                    catch (System.Windows.ResourceReferenceKeyNotFoundException)
                    {
                        
                    }
                }
                else
                {
                    // The main window stays disabled while the success box is open and is enabled
                    // again when the box returns OK.
                    MainWindowEnabled = false;
                    if (MessageBox.Show(_messageContent, _messageInstructions, MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        MainWindowEnabled = true;
                    }
                }
            }
            else
            {
                // Error
                foreach (string conversionError in _conversionErrors)
                {
                    // Each error gets its own box, shown one after another. _conversionErrors is
                    // not cleared here.
                    MessageBox.Show(conversionError, "Conversion Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        /// <summary>
        /// Copies the current ProgressStatus and ProgressDescription onto ImportWorker, and the
        /// percentage in e is not used.
        /// </summary>
        private void ImportWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ImportWorker.Text = ProgressStatus;
            ImportWorker.Description = ProgressDescription;
        }

        /// <summary>
        /// Lets the user pick PDF or HTML files and adds each existing, not-yet-listed path to
        /// FileList. Each added file gets its own temporary file path.
        /// </summary>
        private void BrowseForFile(string browserInitialDirectory)
        {
            
            // Allow user to pick file
            VistaOpenFileDialog browser = new VistaOpenFileDialog();
            browser.Title = "Manually Select .PDF and .HTML Files for Import";
            browser.InitialDirectory = browserInitialDirectory;
            browser.Filter = "PDF Files (*.pdf)|*.pdf|HTML Files (*.html)|*.html";
            browser.Multiselect = true;
            // A cancelled dialog (false) or a null result both return without changing FileList.
            bool? result = browser.ShowDialog();
            string[] paths;
            if (result == true)
            {
                paths = browser.FileNames;
            }
            else
            {
                return;
            }

            // Add to FileList
            foreach (string _path in paths)
            {
                if (File.Exists(_path))
                {
                    // Path.GetTempFileName creates an empty file on disk, so a temporary file
                    // exists for every candidate before the duplicate check.
                    PdfFileModel _newFile = new PdfFileModel()
                    {
                        FilePath = _path,
                        FileName = Path.GetFileName(_path),
                        MarkDelete = false,
                        TempPath = Path.GetTempFileName(),
                    };
                    // Duplicates are found by comparing FilePath exactly. Picking a file that is
                    // already listed deletes the temporary file just created and leaves FileList
                    // as it is.
                    if (FileList.Count > 0)
                    {
                        if (!FileList.Any(f => f.FilePath == _newFile.FilePath))
                        {
                            FileList.Add(_newFile);
                            ConvertCommand.RaiseCanExecuteChanged();
                        }
                        else
                        {
                            File.Delete(_newFile.TempPath);
                        }
                    }
                    else
                    {
                        FileList.Add(_newFile);
                        ConvertCommand.RaiseCanExecuteChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Converts one HTML file into a PDF at _outputPath and creates the output folder when
        /// needed. It returns false, with a message added to _conversionErrors, when the conversion
        /// or the write fails.
        /// </summary>
        private bool ConvertHTMLtoPDF(string _inputPath, string _outputPath)
        {
            // The folder is created before conversion, so WriteAllBytes does not fail on a missing
            // directory.
            if (!Directory.Exists(Path.GetDirectoryName(_outputPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_outputPath));
            }
            // Read in content
            string htmlContent = File.ReadAllText(_inputPath);

            // Convert content
            try
            {
                var converter = new HtmlToPdfConverter();
                // The converter takes the HTML text and returns the whole PDF as a byte array,
                // which is written out in a single call.
                var pdfBytes = converter.GeneratePdf(htmlContent);

                // Save file
                File.WriteAllBytes(_outputPath, pdfBytes);
                return true;
            }
            catch (Exception x)
            {
                // The inner exception is preferred when present. An entry reads like "plan.html
                // did not import correctly with error:" followed by a newline and that exception's
                // text.
                _conversionErrors.Add(Path.GetFileName(_inputPath) + " did not import correctly with error: " + Environment.NewLine + (x.InnerException ?? x).ToString());
                return false;
            }
        }
    }
}
