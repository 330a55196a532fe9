/*
 * Produces the machine code text for a milling project and delivers it. Generate checks the
 * project, shows the spindle, optionally runs the collision check and then asks Processor for the
 * text. Processor passes the preforms, clamps, profile sizes and settings to main.lua and returns
 * the string the script gives back. Generate numbers the lines and writes a non-empty result
 * either to the synchronized folder or to a file the user picks, and also to the program's own
 * G-code folder. Once the spindle has been shown, every return path hides it again and redraws the
 * view.
 */
using cadex;
using ElvoVan.Translations;
using Microsoft.Win32;
using MoonSharp.Interpreter;
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Project;
using MyCAM.Settings;
using MyCAM.Tools;
using MyCAM.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace MyCAM.Output
{
    public class C_OutputMillingData
    {
        #region Generate
        public static async Task<bool> Generate(C_View view)
        {
            C_MillingData Project = view.myMillingData;

            try
            {
                // A failed check returns false before the spindle is shown, so no view update is
                // needed.
                if (!Project.Check()) return false;
                Project.Spindle.Visibility = true;
                // Answering No to the collision prompt skips the check. Any other answer awaits
                // CheckCollitions, and a false result ends without any output.
                bool NoCheckCollisions = C_States.Add(C_States.TypeState.CheckCollitions, "") == MessageBoxResult.No;
                bool Sure = NoCheckCollisions || await Project.CheckCollitions(view);
                if (Sure)
                {
                    string GCode = Processor(Project);
                    // Each '#' in the script output becomes a line number counting up by ten from
                    // N10, so "#G0\n#G1" becomes "N10G0\nN20G1". IndexOf restarts from the
                    // beginning each pass, because every insertion shifts the positions after it.
                    int NumberLine = 10;
                    while (GCode.Contains('#'))
                    {
                        int index = GCode.IndexOf('#');
                        GCode = GCode.Remove(index, 1);
                        GCode = GCode.Insert(index, "N" + NumberLine.ToString());
                        NumberLine += 10;
                    }
                    // An empty string skips all writing and the success message. It comes from a
                    // script error or a script that returns nothing.
                    if (GCode != "")
                    {
                        // GCodePath is joined to "Code.txt" without a separator, so the setting
                        // must end with its own separator.
                        if (C_AppSettings.Current.Synchronize && Directory.Exists(C_AppSettings.Current.GCodePath))
                        {
                            File.WriteAllText(C_AppSettings.Current.GCodePath + "Code.txt", GCode);
                        }
                        else
                        {
                            SaveFileDialog anSaveFileDialog = new()
                            {
                                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                                CheckPathExists = true,
                                Title = "MyCAM",
                                Filter = "Text File (*.txt)|*.txt",
                                FileName = Path.ChangeExtension(Project.Name, "txt"),
                                FilterIndex = 1,
                            };
                            // Cancelling the dialog writes nothing here. An error is reported only
                            // while the dialog's FileName is not empty.
                            try
                            {
                                if (anSaveFileDialog.ShowDialog().Value)
                                {
                                    File.WriteAllText(anSaveFileDialog.FileName, GCode);
                                }
                            }
                            catch (Exception err)
                            {
                                if (anSaveFileDialog.FileName != string.Empty)
                                {
                                    C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(err.Message));
                                }
                            }
                        }
                        // This copy is written whatever happened above, even after a cancelled
                        // dialog, and the success state follows it.
                        File.WriteAllText(Path.Combine(C_Program.PathGCodes, "Code.txt"), GCode);
                        C_States.Add(C_States.TypeState.SuccessfulSend, "");
                    }
                    Project.Spindle.Visibility = false;
                    view.Update(true);

                    return true;
                }
                else
                {
                    Project.Spindle.Visibility = false;
                    view.Update(true);
                    return false;
                }
            }
            catch (Exception err)
            {
                // This catch receives exceptions from the check, the collision test and the file
                // writes. Lua runtime errors are already handled inside Processor.
                Project.Spindle.Visibility = false;
                view.Update(true);

                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(err.Message));
                return false;
            }
        }
        #endregion

        #region Processor
        private static string Processor(C_MillingData Project)
        {
            List<C_Preform> Preforms = Project.GetPreforms();

            // The script gets the larger width and the larger height of the two profiles, taken
            // separately: 100×50 and 80×60 give 100×60. The length always comes from the first
            // profile.
            double ProfileWidth = Project.Profile.Width;
            double ProfileHeight = Project.Profile.Height;
            if(Project.Profile2!= null)
            {
                if (ProfileWidth < Project.Profile2.Width) ProfileWidth = Project.Profile2.Width;
                if (ProfileHeight < Project.Profile2.Height) ProfileHeight = Project.Profile2.Height;
            }

            // Registered so that the preforms, clamps and the objects they expose can be wrapped
            // as userdata for Lua.
            UserData.RegisterType<C_Preform>();
            UserData.RegisterType<C_GObject>();
            UserData.RegisterType<C_CustomTool>();
            UserData.RegisterType<C_Tool>();
            UserData.RegisterType<Parameter>();
            UserData.RegisterType<C_Layer>();
            UserData.RegisterType<C_Clamp>();
            UserData.RegisterType<ModelData_Box>();
            UserData.RegisterType<ModelData_Point>();
            UserData.RegisterType<C_Draw>();
            UserData.RegisterType<C_Drawing>();

            Script.DefaultOptions.DebugPrint = (s) =>
            {
                if (s.StartsWith("Err"))
                    MessageBox.Show(s[3..], Languages.GetTranslation("Fail"), MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (s.StartsWith("Inf"))
                    MessageBox.Show(s[3..], Languages.GetTranslation("Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    Console.WriteLine(s);
            };
            Script MyScript = new Script();
            // Lua tables are 1-based, so preform i is stored at key i + 1, and the script can walk
            // the list with ipairs.
            DynValue List = DynValue.NewTable(MyScript);

            for (int i = 0; i < Preforms.Count; i++)
            {
                List.Table.Set(i + 1, UserData.Create(Preforms[i]));
            }

            MyScript.Globals["ProjectName"] = Project.Name;
            // Side is passed as its integer value, not as the enum.
            MyScript.Globals["Side"] = (int)Project.Side;
            MyScript.Globals["ListOfPreforms"] = List;
            MyScript.Globals["ListOfClamps"] = Project.ListOfClamps;
            MyScript.Globals["ProfileWidth"] = ProfileWidth;
            MyScript.Globals["ProfileHeight"] = ProfileHeight;
            MyScript.Globals["ProfileLength"] = Project.Profile.Length;
            MyScript.Globals["Language"] = C_AppSettings.Current.Language;
            MyScript.Globals["PathProcessor"] = C_Program.PathProcessor + @"\";
            C_MachineSettings.ToScript(MyScript);
            C_ClampSettings.ToScript(MyScript);
            string GCode;
            try
            {
                DynValue res = MyScript.DoFile(Path.Combine(C_Program.PathProcessor, "src", "main.lua"));
                // res.String is null unless main.lua returns a string; a script that returns none
                // gives an empty code.
                GCode = res.String ?? "";
            }
            catch (ScriptRuntimeException err)
            {
                // A runtime error is reported here and becomes an empty result. Generate then
                // writes no file but still returns true.
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(err.DecoratedMessage));
                GCode = "";
            }

            return GCode;
        }
        #endregion
    }
}
