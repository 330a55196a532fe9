using cadex;
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Clamp;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Project;
using MyCAM.Settings;
using MyCAM.Tools;
using MyCAM.View;
using MyCAM.CuttingAndMilling;
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Optimizers.ProjectMacros;
using MyCAM.Output;
using ElvoVan.Translations;
using MoonSharp.Interpreter;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace MyCAM.Input
{
	/// <summary>
	/// Contain all the information needed to make the code
	/// </summary>
	public class C_InputMillingData
	{
		/// <summary>
		/// Filename
		/// </summary>
		private static string _filename = string.Empty;

		/// <summary>
		/// Open file
		/// </summary>
		public static void OpenFile()
		{
			// An empty result means the dialog was cancelled or failed, and in that case the
			// previous file and window title stay as they were.
			string name = OpenFileDialog();
			if (!string.IsNullOrEmpty(name))
			{
				_filename = name;
				Application.Current.MainWindow.Title = "MyCAM - " + Path.GetFileName(_filename);
			}
		}    

		/// <summary>
		/// Read code and make parameters
		/// </summary>
		public static void ReadCode(C_View LeftView, C_View RightView, C_View DoubleView)
		{
			// The file is checked again here because it may have been moved or deleted after it
			// was picked.
			if (_filename != string.Empty && File.Exists(_filename))
			{
				W_ReadCode dialog = new W_ReadCode();
				dialog.ShowDialog();

				// The code stays empty when the dialog is closed without pressing Enter, and then
				// nothing is run.
				if (dialog.Code != string.Empty)
				{
					// These types are registered on every read, just before a script that may
					// receive or return them is built.
					UserData.RegisterType<C_View>();
					UserData.RegisterType<C_MillingData>();
					UserData.RegisterType<C_Profile>();
					UserData.RegisterType<C_Preform>();
					UserData.RegisterType<C_GObject>();
					UserData.RegisterType<C_CustomTool>();
					UserData.RegisterType<C_Tool>();
					UserData.RegisterType<Parameter>();
					UserData.RegisterType<C_Layer>();
					UserData.RegisterType<C_Clamp>();
					UserData.RegisterType<ModelData_Box>();
					UserData.RegisterType<ModelData_Point>();
					UserData.RegisterType<C_Preform.TypeOfPreform>();
					UserData.RegisterType<myMethodsMillingData>();

					// Scripts use the same "Err"/"Inf" print prefixes as the list of cuts macros;
					// other output goes to the console.
					Script.DefaultOptions.DebugPrint = s =>
					{
						if (s.StartsWith("Err")) MessageBox.Show(s.Substring(3), Languages.GetTranslation("Fail"), MessageBoxButton.OK, MessageBoxImage.Warning);
						else if (s.StartsWith("Inf")) MessageBox.Show(s.Substring(3), Languages.GetTranslation("Information"), MessageBoxButton.OK, MessageBoxImage.Information);
						else Console.WriteLine(s);
					};

					Script script = new Script();
					// The script receives the picked file path and the typed code, and decides for
					// itself how to use them.
					script.Globals["FileName"] = _filename;
					script.Globals["Code"] = dialog.Code;
					script.Globals["PathImport"] = C_Program.PathImport + "\\";
					script.Globals["PathProfiles"] = C_Program.PathProfiles + "\\";
					script.Globals["PathPreforms"] = C_Program.PathPreforms + "\\";
					script.Globals["LeftView"] = LeftView;
					script.Globals["RightView"] = RightView;
					script.Globals["DoubleView"] = DoubleView;
					script.Globals["myMethods"] = new myMethodsMillingData();

					C_MachineSettings.ToScript(script);
					C_ClampSettings.ToScript(script);

					try
					{
						string path = Path.Combine(C_Program.PathImport, "src", "main.lua");
						if (File.Exists(path))
						{
							// Unlike the list of cuts run, a missing main.lua is reported as
							// FileNotFound instead of raising an exception.
							script.DoFile(path);
						}
						else
						{
							C_States.Add(C_States.TypeState.FileNotFound, path);
						}
					}
					catch (ScriptRuntimeException sruex)
					{
						C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(sruex.DecoratedMessage));
					}
				}
			}
			else
			{
				C_States.Add(C_States.TypeState.FileNotFound, _filename);
			}
		}

        /// <summary>
        /// Allows to select a file
        /// </summary>
        /// <returns></returns>
        private static string OpenFileDialog()
        {
            // The same dialog settings are used in myMethodsListOfCuts.OpenFileDialog so both
            // pickers behave alike.
            var sfdOpenFile = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "All files (*.*)|*.*",
                Title = "MyCAM",
                FilterIndex = 1,
                RestoreDirectory = true,
                ShowReadOnly = true
            };

            try
            {
                if (sfdOpenFile.ShowDialog() == true)
                {
                    // OpenFile opens the file for reading, so a file that exists but cannot be
                    // read throws and is reported below.
                    if (sfdOpenFile.OpenFile() is System.IO.Stream stream)
                    {
                        stream.Dispose();
                        return sfdOpenFile.FileName;
                    }
                }
            }
            catch (Exception e)
            {
                // An error is only reported when a file name was set, so a failure before any file
                // was chosen stays silent.
                if (sfdOpenFile.FileName != String.Empty)
                {
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(e.Message));
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// A few methods from list of cuts
    /// </summary>
    public class myMethodsListOfCuts
    {
        /// <summary>
        /// Initialize
        /// </summary>
        public myMethodsListOfCuts()
        {
 
        }

        /// <summary>
        /// Allows to select a file
        /// </summary>
        /// <returns></returns>
        public string OpenFileDialog()
        {
            var sfdOpenFile = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "All files (*.*)|*.*",
                Title = "MyCAM",
                FilterIndex = 1,
                RestoreDirectory = true,
                ShowReadOnly = true
            };

            try
            {
                if (sfdOpenFile.ShowDialog() == true)
                {
                    if (sfdOpenFile.OpenFile() is System.IO.Stream stream)
                    {
                        stream.Dispose();
                        return sfdOpenFile.FileName;
                    }
                }
            }
            catch (Exception e)
            {
                if (sfdOpenFile.FileName != String.Empty)
                {
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(e.Message));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Refreshes
        /// </summary>
        public void Refresh()
        {
            // Scripts call this after changing ListOfBars so the list of cuts is rebuilt from the
            // new data.
            C_ListOfCuts.Refresh();
        }

        /// <summary>
        /// Create a new bar
        /// </summary>
        /// <returns></returns>
        public C_Bar CreateBar()
        {
            return new C_Bar();
        }

        /// <summary>
        /// Create a new cut
        /// </summary>
        /// <returns></returns>
        public C_Cut CreateCut()
        {
            return new C_Cut(false);
        }

        /// <summary>
        /// Create a milling data
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="changes"></param>
        /// <returns></returns>
        public NG_MillingData CreateMillingData(string filename, Dictionary<string, object> changes)
        {
            // The changes dictionary comes from a Lua table, keyed by name.
            return C_ProjectMacrosManager.Insert(filename, changes);
        }
    }

    /// <summary>
    /// A few methods from milling data
    /// </summary>
    public class myMethodsMillingData
    {
        /// <summary>
        /// Initialize
        /// </summary>
        public myMethodsMillingData()
        {
 
        }

        /// <summary>
        /// Create a new profile
        /// </summary>
        /// <param name="View"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <param name="Length"></param>
        /// <param name="Thickness"></param>
        public void CreateProfile(C_View View, double Width, double Height, double Length, double Thickness)
        {
            // The last argument is always 0 for profiles built from scripts.
            View.Insert(new C_Profile(View.myRoot, Width, Height, Length, Thickness, 0));
        }

        /// <summary>
        /// Create a new preform
        /// </summary>
        /// <param name="View"></param>
        /// <param name="type"></param>
        /// <param name="listofparameters"></param>
        /// <param name="tool"></param>
        /// <param name="listoflayers"></param>
        public void CreatePreform(
            C_View View,
            C_Preform.TypeOfPreform type,
            List<Parameter> listofparameters,
            C_CustomTool tool,
            List<C_Layer> listoflayers,
            string filename = "")
        {
            // Generic and Group preforms are never built here; for those types the call does
            // nothing.
            if (type != C_Preform.TypeOfPreform.Null && type != C_Preform.TypeOfPreform.Group)
            {
                if (type != C_Preform.TypeOfPreform.Imported)
                {
                    C_Preform preform = new C_Preform(View.myRoot, type, listofparameters);
                    preform.myTool = tool;
                    preform.ListOfLayers = listoflayers;
                    preform.Refresh();
                    View.Insert(preform);
                }
                else
                {
                    // An imported preform is loaded from a file already placed in the view, so it
                    // is drawn and the view updated instead of inserted.
                    C_Preform preform = View.OpenPreform(filename);
                    preform.myTool = tool;
                    preform.ListOfLayers = listoflayers;
                    preform.Draw(listofparameters);
                    View.Update(true);
                }
            }
        }

        /// <summary>
        /// Create a custom tool
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public C_CustomTool CreateCustomTool(int Id)
        {
            return new C_CustomTool(Id);
        }
        
        /// <summary>
        /// Selects the best tool by analyzing the preform's parameters
        /// </summary>
        /// <param name="type"></param>
        /// <param name="listofparameters"></param>
        /// <returns></returns>
        public C_CustomTool AutomaticToolSelection(C_Preform.TypeOfPreform type, List<Parameter> listofparameters)
        {
            IEnumerable<C_Tool> tools = C_Tools.GetTools(type, listofparameters);
            // Only the first tool returned is used, and the result is null when no tool matches,
            // so scripts must check for nil.
            C_Tool t = tools.FirstOrDefault();
            if (t != null)
            {
                return new C_CustomTool(t.Id);
            }
            return null;
        }

        /// <summary>
        /// Create a new list of layers
        /// </summary>
        /// <returns></returns>
        public List<C_Layer> CreateListOfLayers()
        {
            return new List<C_Layer> { };
        }

        /// <summary>
        /// Adds a new layer to the list of layers
        /// </summary>
        /// <param name="listoflayers"></param>
        /// <param name="depth"></param>
        /// <param name="distance"></param>
        /// <param name="steps"></param>
        /// <returns></returns>
        public List<C_Layer> AddLayer(List<C_Layer> listoflayers, double depth, double distance, double steps)
        {
            // The same list is returned so scripts can chain calls such as AddLayer(AddLayer(l,
            // ...), ...).
            listoflayers.Add(new C_Layer(depth, distance, steps));
            return listoflayers;
        }

        /// <summary>
        /// Create a new list of parameters
        /// </summary>
        /// <returns></returns>
        public List<Parameter> CreateListOfParameters()
        {
            return new List<Parameter> { };
        }

        /// <summary>
        /// Adds a new parameter to the list of parameters
        /// </summary>
        /// <param name="listofparameters"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public List<Parameter> AddParameter(List<Parameter> listofparameters, string name, double value)
        {
            listofparameters.Add(new Parameter(name, value));
            return listofparameters;
        }

        /// <summary>
        /// Returns the type of preform
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public C_Preform.TypeOfPreform GetTypeOfPreform(string type)
        {
            return C_Preform.GetType(type);
        }

        /// <summary>
        /// Get the size of 2 legs of a square triangle from the hypotenuse and an angle
        /// </summary>
        /// <param name="H">Hypotenuse</param>
        /// <param name="Ang">Angle in degrees from 0 to 90</param>
        /// <returns></returns>
        public double[] GetLegs(double H, double Ang)
        {
            // Note the argument order: the angle comes first in the call, the hypotenuse second.
            return C_Calculate.GetCathetos(Ang, H).ToArray();
        }

		/// <summary>
		/// Get the hypotenuse and the angle between the hypotenuse and the adjacent leg from the opposite leg and the adjacent leg
		/// </summary>
		/// <param name="CO">Opposite leg</param>
		/// <param name="CA">Adjacent leg</param>
		/// <returns></returns>
		public double[] GetHAndAng(double CO, double CA)
        {
            // For legs 3 and 4 the hypotenuse is 5, and the angle is worked out from the
            // hypotenuse and the opposite leg.
            double Hipotenusa = C_Calculate.GetHypotenuse(CO, CA);
            double Angulo = C_Calculate.GetAngle(Hipotenusa, CO);
            return new double[] { Hipotenusa, Angulo };
        }
    }
}
