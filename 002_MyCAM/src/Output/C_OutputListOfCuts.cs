/*
 * Runs the cut-list processor script. It registers the model, tool, drawing and settings types
 * with MoonSharp so Lua can read them, and routes Lua print output to message boxes or the
 * console. It then publishes the bar list, the helper methods and the settings as globals and
 * executes main.lua from the processor folder's src directory. Nothing is returned; any output is
 * the script's own side effect.
 */
using MoonSharp.Interpreter;
using ElvoVan.Translations;
using MyCAM.Classes;
using MyCAM.CuttingAndMilling;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using MyCAM.Settings;
using System.Windows;


namespace MyCAM.Output
{
    public class C_OutputListOfCuts
    {
        public static void Generate()
        {
            // The objects set as globals below are wrapped as MoonSharp userdata, and that
            // wrapping needs their types registered first.
            UserData.RegisterType<myMethods>();

            UserData.RegisterType<C_Bar>();
            UserData.RegisterType<C_Cut>();
            UserData.RegisterType<NG_MillingData>();
            UserData.RegisterType<NG_Profile>();
            UserData.RegisterType<NG_Preform>();
            UserData.RegisterType<NG_Reference>();
            UserData.RegisterType<C_Preform>();
            UserData.RegisterType<C_GObject>();
            UserData.RegisterType<C_CustomTool>();
            UserData.RegisterType<C_Tool>();
            UserData.RegisterType<Parameter>();
            UserData.RegisterType<C_Layer>();
            UserData.RegisterType<C_Clamp>();
            UserData.RegisterType<cadex.ModelData_Box>();
            UserData.RegisterType<cadex.ModelData_Point>();
            UserData.RegisterType<C_Draw>();
            UserData.RegisterType<C_Drawing>();
            UserData.RegisterType<C_AppSettings>();
            UserData.RegisterType<C_ProfileTemplate>();
            UserData.RegisterType<List<C_Bar>>();
            UserData.RegisterType<List<C_Cut>>();
            UserData.RegisterType<List<NG_Preform>>();
            UserData.RegisterType<C_Preform.TypeOfPreform>();

            // Script.DefaultOptions is static, so this handler applies to every script created
            // after this point. A message starting with "Err" or "Inf" is shown in a box with
            // those three characters removed, so "ErrNo bars" shows "No bars". Anything else goes
            // to the console.
            Script.DefaultOptions.DebugPrint = (s) =>
            {
                if (s.StartsWith("Err"))
                    MessageBox.Show(s[3..], Languages.GetTranslation("Fail"), MessageBoxButton.OK, MessageBoxImage.Warning);
                else if(s.StartsWith("Inf"))
                    MessageBox.Show(s[3..], Languages.GetTranslation("Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    Console.WriteLine(s);
            };
            Script MyScript = new Script();
            MyScript.Globals["ListOfBars"] = C_ListOfCuts.ListOfBars;
            MyScript.Globals["myMethods"] = new myMethods();
            MyScript.Globals["AppSettings"] = C_AppSettings.Current;
            // The trailing backslash lets the script append file names directly.
            MyScript.Globals["PathProcessor"] = C_Program.PathProcessor + @"\";
            // The settings classes add their own globals to the same script before it runs.
            C_MachineSettings.ToScript(MyScript);
            C_ClampSettings.ToScript(MyScript);
            C_ProfilesSettings.ToScript(MyScript);
            // Only Lua runtime errors are caught and reported. Syntax errors are a different
            // MoonSharp exception type and leave this method.
            try
            {
                MyScript.DoFile(Path.Combine(C_Program.PathProcessor, "src", "main.lua"));
            }
            catch (ScriptRuntimeException err)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(err.DecoratedMessage));
            }
        }
    }
}
