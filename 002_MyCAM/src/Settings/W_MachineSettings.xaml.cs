/*
 * Edits the current machine settings. The constructor copies each value of
 * C_MachineSettings.Current into a text box and disables every box and the save button while
 * synchronization is on. The save handler parses the boxes back into the same object and closes
 * the window only when saving succeeds. Two key handlers limit typing: one allows signed decimals,
 * the other only signed whole numbers.
 */
using MyCAM.Classes;
using System;
using System.Windows;
using System.Windows.Input;
using ElvoVan.Translations;

namespace MyCAM.Settings
{
    public partial class W_MachineSettings : Window
    {
        public W_MachineSettings()
        {
            InitializeComponent();

            Title = Languages.GetTranslation("Machine setting");

            T_OffsetX.Text = C_MachineSettings.Current.OffsetX.ToString();
            T_OffsetY.Text = C_MachineSettings.Current.OffsetY.ToString();
            T_OffsetZ.Text = C_MachineSettings.Current.OffsetZ.ToString();
            T_OffsetProfileY.Text = C_MachineSettings.Current.OffsetProfileY.ToString();
            T_OffsetProfileZ.Text = C_MachineSettings.Current.OffsetProfileZ.ToString();
            T_LengthTable.Text = C_MachineSettings.Current.LengthTable.ToString();
            T_YSure.Text = C_MachineSettings.Current.YSure.ToString();
            T_ZSure.Text = C_MachineSettings.Current.ZSure.ToString();

            // With synchronization on, the values can be viewed here but not changed or saved.
            T_OffsetX.IsEnabled = !C_AppSettings.Current.Synchronize;
            T_OffsetY.IsEnabled = !C_AppSettings.Current.Synchronize;
            T_OffsetZ.IsEnabled = !C_AppSettings.Current.Synchronize;
            T_OffsetProfileY.IsEnabled = !C_AppSettings.Current.Synchronize;
            T_OffsetProfileZ.IsEnabled = !C_AppSettings.Current.Synchronize;
            T_LengthTable.IsEnabled = !C_AppSettings.Current.Synchronize;
            T_YSure.IsEnabled = !C_AppSettings.Current.Synchronize;
            T_ZSure.IsEnabled = !C_AppSettings.Current.Synchronize;
            B_Save.IsEnabled = !C_AppSettings.Current.Synchronize;
        }

        private async void B_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each box is parsed in turn. Empty or non-numeric text throws a FormatException,
                // which is caught below. Settings assigned before the failing box keep their new
                // values in memory, although Save is not called.
                C_MachineSettings.Current.OffsetX = Convert.ToDouble(T_OffsetX.Text);
                C_MachineSettings.Current.OffsetY = Convert.ToDouble(T_OffsetY.Text);
                C_MachineSettings.Current.OffsetZ = Convert.ToDouble(T_OffsetZ.Text);
                C_MachineSettings.Current.OffsetProfileY = Convert.ToDouble(T_OffsetProfileY.Text);
                C_MachineSettings.Current.OffsetProfileZ = Convert.ToDouble(T_OffsetProfileZ.Text);
                C_MachineSettings.Current.LengthTable = Convert.ToDouble(T_LengthTable.Text);
                C_MachineSettings.Current.YSure = Convert.ToDouble(T_YSure.Text);
                C_MachineSettings.Current.ZSure = Convert.ToDouble(T_ZSure.Text);
                // The window stays open when Save reports false, so the user can correct the
                // values and try again.
                if(await C_MachineSettings.Save())
                    Close();
            }
            catch (Exception err)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(err.Message));
            }
        }
        /// <summary>
        /// Digits from either row, the period, the minus key and Tab are let through by leaving
        /// Handled false. Every other key is marked handled. Only single keys are checked, so text
        /// such as "1.2.3" still reaches the parser and fails there.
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
            }
        }
        /// <summary>
        /// Same filter as T1_KeyDown, except that the period key is also marked handled, leaving
        /// only digits, minus and Tab.
        /// </summary>
        private void T2_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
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
            }
        }
    }
}
