/*
 * Keeps the machine offsets and related values as one static instance, persisted in Machine.json
 * in the settings folder and, while synchronization is enabled, mirrored to the external path
 * named in the app settings. Save serializes Current once and writes that text to both files,
 * holding off the watcher so the mirror write is not reported back as a change. Open reads the
 * external file in preference to the local one and replaces Current. When a detected change
 * triggered the load, Open re-arms the watcher and confirms the reload. ToScript turns every
 * value, plus any extra keys found in the JSON, into Lua globals, and ScriptHelp lists the same
 * names for completion.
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
    public class C_MachineSettings
    {
        public static C_MachineSettings Current { get; set; } = new C_MachineSettings();
        public double OffsetX { get; set; } = 0;
        public double OffsetY { get; set; } = 0;
        public double OffsetZ { get; set; } = 0;
        public double OffsetProfileY { get; set; } = 0;
        public double OffsetProfileZ { get; set; } = 0;
        public double LengthTable { get; set; } = 0;
        public double YSure { get; set; } = 200;
        public double ZSure { get; set; } = 200;
        /// <summary>
        /// Any JSON property without a matching member is kept here as a JsonElement on load and
        /// written back as a top-level property on save, so keys added by hand to the file survive
        /// and become script globals.
        /// </summary>
        [JsonExtensionData] public Dictionary<string, object> ExtraData { get; set; } = new Dictionary<string, object>();

        public C_MachineSettings() { }
        /// <summary>
        /// Rebuilt from C_Program.PathSettings on every access rather than cached.
        /// </summary>
        static string FileName => Path.Combine(C_Program.PathSettings, "Machine.json");
        /// <summary>
        /// Evaluated at each call, so the Synchronize flag at the moment of a save or load decides
        /// whether the external file is involved.
        /// </summary>
        static bool IsSynchronized => C_AppSettings.Current.Synchronize;
        public static string ExternalPath { get => C_AppSettings.Current.MachineSettingsPath; }
        /// <summary>
        /// Set from outside this class; with no watcher, loading and saving still run and the
        /// enable and disable steps are simply skipped.
        /// </summary>
        public static FileSystemWatcher? Watcher { get; set; } = null;
        /// <summary>
        /// Open is async void and the Save result is not awaited, so this returns before Current
        /// holds the loaded values or the default file exists.
        /// </summary>
        public static void Initialize(bool fileChanged = false)
        {
            if (File.Exists(FileName)) Open(fileChanged);
            else Save();
        }
        public static async Task<bool> Save()
        {
            var task = new Task<bool>(() =>
            {
                try
                {
                    // Change events stop before the first write; the external write below would
                    // otherwise look like an outside edit and start a reload.
                    if (IsSynchronized && Watcher != null) Watcher.EnableRaisingEvents = false;

                    C_Program.Refresh();

                    JsonSerializerOptions jso = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                    };

                    string json = JsonSerializer.Serialize(Current, jso);
                    // Both files get identical text; a failure on the external write leaves the
                    // local file already replaced while the call reports false.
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
            // Watcher events are paused only for loads that answer a file change, which keeps a
            // second change event from starting another load during this one.
            if (IsSynchronized && fileChanged && Watcher != null) Watcher.EnableRaisingEvents = false;
            var task = new Task<bool>(() =>
            {
                try
                {
                    C_Program.Refresh();

                    string? json = null;
                    // Falls back to the local file when synchronization is off or the external
                    // file does not exist.
                    if (IsSynchronized && File.Exists(ExternalPath))
                    {
                        json = File.ReadAllText(ExternalPath);
                    }
                    else
                    {
                        json = File.ReadAllText(FileName);
                    }
                        
                    // No options are passed, so matching is case-sensitive, and a file containing
                    // JSON null gives a fresh default instance instead of null.
                    Current = JsonSerializer.Deserialize<C_MachineSettings>(json) ?? new C_MachineSettings();

                    return true;
                }
                catch (Exception ex)
                {
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(FileName, ex.Message));
                    return false;
                }
            });
            task.Start(); await task;
            // The watcher resumes whether or not the load succeeded; the change notice is posted
            // only when it did.
            if (IsSynchronized && fileChanged)
            {
                if (Watcher != null) Watcher.EnableRaisingEvents = true;
                if (task.Result) C_States.Add(C_States.TypeState.ChangeDetected, Languages.GetTranslation("Successfully opened") + " (" + Path.GetFileName(ExternalPath) + ")");
            }
        }
        public static void ToScript(Script Script)
        {
            // The eight known values become globals under their property names; later extra keys
            // with the same name overwrite them.
            Script.Globals["OffsetX"] = Current.OffsetX;
            Script.Globals["OffsetY"] = Current.OffsetY;
            Script.Globals["OffsetZ"] = Current.OffsetZ;
            Script.Globals["OffsetProfileY"] = Current.OffsetProfileY;
            Script.Globals["OffsetProfileZ"] = Current.OffsetProfileZ;
            Script.Globals["LengthTable"] = Current.LengthTable;
            Script.Globals["YSure"] = Current.YSure;
            Script.Globals["ZSure"] = Current.ZSure;
            foreach (var p in Current.ExtraData)
            {
                // The boolean attempt runs second and overwrites on success. A numeric 10 stays 10
                // because GetBoolean throws, false becomes false, and a text value sets no global.
                try { Script.Globals[p.Key] = ((JsonElement)p.Value).GetDouble(); } catch { }
                try { Script.Globals[p.Key] = ((JsonElement)p.Value).GetBoolean(); } catch { }
            }
        }
        public static C_CompletionData[] ScriptHelp()
        {
            List<C_CompletionData> l = new List<C_CompletionData>
            {
                new C_CompletionData("OffsetX", "-"),
                new C_CompletionData("OffsetY", "-"),
                new C_CompletionData("OffsetZ", "-"),
                new C_CompletionData("OffsetProfileY", "-"),
                new C_CompletionData("OffsetProfileZ", "-"),
                new C_CompletionData("LengthTable", "-"),
                new C_CompletionData("YSure", "-"),
                new C_CompletionData("ZSure", "-"),
            };
            // Extra keys follow the fixed names in the order they appear in ExtraData.
            l.AddRange(Current.ExtraData.Select(x => new C_CompletionData(x.Key, "-")));
            return l.ToArray();
        }
    }
}
