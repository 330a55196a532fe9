/*
 * Exposes file helpers to the Lua processor scripts, which receive an instance of this class as
 * the global myMethods. The helpers choose a save path, write an object as JSON, restart an
 * executable, and open a file with its associated program. ScriptHelp lists these four calls with
 * translated descriptions as C_CompletionData entries.
 */
using MyCAM.CodeEditor;
using MyCAM.Classes;
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using System.Diagnostics;
using ElvoVan.Translations;
using System.IO;

namespace MyCAM.Output
{
    public class myMethods
    {
        public myMethods()
        {
        }

        /// <summary>
        /// The filter follows the suggested name's extension, ignoring case. For example,
        /// "cuts.CSV" gives "CSV Files (*.csv)|*.csv|All files (*.*)|*.*", and an unknown or
        /// missing extension leaves only the all-files entry. The chosen path is returned when the
        /// user confirms; otherwise the result is an empty string, which a script can test for.
        /// </summary>
        public string SaveFileDialog(string filename = "")
        {
            string Filter = "";
            if (filename.ToLower().EndsWith(".txt"))
                Filter = "TXT Files (*.txt)|*.txt|";
            if (filename.ToLower().EndsWith(".csv"))
                Filter = "CSV Files (*.csv)|*.csv|";
            if (filename.ToLower().EndsWith(".xml"))
                Filter = "XML Files (*.xml)|*.xml|";
            if (filename.ToLower().EndsWith(".json"))
                Filter = "JSON Files (*.json)|*.json|";
            Filter += "All files (*.*)|*.*";

            Microsoft.Win32.SaveFileDialog anSaveFileDialog = new()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                CheckPathExists = true,
                Title = "MyCAM",
                Filter = Filter,
                FileName = filename,
                FilterIndex = 1,
            };
            try
            {
                if (anSaveFileDialog.ShowDialog().Value)
                {
                    return anSaveFileDialog.FileName;
                }
            }
            catch (Exception err)
            {
                // A failure is reported only when a file name is set. Either way the caller gets
                // the empty string.
                if (anSaveFileDialog.FileName != string.Empty)
                {
                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(err.Message));
                }
            }
            return string.Empty;
        }

        public void SaveJson(string filename, Object obj)
        {
            JsonSerializerOptions options = new()
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
            };
            string json = System.Text.Json.JsonSerializer.Serialize(obj, options);
            File.WriteAllText(filename, json);
        }

        /// <summary>
        /// Every running process named as the file without extension is killed first; one that
        /// has exited meanwhile or may not be ended is left. Process.Start on a non-executable
        /// path depends on .NET's default UseShellExecute = false.
        /// </summary>
        public void StartProcess(string filename)
        {
            // A missing file is reported as FileNotFound with its path, and no process is killed
            // or started.
            if(File.Exists(filename))
            {
                foreach (Process MyP in Process.GetProcesses())
                {
                    // The comparison is exact and case-sensitive against names without extension.
                    // For example, a path ending in "Post.exe" matches only processes named
                    // "Post".
                    if (MyP.ProcessName == Path.GetFileNameWithoutExtension(filename))
                    {
                        try { MyP.Kill(); } catch (Exception) { }
                    }
                }
                Process.Start(filename);
            }
            else
            {
                C_States.Add(C_States.TypeState.FileNotFound, filename);
            }
        }
        public void OpenFileWithDefaultProgram(string filename)
        {
            C_Program.OpenFile(filename);
        }
        
        /// <summary>
        /// If a signature of the four instance methods above changes, the matching text here must
        /// change with it, because nothing ties them together.
        /// </summary>
        public static C_CompletionData[] ScriptHelp()
        {
            List<C_CompletionData> MyData = new List<C_CompletionData>() {
                        new C_CompletionData(@"SaveFileDialog(string filename = """")", Languages.GetTranslation("It open a save file window")),
                        new C_CompletionData("SaveJson(string filename, object obj)", Languages.GetTranslation("It save a json file of the object 'obj' in the path 'filename'")),
                        new C_CompletionData("StartProcess(string filename)", Languages.GetTranslation("It execute a '.exe' file.")),
                        new C_CompletionData("OpenFileWithDefaultProgram(string filename)", Languages.GetTranslation("It open a file with the default program")),
                    };
            
            return MyData.ToArray();
        }
    }
}
