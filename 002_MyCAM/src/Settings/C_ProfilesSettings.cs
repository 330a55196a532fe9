/*
 * Stores the list of profile templates, each a profile file with its clamp position and rotation,
 * as one static instance in Profiles.json in the settings folder. When synchronization is on, the
 * same JSON is also kept at an external path. Save and Open follow the same sequence as the clamp
 * and machine settings: pause the watcher, write both files or read the preferred one, then resume
 * the watcher. The whole list is exposed to Lua as a single global.
 */
using MoonSharp.Interpreter;
using MyCAM.Classes;
using MyCAM.CodeEditor;
using ElvoVan.Translations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Threading.Tasks;

namespace MyCAM.Settings
{
    public class C_ProfilesSettings
    {
        public static C_ProfilesSettings Current { get; set; } = new C_ProfilesSettings();
        /// <summary>
        /// Holds one default template until a file is loaded; deserializing assigns a new list
        /// instead of appending to this one, so a saved file fully replaces the default.
        /// </summary>
        public List<C_ProfileTemplate> ListOfProfiles { get; set; } = new List<C_ProfileTemplate>()
        {
            new C_ProfileTemplate { Code = "Aluar\\Modena\\6214.dxf", ClampY = 70, ClampZ = 70, IsClampRotated = false }
        };
        public C_ProfilesSettings() { }
        static string FileName => Path.Combine(C_Program.PathSettings, "Profiles.json");
        static bool IsSynchronized => C_AppSettings.Current.Synchronize;
        /// <summary>
        /// Uses the PorfilesSettingsPath value from the app settings, read at each access.
        /// </summary>
        public static string ExternalPath { get => C_AppSettings.Current.PorfilesSettingsPath; }
        public static FileSystemWatcher? Watcher { get; set; } = null;
        public static void Initialize(bool fileChanged = false)
        {
            // Returns before loading finishes, because Open is async void and Save is not awaited.
            if (File.Exists(FileName)) Open(fileChanged);
            else Save();
        }
        public static async Task<bool> Save()
        {
            var task = new Task<bool>(() =>
            {
                try
                {
                    // The watcher is silenced before writing so the external copy written below is
                    // not read back as an outside change.
                    if (IsSynchronized && Watcher != null) Watcher.EnableRaisingEvents = false;

                    C_Program.Refresh();

                    JsonSerializerOptions jso = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                    };

                    string json = JsonSerializer.Serialize(Current, jso);
                    File.WriteAllText(FileName, json);

                    if (IsSynchronized)
                    {
                        File.WriteAllText(ExternalPath, json);
                        // Re-enabled after the external write, or in the catch when a write fails.
                        if (Watcher != null) Watcher.EnableRaisingEvents = true;
                    }

                    C_States.Add(C_States.TypeState.SuccessfulSave);
                    return true;
                }
                catch (Exception ex)
                {
                    if (IsSynchronized && Watcher != null) Watcher.EnableRaisingEvents = true;
                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.FileError(FileName, ex.Message));
                    return false;
                }
            });
            task.Start(); await task;
            return task.Result;
        }
        static async void Open(bool fileChanged = false)
        {
            // Pauses events only when this load answers a file change, which stops repeated events
            // while the file is being read.
            if (IsSynchronized && fileChanged && Watcher != null) Watcher.EnableRaisingEvents = false;
            var task = new Task<bool>(() =>
            {
                try
                {
                    C_Program.Refresh();

                    string? json = null;
                    // The external file is preferred when synchronization is on and it exists;
                    // otherwise the local file is read.
                    if (IsSynchronized && File.Exists(ExternalPath))
                    {
                        json = File.ReadAllText(ExternalPath);
                    }
                    else
                    {
                        json = File.ReadAllText(FileName);
                    }

                    // There is no extension-data member here, so unknown JSON keys are dropped on
                    // load and disappear at the next save.
                    Current = JsonSerializer.Deserialize<C_ProfilesSettings>(json) ?? new C_ProfilesSettings();

                    return true;
                }
                catch (Exception ex)
                {
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(FileName, ex.Message));
                    return false;
                }
            });
            task.Start(); await task;
            // Re-arms the watcher whatever the load result, but posts the change notice only after
            // a successful load.
            if (IsSynchronized && fileChanged)
            {
                if (Watcher != null) Watcher.EnableRaisingEvents = true;
                if (task.Result) C_States.Add(C_States.TypeState.ChangeDetected, Languages.GetTranslation("Successfully opened") + " (" + Path.GetFileName(ExternalPath) + ")");
            }
        }
        public static void ToScript(Script Script)
        {
            // Unlike the clamp and machine settings, only this single global is set, holding the
            // whole list.
            Script.Globals["ListOfProfiles"] = Current.ListOfProfiles;
        }
        public static C_CompletionData[] ScriptHelp()
        {
            List<C_CompletionData> l = new List<C_CompletionData>
            {
                new C_CompletionData("ListOfProfiles", "Gets the list of profiles with all the configuration"),
            };
            return l.ToArray();
        }
    }
    /// <summary>
    /// One profile entry: Code locates the profile file, and the other members give its clamp
    /// position and whether the clamp is rotated.
    /// </summary>
    public class C_ProfileTemplate
    {
        public string Code { get; set; } = string.Empty;
        public double ClampY { get; set; } = 0;
        public double ClampZ { get; set; } = 0;
        public bool IsClampRotated { get; set; } = false;
        public C_ProfileTemplate() { }
        /// <summary>
        /// Not serialized; computed from the profiles folder and Code, so a Code of A\B.dxf
        /// resolves to A\B.dxf inside C_Program.PathProfiles.
        /// </summary>
        [JsonIgnore] public string FileName => Path.Combine(C_Program.PathProfiles, Code);
        /// <summary>
        /// A shallow copy, which is enough because every member is a value type or an immutable
        /// string, so edits to the copy leave the original unchanged.
        /// </summary>
        public C_ProfileTemplate Clone() => (C_ProfileTemplate)MemberwiseClone();
    }
}
