/*
 * Edits the shared clamp settings in C_ClampSettings.Current: quantity, clamp offset and, with two
 * tables, where table 1 ends and table 2 starts. The constructor fills the boxes and locks them
 * and Save when the application setting Synchronize is on. When only one table is configured, it
 * also disables the table fields and labels them "Not used". Save converts the text back into
 * numbers, saves, and closes only on success; any conversion or save exception is reported and the
 * window stays open. Two key filters limit typing, one to digits with period and minus, the other
 * to digits alone.
 */
using MyCAM.Classes;
using System;
using System.Windows;
using System.Windows.Input;

namespace MyCAM.Settings
{
    /// <summary>
    /// Interaction logic for W_ClampSettings.xaml
    /// </summary>
    public partial class W_ClampSettings : Window
    {
        public W_ClampSettings()
        {
            this.InitializeComponent();

            this.Title = ElvoVan.Translations.Languages.GetTranslation("Clamps settings");

            this.T_ClampsQuantity.Text = C_ClampSettings.Current.ClampsQuantity.ToString();
            this.T_OffsetClamps.Text = C_ClampSettings.Current.OffsetClamps.ToString();
            this.T_FinishTable1.Text = C_ClampSettings.Current.FinishTable1.ToString();
            this.T_StartTable2.Text = C_ClampSettings.Current.StartTable2.ToString();

            // With Synchronize on, every field and the Save button are disabled, making the window
            // read-only.
            this.T_ClampsQuantity.IsEnabled = !C_AppSettings.Current.Synchronize;
            this.T_OffsetClamps.IsEnabled = !C_AppSettings.Current.Synchronize;
            this.T_FinishTable1.IsEnabled = !C_AppSettings.Current.Synchronize;
            this.T_StartTable2.IsEnabled = !C_AppSettings.Current.Synchronize;
            this.B_Save.IsEnabled = !C_AppSettings.Current.Synchronize;

            // This runs after the Synchronize block, so with one table the table fields stay
            // disabled whatever Synchronize holds.
            if (C_AppSettings.Current.WithTwoTables == false)
            {
                this.L_FinishTable1.IsEnabled = false;
                this.L_StartTable2.IsEnabled = false;
                this.T_FinishTable1.IsEnabled = false;
                this.T_StartTable2.IsEnabled = false;
                // This placeholder text is never parsed, because Save reads these boxes only with
                // two tables.
                this.T_FinishTable1.Text = ElvoVan.Translations.Languages.GetTranslation("Not used");
                this.T_StartTable2.Text = ElvoVan.Translations.Languages.GetTranslation("Not used");
            }
        }
        private async void B_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert throws on empty or non-numeric text, which the catch below reports.
                // Values converted before the throw are already written to the shared settings.
                C_ClampSettings.Current.ClampsQuantity = Convert.ToInt32(this.T_ClampsQuantity.Text);
                // The double is parsed with the current culture's number format.
                C_ClampSettings.Current.OffsetClamps = Convert.ToDouble(this.T_OffsetClamps.Text);

                // Skipped with one table, so the "Not used" text isn't converted and the stored
                // table bounds keep their values.
                if (C_AppSettings.Current.WithTwoTables == true)
                {
                    C_ClampSettings.Current.FinishTable1 = Convert.ToDouble(this.T_FinishTable1.Text);
                    C_ClampSettings.Current.StartTable2 = Convert.ToDouble(this.T_StartTable2.Text);
                }

                // On a false result nothing is reported here and the window stays open.
                bool resultSave = await C_ClampSettings.Save();
                if (resultSave == true)
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }

        // Validation ------------------------------
        private void T1_KeyDown(object sender, KeyEventArgs e)
        {
            // Numeri compresi tra D0 e D9
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false; //  Accept   
            }
            else if (e.Key == Key.OemPeriod) // Punto sulla tastiera
            {
                // A period and a minus sign are let through so decimal and negative values can be
                // typed.
                e.Handled = false; //  Accept   
            }
            else if (e.Key == Key.OemMinus) // Segno meno sulla tastiera
            {
                e.Handled = false; //  Accept   
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = false; //  Accept   
            }
            else
            {
                e.Handled = true;  // Reject
            }
        }
        private void T2_KeyDown(object sender, KeyEventArgs e)
        {
            // Same filter as T1_KeyDown without the period and minus, so only digits can be typed.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false; //  Accept   
            }
            else if (e.Key == Key.Tab)
            {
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
