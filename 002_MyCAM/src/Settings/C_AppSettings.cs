/*
 * Holds the application-wide preferences as one static instance, stored as indented JSON in
 * App.json under the settings folder, and runs the optional autosave of the open project.
 * Initialize loads the file, or writes the defaults when the file is missing, and then hooks the
 * timer handler. Save and Open both end by calling RefreshTimer, so the timer's interval and
 * running state follow the AutomaticSave and SaveEveryMinutes values just loaded or saved. Each
 * tick saves the current project through C_File, but only while some view holds a profile.
 */
using MyCAM.Classes;
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MyCAM.Settings
{
    public class C_AppSettings
    {
        /// <summary>
        /// Open assigns a new object here, so a reference taken before a reload keeps the old
        /// values.
        /// </summary>
        public static C_AppSettings Current { get; set; } = new C_AppSettings();
        public C_Style.Styles Style { get; set; } = C_Style.Styles.Light;
        public bool ViewCube { get; set; } = true;
        public bool ViewTrihedron { get; set; } = false;
        public bool ViewGridplane { get; set; } = false;
        public bool ViewClamps { get; set; } = true;
        public string Language { get; set; } = "Español";
        public bool AutomaticSave { get; set; } = false;
        public int SaveEveryMinutes { get; set; } = 5;
        public string LastProject { get; set; } = string.Empty;
        public bool IsProjectAlsoCutting { get; set; } = false;
        public bool Synchronize { get; set; } = false;
        public string ExePath { get; set; } = string.Empty;
        public string ToolsPath { get; set; } = string.Empty;
        public string GCodePath { get; set; } = string.Empty;
        public string MachineSettingsPath { get; set; } = string.Empty;
        public string ClampSettingsPath { get; set; } = string.Empty;
        public string PorfilesSettingsPath { get; set; } = string.Empty;
        public bool ShowMachineSettings { get; set; } = true;
        public bool ShowClampSettings { get; set; } = true;
        public bool IsTesting { get; set; } = false;
        public int LoaderQuantity { get; set; } = 6;
        public bool IsClampInverted { get; set; } = false;
        public bool WithTwoTables { get; set; } = false;
        public bool IsAlsoCuttingMachine { get; set; } = false;

        public C_AppSettings() { }
        /// <summary>
        /// Resolved on every access, so it follows whatever C_Program.PathSettings holds at call
        /// time.
        /// </summary>
        static string FileName => Path.Combine(C_Program.PathSettings, "App.json");
        /// <summary>
        /// Loading never writes the file back; only a missing file triggers a save of the defaults,
        /// which creates it with every property present. That Save is not awaited, so Initialize
        /// can return before the file is written.
        /// </summary>
        public static void Initialize()
        {
            if (File.Exists(FileName)) Open();
            else Save(true, true);

            InitTimer();
        }
        /// <summary>
        /// Serializes Current on a separate task and reports through C_States instead of throwing:
        /// it returns true when the file was written and false after posting an error notice.
        /// showmsg suppresses only the success notice; failures are always reported.
        /// </summary>
        public static async Task<bool> Save(bool showmsg = true, bool refreshtimer = true)
        {
            var task = new Task<bool>(() =>
            {
                try
                {
                    C_Program.Refresh();

                    JsonSerializerOptions jso = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                    };
                    // Stores Style as its enum name instead of its number; Open registers the same
                    // converter, so the name reads back.
                    jso.Converters.Add(new JsonStringEnumConverter<C_Style.Styles>());

                    string json = JsonSerializer.Serialize(Current, jso);
                    File.WriteAllText(FileName, json);

                    if (showmsg) { C_States.Add(C_States.TypeState.SuccessfulSave); }
                    return true;
                }
                catch (Exception ex)
                {
                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.FileError(FileName, ex.Message));
                    return false;
                }
            });
            // The task is created cold, so Start is required before awaiting; without it the await
            // would never complete.
            task.Start(); await task;
            // Runs after the await rather than inside the task body, so a new AutomaticSave or
            // SaveEveryMinutes value takes effect once the file is written.
            if (refreshtimer) { RefreshTimer(); }
            return task.Result;
        }
        static void Open()
        {
            try
            {
                C_Program.Refresh();

                string json = File.ReadAllText(FileName);

                JsonSerializerOptions jso = new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                };
                jso.Converters.Add(new JsonStringEnumConverter<C_Style.Styles>());

                // A file holding only JSON null yields a fresh default instance; properties absent
                // from the file keep their initializer values.
                Current = JsonSerializer.Deserialize<C_AppSettings>(json, jso) ?? new C_AppSettings();
            }
            catch (Exception ex)
            {
                // On a read or parse failure Current keeps its previous values, and the timer
                // below is still refreshed from them.
                C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(FileName, ex.Message));
            }
            RefreshTimer();
        }
        /// <summary>
        /// One timer for the process: InitTimer attaches the tick handler, and RefreshTimer only
        /// changes its interval and whether it runs.
        /// </summary>
        static DispatcherTimer myTimer = new DispatcherTimer();
        static void InitTimer() { myTimer.Tick += MyTimer_Tick; }
        static void RefreshTimer()
        {
            // SaveEveryMinutes counts whole minutes, so 5 gives a five-minute interval.
            myTimer.Interval = new TimeSpan(0, Current.SaveEveryMinutes, 0);
            if (Current.AutomaticSave) { myTimer.Start(); } else { myTimer.Stop(); }
        }
        static void MyTimer_Tick(object? sender, EventArgs e)
        {
            // The tick saves only when at least one of the four profile slots across the left,
            // right and double views is filled; otherwise it does nothing.
            if (W_MainWindow.LeftView.myMillingData.Profile != null |
                W_MainWindow.RightView.myMillingData.Profile != null |
                W_MainWindow.DoubleView.myMillingData.Profile != null |
                W_MainWindow.DoubleView.myMillingData.Profile2 != null)
            {
                if (File.Exists(Current.LastProject))
                {
                    C_File.Save(Current.LastProject, false, false);
                }
                else
                {
                    // Picks the first unused name in the projects folder. If New project.xml and
                    // New project 1.xml exist, the loop tries New project 1.xml and then New
                    // project 2.xml, and saves there.
                    string FileName = Path.Combine(C_Program.PathProjects, "New project.xml");
                    int i = 1;
                    while (File.Exists(FileName))
                    {
                        FileName = Path.Combine(C_Program.PathProjects, "New project " + i + ".xml");
                        i++;
                    }
                    C_File.Save(FileName, false, false);
                }
            }
        }
    }
}
