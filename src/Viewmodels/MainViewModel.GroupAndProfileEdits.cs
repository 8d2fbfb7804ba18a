/*
 * Applies a profile's edits to files on disk. Group saves renumber a group's images by moving them
 * through a temp directory. Kneeboard position and colour saves patch Lua scripts: each writes a
 * header of `local` assignments from the selected profile into a fresh temp file, appends a backup
 * copy of the script with chosen lines replaced, then swaps the temp file in for the live script.
 * A backup is made only when none exists, so every patch is rebuilt from that first copy rather
 * than from an already patched script, and the reset methods copy the backups back. Paths are
 * looked up by key in the shared PathDict, and most helpers show errors in a message box instead
 * of throwing.
 */
using System;
using System.IO;
using System.Windows;
using Helpers;
using static KneeboardBuilder.Utilities.EventHandlers;
using Hardcodet.Wpf.TaskbarNotification;
using KneeboardBuilder.Models;
using KneeboardBuilder.Views;
using Microsoft.Win32;
using System.Linq;
using Image = System.Drawing.Image;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using Xceed.Wpf.Toolkit;
using Ookii.Dialogs.Wpf;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Media;
// ReSharper disable IdentifierTypo

namespace KneeboardBuilder.Viewmodels
{
    #region MainViewModel
    public partial class MainViewModel : BaseViewModel
    {
        #region Var & Dictionary Setup

        public static bool MainViewMinimized = false;

        public delegate void ProfileLoadingReady();

        /// <summary>
        /// Both events start with an empty delegate, so raising them needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public static event ProfileChangedHandler OnProfileLoadingReady = delegate { };

        public static Guid SavedGames = new Guid("4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4");

        public static event ProfileChangedHandler OnProfileChanged = delegate { };

        #endregion

