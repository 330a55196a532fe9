/*
 * Shows a window that lists the .dxf files under the profiles or preforms folder as a tree,
 * previews the selected file in a hosted visualization control, and lets the user open, edit or
 * delete it. The constructor chooses the root folder and captions, and InitTree builds the tree
 * from disk. When the selection changes, the file path goes to the preview control, and every
 * button then acts on that control's FileName. With a view, Open passes the file to the view.
 * Without one, the window is a profile picker that stores the choice in FileName.
 */
using MyCAM.Classes;
using MyCAM.MyCAD;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MyCAM
{
    /// <summary>
    /// Logique d'interaction pour W_Tree.xaml
    /// </summary>
    public partial class W_Tree : Window
    {
        /// <summary>
        /// Null when the parameterless constructor is used; B_Open_Click and B_Delete_Click branch
        /// on this.
        /// </summary>
        View.C_View? myView;
        bool IsProfile;
        private UC_Visualization UC_Visualization;
        DirectoryInfo Dir;
        string Path;
        /// <summary>
        /// Set inside this window only in picker mode, when Open succeeds; otherwise it keeps its
        /// prior value.
        /// </summary>
        public string FileName { get; set; } = "";


        /// <summary>
        /// The root folder and title follow isprofile; the tree is built before the button captions
        /// and layout are set.
        /// </summary>
        public W_Tree(View.C_View? view, bool isprofile)
        {
            InitializeComponent();
            myView = view;
            IsProfile = isprofile;
            UC_Visualization = new UC_Visualization();
            Host.Child = UC_Visualization;
            if (IsProfile)
            {
                Title = ElvoVan.Translations.Languages.GetTranslation("Profiles");
                Path = C_Program.PathProfiles;
            }
            else
            {
                Title = ElvoVan.Translations.Languages.GetTranslation("Preforms");
                Path = C_Program.PathPreforms;
            }
             InitTree();
            B_Open.Content = ElvoVan.Translations.Languages.GetTranslation("Open");
            B_Edit.Content = ElvoVan.Translations.Languages.GetTranslation("Edit");
            B_Delete.Content = ElvoVan.Translations.Languages.GetTranslation("Delete");
            B_Open.Width = 100;
            B_Edit.Width = 100;
            B_Delete.Width = 100;
            B_Delete.Margin = new Thickness(0,0,280,20);
        }

        /// <summary>
        /// Picker mode: profiles only and no view. Edit is hidden, and the Delete button is
        /// relabelled Cancel because B_Delete_Click only closes the window when there is no view.
        /// </summary>
        public W_Tree()
        {
            InitializeComponent();
            IsProfile = true;
            UC_Visualization = new UC_Visualization();
            Host.Child = UC_Visualization;
            Title = ElvoVan.Translations.Languages.GetTranslation("Profiles");
            Path = C_Program.PathProfiles;
            InitTree();
            B_Edit.Visibility = Visibility.Hidden;
            B_Open.Content = ElvoVan.Translations.Languages.GetTranslation("Select");
            B_Delete.Content = ElvoVan.Translations.Languages.GetTranslation("Cancel");
            B_Open.Width = 130;
            B_Delete.Width= 130;
            B_Delete.Margin = new Thickness(0, 0, 250, 20);
        }

        /// <summary>
        /// Rebuilds from scratch so it can be called again after a deletion; subfolders are added
        /// first, then the .dxf files at the top level.
        /// </summary>
        private void InitTree()
        {
                Dir = new DirectoryInfo(Path);
                if (Tree.Items.Count > 0)
                {
                    Tree.Items.Clear();
                }
                foreach (var dir in Dir.GetDirectories())
                {
                    Tree.Items.Add(CreateTree(dir));
                }
                foreach (var file in Dir.GetFiles())
                {
                    // The extension comparison is case-sensitive, so a file ending in ".DXF" is
                    // not listed.
                    if (file.Extension == ".dxf")
                    {
                        TreeViewItem Item = new TreeViewItem()
                        {
                            Header = file.Name,
                            Tag = file.FullName,
                            ToolTip = file.FullName
                        };
                        Tree.Items.Add(Item);
                    }
                }
        }

        /// <summary>
        /// Recurses into every subfolder, and adds folders even when they hold no .dxf file. Tag
        /// stores the full path, which the selection handler reads back.
        /// </summary>
        private TreeViewItem CreateTree(DirectoryInfo Dir)
        {
            TreeViewItem Item = new TreeViewItem()
            {
                Header = Dir.Name,
                Tag = Dir.FullName,
                ToolTip = Dir.FullName
            };
            foreach (var dir in Dir.GetDirectories())
            {
                Item.Items.Add(CreateTree(dir)); 
            }
            foreach (var file in Dir.GetFiles())
            {
                if (file.Extension == ".dxf"){
                TreeViewItem PartItem = new TreeViewItem()
                {
                    Header = file.Name,
                    Tag = file.FullName,
                    ToolTip = file.FullName
                };
                Item.Items.Add(PartItem);
                }
            }
            return Item;
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Tree.SelectedItem != null)
            {
                TreeViewItem item = (TreeViewItem)Tree.SelectedItem;
                string path = (string)item.Tag;
                // Folder items also carry a path in Tag; this check keeps them from reaching the
                // preview.
                if (File.Exists(path))
                {
                    UC_Visualization.UpdateWnd(path);
                }
            }
        }

        private void B_Open_Click(object sender, RoutedEventArgs e)
        {
            // Uses the preview's FileName, which is the last file previewed, not necessarily the
            // current tree item.
            if (File.Exists(UC_Visualization.FileName))
            {
                if (myView != null)
                {
                    if (IsProfile)
                        myView.OpenAsyncProfile(UC_Visualization.FileName);
                    else
                        myView.OpenAsyncPreform(UC_Visualization.FileName);
                }
                else FileName = UC_Visualization.FileName;
                // The window closes only when the file exists; otherwise the click does nothing.
                Close();
            }
        }

        private void B_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(UC_Visualization.FileName))
            {
                // Opened modally; the tree is not rebuilt after the editor closes.
                var w_Edition = new W_Edition(UC_Visualization.FileName, IsProfile,true);
                w_Edition.ShowDialog();
            }

        }

        private void B_Delete_Click(object sender, RoutedEventArgs e)
        {
            if (myView != null)
            {
                if (File.Exists(UC_Visualization.FileName))
                {
                    // Asks for confirmation; any answer other than Yes leaves the file in place.
                    var result = C_States.Add(C_States.TypeState.Delete, "");
                    if (result == MessageBoxResult.Yes)
                    {
                        File.Delete(UC_Visualization.FileName);
                        // Clears the preview, then reloads the tree so the deleted file no longer
                        // appears.
                        UC_Visualization.Clear();
                        InitTree();
                    }
                }
            }
            else
            {
                // In picker mode this button is Cancel, so it only closes the window and does not
                // set FileName.
                Close();
            }
        }

    }
}
