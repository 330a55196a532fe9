using MyCAM.Classes;
using MyCAM.CodeEditor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace MyCAM.Optimizers.ProjectMacros
{
    /// <summary>
    /// Settings of a project macro, kept as Settings.json in the macro folder (see
    /// C_ProjectMacrosManager). W_ProjectMacrosSettings edits the items of Current in place before
    /// the script runs, and each item reaches the script as a global of its name.
    /// </summary>
    public class C_ProjectMacrosSettings
    {
        /// <summary>
        /// Settings of the macro in use, or of the macro being inserted while its form is open.
        /// </summary>
        public static C_ProjectMacrosSettings Current { get; set; } = new C_ProjectMacrosSettings();
        public List<C_ProjectMacrosSettingsItem> Data { get; set; } = new List<C_ProjectMacrosSettingsItem>();

        public C_ProjectMacrosSettings() { }
        internal const string FileName = "Settings.json";

        /// <summary>
        /// Opens the settings of the macro in use in the JSON editor, whose Save comes back to
        /// Save(text).
        /// </summary>
        public static void Edit()
        {
            string path = C_ProjectMacrosManager.FileOfOpenedMacro(FileName);
            if (path != string.Empty) new W_ProjectMacrosSettingsEdit(path).ShowDialog();
        }

        /// <summary>
        /// The text is read first, so a JSON mistake is reported and leaves the file and Current as
        /// they were. Failures go through C_ProjectMacrosManager.Report, which keeps WPF types out of
        /// this method.
        /// </summary>
        public static bool Save(string text)
        {
            if (C_ProjectMacrosManager.OpenedMacro == string.Empty)
            {
                C_ProjectMacrosManager.Report(C_States.TypeState.MacroNotFound, string.Empty);
                return false;
            }
            string path = Path.Combine(C_ProjectMacrosManager.OpenedMacro, FileName);
            try
            {
                C_ProjectMacrosSettings settings = Read(text);
                File.WriteAllText(path, text);
                Current = settings;
                return true;
            }
            catch (Exception ex)
            {
                C_ProjectMacrosManager.Report(C_States.TypeState.ErrorSaving, C_States.FileError(path, ex.Message));
                return false;
            }
        }

        public static C_CompletionData[] ScriptHelp()
        {
            // Each setting is a global of the script; the description shows its type.
            return Current.Data.Select(x => new C_CompletionData(x.Name, x.Type)).ToArray();
        }

        /// <summary>
        /// Values and options come back from JSON as JsonElement, which Convert.ToDouble refuses, so
        /// they are turned into plain bool, double or string here.
        /// </summary>
        internal static C_ProjectMacrosSettings Read(string json)
        {
            C_ProjectMacrosSettings settings = JsonSerializer.Deserialize<C_ProjectMacrosSettings>(json) ?? new C_ProjectMacrosSettings();
            settings.Data ??= new List<C_ProjectMacrosSettingsItem>();
            foreach (C_ProjectMacrosSettingsItem item in settings.Data)
            {
                item.Value = Plain(item.Value);
                item.Options = item.Options?.Select(x => Plain(x)!).ToList();
            }
            return settings;
        }

        internal static string Write(C_ProjectMacrosSettings settings)
        {
            return JsonSerializer.Serialize(settings, C_ProjectMacrosManager.JsonOptions);
        }

        static object? Plain(object? value)
        {
            if (value is not JsonElement element) return value;
            return element.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Number => element.GetDouble(),
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                // Arrays and objects are kept as their JSON text.
                _ => element.GetRawText()
            };
        }
    }

    /// <summary>
    /// One setting. Type is "BOOL", "NUMBER" or "TEXT"; Value is a bool, double or string; Options
    /// is null for a free entry, or the list of values the form offers.
    /// </summary>
    public class C_ProjectMacrosSettingsItem
    {
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public object? Value { get; set; }
        public List<object>? Options { get; set; }
    }
}
