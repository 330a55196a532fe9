using ElvoVan.Translations;
using MoonSharp.Interpreter;
using MyCAM.Classes;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw.Preforms;
using MyCAM.Optimizers.PreformMacros;
using MyCAM.Output;
using MyCAM.Settings;
using MyCAM.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace MyCAM.Optimizers.ProjectMacros
{
    /// <summary>
    /// A project macro is a project of the left side kept with its own Lua script and settings, in
    /// one folder per macro under C_Program.PathMacros:
    ///     Macros\[name]\MillingData.json  the milling data as NG_MillingData
    ///     Macros\[name]\main.lua          the script (C_ProjectMacrosScript)
    ///     Macros\[name]\Settings.json     the settings (C_ProjectMacrosSettings)
    /// C_Macros reads only ".xml" files there, so it skips these.
    /// </summary>
    public static class C_ProjectMacrosManager
    {
        /// <summary>
        /// Folder of the macro in use, the one Save, Edit script and Edit settings act on; empty
        /// means none, and Save then asks for a name.
        /// </summary>
        public static string OpenedMacro { get; set; } = string.Empty;
        const string MillingDataFile = "MillingData.json";
        internal static JsonSerializerOptions JsonOptions { get; } = new JsonSerializerOptions
        {
            WriteIndented = true,
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
        };

        /// <summary>
        /// Loads a macro into the view and makes it the macro in use.
        /// </summary>
        public static void Open(Project.C_MillingData MillingData)
        {
            string folder = AskMacro();
            if (folder == string.Empty) return;
            try
            {
                NG_MillingData data = ReadMillingData(folder);
                C_ProjectMacrosSettings settings = C_ProjectMacrosSettings.Read(File.ReadAllText(Path.Combine(folder, C_ProjectMacrosSettings.FileName)));
                NG_Manager.NoGraphicToGraphic(data, MillingData);
                OpenedMacro = folder;
                C_ProjectMacrosSettings.Current = settings;
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(ex.Message));
            }
        }

        /// <summary>
        /// Writes the milling data into the macro in use. A name is asked the first time or with
        /// saveAs; a new name gets the script of the macro in use (empty without one) and Current
        /// as settings, and becomes the macro in use.
        /// </summary>
        public static void Save(Project.C_MillingData MillingData, bool saveAs)
        {
            if (MillingData.Profile == null)
            {
                C_States.Add(C_States.TypeState.NoProfile);
                return;
            }
            string folder = OpenedMacro;
            if (saveAs || folder == string.Empty)
            {
                W_MacroName myWindow = new W_MacroName(folder != string.Empty ? Path.GetFileName(folder) : Languages.GetTranslation("New macro"));
                myWindow.ShowDialog();
                if (!myWindow.IsSaved) return;
                folder = Path.Combine(C_Program.PathMacros, myWindow.Name);
                // W_MacroName knows only the preform macros, so a project macro of that name is
                // replaced only when the user agrees.
                if (folder != OpenedMacro && Directory.Exists(folder) && C_States.Add(C_States.TypeState.RemplaceName) != System.Windows.MessageBoxResult.Yes) return;
            }
            try
            {
                NG_MillingData data = new NG_MillingData();
                NG_Manager.GraphicToNoGraphic(MillingData, data);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, MillingDataFile), JsonSerializer.Serialize(data, JsonOptions));
                if (folder != OpenedMacro)
                {
                    string script = Path.Combine(OpenedMacro, C_ProjectMacrosScript.FileName);
                    File.WriteAllText(Path.Combine(folder, C_ProjectMacrosScript.FileName), OpenedMacro != string.Empty && File.Exists(script) ? File.ReadAllText(script) : string.Empty);
                    File.WriteAllText(Path.Combine(folder, C_ProjectMacrosSettings.FileName), C_ProjectMacrosSettings.Write(C_ProjectMacrosSettings.Current));
                    OpenedMacro = folder;
                }
                C_States.Add(C_States.TypeState.SuccessfulSave);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(ex.Message));
            }
        }

        /// <summary>
        /// Asks for a macro, lets the user set its settings and puts what its script makes into the
        /// view. The macro in use stays as it was.
        /// </summary>
        public static void Insert(Project.C_MillingData MillingData)
        {
            string folder = AskMacro();
            if (folder == string.Empty) return;
            // The form edits Current, so the macro's settings stand in for those of the macro in
            // use until the script has run.
            C_ProjectMacrosSettings opened = C_ProjectMacrosSettings.Current;
            try
            {
                C_ProjectMacrosSettings.Current = C_ProjectMacrosSettings.Read(File.ReadAllText(Path.Combine(folder, C_ProjectMacrosSettings.FileName)));
                W_ProjectMacrosSettings myWindow = new W_ProjectMacrosSettings(Path.GetFileName(folder));
                myWindow.ShowDialog();
                if (myWindow.IsSaved) NG_Manager.NoGraphicToGraphic(Run(folder, C_ProjectMacrosSettings.Current), MillingData);
            }
            catch (InterpreterException ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.DecoratedMessage ?? ex.Message));
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
            finally
            {
                C_ProjectMacrosSettings.Current = opened;
            }
        }

        /// <summary>
        /// Runs a macro without a window, for scripts (myMethodsListOfCuts.CreateMillingData).
        /// filename is the macro folder, by name under C_Program.PathMacros or by full path (a file
        /// in it also does); changes overwrite the settings of those names. Returns null after
        /// reporting a failure.
        /// </summary>
        public static NG_MillingData? Insert(string filename, Dictionary<string, object> changes)
        {
            try
            {
                string folder = Path.Combine(C_Program.PathMacros, filename);
                if (File.Exists(folder)) folder = Path.GetDirectoryName(folder)!;
                C_ProjectMacrosSettings settings = C_ProjectMacrosSettings.Read(File.ReadAllText(Path.Combine(folder, C_ProjectMacrosSettings.FileName)));
                foreach (C_ProjectMacrosSettingsItem item in settings.Data)
                {
                    if (changes != null && changes.TryGetValue(item.Name, out object? value)) item.Value = value;
                }
                return Run(folder, settings);
            }
            catch (InterpreterException ex)
            {
                Report(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.DecoratedMessage ?? ex.Message));
            }
            catch (Exception ex)
            {
                Report(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Resets the project macro state when a view is cleared: no macro is in use any more.
        /// keepSettings leaves Current to be saved with the next new macro; otherwise it is
        /// emptied.
        /// </summary>
        public static void Clean(bool keepSettings)
        {
            OpenedMacro = string.Empty;
            if (!keepSettings) C_ProjectMacrosSettings.Current = new C_ProjectMacrosSettings();
        }

        /// <summary>
        /// Runs the script of the macro in folder on its milling data, with the given settings.
        /// </summary>
        static NG_MillingData Run(string folder, C_ProjectMacrosSettings settings)
        {
            NG_MillingData data = ReadMillingData(folder);

            UserData.RegisterType<myMethods>();
            UserData.RegisterType<NG_MillingData>();
            UserData.RegisterType<NG_Profile>();
            UserData.RegisterType<NG_Preform>();
            UserData.RegisterType<NG_Reference>();
            UserData.RegisterType<NG_Layer>();
            UserData.RegisterType<Classes.Parameter>();
            UserData.RegisterType<C_CustomTool>();
            UserData.RegisterType<C_Tool>();
            UserData.RegisterType<C_ProfileTemplate>();
            UserData.RegisterType<List<NG_Preform>>();
            UserData.RegisterType<C_Preform.TypeOfPreform>();

            Script script = new Script();
            script.Globals["MillingData"] = data;
            script.Globals["myMethods"] = new myMethods();
            C_MachineSettings.ToScript(script);
            C_ClampSettings.ToScript(script);
            C_ProfilesSettings.ToScript(script);
            // The macro settings come last, so they win over a machine or clamp setting of the
            // same name.
            foreach (C_ProjectMacrosSettingsItem item in settings.Data)
            {
                script.Globals[item.Name] = item.Value;
            }
            script.DoFile(Path.Combine(folder, C_ProjectMacrosScript.FileName));
            // The script may change MillingData in place or give the global a new one.
            return script.Globals.Get("MillingData").ToObject() as NG_MillingData ?? data;
        }

        static NG_MillingData ReadMillingData(string folder)
        {
            return JsonSerializer.Deserialize<NG_MillingData>(File.ReadAllText(Path.Combine(folder, MillingDataFile)), JsonOptions) ?? new NG_MillingData();
        }

        /// <summary>
        /// Asks for the MillingData.json of a macro and returns its folder, or empty when cancelled.
        /// </summary>
        static string AskMacro()
        {
            Microsoft.Win32.OpenFileDialog OpenFile = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = C_Program.PathMacros,
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "MyCAM (" + MillingDataFile + ")|" + MillingDataFile,
                Title = "MyCAM",
                FilterIndex = 1,
                RestoreDirectory = true
            };
            return OpenFile.ShowDialog() == true ? Path.GetDirectoryName(OpenFile.FileName)! : string.Empty;
        }

        /// <summary>
        /// Path of one file of the macro in use, or empty after telling the user why there is none.
        /// </summary>
        internal static string FileOfOpenedMacro(string name)
        {
            string path = Path.Combine(OpenedMacro, name);
            if (OpenedMacro == string.Empty) C_States.Add(C_States.TypeState.MacroNotFound);
            else if (!File.Exists(path)) C_States.Add(C_States.TypeState.FileNotFound, path);
            else return path;
            return string.Empty;
        }

        /// <summary>
        /// C_States.Add returns a WPF type, and a method that names one cannot run without WPF; the
        /// methods a test may call (Insert(filename, changes), C_ProjectMacrosSettings.Save) report
        /// through here instead.
        /// </summary>
        internal static void Report(C_States.TypeState Type, string Comment)
        {
            C_States.Add(Type, Comment);
        }
    }
}
