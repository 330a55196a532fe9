/*
 * Lets the user edit the list of profile templates in a data grid. The window works on a private
 * list of clones of C_ProfilesSettings.Current.ListOfProfiles, so adding, deleting and editing
 * rows touch only that list. Save hands clones of it to the shared settings and saves, restoring
 * the old list if Save returns false. Selecting a profile opens W_Tree and stores the chosen
 * file's path, relative to the profiles folder, as the row's code. Each row's hosted visualization
 * loads its file when the row loads.
 */
using MyCAM.Classes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MyCAM.Settings
{
    /// <summary>
    /// Interaction logic for W_ProfilesSettings.xaml
    /// </summary>
    public partial class W_ProfilesSettings : Window
    {
        /// <summary>
        /// Item source of the grid, so the grid's rows are these very objects and in-place edits
        /// land here.
        /// </summary>
        private List<C_ProfileTemplate> _ListOfProfiles = new List<C_ProfileTemplate>();

        public W_ProfilesSettings()
        {
            this.InitializeComponent();

            // Translation
            this.Title = ElvoVan.Translations.Languages.GetTranslation("Profiles settings");
            this.ColCode.Header = ElvoVan.Translations.Languages.GetTranslation("Profile code");
            this.ColClampY.Header = ElvoVan.Translations.Languages.GetTranslation("Y clamp");
            this.ColClampZ.Header = ElvoVan.Translations.Languages.GetTranslation("Z clamp");
            this.ColRotateClamp.Header = ElvoVan.Translations.Languages.GetTranslation("Rotate clamp");
            // --------------------------------------------

            // Copy profiles from static class to local list
            this._ListOfProfiles.Clear();
            C_ProfilesSettings.Current.ListOfProfiles.ForEach(p => this._ListOfProfiles.Add(p.Clone()));
            // ----------------------------------------------

            this.DG.ItemsSource = this._ListOfProfiles;
        }
        /// <summary>
        /// List&lt;T&gt; raises no change notifications, so the grid is detached and reattached to
        /// make it rebuild its rows after adds, removals or code changes.
        /// </summary>
        private void UpdateDG()
        {
            this.DG.ItemsSource = null;
            this.DG.ItemsSource = this._ListOfProfiles;
        }

        // Click ----------------------------------------------------------
        private async void B_Save_Click(object sender, RoutedEventArgs e)
        {
            // The shared settings get a copy of this list, and their old list back when Save
            // fails, so the edits reach them only through a successful save.
            List<C_ProfileTemplate> old = C_ProfilesSettings.Current.ListOfProfiles;
            try
            {
                // From local list to static class
                C_ProfilesSettings.Current.ListOfProfiles = this._ListOfProfiles.ConvertAll(p => p.Clone());
                // ----------------------------------------------

                var resultSave = await C_ProfilesSettings.Save();
                if (resultSave)
                {
                    this.Close();
                }
                else
                {
                    C_ProfilesSettings.Current.ListOfProfiles = old;
                }
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void B_Add_Click(object sender, RoutedEventArgs e)
        {
            // The new template is appended at the end and appears once the grid is refreshed.
            this._ListOfProfiles.Add(new C_ProfileTemplate());
            this.UpdateDG();
        }
        private void B_Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DG.SelectedItem == null)
                {
                    C_States.Add(C_States.TypeState.NothingSelected, "");
                    return;
                }
                else
                {
                    // The Delete state returns the user's answer; only Yes removes the row.
                    var r = C_States.Add(C_States.TypeState.Delete, "");
                    if (r == MessageBoxResult.Yes)
                    {
                        // The selected item is one of this list's own objects, so Remove finds it
                        // there.
                        this._ListOfProfiles.Remove((C_ProfileTemplate)this.DG.SelectedItem);
                        this.UpdateDG();
                    }
                }
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(ex.Message));
            }
        }
        private void B_SelectProfile_Click(object sender, RoutedEventArgs e)
        {
            if (this.DG.SelectedItem == null)
            {
                C_States.Add(C_States.TypeState.NothingSelected, "");
                return;
            }

            // ShowDialog blocks until the tree window closes; an empty FileName means no file was
            // chosen.
            W_Tree wTree = new W_Tree();
            wTree.ShowDialog();
            if (wTree.FileName != string.Empty)
            {
                try
                {
                    var p = (C_ProfileTemplate)this.DG.SelectedItem;
                    // Keeps the part after the profiles folder and its separator: with
                    // PathProfiles "C:\P" (4 chars) and FileName "C:\P\A\x1" (9 chars),
                    // Substring(5, 9 - 5) gives "A\x1". A name shorter than that prefix makes
                    // Substring throw, which the catch reports.
                    p.Code = wTree.FileName.Substring(C_Program.PathProfiles.Length + 1,
                        wTree.FileName.Length - (C_Program.PathProfiles.Length + 1));
                    this.UpdateDG();
                }
                catch (Exception ex)
                {
                    C_States.Add(C_States.TypeState.SomethingWentWrong, 
                        C_States.Exception(ex.Message));
                }
            }
        }
        // --------------------------------------------------------------

        // Others ---------------------------------------------------
        private void Host_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs for each row's WindowsFormsHost as it loads; the row's template comes from the
            // host's DataContext and the visualization is the host's child.
            var host = sender as System.Windows.Forms.Integration.WindowsFormsHost;
            var profileTemplate = host.DataContext as C_ProfileTemplate;
            var userControl = host.Child as MyCAD.UC_Visualization;
            // Rows with an empty code are skipped, so newly added rows show no preview.
            if (host != null && profileTemplate != null && userControl != null &&
                profileTemplate.Code != string.Empty)
            {
                try
                {
                    // Any error while loading a preview is ignored, so one unreadable file leaves
                    // the rest of the grid showing.
                    userControl.UpdateWnd(profileTemplate.FileName);
                }
                catch
                { }
            }
        }
        // ------------------------------------------------------
    }
}
