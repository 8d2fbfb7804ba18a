/*
 * Converts queued PDF and HTML files into numbered PNG pages with Ghostscript, then puts chosen
 * page groups into a DCS kneeboard folder or into the KNEEBOARD/IMAGES folder inside .miz mission
 * archives. StartConversion writes each queued file into a group folder under
 * OutputDir/<aircraft>/<group> as "<group>-NNN.png". The new, copy, delete, add, remove and
 * reorder methods manage those folders, and GroupstoAdd holds the ordered selection.
 * BuildKneeboard and InsertIntoMizZip run as worker jobs, copy each selected group's files with a
 * three-digit group-number prefix, and set ProgressStatus and ProgressDescription, which the
 * ProgressChanged handlers copy onto the workers. The completed handlers then reset that text,
 * reload or clear state and notify the user.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Ghostscript.NET;
using Ghostscript.NET.Rasterizer;
using Hardcodet.Wpf.TaskbarNotification;
using KneeboardBuilder.Models;
using Ookii.Dialogs.Wpf;
using Xceed.Wpf.Toolkit;
using Ionic.Zip;
using BalloonIcon = Hardcodet.Wpf.TaskbarNotification.BalloonIcon;
using FileInfo = System.IO.FileInfo;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace KneeboardBuilder.Viewmodels
{

    public partial class MainViewModel : BaseViewModel
    {
        #region Public Methods

        /// <summary>
        /// Turns each queued file into PNG pages inside a group folder under OutputDir/&lt;aircraft
        /// full name&gt;/&lt;group&gt;. One GhostscriptRasterizer is reused for every file and is
        /// opened and closed once per file. Any exception ends the whole loop, so later files in
        /// the list are not converted. The message is added to _conversionErrors instead of being
        /// thrown.
        /// </summary>
        public void StartConversion(ObservableCollection<PdfFileModel> fileList)
        {
            // Errors are collected fresh for each run, so a caller reading _conversionErrors
            // afterwards sees only this run's failures.
            _conversionErrors = new List<string>();
            
            int desiredXDPI = Dpi;
            int desiredYDPI = Dpi;

            #region GS Version Info
            // Names gsdll64.dll in assemblyLocation directly, so the rasterizer loads Ghostscript
            // from that path.
            var gsDllLocationNew = Path.Combine(assemblyLocation, "gsdll64.dll");
            GhostscriptVersionInfo GsVersionNew =
                new GhostscriptVersionInfo(new Version(0,0,0), 
                gsDllLocationNew,
                string.Empty, 
                0);
            #endregion

            string destination = "";

            try
            {
                using (var rasterizer = new GhostscriptRasterizer())
                {
                    foreach (PdfFileModel file in fileList)
                    {
                        SelectedFile = file;
                        string sourcePdf = file.FilePath;
                        string variant = file.Aircraft.AircraftFullName;
                        string option = file.ReplaceOption;
                        string tempFile = file.TempPath;

                        #region Pre-Process HTML
                        
                        // When the file at TempPath exists, the source is copied beside it under
                        // the temp file's base name with the source's own extension, and the temp
                        // file is deleted. HTML sources are first turned into a PDF in a "temp"
                        // subfolder. If that conversion fails, the file is skipped entirely.
                        if (File.Exists(tempFile))
                        {
                            destination = Path.GetDirectoryName(tempFile);
                            var fileName = Path.GetFileNameWithoutExtension(tempFile);
                            string replacementFile = "";
                            if (Path.GetExtension(sourcePdf) == ".html")
                            {
                                replacementFile = Path.Combine(destination, "temp", fileName + ".pdf");
                                if (!ConvertHTMLtoPDF(sourcePdf, replacementFile))
                                    continue;
                                sourcePdf = replacementFile;
                            }
                            // A temp file "C:\work\abc.tmp" with source "Charts.pdf" gives the
                            // working copy "C:\work\abc.pdf", which the rasterizer opens below and
                            // which is deleted after conversion. File.Copy does not overwrite, so
                            // an existing file with that name makes it throw and ends the run.
                            destination = Path.Combine(destination, fileName + (Path.GetExtension(sourcePdf)));
                            File.Copy(sourcePdf, destination);
                            File.Delete(tempFile);
                            if (File.Exists(replacementFile))
                            {
                                File.Delete(replacementFile);
                            }
                        }
                        #endregion

                        int currentPageCount = 0;
                        string outputFolder, outputFile;

                        #region Get Folder Name
                        
                        // A blank group name becomes "New Group N", where N is the first number
                        // whose folder does not exist for this aircraft. If "New Group 1" exists
                        // and "New Group 2" does not, the folder is "New Group 2". Named groups go
                        // through RemoveSpecialCharacters.
                        if (string.IsNullOrWhiteSpace(file.GroupName))
                        {
                            outputFolder = "New Group ";
                            int i = 1;
                            while (Directory.Exists(Path.Combine(OutputDir, variant, outputFolder + i)))
                            {
                                i++;
                            }
                            outputFolder += i;
                        }
                        else { outputFolder = RemoveSpecialCharacters(file.GroupName); }

                        #endregion

                        ProgressStatus = file.FileName;
                        
                        string completeFolderPath = Path.Combine(OutputDir, variant, outputFolder);

                        #region Check Conversion Options
                        
                        // A missing folder is simply created and the option is ignored. Only an
                        // existing folder consults ReplaceOption, and a null or unrecognized
                        // option writes into it with numbering starting again at 000.
                        if (!Directory.Exists(completeFolderPath))
                        {
                            Directory.CreateDirectory(completeFolderPath);
                        }
                        else if (option != null)
                        {
                            switch (option)
                            {
                                // Adds the first free " N" to the group name, so "Charts" with
                                // "Charts 1" taken becomes "Charts 2". The page files below then
                                // use that suffixed name too.
                                case "Create New Group":
                                    int i = 1;
                                    while (Directory.Exists(Path.Combine(OutputDir, variant, outputFolder + " " + i)))
                                    {
                                        i++;
                                    }
                                    outputFolder = outputFolder + " " + i;
                                    completeFolderPath = Path.Combine(OutputDir, variant, outputFolder);
                                    Directory.CreateDirectory(completeFolderPath);
                                    break;
                                // Continues numbering after the highest existing page. Each name
                                // is split on '-' and '.', so "Charts-004.png" gives
                                // ["Charts","004","png"] and sets currentPageCount to 5. Names
                                // with fewer than three parts count as 0. A non-numeric second
                                // part makes int.Parse throw, which ends the run through the outer
                                // catch.
                                case "Merge with Existing Group":
                                    DirectoryInfo di = new DirectoryInfo(completeFolderPath);
                                    var selectedGroupFiles = di.GetFiles();
                                    for (int count = 0; count < selectedGroupFiles.Length; count++)
                                    {
                                        string[] indexSplit = selectedGroupFiles[count].Name.Split(new char[]{'-','.'});
                                        int val = 0;
                                        if (indexSplit.Length > 2)
                                            val = int.Parse(indexSplit[1]);
                                        if (val >= currentPageCount)
                                        {
                                            currentPageCount = val + 1;
                                        }
                                    }
                                    break;
                                // Removes the old folder and all its contents before recreating it
                                // empty, so numbering starts at 000.
                                case "Replace Existing Group":
                                    Directory.Delete(completeFolderPath, true);
                                    Directory.CreateDirectory(completeFolderPath);
                                    break;
                                default:
                                    break;
                            }
                        }
                        #endregion

                        #region Convert
                        
                        // Opens the file named by destination, the working copy made in the
                        // pre-processing step above.
                        rasterizer.Open(destination, GsVersionNew, false);
                        
                        string pagecountfill = "00";
                        
                        // Ghostscript pages are numbered from 1, while output names continue from
                        // currentPageCount, which starts at 0 or at the merge offset.
                        for (int pageNumber = 1; pageNumber <= rasterizer.PageCount; pageNumber++)
                        {
                            ProgressDescription = "Converting page " + pageNumber + " of " + rasterizer.PageCount.ToString();
                            
                            // Pads the page number to three digits: 7 gives "Charts-007.png", 42
                            // gives "Charts-042.png" and 123 gives "Charts-123.png". From 1000 on
                            // the number simply grows to four digits.
                            if (currentPageCount < 10) { pagecountfill = "00"; }
                            else if (currentPageCount > 9 && currentPageCount < 100) { pagecountfill = "0"; }
                            else if (currentPageCount > 99) { pagecountfill = ""; }

                            outputFile = Path.Combine(completeFolderPath,
                                    outputFolder + "-" + pagecountfill + currentPageCount + ".png");

                            using (var pageImage = rasterizer.GetPage(desiredXDPI, desiredYDPI, pageNumber))
                            {
                                pageImage.Save(outputFile, ImageFormat.Png);
                            }

                            // Progress is counted per file, not per queue: page 3 of 12 reports
                            // 25, and each new file starts again near 0.
                            ImportWorker.ReportProgress(pageNumber * 100 / rasterizer.PageCount);

                            currentPageCount++;
                        }

                        // Closing releases the working copy so it can be deleted below and the
                        // same rasterizer can open the next file.
                        rasterizer.Close();

                        #endregion

                        if (File.Exists(destination))
                        {
                            File.Delete(destination);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from any step, including file copies and index parsing, not
                // only from Ghostscript start-up, though the message names Ghostscript.
                _conversionErrors.Add("Ghostscript could not be started with error: " + Environment.NewLine + ex.ToString());
            }
        }

        #endregion
        
        #region Async Methods
        
        /// <summary>
        /// Runs BuildKneeboard as this worker's background job.
        /// </summary>
        private void CustomKneeboardWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BuildKneeboard();
        }
        
        /// <summary>
        /// After a build finishes, clears the progress text and empties GroupstoAdd. It then
        /// reloads the groups from the kneeboard folder that was just written and tells the user
        /// what was done.
        /// </summary>
        private void CustomKneeboardWorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressStatus = null;
            ProgressDescription = null;
            string type = "";
            // Maps BuildType to the past-tense verb used in the message; any other value leaves it
            // empty.
            switch (BuildType)
            {
                case "Clear":
                    type = "cleared";
                    break;
                case "Build":
                    type = "built";
                    break;
                default:
                    break;
            }

            string notificationText = " ";
            // Only these three aircraft name their variant, giving "<variant> kneeboard". Every
            // other aircraft gets "Custom kneeboard".
            switch (SelectedAircraft.AircraftFullName)
            {
                case "MiG-21bis":
                    notificationText = SelectedVariant + " kneeboard";
                    break;
                case "L-39":
                    notificationText = SelectedVariant + " kneeboard";
                    break;
                case "SA342":
                    notificationText = SelectedVariant + " kneeboard";
                    break;
                default:
                    notificationText = "Custom kneeboard";
                    break;
            }

            // After the selection is emptied, InsertToMizCommand is asked to re-check whether it
            // can run.
            GroupstoAdd.Clear();
            InsertToMizCommand.RaiseCanExecuteChanged();

            #region Open Custom Kneeboard File

            // Picks the folder with the same rules as BuildKneeboard, so the reloaded group list
            // matches the folder just built. A change to either copy of these rules has to be made
            // in both.
            DirectoryInfo data;
            if (UltraMfcd)
            {
                // With no variant chosen, the first entry of DefaultKneeboardsArray is used and
                // stored back into SelectedVariant.
                if (SelectedVariant == null)
                {
                    SelectedVariant = DefaultKneeboardsArray.FirstOrDefault();
                }
                data = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "Terrains", SelectedVariant, "Kneeboard"));
            }
            else
            {
                switch (SelectedAircraft.AircraftFullName)
                {
                    case "General DCS World Kneeboard":
                        data = new DirectoryInfo(KneeboardDir);
                        break;
                    case "Default Kneeboard":
                        if (SelectedVariant == null)
                        {
                            SelectedVariant = DefaultKneeboardsArray.FirstOrDefault();
                        }
                        data = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "Terrains", SelectedVariant, "Kneeboard"));
                        break;
                    default:
                        if (SelectedVariant != null)
                        {
                            switch (SelectedKneeboardType)
                            {
                                case "Default":
                                    data = new DirectoryInfo(GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "cockpit", SelectedVariant), "pages", true));
                                    break;
                                case "Custom":
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedVariant));
                                    break;
                                default:
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedVariant));
                                    break;
                            }

                        }
                        else
                        {
                            switch (SelectedKneeboardType)
                            {
                                case "Default":
                                    data = new DirectoryInfo(GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "cockpit"), "pages", true));
                                    break;
                                case "Custom":
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedAircraft.AircraftAlternateName));
                                    break;
                                default:
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedAircraft.AircraftAlternateName));
                                    break;
                            }

                        }
                        break;
                }
            }
            
            #endregion
            LoadExistingKneeboardGroups(data);

            #region Send Notification

            // For UltraMFCD the details read like "built Custom kneeboard". Otherwise the aircraft
            // name is the title and the details read "<variant> kneeboard built".
            string message;
            string details;
            if (UltraMfcd)
            {
                message = "UltraMFCD";
                details = type + " " + notificationText;
            }
            else
            {
                message = SelectedAircraft.AircraftFullName;
                if (notificationText == " ")
                {
                    notificationText = "Custom kneeboard";
                }
                details = notificationText + " " + type;
            }
            // A ResourceReferenceKeyNotFoundException from the balloon tip is ignored, so a failed
            // tip does not stop the handler.
            if (Notifications == true)
            {
                try
                {
                    MyNotifyIcon.ShowBalloonTip(message, details, BalloonIcon.Info);
                }
                catch(System.Windows.ResourceReferenceKeyNotFoundException)
                {
                }
            }
            else
            {
                // The main window stays disabled while the message box is open and is enabled
                // again once it returns OK.
                MainWindowEnabled = false;
                if (MessageBox.Show(details + " for " + message, "Kneeboard Complete", MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    MainWindowEnabled = true;
                }
            }

            #endregion
        }
        
        /// <summary>
        /// Runs when ReportProgress is called. The worker methods set ProgressStatus and
        /// ProgressDescription before reporting, and this copies them onto the worker's Text and
        /// Description.
        /// </summary>
        private void CustomKneeboardWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CustomKneeboardWorker.Text = ProgressStatus;
            CustomKneeboardWorker.Description = ProgressDescription;
        }
        
        /// <summary>
        /// Rebuilds a kneeboard folder from GroupstoAdd. It picks the target folder, deletes the
        /// files directly inside it, then copies every selected group's files in list order with a
        /// group-number prefix.
        /// </summary>
        private void BuildKneeboard()
        {
            DirectoryInfo data;
            // UltraMFCD and "Default Kneeboard" write into
            // DCSpath/Mods/Terrains/<variant>/Kneeboard, and "General DCS World Kneeboard" writes
            // into KneeboardDir itself. Other aircraft use the path
            // GetDefaultAircraftKneeboardPath gives for their cockpit folder when the type is
            // "Default". Otherwise they use a KneeboardDir subfolder named by the variant, or by
            // AircraftAlternateName when no variant is selected.
            if (UltraMfcd)
            {
                if (SelectedVariant == null)
                {
                    SelectedVariant = DefaultKneeboardsArray.FirstOrDefault();
                }
                data = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "Terrains", SelectedVariant, "Kneeboard"));
            }
            else 
            { 
                switch (SelectedAircraft.AircraftFullName)
                {
                    case "General DCS World Kneeboard":
                        data = new DirectoryInfo(KneeboardDir);
                        break;
                    case "Default Kneeboard":
                        if (SelectedVariant == null)
                        {
                            SelectedVariant = DefaultKneeboardsArray.FirstOrDefault();
                        }
                        data = new DirectoryInfo(Path.Combine(DCSpath, "Mods", "Terrains", SelectedVariant, "Kneeboard"));
                        break;
                    default:
                        if (SelectedVariant != null)
                        {
                            switch (SelectedKneeboardType)
                            {
                                case "Default":
                                    data = new DirectoryInfo(GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "cockpit", SelectedVariant), "pages", true));
                                    break;
                                case "Custom":
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedVariant));
                                    break;
                                default:
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedVariant));
                                    break;
                            }

                        }
                        else
                        {
                            switch (SelectedKneeboardType)
                            {
                                case "Default":
                                    data = new DirectoryInfo(GetDefaultAircraftKneeboardPath(Path.Combine(SelectedAircraft.AircraftPath, "cockpit"), "pages", true));
                                    break;
                                case "Custom":
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedAircraft.AircraftAlternateName));
                                    break;
                                default:
                                    data = new DirectoryInfo(Path.Combine(KneeboardDir, SelectedAircraft.AircraftAlternateName));
                                    break;
                            }
                        }
                        break;
                }
            }

            ProgressStatus = "Removing Current Custom Kneeboard";
            CustomKneeboardWorker.ReportProgress(0);

            if (!Directory.Exists(data.FullName))
            {
                Directory.CreateDirectory(data.FullName);
            }
            // Only top-level files are deleted; any subfolders in the target are left in place.
            foreach (FileInfo file in data.GetFiles())
            {
                file.Delete();
            }

            int groupNumber = 1;
            string pageNumberZeros = "00";
            // A group's position in GroupstoAdd sets its prefix: the first group gets "001-" and
            // the twelfth "012-". This is why MoveUp and MoveDown change the order pages appear
            // in.
            foreach (GroupModel groupModel in GroupstoAdd)
            {
                if (groupNumber < 10) { pageNumberZeros = "00"; }
                else if (groupNumber > 9 && groupNumber < 100) { pageNumberZeros = "0"; }
                else if (groupNumber > 99) { pageNumberZeros = ""; }

                DirectoryInfo dataToAdd = new DirectoryInfo(groupModel.GroupPath);
                int fileCount = dataToAdd.GetFiles().Length;
                int fileCurrent = 1;

                // GetFiles lists only top-level files, so a group's LuaPreviewImages subfolder is
                // not copied into the kneeboard.
                foreach (FileInfo file in dataToAdd.GetFiles())
                {
                    string fileName = file.Name;
                    string extension = file.Extension;
                    // Keeps only what comes before the first '~' in a Lua page name.
                    // "Charts-003~Brief.lua" becomes "Charts-003.lua" and, in the second group, is
                    // written as "002-Charts-003.lua".
                    if (extension == ".lua")
                    {
                        string[] luaFileCheck = Path.GetFileNameWithoutExtension(file.FullName).Split(new char[] { '~' });
                        if (luaFileCheck.Length > 1)
                        {
                            fileName = luaFileCheck[0] + extension;
                        }
                    }

                    ProgressStatus = "Adding " + groupModel.GroupName + " to " + SelectedAircraft.AircraftFullName + " Custom Kneeboard";

                    ProgressDescription = "Building file " + fileCurrent + " of " + fileCount;


                    // This body only runs when fileCount is at least 1, so the division never
                    // divides by zero; file 3 of 4 reports 75.
                    CustomKneeboardWorker.ReportProgress(fileCurrent * 100 / fileCount);

                    // CopyTo without overwrite throws if the name already exists in the target,
                    // which was emptied above.
                    file.CopyTo(Path.Combine(data.FullName, pageNumberZeros + groupNumber + "-" + fileName));

                    fileCurrent++;
                }
                groupNumber++;
            }
        }

        /// <summary>
        /// Runs InsertIntoMizZip as this worker's background job on the paths held in MissionFiles.
        /// </summary>
        private void InsertKneeboardWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            InsertIntoMizZip(MissionFiles);
        }
        
        private void InsertKneeboardWorkerWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressStatus = null;
            ProgressDescription = null;
            // MissionFiles is cleared once the insert has finished.
            MissionFiles = null;

            #region Notification
            
            string type = "";
            // "Clear" and "Build" fill the phrase of the message, as in "Successfully inserted the
            // kneeboard into the selected missions".
            switch (BuildType)
            {
                case "Clear":
                    type = "cleared the kneeboard from";
                    break;
                case "Build":
                    type = "inserted the kneeboard into";
                    break;
                default:
                    break;
            }
            string message = "Mission Kneeboard Modification Complete";
            string details = "Successfully " + type + " the selected missions";

            // Uses the same notification pattern as the build handler: a balloon tip, or a modal
            // box with the main window disabled until OK.
            if (Notifications == true)
            {
                try
                {
                    MyNotifyIcon.ShowBalloonTip(message, details, BalloonIcon.Info);
                }
                catch(System.Windows.ResourceReferenceKeyNotFoundException)
                {
                }
            }
            else
            {
                MainWindowEnabled = false;
                if (MessageBox.Show(details, message, MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    MainWindowEnabled = true;
                }
            }
            #endregion
        }
        
        /// <summary>
        /// Mirrors CustomKneeboardWorkerProgressChanged for the insert worker.
        /// </summary>
        private void InsertKneeboardWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            InsertKneeboardWorker.Text = ProgressStatus;
            InsertKneeboardWorker.Description = ProgressDescription;
        }

        #endregion

        #region Main View Functions

        /// <summary>
        /// Replaces the kneeboard images inside each .miz mission archive with the selected groups.
        /// Each mission is opened as a zip and the entries under KNEEBOARD\IMAGES are removed. The
        /// group files are then added back with the same group-number prefixes BuildKneeboard uses.
        /// With GroupstoAdd empty, the archive is only cleared.
        /// </summary>
        private void InsertIntoMizZip(string[] missions)
        {
            // The same folder inside the archive, "KNEEBOARD\IMAGES" on Windows, serves both as
            // the removal pattern and as the target folder for added files.
            string kneeboardPath = Path.Combine("KNEEBOARD", "IMAGES");
            int percentProgress = 0;
            ProgressStatus = "Compiling Kneeboard";
            ProgressDescription = "Please wait . . .";
            InsertKneeboardWorker.ReportProgress(percentProgress);
            
            int missionNumber = 1;
            foreach (string selectedFile in missions)
            {
                ProgressStatus = Path.GetFileName(selectedFile);

                // GetTempDirectory has already created the folder, so the delete-and-recreate
                // branch is the one taken, which leaves an empty folder for each mission.
                string tempDir = GetTempDirectory();
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
                else
                {
                    Directory.Delete(tempDir, true);
                    Directory.CreateDirectory(tempDir);
                }

                using (ZipFile missionZip = ZipFile.Read(selectedFile))
                {
                    // Removes the existing entries matching the kneeboard folder pattern before
                    // any group files are added.
                    missionZip.RemoveSelectedEntries(Path.Combine(kneeboardPath, "*"));

                    int currentGroup = 1;
                    string pageNumberZeros = "00";
                    foreach (GroupModel groupModel in GroupstoAdd)
                    {
                        // Uses the same three-digit prefix as BuildKneeboard, so group 3 gives
                        // "003-".
                        pageNumberZeros = SetLeadingZeros(currentGroup);

                        DirectoryInfo dataToAdd = new DirectoryInfo(groupModel.GroupPath);
                        int fileCount = dataToAdd.GetFiles().Length;
                        
                        foreach (FileInfo file in dataToAdd.GetFiles())
                        {
                            // Files are copied into the temp folder under their prefixed names
                            // because AddFile names the entry after the file on disk. Unlike
                            // BuildKneeboard, the name is kept whole here, including any "~tag" on
                            // Lua files.
                            string copyPath = Path.Combine(tempDir, pageNumberZeros + currentGroup + "-" + file.Name);
                            file.CopyTo(copyPath);

                            missionZip.AddFile(copyPath, kneeboardPath);
                            
                        }
                        currentGroup++;
                    }

                    if (GroupstoAdd.Count < 1)
                    {
                        ProgressDescription = "Clearing kneeboard for mission  " + missionNumber + " of " + missions.Length + " . . .";
                    }
                    else
                    {
                        ProgressDescription = "Modifying kneeboard for mission  " + missionNumber + " of " + missions.Length + " . . .";
                    }

                    // Percent is counted by mission: the second of three missions reports 66.
                    percentProgress = (missionNumber * 100 / missions.Length);
                    // Save writes the archive in place before the temp folder is deleted, because
                    // added entries read their content from those temp files when the archive is
                    // written.
                    missionZip.Save();
                    InsertKneeboardWorker.ReportProgress(percentProgress);
                    Directory.Delete(tempDir, true);
                    missionNumber++;
                }
            }
        }

        /// <summary>
        /// Lets the user pick one or more .miz files, starting in the Saved Games Missions folder.
        /// Returns the chosen paths, or null when the dialog does not return true.
        /// </summary>
        private string[] SelectMizFiles()
        {
            VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog();
            openFileDialog.Title = "Insert Kneeboard Into Mission(s)";
            openFileDialog.InitialDirectory = Path.Combine(DCSSavedGamesPath, "Missions");
            openFileDialog.Filter = "Mission Files (*.miz)|*.miz";
            openFileDialog.Multiselect = true;
            bool? dialog = openFileDialog.ShowDialog();
            if (dialog == true)
            {
                return openFileDialog.FileNames;
            }
            return null;
        }

        /// <summary>
        /// Returns the zeros that pad a number to three digits: 7 gives "00" ("007"), 42 gives "0"
        /// ("042"), and 100 or more gives "". Values below 1 also give "00".
        /// </summary>
        private string SetLeadingZeros(int groupNumber)
        {
            if (groupNumber < 10) { return "00"; }
            else if (groupNumber > 9 && groupNumber < 100) { return "0"; }
            else { return ""; }
        }

        /// <summary>
        /// Removes the queued file with this path, then lets ConvertCommand re-check whether it can
        /// run. First throws InvalidOperationException when no queued file has that path.
        /// </summary>
        private void RemoveFile(string _filename)
        {
            PdfFileModel file = FileList.First(item => item.FilePath == _filename);
            if (file != null)
            {
                FileList.Remove(file);
            }
            ConvertCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// After a Yes confirmation, removes every file whose MarkDelete is true. The marked files
        /// go into a separate list first because removing from FileList while enumerating it
        /// throws.
        /// </summary>
        private void RemoveFile()
        {
            if (MessageBox.Show("Removed the checked files from the import queue?", "Confirm Removal", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                List<PdfFileModel> filesToBeDeleted = new List<PdfFileModel>();
                foreach (PdfFileModel file in FileList)
                {
                    if (file.MarkDelete == true)
                    {
                        filesToBeDeleted.Add(file);
                    }
                }
                
                foreach (PdfFileModel file in filesToBeDeleted)
                {
                    FileList.Remove(file);
                }

                ConvertCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returns true only when every queued file has a non-blank GroupName; an empty queue also
        /// gives true.
        /// </summary>
        private bool CheckEntryComplete()
        {
            foreach (PdfFileModel file in FileList)
            {
                if (string.IsNullOrWhiteSpace(file.GroupName))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Creates an empty group folder for the aircraft under OutputDir, then reloads that
        /// aircraft's data. A blank name becomes "New Group" and the name is sanitized. If the
        /// folder exists, the first free " N" is added, so "Charts" with "Charts 1" taken becomes
        /// "Charts 2". Nothing happens when AircraftFullName is null.
        /// </summary>
        private void NewGroup(string newGroupName, AircraftModel _selectedAircraft)
        {

            string variant = _selectedAircraft.AircraftFullName;
            if(variant != null)
            {
                if (string.IsNullOrWhiteSpace(newGroupName))
                {
                    newGroupName = "New Group";
                }
                newGroupName = RemoveSpecialCharacters(newGroupName);
                string newGroupPath = Path.Combine(OutputDir, variant, newGroupName);
                if (!Directory.Exists(newGroupPath))
                {
                    Directory.CreateDirectory(newGroupPath);
                }
                else
                {
                    int i = 1;
                    while (Directory.Exists(Path.Combine(OutputDir, variant, newGroupName + " " + i)))
                    {
                        i++;
                    }
                    newGroupPath = Path.Combine(OutputDir, variant, newGroupName + " " + i);
                    Directory.CreateDirectory(newGroupPath);
                }
                LoadData(_selectedAircraft);
            }
        }

        /// <summary>
        /// Copies SelectedAvailableGroup into a new group folder and renumbers its pages from 001.
        /// The target aircraft is the passed one when isCopyChecked is true, otherwise the current
        /// aircraft. A null name defaults to "&lt;group&gt;_copy" and gets the first free " N" if
        /// taken. Only the current aircraft is reloaded afterwards.
        /// </summary>
        private void CopyGroup(string newGroupName, bool isCopyChecked, AircraftModel _selectedAircraft)
        {
            if (Directory.Exists(SelectedAvailableGroup.GroupPath))
            {
                string variant;
                if (isCopyChecked == true)
                {
                    variant = _selectedAircraft.AircraftFullName;
                }
                else
                {
                    variant = SelectedAircraft.AircraftFullName;
                }
                if (newGroupName == null)
                {
                    newGroupName = SelectedAvailableGroup.GroupName + "_copy";
                }
                // In C#, '|' binds tighter than '&&', so this reads name == "Default" && (target
                // is "Default Kneeboard" | current aircraft is "MiG-21bis"). A copy named
                // "Default" is renamed "Default_copy" in those two cases.
                if(newGroupName == "Default" && variant == "Default Kneeboard" | SelectedAircraft.AircraftFullName == "MiG-21bis")
                {
                    newGroupName = "Default_copy";
                }
                newGroupName = RemoveSpecialCharacters(newGroupName);
                string newGroupPath = Path.Combine(OutputDir, variant, newGroupName);
                if (!Directory.Exists(newGroupPath))
                {
                    Directory.CreateDirectory(newGroupPath);
                }
                else
                {
                    int i = 1;
                    while (Directory.Exists(Path.Combine(OutputDir, variant, newGroupName + " " + i)))
                    {
                        i++;
                    }
                    newGroupPath = Path.Combine(OutputDir, variant, newGroupName + " " + i);
                    Directory.CreateDirectory(newGroupPath);
                }

                DirectoryInfo copySource = new DirectoryInfo(SelectedAvailableGroup.GroupPath);
                int totalPages = copySource.GetFiles().Length;
                int currentPage = 1;
                string pageNumberZeros = "00";
                if (copySource.GetFiles() != null)
                {
                    foreach (FileInfo file in copySource.GetFiles())
                    {
                        if (currentPage < 10) { pageNumberZeros = "00"; }
                        else if (currentPage > 9 && currentPage < 100) { pageNumberZeros = "0"; }
                        else if (currentPage > 99) { pageNumberZeros = ""; }

                        string ext = Path.GetExtension(file.FullName).ToLower();
                        // Page files use newGroupName without any " N" folder suffix, numbered in
                        // GetFiles order with lower-cased extensions. A copy into folder
                        // "Charts_copy 1" holds "Charts_copy-001.png", "Charts_copy-002.png" and
                        // so on.
                        string copyPath = Path.Combine(newGroupPath, newGroupName + "-" + pageNumberZeros + currentPage + ext);
                        if(ext == ".lua")
                        {
                            // The tag is the third '-' or '~' part of the name, or the first part
                            // when there are fewer than three. For example, "Charts-003-Brief.lua"
                            // and "Charts-003~Brief.lua" give "Brief", and the copy is named
                            // "Copy-001~Brief.lua".
                            var fileNameSplit = Path.GetFileNameWithoutExtension(file.FullName).Split(new char[]{ '-', '~' });
                            var tag = "";
                            if (fileNameSplit.Length < 3)
                            {
                                tag = fileNameSplit[0];
                            }
                            else
                            {
                                tag = fileNameSplit[2];
                            }
                            copyPath = Path.Combine(newGroupPath, newGroupName + "-" + pageNumberZeros + currentPage + "~" + tag + ext);

                            // A source group holding a Lua file must also have a LuaPreviewImages
                            // folder, since GetFiles on a missing folder throws
                            // DirectoryNotFoundException.
                            DirectoryInfo luaPreviews = new DirectoryInfo(Path.Combine(copySource.FullName, "LuaPreviewImages"));
                            string newLuaPreviewsDirPath = Path.Combine(newGroupPath, "LuaPreviewImages");
                            if (!Directory.Exists(newLuaPreviewsDirPath))
                            {
                                Directory.CreateDirectory(newLuaPreviewsDirPath);
                            }

                            // A preview belongs to the Lua file with the same base name, such as
                            // "Charts-003~Brief.png" for "Charts-003~Brief.lua". It is renamed to
                            // match the new Lua file.
                            foreach (FileInfo preview in luaPreviews.GetFiles())
                            {
                                if (Path.GetFileNameWithoutExtension(preview.FullName) == Path.GetFileNameWithoutExtension(file.FullName))
                                {
                                    preview.CopyTo(Path.Combine(newLuaPreviewsDirPath, newGroupName + "-" + pageNumberZeros + currentPage + "~" + tag + preview.Extension));
                                }
                            }
                        }
                        file.CopyTo(copyPath);
                        currentPage++;
                    }
                }
                LoadData(SelectedAircraft);
            }

        }

        /// <summary>
        /// Adds the selected available group to the build list only if it is not already there. The
        /// build and insert commands then re-check whether they can run.
        /// </summary>
        private void AddGroup()
        {
            if (!GroupstoAdd.Contains(SelectedAvailableGroup))
            {
                GroupstoAdd.Add(SelectedAvailableGroup);
                BuildCommand.RaiseCanExecuteChanged();
                InsertToMizCommand.RaiseCanExecuteChanged();
            }

        }

        /// <summary>
        /// Takes SelectedGroupToAdd out of the build list only; the group folder stays on disk.
        /// </summary>
        private void RemoveGroup()
        {
            GroupstoAdd.Remove(SelectedGroupToAdd);
            BuildCommand.RaiseCanExecuteChanged();
            InsertToMizCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// After confirmation, deletes the group folder with all its contents and removes the group
        /// from both the build list and the available list.
        /// </summary>
        private void DeleteGroup()
        {
            if (MessageBox.Show("Permanently delete the group '" + SelectedAvailableGroup.GroupName + "'?", "Confirm Deletion", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) 
            {
                if (Directory.Exists(SelectedAvailableGroup.GroupPath))
                {
                    Directory.Delete(SelectedAvailableGroup.GroupPath, true);
                }
                GroupstoAdd.Remove(SelectedAvailableGroup);
                AvailableGroups.Remove(SelectedAvailableGroup);
                DeleteGroupCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Moves the selected group one place earlier, which gives it a lower prefix in a built
        /// kneeboard; the first item stays put.
        /// </summary>
        private void MoveUp()
        {
            int index = GroupstoAdd.IndexOf(SelectedGroupToAdd);
            if (index != 0) { GroupstoAdd.Move(index, index - 1); }
        }

        /// <summary>
        /// Moves the selected group one place later; the last item stays put.
        /// </summary>
        private void MoveDown()
        {
            int index = GroupstoAdd.IndexOf(SelectedGroupToAdd);
            if (index != (GroupstoAdd.Count - 1)) { GroupstoAdd.Move(index, index + 1); }
        }

        /// <summary>
        /// An empty build list sets BuildType to "Clear", so a build then only empties the target.
        /// A non-empty list sets "Build". The button text is refreshed in both cases.
        /// </summary>
        private void GroupstoAdd_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (GroupstoAdd.Count > 0)
            {
                BuildType = "Build";
                SelectButtonText();
            }
            else
            {
                BuildType = "Clear";
                SelectButtonText();
            }
            return;
        }

        /// <summary>
        /// Returns false when nothing is selected and for protected groups. Any group named
        /// "Default" is protected for every aircraft, and the listed Dynamic groups only under
        /// "General DCS World Kneeboard". Every other group gives true.
        /// </summary>
        private bool CheckIsEnabled()
        {
            if (SelectedAvailableGroup != null)
            {
                if (SelectedAvailableGroup.GroupName == "Default" 
                    || (SelectedAvailableGroup.GroupName == "Default" && SelectedAircraft.AircraftFullName == "Default Kneeboard")
                    || (SelectedAvailableGroup.GroupName == "Dynamic Mission Briefing" && SelectedAircraft.AircraftFullName == "General DCS World Kneeboard")
                    || (SelectedAvailableGroup.GroupName == "Dynamic Caucasus Beacons" && SelectedAircraft.AircraftFullName == "General DCS World Kneeboard")
                    || (SelectedAvailableGroup.GroupName == "Dynamic Nevada Beacons" && SelectedAircraft.AircraftFullName == "General DCS World Kneeboard")
                    || (SelectedAvailableGroup.GroupName == "Dynamic Persian Gulf Beacons" && SelectedAircraft.AircraftFullName == "General DCS World Kneeboard")
                    || (SelectedAvailableGroup.GroupName == "Default Dynamic" && SelectedAircraft.AircraftFullName == "General DCS World Kneeboard")
                    || (SelectedAircraft.AircraftFullName == "MiG-21bis" && SelectedAvailableGroup.GroupName == "Default"))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Builds the button caption from BuildType and the current selection, such as "Build
        /// Custom Kneeboard for &lt;variant&gt;" or "Clear UltraMFCD Kneeboard". With no aircraft
        /// selected it is "Build Custom Kneeboard".
        /// </summary>
        private void SelectButtonText()
        {
            if (UltraMfcd)
            {
                BuildButtonText = BuildType + " UltraMFCD Kneeboard";
                return;
            }
            else if (SelectedAircraft != null)
            {
                switch (SelectedAircraft.AircraftFullName)
                {
                    case "Default Kneeboard":
                        BuildButtonText = BuildType + " " + SelectedVariant + " Default Kneeboard";
                        break;
                    case "General DCS World Kneeboard":
                        BuildButtonText = BuildType + " Custom Kneeboard for General DCS World";
                        break;
                    default:
                        string kbType = "Custom";
                        // The kneeboard type shown defaults to "Custom" when none is selected.
                        if (SelectedKneeboardType != null)
                        {
                            kbType = SelectedKneeboardType;
                        }
                        if (SelectedVariant != null)
                        {
                            BuildButtonText = BuildType + " " + kbType + " Kneeboard for " + SelectedVariant;
                        }
                        else
                        {
                            BuildButtonText = BuildType + " " + kbType + " Kneeboard for " + SelectedAircraft.AircraftFullName;
                        }
                        break;
                }
            }
            else
            {
                BuildButtonText = "Build Custom Kneeboard";
            }
        }
        #endregion

        #region Static Functions

        /// <summary>
        /// Keeps only ASCII letters, digits, '.', '_' and spaces, so "Nav-Charts #2" becomes
        /// "NavCharts 2". Because '-' is removed, a group name adds no extra '-' to the
        /// "&lt;group&gt;-NNN" page names that StartConversion splits when merging. A string with
        /// no allowed characters gives "".
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates a new, empty folder under the system temp path with a random name, dropping the
        /// extension part of the random file name.
        /// </summary>
        public static string GetTempDirectory()
        {
            string tmpRnd = Path.GetRandomFileName();
            string tempDir = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(tmpRnd));

            Directory.CreateDirectory(tempDir);
            return tempDir;
        }

        /// <summary>
        /// Returns the Saved Games folder. On Windows version 6 and later it asks the shell with
        /// SHGetKnownFolderPath for SavedGames. On success it copies the returned string and frees
        /// its buffer with FreeCoTaskMem, as that API requires. Otherwise it uses the parent of the
        /// Documents folder plus "Saved Games": C:\Users\&lt;user&gt;\Documents gives
        /// C:\Users\&lt;user&gt;\Saved Games.
        /// </summary>
        public static string GetSavedGamesPath()
        {
            if (Environment.OSVersion.Version.Major >= 6)
            {
                IntPtr pPath;
                if (SHGetKnownFolderPath(ref SavedGames, 0, IntPtr.Zero, out pPath) == 0)
                {
                    string path = Marshal.PtrToStringUni(pPath);
                    Marshal.FreeCoTaskMem(pPath);
                    return path;
                }
            }
            return Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), "Saved Games");
        }

        #endregion
    }

}
