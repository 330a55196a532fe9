/*
 * Lets the user view and change the shared application settings held in C_AppSettings.Current. The
 * constructor fills the style and language lists, copies each current setting into its control and
 * sets the translated captions. Clicking Save copies the controls back into C_AppSettings.Current,
 * checks the save interval, saves, and closes the window only after a successful save. The new
 * language is applied at that point too; on any failure the window stays open with its edits. A
 * key filter keeps the interval box to digits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyCAM.Settings
{
    /// <summary>
    /// Interaction logic for W_AppSettings.xaml
    /// </summary>
    public partial class W_AppSettings : Window
    {
        public W_AppSettings()
        {
            this.InitializeComponent();

            // ComboBoxes
            this.CB_Style.Items.Add(new ElvoVan.Common.Core.DisplayName(ElvoVan.Translations.Languages.GetTranslation("Dark"), Classes.C_Style.Styles.Dark));
            this.CB_Style.Items.Add(new ElvoVan.Common.Core.DisplayName(ElvoVan.Translations.Languages.GetTranslation("Light"), Classes.C_Style.Styles.Light));
            // Shows each entry's Name member instead of the object's ToString text.
            this.CB_Style.DisplayMemberPath = "Name";

            // Language names are bound directly, so a language is selected and stored as its plain
            // name string, and the selection below finds the item equal to the stored name.
            this.CB_Languages.ItemsSource = ElvoVan.Translations.Languages.Names;
            // --------------------------------------------------------

            this.CB_Languages.SelectedItem = C_AppSettings.Current.Language;
            // Picks the style by position, so this matches only while the enum's integer values
            // follow the order the items were added: Dark at 0, Light at 1.
            this.CB_Style.SelectedIndex = (int)C_AppSettings.Current.Style;
            this.CheckCube.IsChecked = C_AppSettings.Current.ViewCube;
            this.CheckTrihedron.IsChecked = C_AppSettings.Current.ViewTrihedron;
            this.CheckGridplane.IsChecked = C_AppSettings.Current.ViewGridplane;
            this.CheckClamps.IsChecked = C_AppSettings.Current.ViewClamps;

            this.CheckAutomaticSave.IsChecked = C_AppSettings.Current.AutomaticSave;
            // The interval is shown as its integer text, which Save parses back.
            this.T_SaveEvery.Text = C_AppSettings.Current.SaveEveryMinutes.ToString();

            // Translations
            this.Title = ElvoVan.Translations.Languages.GetTranslation("Application setting");
            this.L_Language.Content = ElvoVan.Translations.Languages.GetTranslation("Language") + ":";
            this.L_Style.Content = ElvoVan.Translations.Languages.GetTranslation("Style") + ":";
            this.L_ViewCube.Content = ElvoVan.Translations.Languages.GetTranslation("View cube") + ":";
            this.L_ViewTrihedron.Content = ElvoVan.Translations.Languages.GetTranslation("View trihedron") + ":";
            this.L_ViewGridplane.Content = ElvoVan.Translations.Languages.GetTranslation("View gridplane") + ":";
            this.L_ViewClamps.Content = ElvoVan.Translations.Languages.GetTranslation("View clamps") + ":";
            this.L_AutomaticSave.Content = ElvoVan.Translations.Languages.GetTranslation("Automatic save") + ":";
            this.L_SaveEvery.Content = ElvoVan.Translations.Languages.GetTranslation("Save every (minutes)") + ":";
        }

        /// <summary>
        /// Writes every control into the shared settings in place before saving, so the new values
        /// are live in memory from here on.
        /// </summary>
        private async void B_Save_Click(object sender, RoutedEventArgs e)
        {
            ElvoVan.Common.Core.DisplayName DN =
                (ElvoVan.Common.Core.DisplayName)this.CB_Style.SelectedItem;
            // Reads the enum back from the chosen entry's Value, which the constructor set.
            C_AppSettings.Current.Style = (Classes.C_Style.Styles)DN.Value;

            C_AppSettings.Current.ViewCube = (bool)this.CheckCube.IsChecked;
            C_AppSettings.Current.ViewTrihedron = (bool)this.CheckTrihedron.IsChecked;
            C_AppSettings.Current.ViewGridplane = (bool)this.CheckGridplane.IsChecked;
            C_AppSettings.Current.ViewClamps = (bool)this.CheckClamps.IsChecked;

            C_AppSettings.Current.Language = (string)this.CB_Languages.SelectedItem;

            C_AppSettings.Current.AutomaticSave = (bool)this.CheckAutomaticSave.IsChecked;
            // The key filter lets only digit and Tab keys through, so typed text is a whole number
            // of minutes; an empty box or one too large for a number keeps the window open.
            if (!int.TryParse(this.T_SaveEvery.Text, out int minutes))
            {
                // Reports wrong parameters with the translated label as detail. Values assigned
                // above stay in the shared settings even though nothing is saved.
                Classes.C_States.Add(Classes.C_States.TypeState.ParametersWasWrong, this.L_SaveEvery.Content.ToString());
                return;
            }
            C_AppSettings.Current.SaveEveryMinutes = minutes;

            // Only a true result applies the language and closes the window. Any other result
            // leaves the window open.
            var result = await C_AppSettings.Save(true, true);
            if (result == true)
            {
                // The language is switched only once the setting has been stored.
                ElvoVan.Translations.Languages.SetLanguage(C_AppSettings.Current.Language);

                this.Close();
            }
        }

        // Validation ------------------------------
        private void T2_KeyDown(object sender, KeyEventArgs e)
        {
            // Accepts digits from both the main key row and the numeric keypad. Setting Handled to
            // true stops any other key from reaching the text box.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false; //  Accept   
            }
            else if (e.Key == Key.Tab)
            {
                // Tab stays accepted so focus can still leave the box from the keyboard.
                e.Handled = false; //  Accept   
            }
            else
            {
                e.Handled = true;  // Reject
            }
        }
        // -------------------------------------------
    }
}
