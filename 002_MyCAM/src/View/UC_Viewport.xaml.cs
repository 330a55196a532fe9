/*
 * Hosts a 3D viewport in a WPF control. It restyles the background and view cube when the
 * application style changes, keeps the view cube sized to the control, and switches the mouse
 * between selection and undefined modes. It also builds right-click menus for either a selected
 * preform or the profile. Initialize must run before anything else, because every handler goes
 * through myView. Moving a preform takes two calls in order: InitManipulation attaches the
 * translate manipulator to the preform's root, and FinishManipulation turns the resulting shift of
 * its bounding-box center into X/Y/Z parameter changes and stores a before-copy in the milling
 * data's Clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using cadex;
using MyCAM.Draw.Preforms;
using ElvoVan.Translations;

namespace MyCAM.View
{
	/// <summary>
	/// Interaction logic for UC_Viewport.xaml
	/// </summary>
	public partial class UC_Viewport : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Set only by Initialize; the mouse handlers, menu actions and FinishManipulation
		/// dereference it without a null check.
		/// </summary>
		private C_View myView;
		/// <summary>
		/// Preform attached to the manipulator between InitManipulation and FinishManipulation;
		/// null when no manipulation is in progress.
		/// </summary>
		private C_Preform? MPreform;

		public UC_Viewport()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each call adds the SizeChanged and ChangeStyle handlers again, so calling it twice runs
		/// them twice. The manipulator is put in Translate mode here, so dragging only moves the
		/// attached node.
		/// </summary>
		public void Initialize(C_View View)
		{
			myView = View;
			this.SizeChanged += UC_Viewport_SizeChanged;
			Classes.C_Style.ChangeStyle += OnChangeStyle;
			Viewport.Manipulator.SetMode(ModelPrs_ManipulatorMode.Translate);
		}

		/// <summary>
		/// Only Dark and Light are handled; any other value leaves the current background and view
		/// cube style unchanged.
		/// </summary>
		private void OnChangeStyle(Classes.C_Style.Styles theStyle)
		{
			switch(theStyle)
			{
				case Classes.C_Style.Styles.Dark:
					this.Viewport.BackgroundStyle = new ModelPrs_BackgroundStyle(new ModelData_Color(0x8C8C8C));
					ModelData_Color DarkTextColor = new ModelData_Color(0xE6E6E6);
					ModelPrs_ViewCubeStyle DarkViewCubeStyle = new ModelPrs_ViewCubeStyle();
					DarkViewCubeStyle.SetTextColor(DarkTextColor);
					DarkViewCubeStyle.SetTrihedronTextColor(DarkTextColor);
					DarkViewCubeStyle.SetNormalColor(new ModelData_Color(0x6E6E6E));
					DarkViewCubeStyle.SetHoveredColor(new ModelData_Color(0x545454));
					DarkViewCubeStyle.SetPressedColor(new ModelData_Color(0x474747));
					this.Viewport.ViewCubeStyle = DarkViewCubeStyle;
					break;
				case Classes.C_Style.Styles.Light:
					this.Viewport.BackgroundStyle = new ModelPrs_BackgroundStyle(new ModelData_Color(0xF5F5F5));
					ModelData_Color LightTextColor = new ModelData_Color(0x303030);
					ModelPrs_ViewCubeStyle LightViewCubeStyle = new ModelPrs_ViewCubeStyle();
					LightViewCubeStyle.SetTextColor(LightTextColor);
					LightViewCubeStyle.SetTrihedronTextColor(LightTextColor);
					LightViewCubeStyle.SetNormalColor(new ModelData_Color(0xF0F0F0));
					LightViewCubeStyle.SetHoveredColor(new ModelData_Color(0xDCDCDC));
					LightViewCubeStyle.SetPressedColor(new ModelData_Color(0xC8C8C8));
					this.Viewport.ViewCubeStyle = LightViewCubeStyle;
					break;
			}
		}

		public void FitToScreen()
		{
			Viewport.FitAll();
		}

		public bool IsEnabledSelectView
		{
			// Selection counts as enabled only in Selection mode; DisableSelectView sets Undefined
			// rather than restoring an earlier mode.
			get { return(Viewport.MouseMode == ModelPrs_MouseMode.Selection); }
		}

		public void EnableSelectView()
		{
			Viewport.MouseMode = ModelPrs_MouseMode.Selection;
		}

		public void DisableSelectView()
		{
			Viewport.MouseMode = ModelPrs_MouseMode.Undefined;
		}

		#region Manipulate

		/// <summary>
		/// Replaces any preform already stored without finishing it, so those earlier moves are
		/// never written back to its parameters.
		/// </summary>
		public void InitManipulation(C_Preform P)
		{
			MPreform = P;
			Viewport.Manipulator.AttachTo(MPreform.myRoot);
		}

		public void FinishManipulation()
		{
			// Detach runs even when no preform is stored; the rest of the method is skipped in
			// that case.
			Viewport.Manipulator.Detach();
			if(MPreform != null)
			{
				// The copy is taken before the X/Y/Z parameters change, so it keeps the pre-move
				// values.
				C_Preform PBefore = MPreform.Clone(new ModelPrs_SceneNode(), -9999, -9999, -9999, -9999);

				// The model box, transformed by the root's current transformation, gives the
				// dragged position; myBox holds the position before the drag. For example, a
				// center moving from X=10 to X=25 gives Dx=15.
				ModelData_Box newBox = new ModelData_Box();
				ModelAlgo_BoundingBox.Compute(MPreform.myModel, newBox);
				newBox.Transform(MPreform.myRoot.Transformation());
				double Dx = newBox.Center().X() - MPreform.myBox.Center().X();
				double Dy = newBox.Center().Y() - MPreform.myBox.Center().Y();
				double Dz = newBox.Center().Z() - MPreform.myBox.Center().Z();

				// For a right-side preform X moves against Dx: with Dx=15, X drops by 15, and
				// otherwise it rises by 15. First throws if no parameter is named "X".
				if(MPreform.IsRightSide)
				{ 
					MPreform.ListOfParameters.First(x => x.Name == "X").Value -= Dx;
				}
				else
				{
					MPreform.ListOfParameters.First(x => x.Name == "X").Value += Dx;
				}
				MPreform.ListOfParameters.First(x => x.Name == "Y").Value += Dy;
				MPreform.ListOfParameters.First(x => x.Name == "Z").Value += Dz;
				// The Clipboard receives both the updated preform and the copy made before the
				// change.
				this.myView.myMillingData.Clipboard.Add(MPreform, PBefore);

				//Only to Group
				if(MPreform.Type != C_Preform.TypeOfPreform.Group)
				{
					// Non-group preforms rebuild from their parameters, while groups are moved to
					// the new X/Y/Z values.
					MPreform.Refresh();
				}
				else
				{
					MPreform.Move(MPreform.GetParameter("X"), MPreform.GetParameter("Y"), MPreform.GetParameter("Z"));
				}
				myView.Update(true);
				// Clearing ends the manipulation, so a repeated call only detaches.
				MPreform = null;
			}
		}
		#endregion

		private void UC_Viewport_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			int Margin = 5;
			double width = e.NewSize.Width;
			double height = e.NewSize.Height;

			//Change ViewCube size
			double cubeSize = Math.Max(Math.Min(width, height) / 5, 170);
			// The cube side is a fifth of the smaller dimension, with a minimum of 170. A 1000x600
			// control gives 120, raised to 170, and a 2000x1200 control gives 240. The cube sits 5
			// units in from the right edge and 5 units from y=0.
			ModelData_Point2dd lCubeP1 = new ModelData_Point2dd(width - Margin - cubeSize, Margin);
			ModelData_Point2dd lCubeP2 = new ModelData_Point2dd(lCubeP1.X() + cubeSize, Margin + cubeSize);
			Viewport.ViewCubeGeometry = new ModelData_Box2d(lCubeP1, lCubeP2);
		}

		private void Viewport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only a double or later click opens the selection; single clicks do nothing here.
			if(e.ClickCount > 1)
			{
				myView.OpenSelection();
			}
		}

		private void Viewport_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A selection takes priority, and the profile menu appears only when nothing is
			// selected and a profile exists.
			if (myView.SomethingSelected())
			{
				CreateMenuPreform();
			}
			else
			{
				if(myView.myMillingData.Profile != null)
				{
					CreateMenuProfile();
				}
				else
				{
					// Nothing to act on: the items of an earlier menu are dropped.
					Menu.Items.Clear();
				}
			}
		}

		#region Menu
		private void CreateMenuPreform()
		{
			Menu.Items.Clear();
			MenuItem Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Select view");
			Item.Click += SelectView_Click;
			Menu.Items.Add(Item);

			Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Fit to screen");
			Item.Click += FitToScreen_Click;
			Menu.Items.Add(Item);

			Menu.Items.Add(new Separator());

			Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Manipulate");
			Item.Click += Manipulate_Click;
			Menu.Items.Add(Item);

			Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Edit");
			Item.Click += Edit_Click;
			Menu.Items.Add(Item);

			Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Delete");
			Item.Click += Delete_Click;
			Menu.Items.Add(Item);
		}

		private void CreateMenuProfile()
		{
			Menu.Items.Clear();
			MenuItem Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Select view");
			Item.Click += SelectView_Click;
			Menu.Items.Add(Item);

			Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Fit to screen");
			Item.Click += FitToScreen_Click;
			Menu.Items.Add(Item);

			Menu.Items.Add(new Separator());

			// With a second profile, the left and right profiles get separate edit items, and both
			// open through their own view calls.
			if(myView.myMillingData.Profile2 != null)
			{
				Item = new MenuItem();
				Item.Header = Languages.GetTranslation("Edit left profile");
				Item.Click += EditProfile_Click;
				Menu.Items.Add(Item);

				Item = new MenuItem();
				Item.Header = Languages.GetTranslation("Edit right profile");
				Item.Click += EditProfile2_Click;
				Menu.Items.Add(Item);
			}
			else
			{
				Item = new MenuItem();
				Item.Header = Languages.GetTranslation("Edit profile");
				Item.Click += EditProfile_Click;
				Menu.Items.Add(Item);
			}

			Item = new MenuItem();
			Item.Header = Languages.GetTranslation("Ghost");
			Item.Click += Ghost_Click;
			Menu.Items.Add(Item);

		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			myView.Edit();
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			myView.Delete();
		}

		private void Ghost_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the profile's ghost flag. The item is only offered when Profile was non-null
			// as the menu was built.
			myView.Ghost(!myView.myMillingData.Profile.Ghost);
		}

		private void EditProfile_Click(object sender, RoutedEventArgs e)
		{
			myView.OpenProfile();
		}

		private void EditProfile2_Click(object sender, RoutedEventArgs e)
		{
			myView.OpenProfile2();
		}

		private void SelectView_Click(object sender, RoutedEventArgs e)
		{
			EnableSelectView();
		}

		private void FitToScreen_Click(object sender, RoutedEventArgs e)
		{
			FitToScreen();
		}

		private void Manipulate_Click(object sender, RoutedEventArgs e)
		{
			// Only the first selected preform is manipulated; a null first entry does nothing, and
			// an empty selection adds a NothingSelected state.
			List<C_Preform> lSelection = myView.GetSelection(true);

			if(lSelection.Count > 0)
			{
				if(lSelection[0] != null)
				{
					InitManipulation(lSelection[0]);
				}
			}
			else
			{
				Classes.C_States.Add(Classes.C_States.TypeState.NothingSelected, "");
			}
		}

		#endregion
	}
}
