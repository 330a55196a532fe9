/*
 * Panel for placing a spindle by hand and checking it for collisions against a view's milling
 * data. Initialize must be called first: every other member reads myView. Open takes the spindle
 * from the milling data, fills the X, Y, Z and angle boxes from it, shows it and redraws. Close
 * stops the selection check and hides it again. The selection buttons move the spindle through the
 * milling data and copy its new coordinates back into the boxes. The slider sets the timeout and
 * the step sizes for the animated collision check.
 */
using MyCAM.Classes;
using MyCAM.Draw.Spindle;
using MyCAM.Project;
using ElvoVan.Translations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MyCAM.View {
	/// <summary>
	/// Interaction logic for UC_Spindle.xaml
	/// </summary>
	public partial class UC_Spindle : UserControl {
		public UC_Spindle() {
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			C_Style.ChangeStyle += OnChangeStyle;
		}

		private C_View myView { get; set; }
		private C_Spindle mySpindle { get; set; }

		private void B_Refresh_Click(object sender, RoutedEventArgs e) {
			if(T_X.Text != string.Empty & T_Y.Text != string.Empty & T_Z.Text != string.Empty) {
				try {
					double x1 = Convert.ToDouble(T_X.Text);
					double y1 = Convert.ToDouble(T_Y.Text);
					double z1 = Convert.ToDouble(T_Z.Text);
					double a1 = Convert.ToDouble(T_Angle.Text);

					mySpindle.Position(x1, y1, z1, a1);
					myView.Update(true);
				} catch (Exception e1) {
					C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(e1.Message));
				}
			} else C_States.Add(C_States.TypeState.MissingParameters, "");
		}
		private void B_Close_Click(object sender, RoutedEventArgs e) {
			Close();
		}
		private void B_Check_Click(object sender, RoutedEventArgs e) {
			myView.myMillingData.CheckCollition();
		}
		/// <summary>
		/// The slider and Play stay disabled until the awaited check finishes, so the speed cannot
		/// change and a second run cannot start meanwhile.
		/// </summary>
		private async void B_Play_Click(object sender, RoutedEventArgs e) {
			Slider.IsEnabled = false;
			B_Play.IsEnabled = false;
			// Example: slider at 20 gives TimeOut 100, a step of 30 and an angle step of 90.
			int TimeOut = Convert.ToInt32(Slider.Value * 5);
			await myView.myMillingData.CheckCollitions(myView, TimeOut, GetStep(), GetStepAng());
			Slider.IsEnabled = true;
			B_Play.IsEnabled = true;
		}
		private void B_Start_Click(object sender, RoutedEventArgs e) {
			// Starting a check needs a selection in the view, otherwise a NothingSelected state is
			// added.
			if(myView.SomethingSelected()) {
				myView.myMillingData.StartCheckSelection();
				T_X.Text = mySpindle.X.ToString();
				T_Y.Text = mySpindle.Y.ToString();
				T_Z.Text = mySpindle.Z.ToString();
				T_Angle.Text = mySpindle.Angle.ToString();
			} else C_States.Add(C_States.TypeState.NothingSelected, "");
		}
		private void B_Next_Click(object sender, RoutedEventArgs e) {
			// The milling data moves the spindle, so the boxes are refreshed from it afterwards.
			myView.myMillingData.NextCheckSelection();
			T_X.Text = mySpindle.X.ToString();
			T_Y.Text = mySpindle.Y.ToString();
			T_Z.Text = mySpindle.Z.ToString();
			T_Angle.Text = mySpindle.Angle.ToString();
		}
		private void B_Previous_Click(object sender, RoutedEventArgs e) {
			myView.myMillingData.PreviousCheckSelection();
			T_X.Text = mySpindle.X.ToString();
			T_Y.Text = mySpindle.Y.ToString();
			T_Z.Text = mySpindle.Z.ToString();
			T_Angle.Text = mySpindle.Angle.ToString();
		}

		/// <summary>
		/// Stays collapsed until Open, which also supplies mySpindle.
		/// </summary>
		public void Initialize(C_View View) {
			myView = View;
			Visibility = Visibility.Collapsed;
		}
		public void Open() {
			mySpindle = myView.myMillingData.Spindle;
			T_X.Text = mySpindle.X.ToString();
			T_Y.Text = mySpindle.Y.ToString();
			T_Z.Text = mySpindle.Z.ToString();
			T_Angle.Text = mySpindle.Angle.ToString();
			L_Simulation.Content = Languages.GetTranslation("Simulation");
			L_Selection.Content = Languages.GetTranslation("Selection");
			mySpindle.Visibility = true;
			myView.Update(true);
			Visibility = Visibility.Visible;
		}
		public void Close() {
			myView.myMillingData.StopCheckSelection();
			mySpindle.Visibility = false;
			myView.Update(true);
			Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// The larger the slider value, the finer the step; for example, 60 falls in the under-75
		/// band and returns 10.
		/// </summary>
		private double GetStep() {
			if(Slider.Value < 10) {
				return 50;
			} else if(Slider.Value < 25) {
				return 30;
			} else if(Slider.Value < 50) {
				return 20;
			} else if(Slider.Value < 75) {
				return 10;
			} else if(Slider.Value <= 100) {
				return 5;
			} else return 5;
		}
		/// <summary>
		/// Coarser bands than GetStep; 60 returns 45.
		/// </summary>
		private double GetStepAng() {
			if(Slider.Value < 25) {
				return 90;
			} else if(Slider.Value < 50) {
				return 75;
			} else if(Slider.Value < 75) {
				return 45;
			} else if(Slider.Value <= 100) {
				return 30;
			} else return 30;
		}

		private void UC_Spindle_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if(e.NewValue != e.OldValue) {
				// Reacts only when this control's own Visibility is Collapsed, hiding the spindle
				// and redrawing.
				if(Visibility == Visibility.Collapsed) {
					mySpindle.Visibility = false;
					myView.Update(true);
				}
			}
		}

		/// <summary>
		/// Lets through top-row and numpad digits, period, minus and Tab; every other key is marked
		/// handled so it never reaches the text box.
		/// </summary>
		private void T1_KeyDown(object sender, KeyEventArgs e) {
			if(((e.Key >= Key.D0) && (e.Key <= Key.D9)) || ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9))) {
				e.Handled = false;
			} else if(e.Key == Key.OemPeriod) {
				e.Handled = false;
			} else if(e.Key == Key.OemMinus) {
				e.Handled = false;
			} else if(e.Key == Key.Tab) {
				e.Handled = false;
			} else {
				e.Handled = true;
			}
		}

		/// <summary>
		/// Only the grid background follows the style; other styles leave it unchanged.
		/// </summary>
		private void OnChangeStyle(C_Style.Styles theStyle) {
			switch(theStyle) {
				case C_Style.Styles.Dark:
					G.Background = Brushes.LightGray;
				break;

				case C_Style.Styles.Light:
					G.Background = Brushes.GhostWhite;
				break;
			}
		}
	}
}
