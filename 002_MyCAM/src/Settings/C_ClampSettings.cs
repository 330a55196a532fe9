/*
 * Keeps the clamp configuration as one static instance, stored in Clamps.json in the settings
 * folder and, when synchronization is on, copied to an external file whose path comes from the app
 * settings. Save writes the same JSON to both files and pauses the watcher around the writes, so
 * the program's own write is not picked up as a change. Open prefers the external copy; when a
 * file change triggered the load, it resumes the watcher afterwards and posts a notice. ToScript
 * and ScriptHelp expose the values, including any unrecognised JSON keys, to the Lua scripts and
 * to code completion.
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
    public class C_ClampSettings
    {
        public static C_ClampSettings Current { get; set; } = new C_ClampSettings();
        public int ClampsQuantity { get; set; } = 4;
        public double OffsetClamps { get; set; } = 0;
        public double FinishTable1 { get; set; } = -1;
        public double StartTable2 { get; set; } = -1;
        /// <summary>
        /// Loading collects JSON properties that match no member here as JsonElement values, and
        /// saving writes them back as top-level properties. Extra keys therefore survive a round
        /// trip and reach scripts.
        /// </summary>
        [JsonExtensionData] public Dictionary<string, object> ExtraData { get; set; } = new Dictionary<string, object>();

        public C_ClampSettings() { }
        static string FileName => Path.Combine(C_Program.PathSettings, "Clamps.json");
        /// <summary>
        /// Read on each use, so toggling Synchronize in the app settings changes where later saves
        /// and loads go.
        /// </summary>
        static bool IsSynchronized => C_AppSettings.Current.Synchronize;
        public static string ExternalPath { get => C_AppSettings.Current.ClampSettingsPath; }
        /// <summary>
        /// Assigned outside this class; each use checks it for null, so saving and loading also
        /// work without a watcher.
        /// </summary>
        public static FileSystemWatcher? Watcher { get; set; } = null;
        /// <summary>
        /// With an existing file only Open runs, and it is async void, so Initialize returns before
        /// Current is replaced.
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
                    // Suspends change events before any write, so writing the external copy below
                    // does not trigger a reload of the same data.
                    if (IsSynchronized && Watcher != null) Watcher.EnableRaisingEvents = false;

                    C_Program.Refresh();

                    JsonSerializerOptions jso = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                    };

                    string json = JsonSerializer.Serialize(Current, jso);
                    // The local file is written first. If the external write then fails, the local
                    // copy is already updated and the method still returns false.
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
            // Only loads caused by a file change pause the watcher; a plain startup load leaves it
            // untouched.
            if (IsSynchronized && fileChanged && Watcher != null) Watcher.EnableRaisingEvents = false;
            var task = new Task<bool>(() =>
            {
                try
                {
                    C_Program.Refresh();

                    string? json = null;
                    // With synchronization on, the external copy is read whenever it exists;
                    // otherwise the local file is read.
                    if (IsSynchronized && File.Exists(ExternalPath))
                    {
                        json = File.ReadAllText(ExternalPath);
                    }
                    else
                    {
                        json = File.ReadAllText(FileName);
                    }

                    // Default options are used here, so property names must match case exactly,
                    // and unrecognised keys land in ExtraData as JsonElement, the type ToScript
                    // casts to.
                    Current = JsonSerializer.Deserialize<C_ClampSettings>(json) ?? new C_ClampSettings();

                    return true;
                }
                catch (Exception ex)
                {
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(FileName, ex.Message));
                    return false;
                }
            });
            task.Start(); await task;
            // The watcher resumes even when the load failed; the notice is shown only when it
            // succeeded.
            if (IsSynchronized && fileChanged)
            {
                if (Watcher != null) Watcher.EnableRaisingEvents = true;
                if (task.Result) C_States.Add(C_States.TypeState.ChangeDetected, Languages.GetTranslation("Successfully opened") + " (" + Path.GetFileName(ExternalPath) + ")");
            }
        }
        public static void ToScript(Script Script)
        {
            Script.Globals["ClampsQuantity"] = Current.ClampsQuantity;
            Script.Globals["OffsetClamps"] = Current.OffsetClamps;
            Script.Globals["FinishTable1"] = Current.FinishTable1;
            Script.Globals["StartTable2"] = Current.StartTable2;
            foreach (var p in Current.ExtraData)
            {
                // Each extra value is tried as a number and then as a boolean, and failures are
                // ignored. A value of 2.5 sets 2.5 because GetBoolean throws; true sets true
                // because GetDouble throws; a string or object sets nothing.
                try { Script.Globals[p.Key] = ((JsonElement)p.Value).GetDouble(); } catch { }
                try { Script.Globals[p.Key] = ((JsonElement)p.Value).GetBoolean(); } catch { }
            }
        }
        public static C_CompletionData[] ScriptHelp()
        {
            List<C_CompletionData> l = new List<C_CompletionData>
            {
                new C_CompletionData("ClampsQuantity", "-"),
                new C_CompletionData("OffsetClamps", "-"),
                new C_CompletionData("FinishTable1", "-"),
                new C_CompletionData("StartTable2", "-")
            };
            // Extra keys are offered for completion even when ToScript skipped them for being
            // neither a number nor a boolean.
            l.AddRange(Current.ExtraData.Select(x => new C_CompletionData(x.Key, "-")));
            return l.ToArray();
        }
    }
}
