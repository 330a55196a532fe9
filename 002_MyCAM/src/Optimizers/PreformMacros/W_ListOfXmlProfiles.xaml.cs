/*
 * Shows the .xml files under C_Program.PathMacros as a tree: each folder becomes a node, built
 * recursively, and each file becomes a leaf whose Tag holds its full path. Each file leaf has a
 * Delete menu. After a Yes to the C_States prompt, it deletes the file and rebuilds the whole
 * tree. Double-clicking a node looks up the C_Macros profile with that path, loads it into the
 * main window's left view and closes this window.
 */
using MyCAM.Classes;
using ElvoVan.Translations;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;
using Cursors = System.Windows.Input.Cursors;

namespace MyCAM.Optimizers.PreformMacros
{
    /// <summary>
    /// Logique d'interaction pour W_ListOfXmlProfiles.xaml
    /// </summary>
    public partial class W_ListOfXmlProfiles : Window
    {
        public W_ListOfXmlProfiles()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitTree();
        }

        /// <summary>
        /// Runs on load and again after every delete. C_Macros.Initialize is called before each
        /// rebuild, and the tree is cleared first so that a rebuild does not duplicate nodes.
        /// </summary>
        private void InitTree()
        {
            C_Macros.Initialize();
            System.IO.DirectoryInfo Dir = new System.IO.DirectoryInfo(C_Program.PathMacros);
            Tree.Items.Clear();
            // Subfolders are added before root files, so folders appear above files at every
            // level.
            foreach (System.IO.DirectoryInfo SubDir in Dir.GetDirectories())
            {
                Tree.Items.Add(CreateTree(SubDir));
            }
            foreach (System.IO.FileInfo File in Dir.GetFiles())
            {
                // The comparison is case-sensitive, so a file ending in ".XML" is not listed.
                if (File.Extension.Equals(".xml"))
                {
                    var Tv = new TreeViewItem { Header = File.Name, Tag = File.FullName };
                    CreateMenu(Tv);
                    Tree.Items.Add(Tv);
                }
            }
        }

        /// <summary>
        /// Recurses depth-first, and a folder node is added even when it contains no .xml file.
        /// </summary>
        private TreeViewItem CreateTree(System.IO.DirectoryInfo Dir)
        {
            var Tv = new TreeViewItem { Header = Dir.Name, Tag = Dir.FullName };
            foreach (System.IO.DirectoryInfo SubDir in Dir.GetDirectories())
            {
                Tv.Items.Add(CreateTree(SubDir));
            }
            foreach (System.IO.FileInfo File in Dir.GetFiles())
            {
                if (File.Extension.Equals(".xml"))
                {
                    var Tv1 = new TreeViewItem { Header = File.Name, Tag = File.FullName };
                    CreateMenu(Tv1);
                    Tv.Items.Add(Tv1);
                }
            }
            return Tv;
        }

        /// <summary>
        /// Only file leaves get this menu. The menu item carries the same full path in its Tag for
        /// Remove_Click.
        /// </summary>
        private void CreateMenu(TreeViewItem Item)
        {
            var cm = new ContextMenu();
            var mi = new MenuItem { Tag = Item.Tag, Header = Languages.GetTranslation("Delete") };
            mi.Click += Remove_Click;
            cm.Items.Add(mi);
            Item.ContextMenu = cm;
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            string FullName = (string)mi.Tag;
            if (System.IO.File.Exists(FullName))
            {
                // Deletes only when the prompt returns Yes. Any other answer leaves the file and
                // the tree unchanged.
                if (C_States.Add(C_States.TypeState.Delete, "") == MessageBoxResult.Yes)
                {
                    System.IO.File.Delete(FullName);
                    InitTree();
                }
            }
        }

        private void Tree_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Tree.SelectedItem is not null)
            {
                TreeViewItem Tv = Tree.SelectedItem as TreeViewItem;
                try
                {
                    // Matches the full path exactly. When no profile matches, nothing happens and
                    // the window stays open.
                    XmlProfile Xml = C_Macros.ListOfXmlProfiles.FirstOrDefault(x => x.XmlFileName == Tv.Tag.ToString());
                    if (Xml is not null)
                    {
                        // Preforms are cleared before loading, so a load that throws can leave the
                        // left view emptied.
                        W_MainWindow.LeftView.ClearPreforms();
                        C_Macros.GetProject(W_MainWindow.LeftView, Xml);
                        // Reached only if loading did not throw. On any exception the window stays
                        // open and the error is shown.
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the lookup or the load is reported here instead of
                    // propagating.
                    C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(ex.Message));
                }
            }
        }
    }
}
