/*
 * Shows one C_Bar as a horizontal row of UC_Cut controls followed by a control for the remnant,
 * with a profile preview and a popup for editing the bar. Changes in the popup are written to the
 * bar only when its Save button is pressed. The chosen profile is held in SelectedProfile until
 * then, and closing the popup resets SelectedProfile to the bar's saved profile. Refresh rebuilds
 * the row from the bar's cut list, recomputes the remnant, and colours the control for over length
 * or for selection.
 */
using MyCAM.CuttingAndMilling.NoGraphics;
using MyCAM.Draw;
using MyCAM.Draw.Preforms;
using ElvoVan.Translations;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyCAM.CuttingAndMilling
{
    public partial class UC_Bar : UserControl
    {
        public UC_Bar(C_Bar Bar)
        {
            InitializeComponent();

            myBar = Bar;
            // One remnant control is created per bar and kept for its lifetime. Refresh adds it to
            // the grid and never removes it.
            Remnant = new(myBar.Remnant);
            UC_Visualization = new();
            Host.Child = UC_Visualization;

            Popup.ToolTip = Languages.GetTranslation("Code") + ": " + myBar.Profile;

            SelectedProfile = myBar.Profile;
            // The order of these items must match C_Bar.GetAngleIndex, which maps 0, 90, 180 and
            // 270 to indexes 0 to 3.
            CB_Angle.Items.Add(0);
            CB_Angle.Items.Add(90);
            CB_Angle.Items.Add(180);
            CB_Angle.Items.Add(270);
            CB_Angle.SelectedIndex = 0;
        }

        // Variables
        public C_Bar myBar { get; set; }
        private UC_Cut Remnant { get; set; }
        MyCAD.UC_Visualization UC_Visualization { get; set; }

        private string SelectedProfile { get; set; }

        // Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Profile names are stored relative to the profile folder, so the full path is built
            // from PathProfiles. A missing file clears the preview instead of failing.
            UpdateVisualization(Path.Combine(Classes.C_Program.PathProfiles, SelectedProfile));
        }
        private void B_Add_Click(object sender, RoutedEventArgs e)
        {
            myBar.Add();
        }
        private void B_Remove_Click(object sender, RoutedEventArgs e)
        {
            myBar.Remove();
        }
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                myBar.Length = Convert.ToDouble(T_ProfileLength.Text);
                myBar.Profile = SelectedProfile;
                myBar.Angle = Convert.ToDouble(CB_Angle.SelectedItem);
                myBar.IsMirror = (bool)B_Mirror.IsChecked!;
                // Raises the project change event so the views redraw with the new length and
                // profile.
                C_ListOfCuts.Refresh();
            }
            catch (Exception ex)
            {
                Classes.C_States.Add(Classes.C_States.TypeState.SomethingWentWrong, Classes.C_States.Exception(ex.Message));
            }
        }
        private void B_Profile_Click(object sender, RoutedEventArgs e)
        {
            W_Tree window = new();
            window.ShowDialog();
            if (window.FileName != string.Empty)
            {
                // Cuts the profile folder and one separator character off the front of the chosen
                // path. Example: a 10 character PathProfiles and a 20 character file name give
                // Substring(11, 9), the last 9 characters.
                SelectedProfile = window.FileName!.Substring(Classes.C_Program.PathProfiles.Length + 1,
                     window.FileName.Length - (Classes.C_Program.PathProfiles.Length + 1));
                UpdateVisualization(Path.Combine(Classes.C_Program.PathProfiles, SelectedProfile));
                L_Profile.Content = Languages.GetTranslation("Profile") + ": [" + SelectedProfile + "]";
            }
            // Reopens the popup, because the modal dialog closes it; its fields are filled from the
            // preview drawn above.
            Popup.IsPopupOpen = true;
        }
        private void UpdateVisualization(string filename)
        {
            if(File.Exists(filename))
                UC_Visualization.UpdateWnd(filename);
            else
            {
                UC_Visualization.Clear();
            }
        }
        private void PopupBox_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            L_Title.Text = Languages.GetTranslation("Profile");
            L_ProfileLength.Content = Languages.GetTranslation("Length");
            L_ProfileHeight.Content = Languages.GetTranslation("Height");
            L_ProfileWidth.Content = Languages.GetTranslation("Width");
            L_ProfileAngle.Content = Languages.GetTranslation("Angle");
            L_ProfileMirror.Content = Languages.GetTranslation("Mirror");
            L_Profile.Content = Languages.GetTranslation("Profile") + ": [" + SelectedProfile + "]";
            B_Save.Content = Languages.GetTranslation("Save");
            B_Cancel.Content = Languages.GetTranslation("Cancel");

            T_ProfileLength.Text = myBar.Length.ToString();
            // Height and width shown here come from the drawn preview, not from the bar's Height
            // and Width properties.
            T_ProfileHeight.Text = Classes.C_Program.FormatNumber(UC_Visualization.dHeight, 1, 2);
            T_ProfileWidth.Text = Classes.C_Program.FormatNumber(UC_Visualization.dWidth, 1, 2);
            // Puts the combo box on the bar's saved angle; an angle that is not in the list shows
            // as 0.
            CB_Angle.SelectedIndex = myBar.GetAngleIndex();
            B_Mirror.IsChecked = myBar.IsMirror;
        }
        private void PopupBox_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Drops a profile that was picked but not saved, so the preview again shows the
                // bar's saved profile.
                SelectedProfile = myBar.Profile;
                UpdateVisualization(Path.Combine(Classes.C_Program.PathProfiles, SelectedProfile));
            }
            catch (Exception ex)
            {
                Classes.C_States.Add(Classes.C_States.TypeState.SomethingWentWrong, Classes.C_States.Exception(ex.Message));
            }

        }
        private void Popup_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Popup.ToolTip = Languages.GetTranslation("Code") + ": " + SelectedProfile;
        }
        /// <summary>
        /// margin is the vertical offset of this bar in its container, given by the caller.
        /// </summary>
        public void Refresh(double margin)
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new(0, margin, 0, 0);

            // Remove old
            for (int i = 0; i < myGrid.Children.Count; i++)
            {
                // Every child of myGrid is treated as a UC_Cut. Controls for cuts that are no
                // longer in the bar are removed, while the remnant control is kept.
                if (!myBar.ListOfCuts.Contains((myGrid.Children[i] as UC_Cut)!.myCut!) &&
                    !((myGrid.Children[i] as UC_Cut) == Remnant))
                {
                    myGrid.Children.RemoveAt(i);
                    // Steps back because RemoveAt shifts the next child into the same index.
                    i--;
                }
            }

            // Refresh Actual

            double actual_margin = 0;
            // Lays the cuts out from left to right. Each control is placed at the sum of the
            // widths before it, reusing an existing control when one already shows that cut.
            foreach (var cut in myBar.ListOfCuts)
            {
                bool found = false;

                for (int i = 0; i < myGrid.Children.Count; i++)
                {
                    if (myGrid.Children[i] is UC_Cut uc && uc.myCut == cut)
                    {
                        found = true;
                        uc.Refresh(actual_margin);
                        actual_margin += uc.Width;
                    }
                }

                if (!found)
                {
                    var cutControl = new UC_Cut(cut);
                    cutControl.Refresh(actual_margin);
                    actual_margin += cutControl.Width;
                    myGrid.Children.Add(cutControl);
                }
            }

            // The bar is recomputed before the remnant control is refreshed, so that control uses
            // the new remnant length and the IsOk value read below is current.
            myBar.Refresh();

            if(!myGrid.Children.Contains(Remnant))
            {
                myGrid.Children.Add(Remnant);
            }

            // The remnant starts where the last cut ends.
            Remnant.Refresh(actual_margin);

            if(myBar.IsOk)
            {
                if(C_ListOfCuts.IsSelected(myBar))
                {
                    Background = System.Windows.Media.Brushes.WhiteSmoke;
                    BringIntoView();
                }
                else
                {
                    Background = System.Windows.Media.Brushes.White;
                }
            }
            else
            {
                // Red marks a bar whose cuts are longer than its stock length, whatever the
                // selection.
                Background = System.Windows.Media.Brushes.Red;
            }
        }

        // KeyBoard
        private void T1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only digits, minus, period and Tab are let through; every other key is marked
            // handled.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false; //Numbers
            }
            else if (e.Key == Key.OemMinus)
            {
                e.Handled = false; //Minus -
            }
            else if (e.Key == Key.OemPeriod)
            {
                e.Handled = false; //Point .
            }
            else if(e.Key == Key.Tab)
            {
                e.Handled = false; //Tab
            }
            else
            {
                e.Handled = true; //The rest
            }
        }
    }
}
