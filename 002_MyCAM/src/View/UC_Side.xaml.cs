/*
 * Hosts a 3D viewer and a project tree for one milling side. On load it binds the tree to the
 * viewer's view, subscribes to language and style changes, and applies the current style.
 * LoadSettings is separate and pushes the display toggles from the app settings into the viewer.
 */
using MyCAM.Classes;
using MyCAM.Project;
using MyCAM.Settings;
using ElvoVan.Translations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MyCAM.View {
	/// <summary>
	/// Interaction logic for UC_Side.xaml
	/// </summary>
	public partial class UC_Side : UserControl {
		public UC_Side() {
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			InitView();
			Languages.OnChangeLanguage += OnChangeLanguage;
			C_Style.ChangeStyle += OnChangeStyle;
			// Applies the current style right away instead of waiting for the next ChangeStyle
			// event.
			OnChangeStyle(C_AppSettings.Current.Style);
		}

		public C_MillingData.TypeOfSide Side { get; set; }

		private void InitView() {
			myTreeViewer.SetView(myViewer.View);
		}
		/// <summary>
		/// Sets all three overlays from the current settings, then calls Update once so they appear
		/// together.
		/// </summary>
		public void LoadSettings() {
			myViewer.ViewCube(C_AppSettings.Current.ViewCube);
			myViewer.ViewTrihedron(C_AppSettings.Current.ViewTrihedron);
			myViewer.ViewGridplane(C_AppSettings.Current.ViewGridplane);
			myViewer.Update();
		}
		/// <summary>
		/// Any style other than Dark or Light leaves both backgrounds as they are.
		/// </summary>
		private void OnChangeStyle(C_Style.Styles theStyle) {
			switch(theStyle) {
				case C_Style.Styles.Dark:
					myExpander.Background = Brushes.Gray;
					myExpanderGrid.Background = Brushes.DarkGray;
				break;

				case C_Style.Styles.Light:
					myExpander.Background = Brushes.DarkGray;
					myExpanderGrid.Background = Brushes.GhostWhite;
				break;
			}
		}
		private void OnChangeLanguage() {
			Expander.Text = Languages.GetTranslation("Project");
		}
	}
}