        #region modifyGroups Setup
        /// <summary>
        /// Saving a group deletes the images marked for removal, then renames the remaining files
        /// to "&lt;group&gt;-NNN" in list order. Every file is first moved into the temp directory
        /// and only then copied back into the group folder, so a new name that equals another
        /// file's old name does not clash part way through the renumbering.
        /// </summary>
        private void ModifyGroupViewModelSave(object sender, EventArgs e)
        {
            // Everything in this directory is copied into the group folder below and the directory
            // is then deleted, so it must hold only this save's files.
            var tempPath = GetTempDirectory();
            var tempPathLuaPreview = Path.Combine(tempPath, "LuaPreviewImages");         
            var groupName = ModifyGroupViewModel.SelectedGroupModel.GroupName;
            var groupPath = ModifyGroupViewModel.SelectedGroupModel.GroupPath;
            var groupPathLuaPreview = Path.Combine(groupPath, "LuaPreviewImages");
            
            // A marked entry's preview image is removed only when its main file still exists.
            foreach (var fileToDelete in ModifyGroupViewModel.ImagesToDelete)
            {
                if (File.Exists(fileToDelete.FilePath))
                {
                    File.Delete(fileToDelete.FilePath);
                    if (File.Exists(fileToDelete.ImagePath))
                        File.Delete(fileToDelete.ImagePath);
                }
            }

            var groupFiles = ModifyGroupViewModel.GroupFiles;
            
            var zeroPadding = "00";
            var count = 1;
            foreach (ImageModel groupFile in groupFiles)
            {
                // The padding keeps the number at three digits up to 999: count 7 gives "007", 42
                // gives "042", 150 gives "150".
                if (count < 10) 
                    zeroPadding = "00";
                else if(count > 9 && count < 100) 
                    zeroPadding = "0";
                else if(count > 99) 
                    zeroPadding = "";
                    
                // A file whose preview image has a different path keeps the text after its first
                // '~' and gets a preview copy under LuaPreviewImages.
                if (groupFile.FilePath != groupFile.ImagePath)
                {
                    // Example: "Maps-003~night.png" at position 5 in group "Maps" gives extra
                    // "night" and the new name "Maps-005~night.png". Text after a second '~' is
                    // dropped.
                    var nameParts = Path.GetFileNameWithoutExtension(groupFile.FilePath).Split('~');
                    var extra = "";
                    if (nameParts.Length > 1)
                        extra = nameParts[1];
                    var groupFileExtension = Path.GetExtension(groupFile.FilePath).ToLower();
                    var groupImageExtension = Path.GetExtension(groupFile.ImagePath).ToLower();
                    
                    var destinationFile = Path.Combine(tempPath, groupName + "-" + zeroPadding + count + "~" + extra + groupFileExtension);
                    // The preview keeps its own extension, which is lower-cased like the main
                    // file's.
                    var destinationMaskfile = Path.Combine(tempPathLuaPreview, groupName + "-" + zeroPadding + count + "~" + extra + groupImageExtension);
                    
                    if (File.Exists(groupFile.FilePath))
                    {
                        File.Copy(groupFile.FilePath, destinationFile);
                        File.Delete(groupFile.FilePath);
                    }

                    if (File.Exists(groupFile.ImagePath))
                    {
                        // The preview subfolder is created only when a preview is actually moved,
                        // which is why its existence is checked again before copying back.
                        if (!Directory.Exists(tempPathLuaPreview))
                            Directory.CreateDirectory(tempPathLuaPreview);
                        File.Copy(groupFile.ImagePath, destinationMaskfile);
                        File.Delete(groupFile.ImagePath);
                    }
                }
                else
                {
                    // Without a separate preview the '~' suffix is not kept. The 12th file
                    // "scan.JPG" in group "Maps" becomes "Maps-012.jpg".
                    var groupFileExtension = Path.GetExtension(groupFile.FilePath).ToLower();
                    
                    var destinationFile = Path.Combine(tempPath, groupName + "-" + zeroPadding + count + groupFileExtension);
                    
                    if (File.Exists(groupFile.FilePath))
                    {
                        File.Copy(groupFile.FilePath, destinationFile);
                        File.Delete(groupFile.FilePath);
                    }
                }

                count += 1;
            }
            // The originals were deleted above, so these copies recreate the group folder's files
            // under their new names.
            DirectoryInfo tempDir = new DirectoryInfo(tempPath);
            DirectoryInfo tempPreviewDir = new DirectoryInfo(tempPathLuaPreview);
            foreach (FileInfo file in tempDir.GetFiles())
            {
                string destinationFile = Path.Combine(groupPath, file.Name);
                File.Copy(file.FullName, destinationFile); 
            }
            if (tempPreviewDir.Exists)
            {
                foreach (FileInfo file in tempPreviewDir.GetFiles())
                {
                    string destinationFile = Path.Combine(groupPathLuaPreview, file.Name);
                    File.Copy(file.FullName, destinationFile); 
                }
            }
            
            // Removing the staging directory ensures the next save starts from an empty one.
            if(Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);
        }

        #endregion

