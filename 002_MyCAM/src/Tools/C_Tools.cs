/*
 * Keeps the tool library as one static list shared across the program and mirrors it to JSON, with
 * tool types written as enum names. Add and Remove change the list and call Save at once. Save
 * writes the local file and, when synchronization is on, the external copy too; Open reads it back
 * and prefers the external copy. When synchronization is on, events from Watcher are paused around
 * this class's own reads and writes. GetTools filters the library by a preform's kind and size.
 */
using MyCAM.Draw.Preforms;
using MyCAM.Settings;
using MyCAM.Tools;
using ElvoVan.Translations;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using static MyCAM.Classes.C_States;


namespace MyCAM.Tools
{
    public class C_Tools
    {
        public C_Tools()
        { }
        /// <summary>
        /// Open puts a new list object here instead of refilling this one, so ListOfTools returns a
        /// different instance after each successful read.
        /// </summary>
        private static List<C_Tool> _listoftools = new();
        public static List<C_Tool> ListOfTools => _listoftools;
        /// <summary>
        /// This is the local copy in the program's system folder. ExternalPath is the shared copy
        /// and is used only when Synchronize is on.
        /// </summary>
        private static string FileName => Path.Combine(Classes.C_Program.PathSystem, "Tools.json");
        private static bool IsSynchronized => C_AppSettings.Current.Synchronize;
        public static string ExternalPath => C_AppSettings.Current.ToolsPath;
        public static FileSystemWatcher Watcher { get; set; }

        public static void Initialize(bool fileChanged = false)
        {
            // When neither file exists nothing is read and the library stays empty. With
            // synchronization off, only the local file counts. Open is not awaited, so the list
            // may still be loading when Initialize returns.
            if (File.Exists(FileName) || IsSynchronized & File.Exists(ExternalPath))
            {
                Open(fileChanged);
            }
        }

        public static bool Add(C_Tool tool)
        {
            // Names are compared with case-sensitive ==. A duplicate name is reported as a state
            // and rejected, and nothing is saved.
            if (!_listoftools.Exists((x) => x.Name == tool.Name))
            {
                _listoftools.Add(tool);
                Save();
                return true;
            }
            else
            {
                Classes.C_States.Add(Classes.C_States.TypeState.NameAlreadyExist);
                return false;
            }
        }
        public static void Remove(C_Tool tool)
        {
            _listoftools.Remove(tool);
            Save();
        }
        /// <summary>
        /// Returns the highest Id in the library, or 0 when it is empty. For Ids 3, 7 and 5 it
        /// returns 7.
        /// </summary>
        public static int GetIndex()
        {
            int max = 0;
            if (_listoftools.Count > 0)
            {
                foreach (C_Tool ent in _listoftools)
                {
                    if (ent.Id > max)
                        max = ent.Id;
                }
            }
            return max;
        }
        /// <summary>
        /// The write runs on a started task. Because the method is async void, callers go on before
        /// the write ends and cannot see its result. Outcomes are reported only through C_States.
        /// </summary>
        public static async void Save(bool WithState = true, string filename = "-")
        {
            Task<bool> task = new(() =>
            {
                try
                {
                    // Events are switched off only for a default save with synchronization on, so
                    // writing the external file raises none. Both the success path and the catch
                    // switch them back on.
                    if (IsSynchronized & filename == "-" & Watcher != null)
                        Watcher.EnableRaisingEvents = false;

                    Classes.C_Program.Refresh();
                    var option = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
                    };
                    option.Converters.Add(new JsonStringEnumConverter<C_Tool.TypeOfTool>());
                    string json = JsonSerializer.Serialize(_listoftools, option);
                    // The "-" sentinel means the default location. Any other name exports the list
                    // to that path alone and leaves the watcher untouched.
                    if (filename == "-")
                    {
                        // The local file is written first; if a write throws, the catch resumes the
                        // watcher and reports the error.
                        File.WriteAllText(FileName, json);
                        if (IsSynchronized)
                        {
                            File.WriteAllText(ExternalPath, json);
                            if (Watcher != null)
                                Watcher.EnableRaisingEvents = true;
                        }
                    }
                    else
                    {
                        File.WriteAllText(filename, json);
                    }

                    if (WithState)
                    {
                        Classes.C_States.Add(Classes.C_States.TypeState.SuccessfulSave);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    if (IsSynchronized & filename == "-" & Watcher != null)
                        Watcher.EnableRaisingEvents = true;
                    Classes.C_States.Add(Classes.C_States.TypeState.ErrorSaving, Classes.C_States.Exception(ex.Message));
                    return false;
                }
            });
            task.Start();
            await task;
        }
        /// <summary>
        /// Reads a library on a task and swaps it in. After a named file is read successfully, Save
        /// writes it to the default location, so an import becomes the current library. With
        /// fileChanged set, the call reacts to an outside change: the watcher is paused while
        /// reading, resumed afterwards, and success is announced with the external file's name.
        /// </summary>
        public static async Task Open(bool fileChanged = false, string filename = "-")
        {
            if (IsSynchronized & fileChanged & Watcher != null)
                Watcher.EnableRaisingEvents = false;

            Task<bool> task = new(() =>
            {
                try
                {
                    Classes.C_Program.Refresh();
                    string json = null;
                    if (filename == "-")
                    {
                        // With synchronization on, the external copy wins when it exists.
                        // Otherwise the local file is read, and if it is missing the catch reports
                        // an opening error.
                        if (IsSynchronized & File.Exists(ExternalPath))
                        {
                            json = File.ReadAllText(ExternalPath);
                        }
                        else
                        {
                            json = File.ReadAllText(FileName);
                        }
                    }
                    else
                    {
                        json = File.ReadAllText(filename);
                    }
                    var option = new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
                    };
                    option.Converters.Add(new JsonStringEnumConverter<C_Tool.TypeOfTool>());
                    // A JSON "null" document yields an empty list instead of null, so ListOfTools
                    // is never null. The list is cleared only once the file is read, so a failed
                    // read keeps the old library.
                    List<C_Tool> read = JsonSerializer.Deserialize<List<C_Tool>>(json, option) ?? new List<C_Tool>();
                    _listoftools.Clear();
                    _listoftools = read;
                    return true;
                }
                catch (Exception ex)
                {
                    Classes.C_States.Add(Classes.C_States.TypeState.ErrorOpening, Classes.C_States.Exception(ex.Message));
                    return false;
                }
            });
            task.Start();
            await task;
            if (filename != "-" && task.Result)
            {
                Save(true, "-");
            }

