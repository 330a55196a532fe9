/*
 * Runs a Lua macro through MoonSharp so that it can build or change the shared list of bars. Run
 * first registers the host types the script may use, then routes the script's print output to
 * message boxes or the debug log, and then publishes globals: the bar list, a helper object, the
 * app settings and folder paths. Finally it executes main.lua from the import folder. Runtime
 * errors raised by the script are recorded in C_States instead of being thrown.
 */
using cadex;
using MyCAM.Classes;
using MyCAM.CuttingAndMilling;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Optimizers.ProjectMacros;
using MyCAM.Output;
using MyCAM.Settings;
using MyCAM.Tools;
using ElvoVan.Translations;
using MoonSharp.Interpreter;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.IO;
using System.Windows;

namespace MyCAM.Input
{
    /// <summary>
    /// A class in which is defined a list of cuts that have to be done in order to get the correct dimensions of profiles
    /// </summary>
    public class C_InputListOfCuts
    {
        /// <summary>
        /// Run macros to create or alter the information of the list of cuts
        /// </summary>
        public static void Run()
        {
            // Registering these types lets MoonSharp expose their members to Lua. The generic
            // lists and the preform-type enum are registered too, so that values returned by the
            // helper methods can be handled by the script.
            UserData.RegisterType<myMethodsListOfCuts>(InteropAccessMode.Default);
            UserData.RegisterType<C_Bar>(InteropAccessMode.Default);
            UserData.RegisterType<C_Cut>(InteropAccessMode.Default);
            UserData.RegisterType<NG_MillingData>(InteropAccessMode.Default);
            UserData.RegisterType<NG_Profile>(InteropAccessMode.Default);
            UserData.RegisterType<NG_Preform>(InteropAccessMode.Default);
            UserData.RegisterType<NG_Reference>(InteropAccessMode.Default);
            UserData.RegisterType<C_Preform>(InteropAccessMode.Default);
            UserData.RegisterType<C_GObject>(InteropAccessMode.Default);
            UserData.RegisterType<C_CustomTool>(InteropAccessMode.Default);
            UserData.RegisterType<C_Tool>(InteropAccessMode.Default);
            UserData.RegisterType<Parameter>(InteropAccessMode.Default);
            UserData.RegisterType<C_Layer>(InteropAccessMode.Default);
            UserData.RegisterType<C_Clamp>(InteropAccessMode.Default);
            UserData.RegisterType<ModelData_Box>(InteropAccessMode.Default);
            UserData.RegisterType<ModelData_Point>(InteropAccessMode.Default);
            UserData.RegisterType<C_Draw>(InteropAccessMode.Default);
            UserData.RegisterType<C_Drawing>(InteropAccessMode.Default);
            UserData.RegisterType<C_AppSettings>(InteropAccessMode.Default);
            UserData.RegisterType<C_ProfileTemplate>(InteropAccessMode.Default);
            UserData.RegisterType<List<C_Bar>>(InteropAccessMode.Default);
            UserData.RegisterType<List<C_Cut>>(InteropAccessMode.Default);
            UserData.RegisterType<List<NG_Preform>>(InteropAccessMode.Default);
            UserData.RegisterType<C_Preform.TypeOfPreform>(InteropAccessMode.Default);

            // A printed message starting with "Err" appears as a warning box and one starting with
            // "Inf" as an information box, each with its three-character prefix removed; for
            // example, "ErrNo bars" shows "No bars". Any other text goes to the debug output. This
            // is set on the static DefaultOptions, so it applies to every Script created
            // afterwards.
            Script.DefaultOptions.DebugPrint = s =>
            {
                if (s.StartsWith("Err")) MessageBox.Show(s.Substring(3), Languages.GetTranslation("Fail"), MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (s.StartsWith("Inf")) MessageBox.Show(s.Substring(3), Languages.GetTranslation("Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                else Debug.WriteLine(s);
            };

            Script script = new Script();
            script.Globals["ListOfBars"] = C_ListOfCuts.ListOfBars;
            script.Globals["myMethods"] = new myMethodsListOfCuts();
            script.Globals["AppSettings"] = C_AppSettings.Current;
            // The paths get a trailing backslash so that the script can append file names
            // directly.
            script.Globals["PathImport"] = C_Program.PathImport + "\\";
            script.Globals["PathMacros"] = C_Program.PathMacros + "\\";

            // Each settings class adds its own globals to this same script before it runs.
            C_MachineSettings.ToScript(script);
            C_ClampSettings.ToScript(script);
            C_ProfilesSettings.ToScript(script);

            try
            {
                // Only ScriptRuntimeException is caught here; any other exception from loading or
                // running the file reaches the caller.
                script.DoFile(Path.Combine(C_Program.PathImport, "src", "main.lua"));
            }
            catch (ScriptRuntimeException sruex)
            {
                // DecoratedMessage includes the script location of the error.
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(sruex.DecoratedMessage));
            }
        }
    }
}
