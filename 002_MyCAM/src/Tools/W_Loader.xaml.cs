/*
 * Edits the tool loader. DG_Tools lists the library and DG_Loader shows one row per slot, from 1
 * to LoaderQuantity. Picking a slot while a tool is selected assigns that tool to the slot, and
 * closing the window saves the library without a success message.
 */
using MyCAM.Classes;
using MyCAM.Settings;
using ElvoVan.Translations;
using System.ComponentModel;
using System.Windows;

namespace MyCAM.Tools
{
    public partial class W_Loader : Window
    {
        public W_Loader()
        {
            InitializeComponent();

            Title = Languages.GetTranslation("Loader");
            B_Clean.ToolTip = Languages.GetTranslation("Clean selection");
            ColLoaderToolName.Header = Languages.GetTranslation("Name");
            ColName.Header = Languages.GetTranslation("Name");
            DG_Tools.ItemsSource = C_Tools.ListOfTools;

            Reload();
        }
        private void Clean_Click(object sender, RoutedEventArgs e)
        {
            DG_Tools.SelectedItem = null;
            DG_Loader.SelectedItem = null;
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (DG_Loader.SelectedItem != null)
            {
                C_Tool tool = DG_Loader.SelectedItem as C_Tool;
                tool.RemoveFromLoader();
                Reload();
            }
            else
            {
                C_States.Add(C_States.TypeState.NothingSelected);
            }
        }

        private void DG_Loader_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Slot numbers are one-based, so row 2 is slot 3. A tool already holding the slot is
            // taken out of the loader before the selected tool gets it. With no slot selected the
            // index is -1 and nothing happens.
            if (DG_Tools.SelectedItem != null & DG_Loader.SelectedIndex != -1)
            {
                int index = DG_Loader.SelectedIndex + 1;
                if (C_Tools.ListOfTools.Exists((x) => x.LoaderId == index))
                {
                    C_Tools.ListOfTools.First((x) => x.LoaderId == index).RemoveFromLoader();
                }
                C_Tool tool = DG_Tools.SelectedItem as C_Tool;
                tool.LoaderId = index;
                Reload();
            }
        }
        private void Reload()
        {
            // Empty slots get a placeholder C_Tool built from the slot number, so every slot has a
            // row. The grid's source is cleared first so the grid rebuilds.
            DG_Loader.ItemsSource = null;
            List<C_Tool> Source = new();
            for (int i = 1; i <= C_AppSettings.Current.LoaderQuantity; i++)
            {
                if (C_Tools.ListOfTools.Exists((x) => x.LoaderId == i))
                {
                    Source.Add(C_Tools.ListOfTools.First((x) => x.LoaderId == i));
                }
                else
                {
                    Source.Add(new C_Tool(i));
                }
            }
            DG_Loader.ItemsSource = Source;
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            C_Tools.Save(false);
        }
    }
}