            if (IsSynchronized & fileChanged)
            {
                if (Watcher != null)
                    Watcher.EnableRaisingEvents = true;
                if (task.Result) Classes.C_States.Add(Classes.C_States.TypeState.ChangeDetected, Languages.GetTranslation("Successfully opened") + " (" + Path.GetFileName(ExternalPath) + ")");
            }
        }
        /// <summary>
        /// Frees a loader slot by setting the first tool that holds it to -1, which lies outside
        /// the slots 1 to LoaderQuantity that W_Loader shows. A slot number no tool holds changes
        /// nothing.
        /// </summary>
        public static void DeleteExistent(int LoaderId)
        {
            if (_listoftools.Exists((x) => x.LoaderId == LoaderId))
            {
                ListOfTools.First((x) => x.LoaderId == LoaderId).LoaderId = -1;
            }
        }
        /// <summary>
        /// The Where filters are lazy, so each predicate runs when the result is enumerated and
        /// reads the values in list at that time.
        /// </summary>
        public static IEnumerable<C_Tool> GetTools(C_Preform.TypeOfPreform type, List<Classes.Parameter> list)
        {
            switch (type)
            {
                case C_Preform.TypeOfPreform.Hole:
                    // Holes accept drilling and milling tools of any size.
                    return ListOfTools.Where((a) => a.Type == C_Tool.TypeOfTool.Drilling | a.Type == C_Tool.TypeOfTool.Milling);

                case C_Preform.TypeOfPreform.Circle:
                    // A milling tool fits a circle when its Diameter is at most the circle's. For
                    // a circle of Diameter 10, tools of 8 and 10 pass and 12 fails.
                    return ListOfTools.Where((a) => a.Type == C_Tool.TypeOfTool.Milling &
                    a.GetParameter("Diameter", 0) <= list.FirstOrDefault((c) => c.Name == "Diameter").Value);

                case C_Preform.TypeOfPreform.Rectangle:
                    // The tool must fit both sides: a 20 by 6 rectangle rejects an 8 tool because
                    // 8 exceeds 6.
                    return ListOfTools.Where((a) => a.Type == C_Tool.TypeOfTool.Milling &
                    a.GetParameter("Diameter", 0) <= list.FirstOrDefault((c) => c.Name == "Width").Value &
                    a.GetParameter("Diameter", 0) <= list.FirstOrDefault((e) => e.Name == "Height").Value);

                case C_Preform.TypeOfPreform.Slot:
                    return ListOfTools.Where((a) => a.Type == C_Tool.TypeOfTool.Milling &
                    a.GetParameter("Diameter", 0) <= list.FirstOrDefault((c) => c.Name == "Diameter").Value);

                case C_Preform.TypeOfPreform.KeySlot:
                    return ListOfTools.Where((a) => a.Type == C_Tool.TypeOfTool.Milling &
                    a.GetParameter("Diameter", 0) <= list.FirstOrDefault((c) => c.Name == "MiDiameter").Value);

                case C_Preform.TypeOfPreform.SideMilling:
                    // Side milling takes milling disks whose CutLength does not exceed the
                    // preform's Depth.
                    return ListOfTools.Where((a) => a.Type == C_Tool.TypeOfTool.MillingDisk &
                    a.GetParameter("CutLength", 0) <= list.FirstOrDefault((c) => c.Name == "Depth").Value);

                default:
                    return ListOfTools.Where((a) => a.Type == C_Tool.TypeOfTool.Milling);
            }
        }
        public static IEnumerable<C_Tool> GetTools(C_Preform preform)
        {
            return GetTools(preform.Type, preform.ListOfParameters);
        }
    }
}
