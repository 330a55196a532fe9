/*
 * Saves and restores the program's data folders as a single zip archive chosen through file
 * dialogs. Backup writes every file found under the system, settings, processor and import
 * directories, including subfolders, into a new archive. Entry paths are relative to the
 * program-data folder. Restore deletes those four directories and extracts an archive back into
 * the program-data folder. Both get their path from a dialog helper, where an empty string means
 * no file was chosen, and report success or the caught exception message through C_States.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.IO.Compression;
using Microsoft.Win32;
using System;
using ElvoVan.Translations;

namespace MyCAM.Classes
{
    public class C_Backup
    {

        /// <summary>
        /// Does nothing when the dialog helper returns an empty string, which covers both
        /// cancelling and a dialog error.
        /// </summary>
        public static void Backup()
        {
            string zipFile = ZipSaveFileDialog();

            if (zipFile != string.Empty)
            {
                try
                {
                    // ZipFile.Open in Create mode fails when the file already exists, so a file at
                    // the chosen path is removed first.
                    if (File.Exists(zipFile))
                        File.Delete(zipFile);

                    var zip = ZipFile.Open(zipFile, ZipArchiveMode.Create);

                    // The four folders go into the same archive in turn. Each entry keeps its
                    // folder name as the first part of its path, so Restore can put the folders
                    // back by extracting into the program-data folder.
                    DirectoryInfo Dir = new DirectoryInfo(C_Program.PathSystem);
                    Backup(zip, Dir);
                    Dir = new DirectoryInfo(C_Program.PathSettings);
                    Backup(zip, Dir);
                    Dir = new DirectoryInfo(C_Program.PathProcessor);
                    Backup(zip, Dir);
                    Dir = new DirectoryInfo(C_Program.PathImport);
                    Backup(zip, Dir);

                    // Disposing the archive finishes writing it; the success state is added only
                    // after that has completed.
                    zip.Dispose();

                    C_States.Add(C_States.TypeState.SuccessfulBackup, "");
                }
                catch (Exception ex)
                {
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
                }
            }
        }
        /// <summary>
        /// Adds each file of Dir, then recurses into its subfolders. The entry name drops the
        /// program-data path plus one separator, so Dir must lie under PathProgramData: with
        /// PathProgramData ending in \Data, the file Data\Settings\a.json becomes the entry
        /// Settings\a.json.
        /// </summary>
        static void Backup(ZipArchive zip, DirectoryInfo Dir)
        {
            foreach (FileInfo file in Dir.GetFiles())
                zip.CreateEntryFromFile(file.FullName, file.FullName.Remove(0, C_Program.PathProgramData.Length + 1));
            foreach (DirectoryInfo directory in Dir.GetDirectories())
                Backup(zip, directory);
        }

        public static void Restore()
        {
            string zipFile = ZipOpenFileDialog();

            if (zipFile != string.Empty)
            {
                try
                {
                    // The folders are removed with all their contents before extracting, because
                    // ExtractToDirectory without overwrite throws when a target file already
                    // exists; this also leaves none of the old files beside the restored ones.
                    if (Directory.Exists(C_Program.PathSystem))
                        Directory.Delete(C_Program.PathSystem, true);
                    if (Directory.Exists(C_Program.PathSettings))
                        Directory.Delete(C_Program.PathSettings, true);
                    if (Directory.Exists(C_Program.PathProcessor))
                        Directory.Delete(C_Program.PathProcessor, true);
                    if (Directory.Exists(C_Program.PathImport))
                        Directory.Delete(C_Program.PathImport, true);
                   

                    ZipFile.ExtractToDirectory(zipFile, C_Program.PathProgramData);

                    C_States.Add(C_States.TypeState.SuccessfulRestore, Languages.GetTranslation("You must close and reopen the program"));
                }
                catch (Exception ex)
                {
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
                }
            }
        }

        /// <summary>
        /// Shows a save dialog that opens in the user's Documents folder with Backup.zip proposed.
        /// Returns the chosen path, or an empty string when the user cancels or the dialog throws.
        /// </summary>
        static string ZipSaveFileDialog()
        {
            SaveFileDialog fDialog = new SaveFileDialog();
            fDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            fDialog.CheckPathExists = true;
            fDialog.Title = "MyCAM";
            fDialog.Filter = "Zip Files (*.zip)|*.zip|All files (*.*)|*.*";
            fDialog.FileName = "Backup.zip";
            fDialog.FilterIndex = 1;
            fDialog.RestoreDirectory = true;

            try
            {
                // ShowDialog returns a nullable bool; only a true result returns the path, and any
                // other result falls through to the empty return.
                if ((bool)fDialog.ShowDialog())
                    return fDialog.FileName;
            }
            catch (Exception e)
            {
                if (fDialog.FileName != string.Empty)
                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(e.Message));
            }

            return string.Empty;
        }

        /// <summary>
        /// Follows the same pattern as the save dialog, but the file must already exist and open
        /// for reading before its path is returned.
        /// </summary>
        static string ZipOpenFileDialog()
        {
            OpenFileDialog oDialog = new OpenFileDialog();
            oDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            oDialog.CheckFileExists = true;
            oDialog.CheckPathExists = true;
            oDialog.Filter = "Zip Files (*.zip)|*.zip|All files (*.*)|*.*";
            oDialog.Title = "MyCAM";
            oDialog.FilterIndex = 1;
            oDialog.RestoreDirectory = true;
            oDialog.ShowReadOnly = true;

            try
            {
                // OpenFile checks the file can be opened for reading; the stream it returns is
                // closed here.
                if ((bool)oDialog.ShowDialog() && oDialog.OpenFile() is Stream stream)
                {
                    stream.Dispose();
                    return oDialog.FileName;
                }
            }
            catch (Exception e)
            {
                if (oDialog.FileName != string.Empty)
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(e.Message));
            }

            return string.Empty;
        }
    }
}
