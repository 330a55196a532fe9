/*
 * Lists every tool in C_Tools.ListOfTools in a grid and offers add, edit, remove, import and
 * export. Add and Edit open W_Tool modally. After each dialog, import or removal, the grid's
 * ItemsSource is cleared and reassigned so it redraws the list's current contents. Import and
 * export go through two file-dialog helpers, which return an empty string when nothing usable was
 * chosen, and pass the path to C_Tools.Open or C_Tools.Save.
 */
using MyCAM.Classes;
using ElvoVan.Translations;
using System.Windows;
using static MyCAM.Classes.C_States;

namespace MyCAM.Tools
{
    /// <summary>
    /// Lógica de interacción para W_Tools.xaml
    /// </summary>
    public partial class W_Tools : Window
    {
        public W_Tools()
        {
            InitializeComponent();
            // The grid binds to the shared list itself, so the clear-and-reassign steps below are
            // what make added or removed tools appear.
            this.DataGrid.ItemsSource = C_Tools.ListOfTools;

            Title = Languages.GetTranslation("Tools");
            this.ColName.Header = Languages.GetTranslation("Name");
            this.ColType.Header = Languages.GetTranslation("Type");
            this.ColCutSpeed.Header = Languages.GetTranslation("Cut speed");
            this.ColInsertSpeed.Header = Languages.GetTranslation("Insertion speed");
            this.ColIsClockwise.Header = Languages.GetTranslation("Turn clockwise");
            this.ColAirSwitch.Header = Languages.GetTranslation("Air") + " ON/OFF";
            this.ColAirPercentage.Header = Languages.GetTranslation("Air") + " %";
            this.ColOilSwitch.Header = Languages.GetTranslation("Oil") + " ON/OFF";
            this.ColOilPercentage.Header = Languages.GetTranslation("Oil") + " %";
        }

        private void B_Add_Click(object sender, RoutedEventArgs e)
        {
            W_Tool tool = new W_Tool();
                // ShowDialog blocks until the editor closes, so the rebind below sees any tool it
                // added.
                tool.ShowDialog();

            this.DataGrid.ItemsSource = null;
            this.DataGrid.ItemsSource = C_Tools.ListOfTools;
        }

        private void B_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid.SelectedItem != null)
            {
                // The selected row is the C_Tool object itself, and W_Tool edits it in place.
                W_Tool tool = new W_Tool((C_Tool)this.DataGrid.SelectedItem);
                tool.ShowDialog();

                DataGrid.ItemsSource = null;
                DataGrid.ItemsSource = C_Tools.ListOfTools;
            } else
            {
                // Without a selection, a NothingSelected message is shown and no dialog opens.
                Add(TypeState.NothingSelected, "");
            }
        }

        private async void B_Import_Click(object sender, RoutedEventArgs e)
        {
            string path = OpenFileDialog();
            if (path != string.Empty)
            {
                // Rebinding waits for Open to finish, so the grid shows the list as loaded.
                await C_Tools.Open(false, path);

                this.DataGrid.ItemsSource = null;
                this.DataGrid.ItemsSource = C_Tools.ListOfTools;
            }
        }

        private void B_Export_Click(object sender, RoutedEventArgs e)
        {
            string path = SaveFileDialog();
            if (path != string.Empty)
            {
                C_Tools.Save(true, path);
            }
        }

        private void B_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (this.DataGrid.SelectedItem != null)
            {
                // C_States.Add returns the user's answer to the delete prompt; only Yes removes
                // the tool.
                MessageBoxResult rsdialog = C_States.Add(C_States.TypeState.Delete, "");

                if (rsdialog == MessageBoxResult.Yes)
                {
                    C_Tools.Remove((C_Tool)this.DataGrid.SelectedItem);
                    
                    DataGrid.ItemsSource = null;
                    DataGrid.ItemsSource = C_Tools.ListOfTools;
                }
            }
            else
            {
                Add(TypeState.NothingSelected, "");
            }
        }

        private string OpenFileDialog()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = "XML Files (*.xml)|*.xml|All files (*.*)|*.*",
                Title = "MyCAM",
                FilterIndex = 1,
                RestoreDirectory = true,
                ShowReadOnly = true

            };
            try
            {
                // The chosen file is opened once to confirm it can be read and is then released at
                // once; only its name is returned.
                if (openFileDialog.ShowDialog() == true && openFileDialog.OpenFile() is System.IO.Stream stream)
                {
                    stream.Dispose();
                    return openFileDialog.FileName;

                }
            }
            catch (Exception ee)
            {
                // Errors are reported only when a file name was actually chosen; otherwise the
                // empty string is returned silently.
                if (openFileDialog.FileName != string.Empty)
                {
                    Add(TypeState.ErrorOpening, Exception(ee.Message));
                }
            }
            return string.Empty;
        }

        private string SaveFileDialog()
        {
            // Proposes Tools.xml in the Documents folder; the path is only returned, not opened,
            // so the writing happens in C_Tools.Save.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                CheckPathExists = true,
                Title = "MyCAM",
                Filter = "XML Files (*.xml)|*.xml|All files (*.*)|*.*",
                FileName = "Tools.xml",
                FilterIndex = 1
            };
            try
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    return saveFileDialog.FileName;
                }
            }
            catch (Exception ee)
            {
                if (saveFileDialog.FileName != string.Empty)
                {
                    Add(TypeState.ErrorSaving, Exception(ee.Message));
                }
            }
            // An empty string means the dialog was cancelled or failed, which B_Export_Click
            // checks before saving.
            return string.Empty;
        }
    }
}
