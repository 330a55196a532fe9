/*
 * A floating panel that moves one preform along the X, Y and Z axes of the milling profile shown
 * in a C_View. Align buttons snap one coordinate to an edge or the middle of the profile, and move
 * buttons shift it by the step typed into T_X, T_Y or T_Z. Every handler keeps the other two
 * coordinates from the preform's current parameters, calls Move, then refreshes the view. Any
 * failure is caught and reported through C_States. Initialize must run before Open, and Open
 * before the buttons act; Close stores the edit in the clipboard and hides the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MyCAM.Classes;
using cadex;
using MyCAM.Draw;
using MyCAM.Draw.Preforms;
using Microsoft.Win32;
using ElvoVan.Translations;
using ElvoVan.Common.UI;

namespace MyCAM.View
{
    /// <summary>
    /// Interaction logic for UC_Joystick.xaml
    /// </summary>
    public partial class UC_Joystick : UserControl
    {
        public UC_Joystick()
        {
            InitializeComponent();
        }
        #region Events
        /// <summary>
        /// Subscribes to language and style changes so the panel can restyle itself when the
        /// application theme switches.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Languages.OnChangeLanguage += OnChangeLanguage;
            C_Style.ChangeStyle += OnChangeStyle;
        }

        /// <summary>
        /// Set once by Initialize; every handler reads the milling profile and the clipboard
        /// through it.
        /// </summary>
        C_View myView { get; set; }
        /// <summary>
        /// The preform being edited, set by Open and cleared by Close. While it is null, the
        /// handlers throw inside their try blocks and only report the error.
        /// </summary>
        C_Preform myPreform { get; set; }
        /// <summary>
        /// Snapshot taken in Open before any move, so Close can pass both the original and the
        /// edited state to the clipboard.
        /// </summary>
        C_Preform PBefore { get; set; }

        #region Event Horizontal

        /// <summary>
        /// Align handlers build the target from the profile and pass the other two axes unchanged;
        /// GetParameter falls back to 0 when a parameter is missing.
        /// </summary>
        private void X_AlignLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double X = myView.myMillingData.Profile.Location;
                myPreform.Move(X, myPreform.GetParameter("Y", 0),  myPreform.GetParameter("Z",0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void X_AlignCenter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Centre of the profile along X. For example, Location 100 and Length 600 give X =
                // 100 + 300 = 400.
                double X = myView.myMillingData.Profile.Location + myView.myMillingData.Profile.Length / 2;
                myPreform.Move(X, myPreform.GetParameter("Y", 0), myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void X_AlignRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The far end of the profile, so it lands on Location + Length.
                double X = myView.myMillingData.Profile.Location + myView.myMillingData.Profile.Length;
                myPreform.Move(X, myPreform.GetParameter("Y", 0), myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void X_MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Text is parsed before Move, so empty or malformed input throws here and leaves
                // the preform where it was. The parse uses the current culture, which
                // C_Program.Refresh sets with a point as decimal separator.
                double dX = Convert.ToDouble(T_X.Text);
                // The X step is negated for a preform on the right side, so the same button moves
                // it the other way. With X = 400, a step of 5 and IsRightSide, dX becomes -5 and
                // MoveLeft gives 405.
                if (myPreform.IsRightSide) dX = -dX;
                myPreform.Move(myPreform.GetParameter("X", 0) - dX, myPreform.GetParameter("Y", 0), myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void X_MoveRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double dX = Convert.ToDouble(T_X.Text);
                // With the same inversion, MoveRight on a right-side preform at X = 400 with a
                // step of 5 gives 395.
                if (myPreform.IsRightSide) dX = -dX;
                myPreform.Move(myPreform.GetParameter("X", 0) + dX, myPreform.GetParameter("Y", 0), myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }

        #endregion
        
        #region Event Vertical

        private void Y_AlignLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Y align targets come straight from the profile's YLeft, YCenter and YRight
                // values rather than being computed here.
                double Y = myView.myMillingData.Profile.YLeft ;
                myPreform.Move(myPreform.GetParameter("X", 0), Y, myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void Y_AlignCenter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double Y = myView.myMillingData.Profile.YCenter;
                myPreform.Move(myPreform.GetParameter("X",0), Y, myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void Y_AlignRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double Y = myView.myMillingData.Profile.YRight;
                myPreform.Move(myPreform.GetParameter("X", 0), Y, myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void Y_MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double dY = Convert.ToDouble(T_Y.Text);
                // This handler adds the step to Y and Y_MoveRight subtracts it. There is no side
                // inversion on this axis.
                myPreform.Move(myPreform.GetParameter("X", 0), myPreform.GetParameter("Y", 0) + dY, myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void Y_MoveRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double dY = Convert.ToDouble(T_Y.Text);
                myPreform.Move(myPreform.GetParameter("X", 0), myPreform.GetParameter("Y", 0) - dY, myPreform.GetParameter("Z", 0));
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        #endregion
        #region Event Depth

        private void Z_AlignLeft_Click(object sender, RoutedEventArgs e)
        {
            try {
                // The Z align handlers map left, centre and right to the profile's ZBottom,
                // ZCenter and ZTop.
                double Z = myView.myMillingData.Profile.ZBottom;
                myPreform.Move(myPreform.GetParameter("X", 0), myPreform.GetParameter("Y", 0), Z);
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void Z_AlignCenter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double Z = myView.myMillingData.Profile.ZCenter;
                myPreform.Move(myPreform.GetParameter("X", 0), myPreform.GetParameter("Y", 0), Z);
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
            private void Z_AlignRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double Z = myView.myMillingData.Profile.ZTop;
                myPreform.Move(myPreform.GetParameter("X", 0), myPreform.GetParameter("Y", 0), Z);
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void Z_MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double dZ = Convert.ToDouble(T_Z.Text);
                // Subtracts the Z step, so with Z = 20 and a step of 5 the preform goes to 15.
                // Z_MoveRight adds it instead.
                myPreform.Move(myPreform.GetParameter("X", 0), myPreform.GetParameter("Y", 0), myPreform.GetParameter("Z", 0) - dZ);
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void Z_MoveRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double dZ = Convert.ToDouble(T_Z.Text);
                myPreform.Move(myPreform.GetParameter("X", 0), myPreform.GetParameter("Y", 0), myPreform.GetParameter("Z", 0) + dZ);
                myView.Update(true);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        #endregion
        private void B_Filter_Click(object sender, RoutedEventArgs e)
        {
            // Passes the toggle state and the current preform to the milling data's Filter. Close
            // later resets it with false and null.
            myView.myMillingData.Filter(B_Filter.IsChecked.Value, myPreform);
        }
        private void B_Close_Click(object sender, RoutedEventArgs e)
        {
            // Routes through the public Close, so the clipboard entry is recorded the same way as
            // when the panel is closed from elsewhere.
            Close();
        }
        #endregion

        /// <summary>
        /// Binds the view and starts the panel hidden. Open and Close both need myView.
        /// </summary>
        public void Initialize(C_View View)
        {
            myView = View;
            Visibility = Visibility.Hidden;
        }
        public void Open(C_Preform Preform)
        {
            // The clone goes to a new scene node, so the snapshot in PBefore stays separate from
            // the preform the buttons move.
            PBefore = Preform.Clone(new ModelPrs_SceneNode(), -9999, -9999, -9999, -9999);
            // Each opening starts with the filter toggle off, even if it was on when the panel was
            // last closed.
            B_Filter.IsChecked = false;
            myPreform = Preform;
            Visibility = Visibility.Visible;
        }
        public void Close()
        {
            // Adds the edited preform together with its pre-edit snapshot, and does this even when
            // nothing was moved.
            myView.myMillingData.Clipboard.Add(myPreform, PBefore);
            // Turns the filter off so it does not stay active after the panel is hidden.
            myView.myMillingData.Filter(false, null);
            myPreform = null;
            Visibility = Visibility.Hidden;
        }

        private void T1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only digits from either keyboard row or the numpad, the period, the minus sign and
            // Tab reach the text box. Any other key is marked handled and discarded, and a text
            // that still fails to parse is caught by the move handlers.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                e.Handled = false;

            //Period key
            else if (e.Key == Key.OemPeriod)
                e.Handled = false;
            //'-'key
            else if (e.Key == Key.OemMinus)
                e.Handled = false;

            //Tab key
            else if (e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }
        #region Events Language & Style
        private void OnChangeLanguage()
        {
        }
        

        private void OnChangeStyle(C_Style.Styles theStyle)
        {
            // Only the dark and light styles change the background. Any other style leaves the
            // current brush in place.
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
        #endregion

    }

}
