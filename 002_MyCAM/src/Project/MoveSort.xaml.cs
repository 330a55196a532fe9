/*
 * Small dialog that moves one preform to a new place in the project's sort order. It opens with
 * the preform's current Index already in the text box. The key handler lets only digits and Tab
 * through. Enter passes the parsed number to Sorting.Move and closes the window, and Escape closes
 * it with no change.
 */
using MyCAM.Draw.Preforms;
using System.Windows;
using System.Windows.Input;
using ElvoVan.Translations;

namespace MyCAM.Project
{
    /// <summary>
    /// Interaction logic for MoveSort.xaml
    /// </summary>
    public partial class W_MoveSort : Window
    {
        /// <summary>
        /// Variaveis privadas
        /// </summary>
        private C_MillingData myMillingData;
        private C_Preform myPreform;

        /// <summary>
        /// Construtor da Class
        /// </summary>
        public W_MoveSort(C_MillingData project, C_Preform preform)
        {
            InitializeComponent();
            L_MoveTo.Content = Languages.GetTranslation("Move to") + ":";
            myMillingData = project;
            myPreform = preform;
            // Prefilling and selecting the current index lets the user replace it just by typing.
            T_MoveTo.Text = myPreform.Index.ToString();
            T_MoveTo.SelectAll();
            T_MoveTo.Focus();
        }

        /// <summary>
        /// Eventos das teclas pressionadas
        /// </summary>
        private void T2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.D0 && e.Key <= Key.D9 || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Enter)
            {
                // Because the minus key is blocked, typed input cannot make a negative number; an
                // empty box fails TryParse and the window closes without moving anything.
                if (int.TryParse(T_MoveTo.Text, out int index))
                {
                    myMillingData.Sorting.Move(myPreform, index);
                }
                Close();
            }
            else if (e.Key == Key.Escape)
            {
                Close();
            }
            else
            {
                // Marking the event handled drops every other key, letters and punctuation
                // included.
                e.Handled = true;
            }
        }
    }
}
