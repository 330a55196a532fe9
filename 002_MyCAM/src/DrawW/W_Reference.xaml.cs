/*
 * A dialog that places a preform against a chosen edge along Y or Z. It takes the view, the
 * preform and the edge, and its Y and Z checkboxes exclude each other. Save builds a new reference
 * on that axis with the typed offset and moves the preform so that coordinate becomes the
 * reference position, keeping the other two coordinates. Closing the window turns the reference
 * display off and redraws the view.
 */
using MyCAM.Draw;
using MyCAM.Draw.Preforms;
using MyCAM.View;
using System;
using System.Windows;

namespace MyCAM.DrawW
{
    public partial class W_Reference : Window
    {
        public W_Reference(C_View View, C_Preform Preform, cadex.ModelData_Edge Edge)
        {
            InitializeComponent();

            Title = ElvoVan.Translations.Languages.GetTranslation("Reference");

            myView = View;
            myPreform = Preform;            
            myEdge = Edge;

            // Refresh button is hidden, so saving happens through Save, which also closes the
            // window.
            B_Refresh.Visibility = Visibility.Collapsed;
        }

        private C_View? myView { get; set; }
        private C_Preform? myPreform { get; set; }
        private cadex.ModelData_Edge? myEdge { get; set; }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The reference display is turned off and the view redrawn on every close, whether or
            // not anything was saved.
            myPreform!.ViewReferences = false;
            myView!.Update(true);
        }
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
            Close();
        }
        private void B_Refresh_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }
        private void Save()
        {
            // An empty box only adds a missing parameters state; nothing is moved.
            if (T_Text.Text != string.Empty)
            {
                try
                {
                    // Starts from the preform's current position, with 0 for a missing parameter,
                    // so only the checked axis changes.
                    double dX = myPreform!.GetParameter("X", 0);
                    double dY = myPreform.GetParameter("Y", 0);
                    double dZ = myPreform.GetParameter("Z", 0);
                    double dText = Convert.ToDouble(T_Text.Text);

                    if (CheckY.IsChecked!.Value)
                    {
                        // Creating a new reference replaces any earlier one on this axis. Its
                        // Position, after the offset is applied, becomes the new Y coordinate.
                        myPreform.YRef = new(myView!.myRoot!, myView.myMillingData!.Profile, myEdge!, C_Draw.Axis.Y);
                        myPreform.YRef.Offset = dText;
                        dY = myPreform.YRef.Position;
                    }
                    else if (CheckZ.IsChecked!.Value)
                    {
                        myPreform.ZRef = new(myView!.myRoot!, myView.myMillingData!.Profile, myEdge!, C_Draw.Axis.Z);
                        myPreform.ZRef.Offset = dText;
                        dZ = myPreform.ZRef.Position;
                    }

                    // With neither box checked, the preform is moved to its current coordinates,
                    // so it stays in place.
                    myPreform.Move(dX, dY, dZ);
                    myView!.Update(true);
                }
                catch (Exception ex)
                {
                    Classes.C_States.Add(Classes.C_States.TypeState.SomethingWentWrong, Classes.C_States.Exception(ex.Message));
                }
            }
            else
            {
                Classes.C_States.Add(Classes.C_States.TypeState.MissingParameters, "");
            }
        }
        private void CheckY_Checked(object sender, RoutedEventArgs e)
        {
            CheckZ.IsChecked = false;
            myPreform!.ViewReferences = false;

            if (myPreform.YRef != null)
            {
                // These notices are not numbers, so pressing Save before replacing them fails the
                // conversion and ends in the catch branch.
                T_Text.Text = "Ya hay una referencia en Y";
            }
            else
            {
                T_Text.Text = "---";
            }
            myView!.Update(false);
        }
        private void CheckZ_Checked(object sender, RoutedEventArgs e)
        {
            CheckY.IsChecked = false;
            myPreform!.ViewReferences = false;

            if (myPreform.ZRef != null)
            {
                T_Text.Text = "Ya hay una referencia en Z";
            }
            else
            {
                T_Text.Text = "---";
            }
            myView!.Update(false);
        }
        /// <summary>
        /// Same key filter as in UC_Bar: digits, period, minus and Tab pass, and all other keys are
        /// marked handled.
        /// </summary>
        private void T1_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key >= System.Windows.Input.Key.D0 && e.Key <= System.Windows.Input.Key.D9) ||
            (e.Key >= System.Windows.Input.Key.NumPad0 && e.Key <= System.Windows.Input.Key.NumPad9))
            {
                e.Handled = false; //Numbers
            }
            else if (e.Key == System.Windows.Input.Key.OemPeriod)
            {
                e.Handled = false; //Point .
            }
            else if (e.Key == System.Windows.Input.Key.OemMinus)
            {
                e.Handled = false; //Minus -
            }
            else if (e.Key == System.Windows.Input.Key.Tab)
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
