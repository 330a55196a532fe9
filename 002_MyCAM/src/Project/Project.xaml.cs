using MyCAM.View;
using System.Windows;
using ElvoVan.Translations;

namespace MyCAM.Project
{
    /// <summary>
    /// Interação lógica para Project.xaml
    /// </summary>
    public partial class W_Project : Window
    {
        /// <summary>
        /// Variaveis privadas
        /// </summary>
        private C_View myView;

        /// <summary>
        /// Construtor da Class
        /// </summary>
        public W_Project(C_View view)
        {
            InitializeComponent();
            myView = view;
            Title = Languages.GetTranslation("Project");
            L_AutomaticSort.Content = Languages.GetTranslation("Automatic sort");
            CheckAutomaticSort.IsChecked = myView.myMillingData.AutomaticSort;
        }

        /// <summary>
        /// Evento do botão salvar
        /// </summary>
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox is not three-state, so clicks leave IsChecked true or false.
            myView.myMillingData.AutomaticSort = CheckAutomaticSort.IsChecked.Value;
            // The value is saved at once. Closing the window any other way drops the change.
            myView.Save();
            Close();
        }
    }
}
