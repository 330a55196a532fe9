/*
 * Dialog that asks for a distance and a quantity and hands them back through its public
 * properties. Both keep -9999 until Save parses both boxes and closes the window. On a parse error
 * the window stays open and a SomethingWentWrong state is added.
 */
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using MyCAM.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace MyCAM.DrawW
{
    /// <summary>
    /// Lógica interna para W_Array.xaml
    /// </summary>
    public partial class W_Array : Window
    {
        // Properties
        public double Quantity { get; set; } = -9999;
        public double Distance { get; set; } = -9999;

        // Constructor
        public W_Array()
        {
            InitializeComponent();

            this.Title = ElvoVan.Translations.Languages.GetTranslation("Array");
            L_Distance.Content = ElvoVan.Translations.Languages.GetTranslation("Distance");
            L_Quantity.Content = ElvoVan.Translations.Languages.GetTranslation("Quantity");
            T_Distance.Text = "1";
            T_Quantity.Text = "1";
        }

        // Private Functions
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            if (T_Distance.Text != string.Empty & T_Quantity.Text != string.Empty)
            {
                try
                {
                    // Conversion uses the current culture, which C_Program.Refresh sets with a
                    // point as decimal separator. Quantity is parsed as a double even though its
                    // box accepts digits only.
                    Distance = Convert.ToDouble(T_Distance.Text);
                    // Distance is assigned first, so if only Quantity fails to parse, Distance
                    // already holds the new value while Quantity keeps -9999.
                    Quantity = Convert.ToDouble(T_Quantity.Text);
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
        /// Allows top-row and numpad digits, the main-keyboard period, the minus key and Tab. The
        /// numpad decimal key, Backspace and every other key are blocked.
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

        /// <summary>
        /// Stricter filter: only digits and Tab pass, so no sign or decimal point can be typed.
        /// </summary>
        private void T2_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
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
