/*
 * Panel that shifts a chosen group of preforms by the X, Y and Z offsets typed into it. Initialize
 * must run first, because Open and B_Refresh_Click both read myView. Open resets the offsets to
 * zero and fills the combo box with All, Selection and one entry per angle. Refresh picks the
 * preforms, clones them, moves the originals and records both lists in the milling data's
 * clipboard.
 */
using MoonSharp.Interpreter;
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace MyCAM.View
{
    /// <summary>
    /// Interaction logic for UC_Move.xaml
    /// </summary>
    public partial class UC_Move : UserControl
    {        
        /// <summary>
        /// Style changes reach this control only after it has loaded and subscribed.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) => C_Style.ChangeStyle += OnChangeStyle;
        private C_View myView { get; set; }

        public UC_Move()
        {
            InitializeComponent();
        }

        private void B_Refresh_Click(object sender, RoutedEventArgs e)
        {
            // If any offset box is empty, a MissingParameters state is reported and nothing moves;
            // text that does not parse, such as a lone "-", throws and is reported by the catch
            // below.
            if (T_X.Text != String.Empty &
                T_Y.Text != String.Empty &
                T_Z.Text != String.Empty)
                try
                {
                    double X = Convert.ToDouble(T_X.Text);
                    double Y = Convert.ToDouble(T_Y.Text);
                    double Z = Convert.ToDouble(T_Z.Text);

                    // With no combo entry selected, P stays empty, so nothing moves but an empty
                    // pair of lists still goes to the clipboard.
                    List<C_Preform> P = new List<C_Preform>();

                    if (CB_Options.SelectedItem != null)
                    {
                        ElvoVan.Common.Core.DisplayName DN = CB_Options.SelectedItem as ElvoVan.Common.Core.DisplayName;
                        switch (DN.Value.ToString())
                        {
                            case "All": P = myView.myMillingData.ListOfPreforms; break;
                            case "Selection": P = myView.GetSelection(false); break;
                            default:
                                // Angle entries store angle.ToString() as their value, which is
                                // parsed back here and compared exactly, so "45" matches only
                                // preforms whose Angle parameter equals 45.
                                P = myView.myMillingData.ListOfPreforms.Where(x => x.GetParameter("Angle", 0d) == Convert.ToDouble(DN.Value)).ToList();
                            break;
                        }
                    }

                    List<C_Preform> OP = new List<C_Preform>();

                    foreach (C_Preform Pr in P)
                    {
                        // The clones are taken before the move loop, so OP keeps each preform's
                        // position from before the shift.
                        OP.Add(Pr.Clone(new cadex.ModelPrs_SceneNode(), -9999d, -9999d, -9999d, -9999d));
                    }

                        foreach (C_Preform Pr in P)
                    {
                        // Offsets are added to the current parameters, and a missing parameter
                        // counts as 0; X = 10 with an offset of 5 moves the preform to 15.
                        Pr.Move(Pr.GetParameter("X", 0d) + X, Pr.GetParameter("Y", 0d) + Y, Pr.GetParameter("Z", 0d) + Z);
                    }

                    // Pairs each moved list with its pre-move clones.
                    myView.myMillingData.Clipboard.Add(P, OP);

                    myView.Update(true);
                }
                catch (Exception Ex)
                {
                    // Any failure in parsing, cloning or moving becomes a SomethingWentWrong state
                    // instead of propagating.
                    C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(Ex.Message));
                }
            else
                C_States.Add(C_States.TypeState.MissingParameters, "");
        }        

        private void B_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Initialize(C_View View)
        {
            this.myView = View;

            // Stays hidden until Open is called.
            Visibility = System.Windows.Visibility.Hidden;
        }

        public void Open()
        {
            T_X.Text = "0";
            T_Y.Text = "0";
            T_Z.Text = "0";

            // Rebuilt on every Open so the angle entries follow the current milling data.
            CB_Options.Items.Clear();
            CB_Options.Items.Add(new ElvoVan.Common.Core.DisplayName(ElvoVan.Translations.Languages.GetTranslation("All"), "All"));
            CB_Options.Items.Add(new ElvoVan.Common.Core.DisplayName(ElvoVan.Translations.Languages.GetTranslation("Selection"), "Selection"));
            foreach (double angle in myView.myMillingData.GetAngles())
                CB_Options.Items.Add(new ElvoVan.Common.Core.DisplayName("[º] " + angle.ToString(), angle.ToString()));

            CB_Options.DisplayMemberPath = "Name";
            CB_Options.SelectedIndex = 0;

            Visibility = System.Windows.Visibility.Visible;
        }

        public void Close()
        {
            Visibility = System.Windows.Visibility.Hidden;
        }

        private void T1_KeyDown(object sender, KeyEventArgs e)
        {            
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else
                if (e.Key == Key.OemPeriod)
            {
                e.Handled = false;
            }
            else
                if (e.Key == Key.OemMinus)
            {
                e.Handled = false;
            }
            else
                if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void OnChangeStyle(C_Style.Styles theStyle)
        {
            // Only Dark and Light change the background, and any other style leaves it as it is.
            switch (theStyle)
            {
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
