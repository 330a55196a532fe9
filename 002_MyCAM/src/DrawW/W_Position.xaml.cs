/*
 * Dialog that edits the X, Y and Z position of a preform. The boxes start from the preform's
 * parameters, and each profile button only rewrites one box from the profile in the view; nothing
 * moves until Save. Save parses all three values and, when any of them changed, records the
 * preform with a copy of its current state on the milling data clipboard. It then moves the
 * preform and updates the view.
 */
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using MyCAM.View;
using ElvoVan.Translations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using cadex;

namespace MyCAM.DrawW
{
    /// <summary>
    /// Lógica interna para W_Position.xaml
    /// </summary>
    public partial class W_Position : Window
    {
        // Private properties
        C_View myView;
        C_Preform myPreform;

        // Constructor
        public W_Position(C_View View, C_Preform Preform)
        {
            InitializeComponent();

            this.Title = Languages.GetTranslation("Position");
            // The axis letter is appended after translation, so the same translated text serves
            // all three buttons.
            B_ProfileX.ToolTip = Languages.GetTranslation("Locate the machining in the middle of the profile in the axis") + " X";
            B_ProfileY.ToolTip = Languages.GetTranslation("Locate the machining in the middle of the profile in the axis") + " Y";
            B_ProfileZ.ToolTip = Languages.GetTranslation("Locate the machining in the middle of the profile in the axis") + " Z";

            T_X.Text = C_Program.FormatNumber(Preform.GetParameter("X", 0), 1, 2);
            T_Y.Text = C_Program.FormatNumber(Preform.GetParameter("Y", 0), 1, 2);
            T_Z.Text = C_Program.FormatNumber(Preform.GetParameter("Z", 0), 1, 2);

            myView = View;
            myPreform = Preform;
        }

        // Private Functions
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            if (T_X.Text != string.Empty & T_Y.Text != string.Empty & T_Z.Text != string.Empty)
            {
                try
                {
                    // All three values are parsed before anything changes, so a bad value in any
                    // box leaves the preform untouched and the window open.
                    double X = Convert.ToDouble(T_X.Text);
                    double Y = Convert.ToDouble(T_Y.Text);
                    double Z = Convert.ToDouble(T_Z.Text);

                    // Exact double comparison with |, which evaluates all three tests; any
                    // difference triggers the clipboard record.
                    if (myPreform.GetParameter("X", 0) != X | myPreform.GetParameter("Y", 0) != Y | myPreform.GetParameter("Z", 0) != Z)
                    {
                        // Must run before Move so the copy keeps the old position. The copy is
                        // built on a new scene node that is not attached to any root here.
                        myView.myMillingData.Clipboard.Add(myPreform, myPreform.Clone(new ModelPrs_SceneNode(), -9999, -9999, -9999, -9999));
                    }

                    myPreform.Move(X, Y, Z);

                    myView.Update(true);

                    this.Close();
                }
                catch (Exception error)
                {
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(error.Message));
                }
            }
            else
            {
                C_States.Add(C_States.TypeState.MissingParameters, "");
            }
        }

        private void B_ProfileX_Click(object sender, RoutedEventArgs e)
        {
            if (myView.myMillingData.Profile != null)
            {
                // Half the profile length, for example 500 for a length of 1000. ToString uses the
                // current culture, as the later parse does.
                double X = myView.myMillingData.Profile.Length / 2;
                T_X.Text = X.ToString();
            }
            else
            {
                // Without a profile the box is left as it is and a NoProfile state is reported.
                C_States.Add(C_States.TypeState.NoProfile, "");
            }
        }

        private void B_ProfileY_Click(object sender, RoutedEventArgs e)
        {
            if (myView.myMillingData.Profile != null)
            {
                double Y = myView.myMillingData.Profile.YCenter;
                T_Y.Text = Y.ToString();
            }
            else
            {
                C_States.Add(C_States.TypeState.NoProfile, "");
            }
        }
        private void B_ProfileZ_Click(object sender, RoutedEventArgs e)
        {
            if (myView.myMillingData.Profile != null)
            {
                double Z = myView.myMillingData.Profile.ZCenter;
                T_Z.Text = Z.ToString();
            }
            else
            {
                C_States.Add(C_States.TypeState.NoProfile, "");
            }
        }

        private void T1_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else if (e.Key == Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.OemMinus)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            } //.. Disable all the other keys
        }
    }
}