        #region Position Setup
        private void PositionViewModelOnReset(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reloads profiles from _configLocation so the in-memory profiles match what is stored,
        /// refreshes the colours command's enabled state and shows the main window again.
        /// </summary>
        private void PositionViewModelOnCancel(object sender, EventArgs e)
        {
            LoadProfiles(_configLocation);
            ColorsCommand.RaiseCanExecuteChanged();
            MainWindowVisible = true;
        }

        /// <summary>
        /// Rewrites the viewport script so that the kneeboard uses the profile's size and position.
        /// The position values are multiplied by 3: KneePosX 100 is written as "local kneePosX =
        /// 300". Nothing happens when no profile is selected.
        /// </summary>
        public static void UpdateKneeboardPosition(string? _DCSpath, ProfileModel? _selectedProfile)
        {
            // If a key is missing its path stays null, File.Exists returns false, and control
            // reaches the not-found message.
            PathDict.TryGetValue("viewportHandling", out var currentFile);
            PathDict.TryGetValue("backupViewportHandling", out var backupFile);
            if (_selectedProfile != null)
            {
                if (File.Exists(currentFile))
                {
                    // The backup is taken only on the first run. Later runs rebuild from it, so
                    // the header lines are never stacked on top of an earlier patch.
                    if (!File.Exists(backupFile)) 
                        File.Copy(currentFile, backupFile);
                    
                    var tmpFile = CreateTmpFile();
                    var newLines = new[] { "local kneeY = " + _selectedProfile.KneeY,
                        "local kneeX = " + _selectedProfile.KneeX, 
                        "local kneePosY = " + _selectedProfile.KneePosY * 3,
                        "local kneePosX = " + _selectedProfile.KneePosX * 3};
                    // The header must be written before the script is appended, because the
                    // replaced viewport line uses these locals.
                    UpdateTmpFileMultipleLines(tmpFile, newLines);
                    // On failure the method returns before the live file is touched.
                    if (!UpdateTmpFileWithOldFile(tmpFile, backupFile))
                        return;
                    File.Delete(currentFile);
                    File.Copy(tmpFile, currentFile);
                    DeleteTmpFile(tmpFile);
                }
                else
                {
                    MessageBox.Show("Could not find the file in the DCS World Directory at: " + currentFile, "ViewportHandling.lua Not Found", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Appends every line of the given script to the temp file, replacing the default viewport
        /// assignment with the kneeboard variables. Errors are shown, not thrown, and give false.
        /// </summary>
        private static bool UpdateTmpFileWithOldFile(string tmpFile, string currentFile)
        {
            try
            {
                using StreamWriter tmp = File.AppendText(tmpFile);
                string readLine;
                string? lineToEdit;
                using StreamReader currentScript = new StreamReader(currentFile);
                while ((readLine = currentScript.ReadLine()) != null)
                {
                    // The match includes the exact tabs and spaces. A line that differs only in
                    // whitespace is copied unchanged, and the viewport then keeps its defaults.
                    if (readLine.Contains("dedicated_viewport \t\t  = {default_x,default_y,default_width,default_height}"))
                    {
                        lineToEdit = "    dedicated_viewport = {kneePosX,kneePosY,kneeX,kneeY}";
                        tmp.WriteLine(lineToEdit);
                    }
                    else
                    {
                        tmp.WriteLine(readLine);
                    }
                }
                currentScript.Close();
                tmp.Flush();
                tmp.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        #endregion
        
        /// <summary>
        /// Copies a script into the temp file and, after one exact line, inserts Lua that writes
        /// the player's coalition and unit id into player.lua. The matched line is re-emitted as
        /// the first inserted line, so it is kept. The inserted Lua uses `userPath` and `id`
        /// without defining them, so both must be in scope at that point of the script.
        /// </summary>
        private static bool UpdateTmpFileWithPlayerInfoEvents(string tmpFile, string currentFile)
        {
            try
            {
                using StreamWriter tmp = File.AppendText(tmpFile);
                string readLine;
                string[] newLines;
                using StreamReader currentScript = new StreamReader(currentFile);
                while ((readLine = currentScript.ReadLine()) != null)
                {
                    // Equality is used here rather than Contains, so the line must match including
                    // its leading tabs. Every matching line gets the block.
                    if (readLine != null && readLine == "\t\t, player_info_noside(id), unit_name)")
                    {
                        newLines = new[] { "\t\t, player_info_noside(id), unit_name)", 
                            "",
                            "",
                            "\tdefault_output_file = io.open(userPath..'player.lua', 'w+')",
                            "\tlocal mission_id = net.get_unit_property(id, 2)",
                            "\tlocal unitSide, unitId = net.get_unit(id)",
                            "\t\tdefault_output_file:write(\"local player = {\")",
                            "\t    default_output_file:write(\"\\n\")",
                            "\t    default_output_file:write(\"['coalition'] = \"..unitSide..\",\")",
                            "\t    default_output_file:write(\"\\n\")",
                            "\t    default_output_file:write(\"['unitID'] = \"..unitId..\",\")",
                            "\t    default_output_file:write(\"\\n\")",
                            "  \tdefault_output_file:write(\"}\")",
                            "\t    default_output_file:write(\"\\n\")",
                            "\t    default_output_file:write(\"return player\")",
                            " \tdefault_output_file:close()"};
                        foreach (var newLine in newLines)
                        {
                            tmp.WriteLine(newLine);
                        }
                    }
                    else
                    {
                        tmp.WriteLine(readLine);
                    }
                }
                currentScript.Close();
                tmp.Flush();
                tmp.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        #region COLOR EDITOR LOGIC

        private void ColorsViewModelOnSave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns false only when the backup contains the given MakeFont line. It returns true
        /// when that line is absent and also when the backup file does not exist. The reader is
        /// closed on both return paths.
        /// </summary>
        private bool CheckIfObjectsPageCurrent(string backupPath)
        {
            if (File.Exists(backupPath))
            {
                
                string readLine;
                StreamReader currentScript = new StreamReader(backupPath);
                while ((readLine = currentScript.ReadLine()) != null)
                {   
                    if (readLine.Contains("local FONT_   = MakeFont({used_DXUnicodeFontData = \"FUI/Fonts/font_dejavu_lgc_sans_22\"},{100,0,255,255},10,\"dejavu_lgc_sans_22\")"))
                    {
                        currentScript.Close();
                        return false;
                    }
                }
                currentScript.Close();
            }
            return true;
        }

        /// <summary>
        /// Extracts the archive into KneeboardTemp under the temp directory and copies
        /// objects_page_original.lua from it over the backup. Nothing changes if the archive is
        /// missing or the extraction does not report success.
        /// </summary>
        private void RepairBackupObjectPage(string backupPath, string zipPath)
        {
            Compression c = new Compression();
            String folderName = "KneeboardTemp";
            string tempFolder = Path.Combine(GetTempDirectory(), folderName);
            if (File.Exists(zipPath) && c.ImprovedExtractToDirectory(zipPath, tempFolder, Compression.Overwrite.Always))
            {
                File.Copy(Path.Combine(tempFolder, "objects_page_original.lua"), backupPath, true);
                Directory.Delete(tempFolder, true);
            }
        }

        /// <summary>
        /// Patches the objects page the same way as the viewport script. It writes twelve colour
        /// locals, for example "local objectsR = 255", followed by a SELF_OBJECTS material built
        /// from the self colour, and then appends the backup copy.
        /// </summary>
        public static void UpdateObjectPage(string origPath, string backupPath, ProfileModel _selectedProfile)
        {
            if (File.Exists(origPath))
            {
                if (!File.Exists(backupPath)) 
                    File.Copy(origPath, backupPath);
                
                var tmpFile = CreateTmpFile();
                var newLines = new[] { "local objectsR = " + _selectedProfile.ObjectColorR,
                    "local objectsG = " + _selectedProfile.ObjectColorG,
                    "local objectsB = " + _selectedProfile.ObjectColorB,
                    "local objectsA = " + _selectedProfile.ObjectColorA,
                    "",
                    "local selfR = " + _selectedProfile.SelfColorR,
                    "local selfG = " + _selectedProfile.SelfColorG,
                    "local selfB = " + _selectedProfile.SelfColorB,
                    "local selfA = " + _selectedProfile.SelfColorA,
                    "",
                    "local fontR = " + _selectedProfile.FontColorR,
                    "local fontG = " + _selectedProfile.FontColorG,
                    "local fontB = " + _selectedProfile.FontColorB,
                    "local fontA = " + _selectedProfile.FontColorA,
                    "",
                    "local SELF_OBJECTS = MakeMaterial(\"Bazar/Textures/AvionicsCommon/kneeboard_indication.tga\",{selfR,selfG,selfB,selfA})",
                    ""};
                UpdateTmpFileMultipleLines(tmpFile, newLines);
                // On failure the live file is left as it was.
                if (!UpdateTmpFileWithOldObjectsFile(tmpFile, backupPath))
                    return;
                File.Delete(origPath);
                File.Copy(tmpFile, origPath);
                DeleteTmpFile(tmpFile);
            }
            else
            {
                // The not-found message is suppressed when the path is null, which is what an
                // absent PathDict key produces.
                if(origPath != null)
                    MessageBox.Show("Could not find the file Objects Page file in the DCS World Directory at: " + origPath +  " \n\nPlease confirm the DCS Install Directory in Options-> Preferences", 
                        "Object Page File Not Found", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Works like UpdateObjectPage but writes the four line-colour locals and LINE_COLOR. It
        /// shows no message when the overlay file is missing.
        /// </summary>
        public static void UpdateOverlayPage(string? origPath, string backupPath, ProfileModel _selectedProfile)
        {
            if (File.Exists(origPath))
            {
                if (!File.Exists(backupPath)) 
                    File.Copy(origPath, backupPath);
                
                var tmpFile = CreateTmpFile();
                var newLines = new[] { "local lineR = " + _selectedProfile.LineColorR,
                    "local lineG = " + _selectedProfile.LineColorG,
                    "local lineB = " + _selectedProfile.LineColorB,
                    "local lineA = " + _selectedProfile.LineColorA,
                    "",
                    "local LINE_COLOR = MakeMaterial(nil,{lineR,lineG,lineB,lineA})",
                    ""};
                UpdateTmpFileMultipleLines(tmpFile, newLines);
                if (!UpdateTmpFileWithOldOverlayFile(tmpFile, backupPath))
                    return;
                File.Delete(origPath);
                File.Copy(tmpFile, origPath);
                DeleteTmpFile(tmpFile);
            }
        }
        
        /// <summary>
        /// Repairs the objects backup from the archive that matches PriorComponents, then restores
        /// both pages. When PriorComponents is false, a backup containing the MakeFont line is
        /// replaced from currentFilesLocation. When it is true, a backup lacking that line is
        /// replaced from legacyFilesLocation, and so is a missing backup, because the check returns
        /// true for a missing file.
        /// </summary>
        private void ColorsViewModelOnReset(object sender, EventArgs e)
        {
            PathDict.TryGetValue("backupObjectsPage", out var backupObjects);
            PathDict.TryGetValue("objectsPage", out var objectsPage);
            PathDict.TryGetValue("backupOverlayPage", out var backupOverlay);
            PathDict.TryGetValue("overlayPage", out var overlayPage);
            if (PriorComponents == false)
            {
                if (!CheckIfObjectsPageCurrent(backupObjects))
                {
                    RepairBackupObjectPage(backupObjects, currentFilesLocation);
                }
            }
            else
            {
                if (CheckIfObjectsPageCurrent(backupObjects))
                {
                    RepairBackupObjectPage(backupObjects, legacyFilesLocation);
                }
            }
            // Only the overlay reset shows a message, so the user sees one confirmation for both
            // pages, and only when the overlay backup exists.
            ResetDefault(objectsPage, backupObjects, savedObjectPageColorLocation, "Kneeboard Color Scheme",false);
            ResetDefault(overlayPage, backupOverlay, savedOverlayPageColorLocation, "Kneeboard Color Scheme",true);
        }
        #endregion

        /// <summary>
        /// Throws if the source is missing. Files that already exist in the destination are
        /// overwritten.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                file.CopyTo(tempPath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    // Recursion passes copySubDirs along, so the whole tree is copied when it is
                    // true.
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file with a unique name and returns its path, and
        /// setting Attributes marks that file on disk as temporary. On failure the error is shown
        /// and string.Empty is returned, so the following append fails and reports its own error.
        /// </summary>
        private static string CreateTmpFile()
        {
            string path = string.Empty;
            try
            {
                path = Path.GetTempFileName();
                var file = new FileInfo(path) { Attributes = FileAttributes.Temporary };
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return path;
        }
        
        /// <summary>
        /// Because the temp file starts empty, these lines become the top of the patched script.
        /// Errors are shown but not returned, so the caller carries on.
        /// </summary>
        private static void UpdateTmpFileMultipleLines(string tmpFile, string[] newLines)
        {
            try
            {
                using StreamWriter tmp = File.AppendText(tmpFile);
                foreach (var newLine in newLines)
                {
                    tmp.WriteLine(newLine);
                }

                tmp.Flush();
                tmp.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The line number is 1-based: with line_to_edit 3 on a five-line file, only the third line
        /// is replaced. All lines are read into memory before the writer truncates the file. A
        /// number outside the file's range rewrites it unchanged.
        /// </summary>
        private static void UpdateFileSingleLine(string? destinationFile,
            string line_to_write,
            int line_to_edit)
        {
            try
            {
                var arrLine = File.ReadAllLines(destinationFile);
                using (var writer = new StreamWriter(destinationFile))
                {
                    for (var currentLine = 1; currentLine <= arrLine.Length; currentLine++)
                    {
                        if (currentLine == line_to_edit)
                        {
                            writer.WriteLine(line_to_write);
                        }
                        else
                        {
                            writer.WriteLine(arrLine[currentLine - 1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Every line exactly equal to line_to_edit is replaced, not just the first one. The result
        /// is built in a temp file and then copied over the original.
        /// </summary>
        private static void UpdateFileSingleLine(string? destinationfile, string line_to_write, string? line_to_edit)
        {
            string readLine;
            var tempPath = CreateTmpFile();
            try
            {
                using StreamWriter tmp = File.AppendText(tempPath);
                using StreamReader currentScript = new StreamReader(destinationfile);
                while ((readLine = currentScript.ReadLine()) != null)
                {
                    if (readLine == line_to_edit)
                    {
                        tmp.WriteLine(line_to_write);
                    }
                    else
                    {
                        tmp.WriteLine(readLine);
                    }

                }

                // Both streams are closed before the copy. Otherwise the copy would find the temp
                // file still open for writing and the destination still open for reading.
                currentScript.Close();
                tmp.Flush();
                tmp.Close();
                File.Copy(tempPath, destinationfile, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens and immediately closes the file. Its only effect is to show an error if the file
        /// cannot be opened for reading.
        /// </summary>
        private static void ReadTmpFile(string tmpFile)
        {
            try
            {
                File.OpenText(tmpFile).Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static void DeleteTmpFile(string tmpFile)
        {
            try
            {
                if (File.Exists(tmpFile))
                {
                    File.Delete(tmpFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Restores the viewport, objects and overlay scripts from their backups. Each pair is
        /// handled separately and skipped when its backup is missing or its key is absent. The
        /// backups are copied, not moved, so later patches can still be built from them.
        /// </summary>
        public static void ResetICcompliant()
        {
            ////Viewport Handle Lua
            PathDict.TryGetValue("backupViewportHandling", out var backupFile);
            PathDict.TryGetValue("viewportHandling", out var currentFile);
            if (File.Exists(backupFile))
            {
                if (File.Exists(currentFile))
                    File.Delete(currentFile);
                File.Copy(backupFile, currentFile);
            }

            ///Objects Lua
            PathDict.TryGetValue("backupObjectsPage", out var backupObjects);
            PathDict.TryGetValue("objectsPage", out var objectsPage);
            if (File.Exists(backupObjects))
            {
                if (File.Exists(objectsPage))
                    File.Delete(objectsPage);
                File.Copy(backupObjects, objectsPage);
            }

            ///Overlay Lua
            PathDict.TryGetValue("backupOverlayPage", out var backupOverlay);
            PathDict.TryGetValue("overlayPage", out var overlayPage);
            if (File.Exists(backupOverlay))
            {
                if (File.Exists(overlayPage))
                    File.Delete(overlayPage);
                File.Copy(backupOverlay, overlayPage);
            }
        }

        #region reset default logic
        /// <summary>
        /// The saved colour scheme file is deleted even when no backup exists to restore. The
        /// message, for example "Default Kneeboard Color Scheme has been restored.", appears only
        /// when a backup was copied and showMessage is true.
        /// </summary>
        private void ResetDefault(string? _currentPath, string _backupPath, string _savedFile, string RestoreType, bool showMessage)
        {
            /// Remove saved color scheme if it exists.
            if (File.Exists(_savedFile)) File.Delete(_savedFile);

            /// Restore the backup over the current file if a backup exists.
            if (File.Exists(_backupPath))
            {
                if (File.Exists(_currentPath)) File.Delete(_currentPath);
                File.Copy(_backupPath, _currentPath);
                if (showMessage)
                    MessageBox.Show("Default " + RestoreType + " has been restored.", "Default " + RestoreType + " Restored",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion
        #region AES Encrypted Protected
        private static readonly string PasswordHash = "PASSWORD_HASH_PLACEHOLDER";
        private static readonly string SaltKey = "SALT_KEY_PLACEHOLDER";
        private static readonly string VIKey = "IV_KEY_PLACEHOLDER";

        /// <summary>
        /// check if file is locked for writing.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None fails with an IOException while any other handle is open. A
                // missing file throws FileNotFoundException, which is also an IOException, so it
                // too is reported as locked. An UnauthorizedAccessException is not caught and
                // reaches the caller.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //If no stream object was attached to the file we could open it file is locked or in use
                return true;
            }
            finally
            {
                // The probe's own handle is closed in the finally block, so the check does not
                // leave the file locked itself.
                stream?.Close();
            }

            //file is not locked
            return false;
        }
        #endregion
    }
    #endregion
}
