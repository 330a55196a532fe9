/*
 * Keeps a list of preform templates in memory, stores it as Templates.xml in the program's system
 * folder, and turns a template back into a preform, while a WPF control lists the templates next
 * to a 3D preview. A template records a preform type, file name, side and named numeric
 * parameters, and a group template holds member templates at any depth. C_Templates.Initialize
 * loads the file, and Add, Remove and the edit dialog change the list and then call Save, which
 * rewrites the whole file. UC_Templates needs Initialize(C_View) before Open and builds preforms
 * for both its preview and the main view through GetPreform.
 */
using cadex;
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using MyCAM.View;
using ElvoVan.Translations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace MyCAM.Optimizers.Templates
{
	public class C_Templates
	{
		/// <summary>
		/// Plain data form of a preform that can be written to XML and read back without a scene.
		/// </summary>
		public class XmlPreform
		{
			public XmlPreform(
				string name, C_Preform.TypeOfPreform type,
				string filename, bool isrightside,
				List<Parameter> parameters, List<XmlPreform> preforms)
			{
				Name = name;
				Type = type;
				FileName = filename;
				IsRightSide = isrightside;
				ListOfParameters = parameters;
				ListOfPreforms = preforms;
			}
			/// <summary>
			/// Copies the fields of a live preform, recursing into group members, so a nested group
			/// becomes a tree of XmlPreform objects.
			/// </summary>
			public XmlPreform(C_Preform Preform, string name = "")
			{
				Name = name;
				Type = Preform.Type;
				FileName = Preform.FileName;
				IsRightSide = Preform.IsRightSide;
				ListOfParameters = Preform.ListOfParameters;

				if (Preform.Type == C_Preform.TypeOfPreform.Group)
					foreach (C_Preform preform in Preform.ListOfPreforms)
						ListOfPreforms.Add(new XmlPreform(preform, preform.Name));
			}
			public string Name { get; set; }
			public C_Preform.TypeOfPreform Type { get; set; }
			public string FileName { get; set; }
			public bool IsRightSide { get; set; }
			public List<Parameter> ListOfParameters { get; set; } = [];
			public List<XmlPreform> ListOfPreforms { get; set; } = [];
		}

		/// <summary>
		/// Returns the stored list itself, so the data grid and callers see changes made by Add,
		/// Remove and Open.
		/// </summary>
		public static List<XmlPreform> Templates => _templates;

		static readonly string Path = System.IO.Path.Combine(C_Program.PathSystem, "Templates.xml");
		static List<XmlPreform> _templates = [];

		/// <summary>
		/// Open reads the file on a task, so this call can return before the list is filled.
		/// </summary>
		public static void Initialize()
		{
			if (File.Exists(Path))
				Open();
		}
		/// <summary>
		/// Names are compared exactly and case-sensitively; true means the template was added and a
		/// save was started, not that the file was already written.
		/// </summary>
		public static bool Add(C_Preform preform, string name)
		{
			if (!Templates.Exists(x => x.Name == name))
			{
				Templates.Add(new XmlPreform(preform, name));
				Save();
				return true;
			}
			else
			{
				_ = C_States.Add(C_States.TypeState.NameAlreadyExist, "");
				return false;
			}
		}
		/// <summary>
		/// XmlPreform does not override Equals, so this removes by reference; the file is saved
		/// even when nothing was removed.
		/// </summary>
		public static void Remove(XmlPreform template)
		{
			Templates.Remove(template);
			Save();
		}

		/// <summary>
		/// Builds a fresh document from every template and overwrites the file on a worker task;
		/// the result is only reported through C_States, and callers are not awaited.
		/// </summary>
		public static async void Save()
		{
			Task<bool> task = new(() =>
			{
				try
				{
					C_Program.Refresh();
					XmlDocument doc = new();
					XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
					XmlElement root = doc.CreateElement("Templates");
					doc.AppendChild(root);
					doc.InsertBefore(xmldecl, root);

					foreach (XmlPreform temp in Templates)
					{
						#region Preform
						XmlElement preform = doc.CreateElement("Preform");
						preform.SetAttribute("Name", temp.Name);
						preform.SetAttribute("Type", temp.Type.ToString());
						preform.SetAttribute("FileName", temp.FileName);
						preform.SetAttribute("IsRightSide", temp.IsRightSide.ToString());

						// Each parameter name becomes an attribute name, so it must be a valid XML
						// name, or SetAttribute throws and the catch reports ErrorSaving.
						foreach (Parameter parameter in temp.ListOfParameters)
							preform.SetAttribute(parameter.Name, parameter.Value.ToString());

						// Members are written inside their group, at every depth.
						if (temp.Type == C_Preform.TypeOfPreform.Group)
						{
							// Breadth-first walk: each queued pair is an element already placed in
							// the tree and the group whose members go inside it, so no recursion
							// is needed for deep groups.
							Queue<(XmlElement Element, XmlPreform Group)> groups = new([(preform, temp)]);
							while (groups.TryDequeue(out var group))
							foreach (XmlPreform subpreform in group.Group.ListOfPreforms)
							{
								XmlElement subpre = doc.CreateElement("SubPreform");
								subpre.SetAttribute("Name", subpreform.Name);
								subpre.SetAttribute("Type", subpreform.Type.ToString());
								subpre.SetAttribute("FileName", subpreform.FileName);
								subpre.SetAttribute("IsRightSide", subpreform.IsRightSide.ToString());
								foreach (Parameter parameter in subpreform.ListOfParameters)
									subpre.SetAttribute(parameter.Name, parameter.Value.ToString());

								// The nested group's element is filled later, when its pair is
								// dequeued; it is already linked here, so those members still land
								// inside it.
								if (subpreform.Type == C_Preform.TypeOfPreform.Group)
									groups.Enqueue((subpre, subpreform));
								group.Element.AppendChild(subpre);
							}
						}

						root.AppendChild(preform);
						#endregion
					}

					doc.Save(Path);
					_ = C_States.Add(C_States.TypeState.SuccessfulSave, "");
					return true;
				}
				catch (Exception e)
				{
					_ = C_States.Add(C_States.TypeState.ErrorSaving, C_States.Exception(e.Message));
					return false;
				}
			});
			task.Start();
			_ = await task;
		}
		/// <summary>
		/// Rebuilds the list from the file with a forward-only reader, tracking which member list
		/// is currently being filled.
		/// </summary>
		static async void Open()
		{
			Task<bool> task = new(() =>
			{
				try
				{
					C_Program.Refresh();
					// Cleared first, so a second Open replaces rather than appends.
					_templates.Clear();
					using XmlTextReader reader = new(Path);
					reader.DtdProcessing = DtdProcessing.Prohibit;

					// Fields of the top-level Preform being read; they are held until the template
					// is complete.
					string name = "";
					C_Preform.TypeOfPreform type = C_Preform.TypeOfPreform.Null;
					string filename = "";
					bool isRightSide = false;
					List<Parameter> parameters = [];
					List<XmlPreform> preforms = [];
					// The member lists of the groups whose SubPreform element is still open.
					Stack<List<XmlPreform>> parents = [];

					while (reader.Read())
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								switch (reader.Name)
								{
									case "Preform":
										parameters = [];
										// Must be read while the reader is on the element itself,
										// because after MoveToNextAttribute the reader sits on an
										// attribute node.
										bool isEmpty = reader.IsEmptyElement;
										while (reader.MoveToNextAttribute())
										{
											switch (reader.Name)
											{
												case "Name": name = reader.Value; break;
												case "Type": type = C_Preform.GetType(reader.Value); break;
												case "FileName": filename = reader.Value; break;
												case "IsRightSide": isRightSide = Convert.ToBoolean(reader.Value); break;
												// Any attribute other than the four fixed ones is
												// read back as a numeric parameter with unit "-".
												default: parameters.Add(new Parameter(reader.Name, Convert.ToDouble(reader.Value), "-")); break;
											}
										}

										// New member list for this template; SubPreform elements
										// add to it until the closing Preform tag.
										preforms = [];
										// Non-group templates are complete once their attributes
										// are read, as is a group with no sub-preforms, saved as a
										// self-closing element. Other groups wait for their closing
										// tag, because their SubPreform children come in between.
										if (type != C_Preform.TypeOfPreform.Group || isEmpty)
											_templates.Add(new XmlPreform(name, type, filename, isRightSide, parameters, preforms));
										break;

									case "SubPreform":
										// Получение подчиненных деталей
										bool subisEmpty = reader.IsEmptyElement;
										string subname = "";
										C_Preform.TypeOfPreform subtype = C_Preform.TypeOfPreform.Null;
										string subfilename = "";
										bool subisRightSide = false;
										List<Parameter> subparameters = [];

										while (reader.MoveToNextAttribute())
										{
											switch (reader.Name)
											{
												case "Name": subname = reader.Value; break;
												case "Type": subtype = C_Preform.GetType(reader.Value); break;
												case "FileName": subfilename = reader.Value; break;
												case "IsRightSide": subisRightSide = Convert.ToBoolean(reader.Value); break;
												default: subparameters.Add(new Parameter(reader.Name, Convert.ToDouble(reader.Value), "-")); break;
											}
										}

										// Starts with an empty member list that is filled below if
										// this sub-preform has children.
										XmlPreform subpreform = new(subname, subtype, subfilename, subisRightSide, subparameters, []);
										preforms.Add(subpreform);
										// The members of a sub-preform group follow inside it.
										if (!subisEmpty)
										{
											// Saves the current list and makes this sub-preform's
											// list current, so its children go inside it rather
											// than beside it.
											parents.Push(preforms);
											preforms = subpreform.ListOfPreforms;
										}
										break;
								}
								break;

							case XmlNodeType.EndElement:
								if (reader.Name == "SubPreform")
									preforms = parents.Pop();
								if (reader.Name == "Preform")
								{
									// Example: Preform G holding SubPreform A and SubPreform H
									// with child B gives preforms [A, H], with B inside H's list,
									// when this tag is reached.
									if (type == C_Preform.TypeOfPreform.Group)
										_templates.Add(new XmlPreform(name, type, filename, false, parameters, preforms));
								}
								break;
						}
					}
					reader.Close();
					return true;
				}
				catch (Exception e)
				{
					_ = C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(e.Message));
					return false;
				}
			});
			task.Start();
			_ = await task;
		}

		/// <summary>
		/// Builds a preform from a template: imported ones from their file, groups from their
		/// members moved to X, Y, Z, and every other type from its parameters.
		/// </summary>
		public static C_Preform GetPreform(C_View View, ModelPrs_SceneNode aRoot, XmlPreform xmlpreform)
		{
			switch (xmlpreform.Type)
			{
				case C_Preform.TypeOfPreform.Imported:
					// The file name is resolved against the program's preforms folder; null is
					// returned when OpenPreform yields none.
					C_Preform pImported = View.OpenPreform(System.IO.Path.Combine(C_Program.PathPreforms, xmlpreform.FileName));
					if (pImported != null)
					{
						pImported.IsRightSide = xmlpreform.IsRightSide;
						pImported.Draw(xmlpreform.ListOfParameters);
					}
					return pImported;

				case C_Preform.TypeOfPreform.Group:
					double x = xmlpreform.ListOfParameters.FirstOrDefault(x => x.Name == "X").Value;
					double y = xmlpreform.ListOfParameters.FirstOrDefault(x => x.Name == "Y").Value;
					double z = xmlpreform.ListOfParameters.FirstOrDefault(x => x.Name == "Z").Value;

					List<C_Preform> plist = [];
					if (xmlpreform.Type == C_Preform.TypeOfPreform.Group)
					{
						foreach (XmlPreform xmlsubpre in xmlpreform.ListOfPreforms)
							plist.Add(GetPreform(View, new ModelPrs_SceneNode(), xmlsubpre));
					}

					// The group itself is attached to aRoot and then moved by the stored X, Y, Z.
					C_Preform pGroup = new(aRoot, plist);
					pGroup.Move(x, y, z);
					return pGroup;

				default:
					// Parametric preform rebuilt from the stored type and parameters; Refresh runs
					// after the side is set.
					C_Preform pParam = new(aRoot, xmlpreform.Type, xmlpreform.ListOfParameters);
					pParam.IsRightSide = xmlpreform.IsRightSide;
					pParam.Refresh();
					return pParam;
			}
		}
	}

	public partial class UC_Templates : UserControl
	{
		/// <summary>
		/// Main view, set by Initialize; the preview's root node and scene are this control's own.
		/// </summary>
		private C_View myView;
		readonly ModelPrs_SceneNode myRoot = new();
		readonly ModelPrs_Scene myScene = new();

		public UC_Templates()
		{
			InitializeComponent();
			// The column header follows the current language whenever it changes.
			Languages.OnChangeLanguage += OnChangeLanguage;
		}
		/// <summary>
		/// Must run before Open or any button handler, since they all use myView.
		/// </summary>
		public void Initialize(C_View View)
		{
			myView = View;
			Visibility = Visibility.Hidden;
			InitScene();
			InitViewport();
			SizeChanged += UC_Templates_SizeChanged;
			myScene.Update();
			myScene.Wait();
		}
		/// <summary>
		/// ItemsSource is cleared before it is set again, so the grid rereads the list, which sends
		/// no change notices.
		/// </summary>
		public void Open()
		{
			DataGrid.ItemsSource = null;
			DataGrid.ItemsSource = C_Templates.Templates;
			Visibility = Visibility.Visible;
		}

		#region Определение событий
		/// <summary>
		/// Builds the selected template into the main view's root; imported results are not passed
		/// to Insert, the view is only updated.
		/// </summary>
		private void B_Load_Click(object sender, RoutedEventArgs e)
		{
			if (DataGrid.SelectedItem != null)
			{
				C_Preform preform = C_Templates.GetPreform(myView, myView.myRoot, (C_Templates.XmlPreform)DataGrid.SelectedItem);
				if (preform != null)
				{
					if (preform.Type != C_Preform.TypeOfPreform.Imported)
						myView.Insert(preform);
					else
						myView.Update(true);
				}
			}
			else
				_ = C_States.Add(C_States.TypeState.NothingSelected, "");
		}
		/// <summary>
		/// The grid is refreshed and the file saved only when the edit dialog reports a change.
		/// </summary>
		private void B_Edit_Click(object sender, RoutedEventArgs e)
		{
			if (DataGrid.SelectedItem != null)
			{
				W_Text text = new((C_Templates.XmlPreform)DataGrid.SelectedItem);
				_ = text.ShowDialog();

				if (text.Changed)
				{
					DataGrid.ItemsSource = null;
					DataGrid.ItemsSource = C_Templates.Templates;
					C_Templates.Save();
				}
			}
			else
				_ = C_States.Add(C_States.TypeState.NothingSelected, "");
		}
		/// <summary>
		/// Deletes only after the confirmation returned by C_States is Yes.
		/// </summary>
		private void B_Delete_Click(object sender, RoutedEventArgs e)
		{
			if (DataGrid.SelectedItem != null)
			{
				if (C_States.Add(C_States.TypeState.Delete, "") == MessageBoxResult.Yes)
				{
					C_Templates.Remove((C_Templates.XmlPreform)DataGrid.SelectedItem);
					DataGrid.ItemsSource = null;
					DataGrid.ItemsSource = C_Templates.Templates;
				}
			}
			else
				_ = C_States.Add(C_States.TypeState.NothingSelected, "");
		}
		private void B_Close_Click(object sender, RoutedEventArgs e)
		{
			DataGrid.ItemsSource = null;
			Visibility = Visibility.Hidden;
		}
		/// <summary>
		/// Preview: clears the preview root, rebuilds the selected template under it and redraws
		/// the scene.
		/// </summary>
		private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (DataGrid.SelectedItem != null)
			{
				myRoot.RemoveChildrenNodes();
				C_Preform preform = C_Templates.GetPreform(myView, myRoot, (C_Templates.XmlPreform)DataGrid.SelectedItem);
				if (preform != null)
				{
					// For imported and group templates the built preform is passed to the main
					// view's Remove.
					if (preform.Type == C_Preform.TypeOfPreform.Imported || preform.Type == C_Preform.TypeOfPreform.Group)
						myView.Remove(preform);

					// The milling profile, when set, is shown with the preview.
					if (myView.myMillingData.Profile != null)
						myRoot.AddChildNode(myView.myMillingData.Profile.GetNode());

					myScene.Update();
					myScene.Wait();
				}
			}
		}

		#endregion

		private void InitScene()
		{
			// Everything under the preview root is drawn shaded with boundaries.
			myRoot.SetDisplayMode(ModelPrs_DisplayMode.ShadedWithBoundaries);
			myRoot.SetVisibilityMode(ModelPrs_VisibilityMode.Visible);
			myScene.AddRoot(myRoot);
		}
		/// <summary>
		/// Sets up the preview viewport: view cube on, trihedron and grid off, parallel camera from
		/// the left.
		/// </summary>
		private void InitViewport()
		{
			Viewport.ViewCubeEnabled = true;
			Viewport.TrihedronEnabled = false;
			Viewport.GridPlaneEnabled = false;

			Viewport.BackgroundStyle = new(new ModelData_Color(0x8c8c8c));
			ModelData_Color GrayTextAndTrihedron = new(0x303030);
			ModelPrs_ViewCubeStyle viewCubeStyle = new();
			viewCubeStyle.SetTextColor(GrayTextAndTrihedron);
			viewCubeStyle.SetTrihedronTextColor(GrayTextAndTrihedron);
			viewCubeStyle.SetNormalColor(new(0xf0f0f0));
			viewCubeStyle.SetHoveredColor(new(0xdcdcdc));
			viewCubeStyle.SetPressedColor(new(0xc8c8c8));
			Viewport.ViewCubeStyle = viewCubeStyle;

			Viewport.AttachToScene(myScene);
			Viewport.HighlightEnabled = true;

			Viewport.CameraPositionType = ModelPrs_CameraPositionType.Left;
			Viewport.CameraProjectionType = ModelPrs_CameraProjectionType.Parallel;
		}
		/// <summary>
		/// Keeps the view cube square at the right edge, with a margin of 2, sized a fifth of the
		/// shorter side but at least 150; example: 1000 by 600 gives max(120, 150) = 150, spanning
		/// (848, 2) to (998, 152).
		/// </summary>
		private void UC_Templates_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			const int aMargin = 2;
			double width = e.NewSize.Width; double height = e.NewSize.Height;
			double aSize = Math.Max(Math.Min(width, height) / 5.0, 150);
			ModelData_Point2dd aPos = new(width - aMargin - aSize, aMargin);
			ModelData_Point2dd aPos2 = new(aPos.X() + aSize, aMargin + aSize);
			Viewport.ViewCubeGeometry = new ModelData_Box2d(aPos, aPos2);
		}
		private void OnChangeLanguage()
		{
			ColName.Header = Languages.GetTranslation("Name");
		}
	}
}
