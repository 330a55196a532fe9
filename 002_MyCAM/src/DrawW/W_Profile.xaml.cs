/*
 * Dialog that either creates a profile or edits an existing one, depending on the constructor. For
 * a new profile, Save inserts a C_Profile built from the boxes. For an existing one, Save first
 * stores the old values on the milling data clipboard when something changed, then rebuilds the
 * profile and updates the view. Imported profiles are edited only in length, angle and mirror,
 * while drawn ones are redrawn from all five values.
 */
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyCAM.DrawW
{
    /// <summary>
    /// Lógica interna para W_Profile.xaml
    /// </summary>
    public partial class W_Profile : Window
    {
        // Private properties
        C_View myView;
        C_Profile myProfile;

        // Constructor
        public W_Profile(C_View View)
        {
            InitializeComponent();
            // Init must follow InitializeComponent because it fills controls defined in the XAML.
            Init();

            T_Width.Text = "50";
            T_Height.Text = "50";
            T_Length.Text = "1000";
            T_Thickness.Text = "2";

            myView = View;
            // Mirror is offered only when editing an imported profile.
            B_Mirror.IsEnabled = false;
        }

        public W_Profile(C_View View, C_Profile Profile)
        {
            InitializeComponent();
            Init();

            T_Width.Text = C_Program.FormatNumber(Profile.Width, 1, 2);
            T_Height.Text = C_Program.FormatNumber(Profile.Height, 1, 2);
            T_Length.Text = C_Program.FormatNumber(Profile.Length, 1, 2);
            T_Thickness.Text = C_Program.FormatNumber(Profile.Thickness, 1, 2);
            // Set after Init so the profile's angle replaces Init's default index 0.
            CB_Angle.SelectedIndex = Profile.GetAngleIndex();
            B_Mirror.IsChecked = Profile.IsMirror;

            if (Profile.IsImported)
            {
                T_Width.IsEnabled = false;
                T_Height.IsEnabled = false;
                T_Thickness.IsEnabled = false;
            }
            else
            {
                B_Mirror.IsEnabled = false;
            }

            myView = View;
            myProfile = Profile;
        }   

        // Private Functions
        private void Init()
        {
            CB_Angle.Items.Add(0);
            CB_Angle.Items.Add(90);
            CB_Angle.Items.Add(180);
            CB_Angle.Items.Add(270);
            CB_Angle.SelectedIndex = 0;

            this.Title =  ElvoVan.Translations.Languages.GetTranslation("Profile");
            L_Width.Content = ElvoVan.Translations.Languages.GetTranslation("Width");
            L_Height.Content = ElvoVan.Translations.Languages.GetTranslation("Height");
            L_Thickness.Content = ElvoVan.Translations.Languages.GetTranslation("Thickness");
            L_Length.Content = ElvoVan.Translations.Languages.GetTranslation("Length");
            L_Angle.Content = ElvoVan.Translations.Languages.GetTranslation("Angle");
            B_Mirror.Content = ElvoVan.Translations.Languages.GetTranslation("Mirror");
        }

        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            if (T_Width.Text != String.Empty && T_Height.Text != String.Empty && T_Length.Text != String.Empty)
            {
                try
                {
                    double Width = Convert.ToDouble(T_Width.Text);
                    double Height = Convert.ToDouble(T_Height.Text);
                    double Length = Convert.ToDouble(T_Length.Text);
                    double Thickness = Convert.ToDouble(T_Thickness.Text);
                    // The items are the ints 0, 90, 180 and 270, so index 1 gives 90.0.
                    double Angle = Convert.ToDouble(CB_Angle.SelectedItem);

                    if (myProfile == null)
                    {
                        // A new profile is inserted without a clipboard record or an Update call
                        // here.
                        myView.Insert(new C_Profile(myView.myRoot, Width, Height, Length, Thickness, Angle, false), false);
                    }
                    else
                    {
                        if (myProfile.IsImported)
                        {
                            // Width, Height and Thickness are ignored for imported profiles. Only
                            // mirror, angle and length are compared and recorded, and the record
                            // is made before the profile changes so it holds the old values.
                            if (myProfile.IsMirror != B_Mirror.IsChecked.Value | myProfile.Angle != Angle | myProfile.Length != Length)
                            {
                                myView.myMillingData.Clipboard.Add(myProfile, myProfile.IsMirror, myProfile.Angle, myProfile.Length);
                            }
                            // Both calls run even when nothing changed.
                            myProfile.Extrude(Length, B_Mirror.IsChecked.Value);
                            myProfile.Rotate(Angle);
                        }
                        else
                        {
                            // All five values are compared exactly, and the record is made before
                            // Draw so it holds the previous sizes.
                            if (myProfile.Width != Width | myProfile.Height != Height | myProfile.Thickness != Thickness | myProfile.Angle != Angle | myProfile.Length != Length)
                            {
                                myView.myMillingData.Clipboard.Add(myProfile, myProfile.Width, myProfile.Height, myProfile.Thickness, myProfile.Angle, myProfile.Length);
                            }
                            myProfile.Draw(Width, Height, Length, Thickness, Angle);
                        }

                        myView.Update(true);
                    }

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

        /// <summary>
        /// Same filter as in the other dialogs: digits, the main-keyboard period, minus and Tab
        /// only.
        /// </summary>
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
