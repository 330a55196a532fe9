/*
 * Dialog that takes a code typed into a text box and exposes it through Code. If the window is
 * closed without pressing Enter, Code stays empty.
 */
using System.Windows;
using System.Windows.Input;
using ElvoVan.Translations;

namespace MyCAM.Input
{
    /// <summary>
    /// Interaction logic for W_ReadCode.xaml
    /// </summary>
	public partial class W_ReadCode : Window
	{
        /// <summary>
        /// Code from the macro
        /// </summary>
        public string Code { get; private set; } = string.Empty;

        /// <summary>
        /// Initialize
        /// </summary>
        public W_ReadCode()
        {
            InitializeComponent();
            Title = Languages.GetTranslation("Read code");
        }

        #region Execute methods
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the box so that the user can type at once.
            T_Code.Focus();
        }

        private void T_Code_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter stores the text and closes the window.
            if (e.Key == Key.Enter)
            {
                Code = T_Code.Text;
                Close();
            }
        }

        #endregion
    }
}
