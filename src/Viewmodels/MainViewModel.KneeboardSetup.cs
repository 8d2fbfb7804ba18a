namespace KneeboardBuilder.Viewmodels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Windows;

    using global::Helpers;

    using KneeboardBuilder.Models;

    using NReco.PdfGenerator;

    using Ookii.Dialogs.Wpf;

    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// MainViewModel class.
    /// </summary>
    public partial class MainViewModel : BaseViewModel
    {
        #region Methods

        /// <summary>
        /// Unpacks the bundled archive at kneeboardfilesLocation into a temp folder, then unpacks
        /// the briefing and the three beacon archives found there into their own folders under
        /// "General DCS World Kneeboard". An images archive found inside a target folder is
        /// unpacked into its LuaPreviewImages subfolder. Finally the temp folder and the "Default
        /// Dynamic" folder are removed.
        /// </summary>
        private void CreateDynamicKneeboardsGroup()
        {
            Compression compression = new Compression();
            // The temp folder holds the outer archive's contents only until the cleanup at the end
            // of this method, so the inner archives must all be unpacked before then.
            string tempPath = GetTempDirectory();
            // The four target folders are created first, so they exist even when the outer archive
            // is missing or fails to extract.
            string missionKneeboard = Path.Combine(this.OutputDir, "General DCS World Kneeboard", "Dynamic Mission Briefing");
            if (!Directory.Exists(missionKneeboard))
            {
                Directory.CreateDirectory(missionKneeboard);
            }

            string caucKneeboard = Path.Combine(this.OutputDir, "General DCS World Kneeboard", "Dynamic Caucasus Beacons");
            if (!Directory.Exists(caucKneeboard))
            {
                Directory.CreateDirectory(caucKneeboard);
            }

            string nevKneeboard = Path.Combine(this.OutputDir, "General DCS World Kneeboard", "Dynamic Nevada Beacons");
            if (!Directory.Exists(nevKneeboard))
            {
                Directory.CreateDirectory(nevKneeboard);
            }

            string pgKneeboard = Path.Combine(this.OutputDir, "General DCS World Kneeboard", "Dynamic Persian Gulf Beacons");
            if (!Directory.Exists(pgKneeboard))
            {
                Directory.CreateDirectory(pgKneeboard);
            }

            // Only the result of the outer extraction is checked; when the file is missing or the
            // extraction returns false, no inner archive is touched, but the cleanup below still
            // runs.
            if (File.Exists(kneeboardfilesLocation))
            {
                if (compression.ImprovedExtractToDirectory(kneeboardfilesLocation, tempPath, Compression.Overwrite.Always))
                {
                    #region dynamic    

                    #region missionbriefings        

                    // Each inner archive is optional and is skipped when its file name is not
                    // present in the temp folder.
                    if (File.Exists(Path.Combine(tempPath, "missionbriefings.zip")))
                    {
                        compression.ImprovedExtractToDirectory(Path.Combine(tempPath, "missionbriefings.zip"), missionKneeboard, Compression.Overwrite.Always);

                        // The images archive is looked for in the target folder, so it has to come
                        // out of the briefing archive just unpacked; after it is unpacked into
                        // LuaPreviewImages it is deleted, leaving only the loose images.
                        if (File.Exists(Path.Combine(missionKneeboard, "missionbriefing images.zip")))
                        {
                            compression.ImprovedExtractToDirectory(Path.Combine(missionKneeboard, "missionbriefing images.zip"), Path.Combine(missionKneeboard, "LuaPreviewImages"), Compression.Overwrite.Always);
                            File.Delete(Path.Combine(missionKneeboard, "missionbriefing images.zip"));
                        }
                    }

                    #endregion

                    #region navbeacons

                    // The three beacon sets follow the same pattern as the briefings: terrain
                    // archive into its folder, then that folder's images archive into
                    // LuaPreviewImages, then the images archive is deleted.
                    if (File.Exists(Path.Combine(tempPath, "caucasus navbeacons.zip")))
                    {
                        compression.ImprovedExtractToDirectory(Path.Combine(tempPath, "caucasus navbeacons.zip"), caucKneeboard, Compression.Overwrite.Always);

                        if (File.Exists(Path.Combine(caucKneeboard, "caucasus images.zip")))
                        {
                            compression.ImprovedExtractToDirectory(Path.Combine(caucKneeboard, "caucasus images.zip"), Path.Combine(caucKneeboard, "LuaPreviewImages"), Compression.Overwrite.Always);
                            File.Delete(Path.Combine(caucKneeboard, "caucasus images.zip"));
                        }
                    }

                    if (File.Exists(Path.Combine(tempPath, "nevada navbeacons.zip")))
                    {
                        compression.ImprovedExtractToDirectory(Path.Combine(tempPath, "nevada navbeacons.zip"), nevKneeboard, Compression.Overwrite.Always);

                        if (File.Exists(Path.Combine(nevKneeboard, "nevada images.zip")))
                        {
                            compression.ImprovedExtractToDirectory(Path.Combine(nevKneeboard, "nevada images.zip"), Path.Combine(nevKneeboard, "LuaPreviewImages"), Compression.Overwrite.Always);
                            File.Delete(Path.Combine(nevKneeboard, "nevada images.zip"));
                        }
                    }

                    if (File.Exists(Path.Combine(tempPath, "persian gulf navbeacons.zip")))
                    {
                        compression.ImprovedExtractToDirectory(Path.Combine(tempPath, "persian gulf navbeacons.zip"), pgKneeboard, Compression.Overwrite.Always);

                        if (File.Exists(Path.Combine(pgKneeboard, "persian gulf images.zip")))
                        {
                            compression.ImprovedExtractToDirectory(Path.Combine(pgKneeboard, "persian gulf images.zip"), Path.Combine(pgKneeboard, "LuaPreviewImages"), Compression.Overwrite.Always);
                            File.Delete(Path.Combine(pgKneeboard, "persian gulf images.zip"));
                        }
                    }

                    #endregion

                    #endregion
                }
            }

            // Runs whatever the extraction result was; the recursive delete removes the temp
            // folder with everything the outer archive put there.
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }

            // Removed after all extraction, so a "Default Dynamic" folder is gone when this method
            // returns, whether it came from an earlier run or not.
            string defaultKneeboard = Path.Combine(this.OutputDir, "General DCS World Kneeboard", "Default Dynamic");
            if (Directory.Exists(defaultKneeboard))
            {
                Directory.Delete(defaultKneeboard, true);
            }
        }

        /// <summary>
        /// The backup folder of an aircraft's default pages: "pages_orig", a sibling of the pages
        /// folder.
        /// </summary>
        private static string GetAircraftDefaultBackupPath(string _origPath)
        {
            // Example: for an _origPath of "...\KNEEBOARD\pages" the parent is "...\KNEEBOARD",
            // giving "...\KNEEBOARD\pages_orig".
            return Path.Combine(Directory.GetParent(_origPath).FullName, "pages_orig");
        }

        /// <summary>
        /// Backup default aircraft folder
        /// </summary>
        /// <param name="_origPath">Path to original folder</param>
        private void BackupAircraftDefaultGroups(string _origPath)
        {
            // The backup folder is created when missing because BackupFiles lists its files, and
            // listing a folder that does not exist throws.
            DirectoryInfo backupInfo = new DirectoryInfo(GetAircraftDefaultBackupPath(_origPath));

            if (!backupInfo.Exists) //new backup
            {
                backupInfo.Create();
            }

            // The backup folder is passed first and the original second, matching BackupFiles'
            // parameter order.
            this.BackupFiles(backupInfo.FullName, _origPath);
        }

        /// <summary>
        /// Copy older backed up files
        /// </summary>
        /// <param name="_backup_Path">Path do folder containing the files to be backed up</param>
        /// <param name="_orig_Path">Original path file</param>
        private void BackupFiles(string _backup_Path, string _orig_Path)
        {

            // ReSharper disable once StyleCop.SA1305
            DirectoryInfo bckpPathInfo = new DirectoryInfo(_backup_Path);

            // ReSharper disable once StyleCop.SA1305
            DirectoryInfo origPathInfo = new DirectoryInfo(_orig_Path);

            // Nothing is copied when the original folder is missing. Only top-level files are
            // handled; subfolders are neither listed nor copied.
            if (origPathInfo.Exists)
            {
                FileInfo[] bckpFileInfo = bckpPathInfo.GetFiles(); ////backups

                // An empty backup folder means a first backup: every current file is copied. A
                // non-empty one is only refreshed file by file.
                if (bckpFileInfo.Length != 0)
                {
                    FileInfo[] origFileInfo = origPathInfo.GetFiles(); ////current files

                    foreach (FileInfo fi in origFileInfo)
                    {
                        // ReSharper disable once StyleCop.SA1305
                        FileInfo bckpfi = bckpFileInfo.FirstOrDefault(i => i.Name == fi.Name); ///finding a backup file with the the same name

                        // Example: backup "page1.jpg" created earlier than the current "page1.jpg"
                        // is overwritten; a current file with no backup of the same name is not
                        // added, and a backup that is newer or equal is kept.
                        if ((bckpfi != null) && (bckpfi.CreationTime < fi.CreationTime)) ///if a current file is newer than backup - Overwrite
                        {
                            File.Copy(fi.FullName, Path.Combine(bckpPathInfo.FullName, fi.Name), true);
                        }
                    }
                }
                else
                {
                    foreach (FileInfo fi in origPathInfo.GetFiles()) ////current files
                    {
                        // No overwrite flag is needed here, since the backup folder held no files
                        // when this branch was chosen.
                        File.Copy(fi.FullName, Path.Combine(bckpPathInfo.FullName, fi.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Runs CreateDynamicKneeboardsGroup, then for each name in DefaultKneeboardsArray backs up
        /// the terrain's Kneeboard folder to Kneeboard_orig and calls CleanDefaultKneeboard, and
        /// handles the MiG-21 kneeboard images. With an empty DefaultKneeboardsArray only the
        /// dynamic kneeboards are set up.
        /// </summary>
        private void CreateDefaultGroups()
        {
            this.CreateDynamicKneeboardsGroup();
            foreach (string groupname in this.DefaultKneeboardsArray)
            {
                // Each terrain group gets its own Kneeboard_orig folder beside its Kneeboard
                // folder under Mods/terrains; it is created even when the Kneeboard folder does
                // not exist.
                string backuppath = Path.Combine(DCSpath, "Mods", "terrains", groupname, "Kneeboard_orig");
                if (!Directory.Exists(backuppath))
                {
                    Directory.CreateDirectory(backuppath);
                }

                DirectoryInfo kneeboardInfo = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "terrains", groupname, "Kneeboard"));

                // Same backup rule as BackupFiles, written inline: full copy into an empty backup,
                // otherwise overwrite only same-named files whose current creation time is later.
                if (kneeboardInfo.Exists)
                {
                    DirectoryInfo bckpPathInfo = new DirectoryInfo(backuppath);
                    FileInfo[] bckpFileInfo = bckpPathInfo.GetFiles(); ////backups

                    if (bckpFileInfo.Length != 0)
                    {
                        FileInfo[] origFileInfo = kneeboardInfo.GetFiles(); ////current files

                        foreach (FileInfo fi in origFileInfo)
                        {
                            // ReSharper disable once StyleCop.SA1305
                            FileInfo bckpfi = bckpFileInfo.FirstOrDefault(i => i.Name == fi.Name); ///finding a backup file with the the same name

                            if ((bckpfi != null) && (bckpfi.CreationTime < fi.CreationTime)) ///if a current file is newer than backup - Overwrite
                            {
                                File.Copy(fi.FullName, Path.Combine(backuppath, fi.Name), true);
                            }
                        }
                    }
                    else
                    {
                        foreach (FileInfo fi in kneeboardInfo.GetFiles()) ////current files
                        {
                            File.Copy(fi.FullName, Path.Combine(backuppath, fi.Name));
                        }
                    }
                }

                

                // Called only after this group's Kneeboard files have been copied to
                // Kneeboard_orig.
                this.CleanDefaultKneeboard();

                

                // The MiG-21 steps sit inside the loop, so they run once for each terrain group
                // name.
                string imagesBackupPath = Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT_orig");

                string imagesBackupPath_imagesonly = Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT_orig_imagesonly");
                string mig21KneeboardDefault = Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "pages");

                // CONTENT_orig is only created and filled when the MiG-21bis module folder exists;
                // the backup rule is the same as for the terrain groups.
                if (Directory.Exists(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis")))
                {
                    if (!Directory.Exists(imagesBackupPath))
                    {
                        Directory.CreateDirectory(imagesBackupPath);
                    }

                    DirectoryInfo originalFilesInfo = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT")); /// current files mod

                    if (originalFilesInfo.Exists)
                    {
                        DirectoryInfo backupInfo = new DirectoryInfo(imagesBackupPath);
                        FileInfo[] bckpFileInfo = backupInfo.GetFiles(); ////backups

                        if (bckpFileInfo.Length != 0)
                        {
                            FileInfo[] origFileInfo = originalFilesInfo.GetFiles(); ////current files

                            foreach (FileInfo fi in origFileInfo)
                            {
                                // ReSharper disable once StyleCop.SA1305
                                FileInfo bckpfi = bckpFileInfo.FirstOrDefault(i => i.Name == fi.Name); ///finding a backup file with the the same name

                                if ((bckpfi != null) && (bckpfi.CreationTime < fi.CreationTime)) ///if a current file is newer than backup - Overwrite
                                {
                                    File.Copy(fi.FullName, Path.Combine(imagesBackupPath, fi.Name), true);
                                }
                            }
                        }
                        else
                        {
                            foreach (FileInfo fi in originalFilesInfo.GetFiles()) ////current files
                            {
                                File.Copy(fi.FullName, Path.Combine(imagesBackupPath, fi.Name));
                            }
                        }
                    }
                }


                // CONTENT_orig can exist from an earlier run, so the images-only copy is refreshed
                // from it even when the MiG-21bis folder is not found this time.
                if (Directory.Exists(imagesBackupPath))
                {
                    if (!Directory.Exists(imagesBackupPath_imagesonly))
                    {
                        Directory.CreateDirectory(imagesBackupPath_imagesonly);
                    }

                    DirectoryInfo backupInfo = new DirectoryInfo(imagesBackupPath);
                    if (backupInfo.Exists)
                    {
                        foreach (FileInfo backupFile in backupInfo.GetFiles())
                        {
                            // The extension test is case-sensitive: "Map.jpg" is copied, "Map.JPG"
                            // and "Template_1.jpg" are not. Copies overwrite, so the images-only
                            // folder follows the backup on each run.
                            if ((backupFile.Extension == ".jpg") && (!backupFile.Name.Contains("Template")))
                            {
                                File.Copy(backupFile.FullName, Path.Combine(imagesBackupPath_imagesonly, backupFile.Name), true);
                            }
                        }
                    }
                }


                // Default pages are only written when the pages folder does not exist yet; an
                // existing pages folder is left as it is, whatever it holds.
                if (this.UseDefaultKneeboardMig21)
                {
                    if (!Directory.Exists(mig21KneeboardDefault))
                    {
                        Directory.CreateDirectory(mig21KneeboardDefault);
                        ///set default kneeboard

                        DirectoryInfo backupInfo = new DirectoryInfo(imagesBackupPath_imagesonly);
                        if (backupInfo.Exists)
                        {
                            foreach (FileInfo backupFile in backupInfo.GetFiles())
                            {
                                if ((backupFile.Extension == ".jpg") && (!backupFile.Name.Contains("Template")))
                                {
                                    // No overwrite is needed because the pages folder was created
                                    // just above and is empty.
                                    File.Copy(backupFile.FullName, Path.Combine(mig21KneeboardDefault, backupFile.Name));
                                }
                            }
                        }
                    }
                }
                // Called once per loop pass after the pages step, whether or not
                // UseDefaultKneeboardMig21 is set.
                this.CleanMig21DefaultKneeboard();
            }
        }

        /// <summary>
        /// Cuts from the exact line _startString up to the next exact _endString out of the script
        /// at initpath and, when replacement lines are given, has UpdateTmpFileMultipleLines apply
        /// them to the cut copy. Both marker lines must match whole lines, whitespace included, for
        /// anything to be removed.
        /// </summary>
        private static void ReplaceSpecialAircraftKneeboardFiles(string initpath, string _startString, string _endString, string[] _replacementString = null)
        {
            // The cut and the insert both work on a temp copy. The original is replaced only by
            // the final copy, which overwrites it, and the temp file is then deleted. A failed cut
            // leaves the original untouched.
            string result = RemoveFileParagraph(initpath, _startString, _endString);
            if (result == null)
            {
                return;
            }

            // With no replacement lines the paragraph is only removed and nothing is added in its
            // place.
            if (_replacementString != null)
            {
                UpdateTmpFileMultipleLines(result, _replacementString);
            }

            File.Copy(result, initpath, true);
            File.Delete(result);
        }

        /// <summary>
        /// Copy a file to a temporary file, leaving out the lines from a start line up to the next end line
        /// </summary>
        /// <param name="_filePath">Path to the file to read</param>
        /// <param name="_startLine">First line of the paragraph to remove</param>
        /// <param name="_endLine">Last line of the paragraph to remove</param>
        /// <returns>Path to the temporary file, or null when reading or writing failed</returns>
        private static string RemoveFileParagraph(string _filePath, string _startLine, string _endLine)
        {
            string line;
            bool skipping = false;
            // Lines are appended to the file from CreateTmpFile, and its path is what the caller
            // copies back over the original.
            string tmpFile = CreateTmpFile();

            try
            {
                using StreamWriter writer = File.AppendText(tmpFile);
                using StreamReader reader = new StreamReader(_filePath);
                // Example with start "S" and end "}": the lines A, }, S, x, }, B give A, }, B. A
                // "}" before any start line is kept, both markers are dropped, and with no end
                // line after a start line the rest of the file is dropped.
                while ((line = reader.ReadLine()) != null)
                {
                    // The start line is checked first, so a second start line while skipping just
                    // keeps skipping.
                    if (line == _startLine)
                    {
                        skipping = true;
                    }
                    else if (skipping && line == _endLine)
                    {
                        skipping = false;
                    }
                    else if (!skipping)
                    {
                        writer.WriteLine(line);
                    }
                }

                reader.Close();
                writer.Flush();
                writer.Close();
            }
            catch (Exception ex)
            {
                // Any read or write error is shown in a message box and null is returned, which
                // tells ReplaceSpecialAircraftKneeboardFiles to leave the original file in place.
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message);
                return null;
            }

            return tmpFile;
        }

        /// <summary>
        /// In lite mode nothing is done; otherwise each profile flagged DefaultProfile is set up
        /// for its own AircraftName through the static SetupKneeboard, using the instance's DCS and
        /// Saved Games paths.
        /// </summary>
        private void UpdateDefaultKneeboards()
        {
            if (!this.LiteMode)
            {
                foreach (ProfileModel model in this.AvailableProfiles)
                {
                    if (model.DefaultProfile)
                    {
                        SetupKneeboard(DCSpath, DCSSavedGamesPath, model.AircraftName, model);
                    }
                }
            }
        }

        /// <summary>
        /// Edits or restores the device_init.lua of the aircraft whose name is passed, using paths
        /// from PathDict. With UseDefaultKneeboardMig21 on and lite mode off, the kneeboard
        /// paragraph is replaced by a dofile of the per-aircraft declare_kneeboard_device.lua;
        /// otherwise the backup is copied back over the script.
        /// </summary>
        private void FixSpecialAircraftKneeboard(string _aircraftname)
        {
            string path;

            // Only the suffix is lowered, so the key is the aircraft name exactly as passed
            // followed by "deviceinitpath"; when no such key exists the method does nothing.
            if (PathDict.TryGetValue(_aircraftname + "DeviceInitPath".ToLower(), out path))
            {
                string backuppath;
                PathDict.TryGetValue(_aircraftname + "BackupDeviceInitPath".ToLower(), out backuppath);

                // The backup is made only when none exists yet, so it keeps the first unedited
                // copy across runs.
                if (this.UseDefaultKneeboardMig21 && !this.LiteMode)
                {
                    if (File.Exists(path) && !File.Exists(backuppath))
                    {
                        File.Copy(path, backuppath, true);
                    }

                    // Names other than mig-21bis and ajs37 (compared in lower case) get neither a
                    // cut nor an insert, only the backup above.
                    string[] replacementLines = new string[] { };

                    if (_aircraftname.ToLower() == "mig-21bis")
                    {
                        replacementLines = new string[] { "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname + "/declare_kneeboard_device.lua\")" };
                        // Each aircraft's script marks its kneeboard paragraph with a different
                        // start line; both end at the first following line that is exactly "}".
                        ReplaceSpecialAircraftKneeboardFiles(path, "--/N/ feb 2014", "}", replacementLines);
                    }
                    else if (_aircraftname.ToLower() == "ajs37")
                    {
                        replacementLines = new string[] { "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftname + "/declare_kneeboard_device.lua\")" };
                        ReplaceSpecialAircraftKneeboardFiles(path, "indicators [#indicators + 1] =", "}", replacementLines);
                    }
                }
                else
                {
                    // The backup is copied back but not deleted, so a later run with the switch on
                    // still finds the original.
                    if (File.Exists(backuppath))
                    {
                        if (File.Exists(path))
                        {
                            // Attributes are reset first because copying with overwrite onto a
                            // read-only file fails.
                            File.SetAttributes(path, FileAttributes.Normal);
                        }

                        File.Copy(backuppath, path, true);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the aircraft's device_init.lua into the state the application settings ask for.
        /// Outside lite mode it refreshes the backup, then either replaces the kneeboard paragraph
        /// with a dofile of declare_kneeboard_device.lua or restores the original and inserts the
        /// per-aircraft init.lua line. In lite mode the original is restored and the backup
        /// removed.
        /// </summary>
        private static void ModifySpecialAircraftKneeboard(string _deviceInitPath, string _backupDeviceInitPath, string _initPath, string _backupInitPath, string _aircraftName, string _deviceStart, string _deviceEnd)
        {
            // Being static, the method reads the two switches from the application settings
            // instead of the instance properties; a missing or blank value counts as false.
            NameValueCollection AppSettings = ConfigurationManager.AppSettings;

            var LiteMode = false;

            if (string.IsNullOrWhiteSpace(AppSettings["LiteMode"]))
            {
                LiteMode = false;
            }
            else
            {
                // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace; any other text throws a FormatException.
                LiteMode = bool.Parse(AppSettings["LiteMode"]);
            }

            var UseDefaultKneeboardMig21 = false;

            if (string.IsNullOrWhiteSpace(AppSettings["Mig21DefaultKneeboard"]))
            {
                UseDefaultKneeboardMig21 = false;
            }
            else
            {
                UseDefaultKneeboardMig21 = bool.Parse(AppSettings["Mig21DefaultKneeboard"]);
            }

            if (!LiteMode)
            {
                FileInfo fileinfo = new FileInfo(_deviceInitPath);
                FileInfo backupFileInfo = new FileInfo(_backupDeviceInitPath);

                if (fileinfo.Exists)
                {
                    // Example: with no backup, the script is copied to device_init_original.lua;
                    // with a backup, it is copied again only when the script's creation time is
                    // later than the backup's.
                    if (!backupFileInfo.Exists || (fileinfo.CreationTime > backupFileInfo.CreationTime))
                    {
                        fileinfo.CopyTo(backupFileInfo.FullName, true);
                    }
                }

                // The same switch selects the paragraph replacement for whichever aircraft was
                // passed, with its name put into the dofile path.
                if (UseDefaultKneeboardMig21)
                {
                    if (File.Exists(_deviceInitPath) && !File.Exists(_backupDeviceInitPath))
                    {
                        File.Copy(_deviceInitPath, _backupDeviceInitPath, true);
                    }

                    // One line replaces the cut paragraph; it loads declare_kneeboard_device.lua
                    // from the aircraft's folder under the Saved Games Kneeboard Builder Config.
                    string[] replacement = new string[]
                    {
                        "dofile(lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName + "/declare_kneeboard_device.lua\")"
                    };

                    ReplaceSpecialAircraftKneeboardFiles(_deviceInitPath, _deviceStart, _deviceEnd, replacement);
                }
                else
                {
                    // The original is copied back before inserting, so the insert always starts
                    // from the unmodified file. The backup is kept, so later runs and the restore
                    // in lite mode still have the original.
                    if (File.Exists(_backupDeviceInitPath))
                    {
                        File.Copy(_backupDeviceInitPath, _deviceInitPath, true);
                    }

                    string[] addReplacement = new string[]
                    {
                        "  lfs.writedir()..\"Data/Kneeboard Builder Config/Custom Kneeboard Settings/" + _aircraftName + "/init.lua\",",
                        "\tLockOn_Options.script_path..\"KNEEBOARD/indicator/init.lua\"," // don't delete space at the beginning - controlls space
                    };

                    string s;
                    bool goAhead = true;

                    // Scans the restored script for a line equal to the first entry, leading
                    // spaces and trailing comma included.
                    StreamReader sr = new StreamReader(_deviceInitPath);
                    while ((s = sr.ReadLine()) != null)
                    {
                        if (s == addReplacement[0])
                        {
                            goAhead = false;
                            break;
                        }

                    }
                    sr.Close();

                    // UpdateFileSingleLine is only called when no line matched, so a script that
                    // already holds the line is left unchanged.
                    if (goAhead)
                    {
                        UpdateFileSingleLine(_deviceInitPath, addReplacement[0], addReplacement[1]);
                    }
                }
            }
            else
            {
                // RestoreDefaultFile deletes the backup after copying it back, so leaving lite
                // mode later takes a fresh backup of the restored script.
                RestoreDefaultFile(_deviceInitPath, _backupDeviceInitPath);
            }
        }

        /// <summary>
        /// Searches every .lua file under _pathToSearch, subfolders included, for the file name,
        /// comparing names and paths case-sensitively. Each match overwrites the previous one, so
        /// the last file enumerated wins; null means no match. A missing search folder throws.
        /// </summary>
        private static string FindLuaFile(string _pathToSearch, string _fileNameToFind, string _aircraftName, string _optParam = "none")
        {
            string path = null;

            DirectoryInfo directoryInfo = new DirectoryInfo(_pathToSearch);

            IEnumerable<FileInfo> files = directoryInfo.EnumerateFiles("*.lua", SearchOption.AllDirectories);
            foreach (FileInfo fi in files)
            {
                // Any _optParam other than "none" must also appear in the full path, which lets a
                // caller pick one variant folder.
                if (_optParam == null || _optParam != "none")
                {
                    if (fi.Name == _fileNameToFind && fi.FullName.Contains(_aircraftName) && fi.FullName.Contains(_optParam))
                    {
                        path = fi.FullName;
                    }
                }
                else
                {
                    // Without _optParam, paths holding the name followed by "_" are skipped: for
                    // "F-14", ".../F-14/.../device_init.lua" matches but
                    // ".../F-14_B/.../device_init.lua" does not.
                    if (fi.Name == _fileNameToFind && fi.FullName.Contains(_aircraftName) && !fi.FullName.Contains(_aircraftName + "_"))
                    {
                        path = fi.FullName;
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// Returns the device_init.lua path for an aircraft, or null. "All" and the FC3 names other
        /// than A-10A return null, so SetupKneeboard has no backup path for them.
        /// </summary>
        private static string GetDeviceInitPath(string _dcsPath, string _dcsSavedGamePath, string _aircraftName)
        {
            string aircraftPathDCS = Path.Combine(_dcsPath, "Mods", "aircraft");
            string aircraftPathSG = Path.Combine(_dcsSavedGamePath, "Mods", "aircraft");
            string searchForFilePath = "device_init.lua";
            string result = null;

            // Several display names are searched under a different folder fragment, because the
            // path test in FindLuaFile is a case-sensitive substring match.
            switch (_aircraftName)
            {
                case "All":
                    {
                        break;
                    }

                case "MiG-21bis":
                    result = FindLuaFile(aircraftPathDCS, searchForFilePath, "MIG-21bis");
                    break;
                case "C-101EB":
                    {
                        result = FindLuaFile(aircraftPathDCS, searchForFilePath, "C-101");
                        break;
                    }

                case "L-39":
                    {
                        result = FindLuaFile(aircraftPathDCS, searchForFilePath, "L-39C");
                        break;
                    }

                case "A-10A (FC3)":
                    {
                        // The FC3 A-10A script is searched only under Flaming Cliffs/Cockpit/A10A;
                        // the last device_init.lua found there is used.
                        DirectoryInfo directoryInfoFC3 = new DirectoryInfo(Path.Combine(new string[] { _dcsPath, "Mods", "aircraft", "Flaming Cliffs", "Cockpit", "A10A" }));
                        IEnumerable<FileInfo> filesFC3 = directoryInfoFC3.EnumerateFiles("*.lua", SearchOption.AllDirectories);
                        foreach (FileInfo fi in filesFC3)
                        {
                            if (fi.Name == searchForFilePath)
                            {
                                result = fi.FullName;
                            }
                        }

                        break;
                    }

                case "F-15C (FC3)":
                    {
                        result = null;
                        break;
                    }

                case "MiG-29A (FC3)":
                    {
                        result = null;
                        break;
                    }

                case "MiG-29G (FC3)":
                    {
                        result = null;
                        break;
                    }

                case "MiG-29S (FC3)":
                    {
                        result = null;
                        break;
                    }

                case "Su-27 (FC3)":
                    {
                        result = null;
                        break;
                    }

                case "Su-25 (FC3)":
                    {
                        result = null;
                        break;
                    }

                case "Su-33 (FC3)":
                    {
                        result = null;
                        break;
                    }

                case "J-11A (FC3)":
                    {
                        result = null;
                        break;
                    }

                // Other names are searched in the game's Mods/aircraft first and in Saved Games
                // Mods/aircraft only when that finds nothing.
                default:
                    result = FindLuaFile(aircraftPathDCS, searchForFilePath, _aircraftName);
                    if (result != null)
                    {
                        break;
                    }

                    result = FindLuaFile(aircraftPathSG, searchForFilePath, _aircraftName);

                    break;
            }

            return result;
        }

        /// <summary>
        /// Setup the kneeboard
        /// </summary>
        /// <param name="_dcsPath">Path to dcs folder</param>
        /// <param name="_dcsSavedGamesPath">Path to dcs saved game folder</param>
        /// <param name="aircraftname">Name of the Aircraft</param>
        /// <param name="_selectedProfile">profile to use</param>
        public static void SetupKneeboard(string _dcsPath, string _dcsSavedGamesPath, string aircraftname, ProfileModel _selectedProfile)
        {
            // The settings folder is named after the aircraft name as passed, so an FC3 name keeps
            // its " (FC3)" suffix here.
            DirectoryInfo configInfo = new DirectoryInfo(Path.Combine(_dcsSavedGamesPath, "Data", "Kneeboard Builder Config", "Custom Kneeboard Settings", aircraftname));

            string devideInitPath = GetDeviceInitPath(_dcsPath, _dcsSavedGamesPath, aircraftname); // locates the device_init.lua for the corresponding aircraft 

            string backupDeviceFile = null;
            if (devideInitPath != null)
            {
                // The backup name is only derived when a script was found; otherwise null is
                // passed on.
                backupDeviceFile = Path.Combine(Path.GetDirectoryName(devideInitPath), "device_init_original.lua"); // creates a backup device_init.lua in the same directory as the corresponding device_init.lua
            }

            // The FC3 cases only match the suffixed names; a recursive call with the suffix
            // removed falls to default, so the recursion stops after one step.
            switch (aircraftname)
            {
                case "All":
                    {
                        // Each aircraft is set up with the same profile, recursing once per entry
                        // of _availableAircraftStatic.
                        foreach (AircraftModel model in _availableAircraftStatic)
                        {
                            // These three entries are not real aircraft and are skipped, so the
                            // recursion cannot reach "All" again.
                            if ((model.AircraftFullName != "All") && (model.AircraftFullName != "General DCS World Kneeboard") && (model.AircraftFullName != "Default Kneeboard"))
                            {
                                SetupKneeboard(_dcsPath, _dcsSavedGamesPath, model.AircraftFullName, _selectedProfile);
                            }
                        }

                        break;
                    }

                case "F-15C (FC3)":
                    {
                        // The module folder is looked for under its full name with the suffix, for
                        // example "Mods/aircraft/Su-27 (FC3)".
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            // An aircraft with a module folder of its own is set up like any other
                            // aircraft, under its name without the suffix.
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            // UpdateFC3 gets the suffixed settings folder from configInfo but the
                            // aircraft name without the suffix.
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                case "MiG-29A (FC3)":
                    {
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                case "MiG-29G (FC3)":
                    {
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                case "MiG-29S (FC3)":
                    {
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                case "Su-27 (FC3)":
                    {
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                case "Su-25 (FC3)":
                    {
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                case "Su-33 (FC3)":
                    {
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                case "J-11A (FC3)":
                    {
                        if (Directory.Exists(Path.Combine(_dcsPath, "Mods", "aircraft", aircraftname)))
                        {
                            SetupKneeboard(_dcsPath, _dcsSavedGamesPath, aircraftname.Replace(" (FC3)", ""), _selectedProfile);
                        }
                        else
                        {
                            UpdateFC3(_dcsPath, _dcsSavedGamesPath, _selectedProfile, configInfo, aircraftname.Replace(" (FC3)", ""));
                        }

                        break;
                    }

                default:
                    {
                        // For names not listed, the device_init.lua path and its backup name,
                        // either of which may be null, go to UpdateAll.
                        UpdateAll(_dcsPath, configInfo, devideInitPath, backupDeviceFile, _selectedProfile, aircraftname);
                        break;
                    }
            }
        }

        /// <summary>
        /// Modify device_init.lua init.lua and create a default texture/object page 1
        /// </summary>
        /// <param name="_dcsPath">Path to dcs folder</param>
        /// <param name="_selectedProfile">Selected profile</param>
        /// <param name="_configPath">Path of profile settings for specific aircraft</param>
        /// <param name="aircraftname">Name of the aircraft</param>
        public static void SetupSpecialAircraftKneeboard(string _dcsPath, string _dcsSavedGamesPath, string aircraftname, ProfileModel _selectedProfile, DirectoryInfo _configPath)
        {
            string deviceInitPath;
            // Keys are the lower-cased aircraft name plus a lower-case suffix; a missing key
            // leaves the path null, and File.Exists returns false for null, so the script edit is
            // skipped.
            PathDict.TryGetValue(aircraftname.ToLower() + "deviceinit", out deviceInitPath);

            string backupDeviceInitPath;
            PathDict.TryGetValue(aircraftname.ToLower() + "backupdeviceinit", out backupDeviceInitPath);

            string initPath;
            PathDict.TryGetValue(aircraftname.ToLower() + "init", out initPath);

            string backupInitPath;
            PathDict.TryGetValue(aircraftname.ToLower() + "backupinit", out backupInitPath);

            // Only mig-21bis and ajs37 have their device_init.lua modified; every name still goes
            // through the steps after the switch.
            switch (aircraftname.ToLower())
            {
                case "mig-21bis":
                    {
                        if (File.Exists(deviceInitPath))
                        {
                            ModifySpecialAircraftKneeboard(deviceInitPath, backupDeviceInitPath, initPath, backupInitPath, aircraftname, "--/N/ feb 2014", "}");
                        }

                        break;
                    }

                case "ajs37":
                    {
                        if (File.Exists(deviceInitPath))
                        {
                            ModifySpecialAircraftKneeboard(deviceInitPath, backupDeviceInitPath, initPath, backupInitPath, aircraftname, "indicators [#indicators + 1] =", "}");
                        }

                        break;
                    }
            }

            // The settings folder is created before any of the calls below write into it.
            CreateDirectory(_configPath);

            // These two lines are passed to AddDeviceInit together with the settings folder and
            // aircraft name.
            string[] initScriptLines =
            {
                    "local \t\t\tinit_script = LockOn_Options.script_path..\"KNEEBOARD/indicator/init.lua\"",
                "if is_left then init_script = LockOn_Options.script_path..\"KNEEBOARD/indicator/init.lua\" end"
            };

            // Run in this order: device init, init, kneeboard position (with true), object page,
            // then overlay page, all for the same settings folder.
            AddDeviceInit(_dcsPath, _configPath, aircraftname, initScriptLines);
            AddInit(_dcsPath, _configPath, aircraftname);
            UpdateKneeboardPosition(_dcsPath, _selectedProfile, _configPath, true);
            UpdateObjectPage(_dcsPath, _selectedProfile, _configPath);
            UpdateOverlayPage(_dcsPath, _selectedProfile, _configPath, aircraftname);
        }



        /// <summary>
        /// Restore the device_init.lua and init.lua to default version or remove modifications made by KbB
        /// </summary>
        /// <param name="_defaultPath">Path to device_init.lua</param>
        /// <param name="_backupPath">Path to device_init_original.lua</param>
        public static void RestoreDefaultFile(string _defaultPath, string _backupPath)
        {
            // With no backup nothing is changed; otherwise the backup is copied over the script
            // and then deleted, so the next edit starts by taking a new backup.
            if (File.Exists(_backupPath))
            {
                File.Copy(_backupPath, _defaultPath, true);
                File.Delete(_backupPath);
            }
        }
    }
    #endregion
}
