/*
 * Shows a milling project in two tree views: TVProject lists the project settings, the profiles
 * and the preforms with their parameters, and TVSort lists the preforms in sorted order. SetView
 * must run before any handler, because every handler except MyView_ChangeDraw uses myView without
 * a null check. Each ChangeDraw from the view rebuilds both trees on the UI thread. Selecting an
 * item in either tree highlights the preform held in its Tag and records it in LastPreform, so the
 * previous highlight can be cleared. Context menus copy the item's Tag into each MenuItem.Tag, and
 * their handlers forward to C_View or open modal dialogs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using MyCAM.Classes;
using MyCAM.Draw;
using MyCAM.Draw.Preforms;
using MyCAM.Optimizers.Templates;
using MyCAM.Project;
using Translations = ElvoVan.Translations;

namespace MyCAM.View;

public partial class UC_TreeView : UserControl
{
    /// <summary>
    /// Set only by SetView; its milling data is read again on every rebuild, so the trees always
    /// reflect the current state of the view.
    /// </summary>
    private C_View myView;

    public UC_TreeView()
    {
        InitializeComponent();
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Both global events are subscribed when the control loads; the handlers only touch tab
        // headers and the grid background, not the trees.
        Translations.Languages.OnChangeLanguage += OnChangeLanguage;
        C_Style.ChangeStyle += OnChangeStyle;
    }

    /// <summary>
    /// Change style
    /// </summary>
    /// <param name="theStyle"></param>
    private void OnChangeStyle(C_Style.Styles theStyle)
    {
        // Only Dark and Light are handled; any other style value leaves the current background as
        // it is.
        switch(theStyle)
        {
            case C_Style.Styles.Dark:
                this.G.Background = Brushes.LightGray;
                break;
            case C_Style.Styles.Light:
                this.G.Background = Brushes.GhostWhite;
                break;
        }

    }

    public void SetView(C_View aView)
    {
        // The view is stored before subscribing, so the ChangeDraw handler never finds myView null
        // once it can be raised.
        this.myView = aView;
        this.myView.ChangeDraw += this.MyView_ChangeDraw;
    }

    /// <summary>
    /// Deselect the last selected preform
    /// </summary>
    public void DeselectPreform()
    {
        // Nothing happens when no preform is tracked, so no redraw is requested in that case.
        if (this.LastPreform != null)
        {
            this.LastPreform.Select(false);
            this.LastPreform = null;
            this.myView.Update();
        }
    }

    private void MyView_ChangeDraw()
    {
        // ChangeDraw may be raised from a non-UI thread; Invoke re-enters this same method on the
        // dispatcher thread, where CheckAccess is true and the else branch runs. Invoke is
        // synchronous, so the caller waits until both trees are rebuilt.
        if (!this.Dispatcher.CheckAccess())
        {
            this.Dispatcher.Invoke(new UC_TreeView.DelegateChangeDraw(this.MyView_ChangeDraw));
        }
        else
        {
            if (this.myView != null)
            {
                // Rebuilding clears the items, so the tree selection is lost, but LastPreform
                // keeps its highlight until it is deselected or focus leaves the tree.
                this.ReloadProject();
                this.ReloadSort();
            }
        }
    }

    /// <summary>
    /// The preform this control last highlighted; it is kept so that at most one preform stays
    /// selected through this control.
    /// </summary>
    private C_Preform LastPreform { get; set; }

    private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // changed and item are set together, and only when the sending tree has a non-null
        // SelectedItem, so a null selection (e.g. while items are cleared) does nothing.
        bool changed = false;
        TreeViewItem item = null;
        if (sender == TVProject)
        {
            if (this.TVProject.SelectedItem != null)
            {
                changed = true;
                item = (TreeViewItem)this.TVProject.SelectedItem;
            }
        }

        if (sender == TVSort)
        {
            if (this.TVSort.SelectedItem != null)
            {
                changed = true;
                item = (TreeViewItem)this.TVSort.SelectedItem;
            }
        }


        if (changed & item != null)
        {
            // Profile items carry C_Profile tags and the project item has no tag; both are
            // filtered out here so the cast below only sees preforms. Comparisons are by reference
            // because the operands are typed as object, and the non-short-circuit & evaluates all
            // three.
            if ((item.Tag != null) & (item.Tag != this.myView.myMillingData.Profile) & (item.Tag != this.myView.myMillingData.Profile2))
            {
                C_Preform aPreform = (C_Preform)item.Tag;
                aPreform.Select(true);

                // Deselect the last selected preform, unless it is the one just selected
                if (this.LastPreform != null && this.LastPreform != aPreform)
                {
                    this.LastPreform.Select(false);
                }
                this.LastPreform = aPreform;
            }

            // The redraw runs even when a profile item was chosen and no preform changed.
            this.myView.Update();

        }
    }

    /// <summary>
    /// Lost focus on tree view: Unselect the preform
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TreeView_LostFocus(object sender, RoutedEventArgs e)
    {
        
        // The tracked preform is released here, so a later selection starts with nothing to
        // deselect; Update runs even when nothing was tracked.
        if (this.LastPreform != null)
        {
            this.LastPreform.Select(false);
            this.LastPreform = null;
        }

        this.myView.Update();
    }

    /// <summary>
    /// Reload sort tree
    /// </summary>
    private void ReloadSort()
    {
        // The sort tree is always rebuilt from scratch from SortedPreforms, so it mirrors the
        // current order after Up, Down or Move.
        this.TVSort.Items.Clear();
        this.SortTree();
    }

    /// <summary>
    /// Tree of the sort
    /// </summary>
    private void SortTree()
    {
        // Preforms
        foreach (C_Preform aPreform in this.myView.myMillingData.Sorting.SortedPreforms)
        {
            var item = new TreeViewItem();
            // The number is the preform's own Index, not its position in the list; a preform with
            // Index 3 named Pocket shows as "[3] Pocket".
            item.Header = "[" + aPreform.Index.ToString() + "] " + aPreform.Name;
            item.Tag = aPreform;
            MenuSort(item);
            this.TVSort.Items.Add(item);
        }
    }

    /// <summary>
    /// Each of the three entries gets the item's preform as Tag, which the click handlers cast back
    /// to C_Preform.
    /// </summary>
    private void MenuSort(TreeViewItem Item)
    {
        ContextMenu myMenu = new ContextMenu();
        
        MenuItem Mi;

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Up");
        PackIcon MyIcon = new PackIcon();
        MyIcon.Kind = PackIconKind.ChevronUpCircle;
        Mi.Icon = MyIcon;        
        Mi.Click += this.Up_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Down");
        MyIcon = new PackIcon();
        MyIcon.Kind = PackIconKind.ChevronDownCircle;
        Mi.Icon = MyIcon;
        Mi.Click += this.Down_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Move");
        MyIcon = new PackIcon();
        MyIcon.Kind = PackIconKind.ViewSplitHorizontal;
        Mi.Icon = MyIcon;
        Mi.Click += this.Move_Click;
        myMenu.Items.Add(Mi);

        Item.ContextMenu = myMenu;
    }

    private void Up_Click(object sender, RoutedEventArgs e)
    {
        var send = (MenuItem)sender;
        C_Preform aTag = (C_Preform)send.Tag;

        if (aTag != null)
        {
            // The order is changed in Sorting, then the sort tree is rebuilt here directly so the
            // new order shows at once; the project tree is left untouched.
            this.myView.myMillingData.Sorting.Up(aTag);
        }

        this.ReloadSort();
    }

    private void Down_Click(object sender, RoutedEventArgs e)
    {
        var send = (MenuItem)sender;
        C_Preform aTag = (C_Preform)send.Tag;

        if (aTag != null)
        {
            this.myView.myMillingData.Sorting.Down(aTag);
        }

        this.ReloadSort();
    }

    private void Move_Click(object sender, RoutedEventArgs e)
    {
        var send = (MenuItem)sender;
        C_Preform aTag = (C_Preform)send.Tag;

        if (aTag != null)
        {
            // ShowDialog blocks until the dialog closes, so ReloadSort below runs afterwards
            // whatever the dialog did.
            W_MoveSort WMoveSort = new W_MoveSort(this.myView.myMillingData, aTag);
            WMoveSort.ShowDialog();
        }

        this.ReloadSort();
    }
    #region Project
    /// <summary>
    /// Reload the tree
    /// </summary>
    private void ReloadProject()
    {
        // Root order is fixed: project, then Profile and Profile2 when present, then the preforms
        // node.
        this.TVProject.Items.Clear();
        this.ProjectTree();
        if (this.myView.myMillingData.Profile != null)
        {
            this.ProfileTree(this.myView.myMillingData.Profile);

        }

        if (this.myView.myMillingData.Profile2 != null)
        {
            this.ProfileTree(this.myView.myMillingData.Profile2);

        }

        this.PreformsTree();
    }
    
    /// <summary>
    /// Tree of the project
    /// </summary>
    private void ProjectTree()
    {
        // Level Project
        TreeViewItem ProjectItem = new TreeViewItem();
        // The project node and its children get no Tag, so selecting them highlights nothing and
        // double-clicking them does nothing.
        ProjectItem.Header = C_Program.TextWithImage(this.myView.myMillingData.Name, C_Program.TypeOfImage.File);
        ProjectItem.ToolTip = this.myView.myMillingData.Name;
        CreateProjectMenu(ProjectItem);
        // Level 1
        TreeViewItem Item = new TreeViewItem();
        Item.Header = C_Program.TextWithImage(Translations.Languages.GetTranslation("Automatic sort") + ": " + this.myView.myMillingData.AutomaticSort.ToString(), C_Program.TypeOfImage.File);

        // Level 1
        TreeViewItem Item2 = new TreeViewItem();
        // The Side value's enum name is itself used as a translation key, so each side value needs
        // its own translation entry.
        Item2.Header = C_Program.TextWithImage(Translations.Languages.GetTranslation("Side") + ": " + Translations.Languages.GetTranslation(this.myView.myMillingData.Side.ToString()), C_Program.TypeOfImage.File);

        // Structure
        ProjectItem.Items.Add(Item);
        ProjectItem.Items.Add(Item2);
        this.TVProject.Items.Add(ProjectItem);
    }

    /// <summary>
    /// Tree of the profile
    /// </summary>
    /// <param name="Profile"></param>
    private void ProfileTree(C_Profile Profile)
    {
        // Level Profile
        TreeViewItem ProfileItem = new TreeViewItem();
        // The profile node and all four dimension children share the same Tag and menu, so
        // selecting, double-clicking or using the menu on any of them targets this profile.
        ProfileItem.Header = C_Program.TextWithImage(Profile.Name, C_Program.TypeOfImage.Figure);
        ProfileItem.ToolTip = Profile.Name;
        ProfileItem.Tag = Profile;
        CreateProfileMenu(ProfileItem);

        // Level 1
        TreeViewItem Item = new TreeViewItem();
        Item.Header = C_Program.TextWithImage(Translations.Languages.GetTranslation("Width") + ": " + C_Program.FormatNumber(Profile.Width, 1, 2), C_Program.TypeOfImage.Measure);
        Item.ToolTip = Profile.Name;
        Item.Tag = Profile;
        CreateProfileMenu(Item);

        // Level 1
        TreeViewItem Item2 = new TreeViewItem();
        Item2.Header = C_Program.TextWithImage(Translations.Languages.GetTranslation("Height") + ": " + C_Program.FormatNumber(Profile.Height, 1, 2), C_Program.TypeOfImage.Measure);
        Item2.ToolTip = Profile.Name;
        Item2.Tag = Profile;
        CreateProfileMenu(Item2);

        // Level 1
        TreeViewItem Item3 = new TreeViewItem();
        Item3.Header = C_Program.TextWithImage(Translations.Languages.GetTranslation("Length") + ": " + C_Program.FormatNumber(Profile.Length, 1, 2), C_Program.TypeOfImage.Measure);
        Item3.ToolTip = Profile.Name;
        Item3.Tag = Profile;
        CreateProfileMenu(Item3);

        // Level 1
        TreeViewItem Item4 = new TreeViewItem();
        Item4.Header = C_Program.TextWithImage(Translations.Languages.GetTranslation("Thickness") + ": " + C_Program.FormatNumber(Profile.Thickness, 1, 2), C_Program.TypeOfImage.Measure);
        Item4.ToolTip = Profile.Name;
        Item4.Tag = Profile;
        CreateProfileMenu(Item4);

        // Structure
        ProfileItem.Items.Add(Item);
        ProfileItem.Items.Add(Item2);
        ProfileItem.Items.Add(Item3);
        ProfileItem.Items.Add(Item4);

        // Add to the tree
        this.TVProject.Items.Add(ProfileItem);
    }

    /// <summary>
    /// Tree of the preforms
    /// </summary>
    private void PreformsTree()
    {
        // Level Preforms
        TreeViewItem PreformItem = new TreeViewItem();
        // Only two levels of preforms are built: top-level preforms and their direct children,
        // each followed by its parameters.
        PreformItem.Header = C_Program.TextWithImage(Translations.Languages.GetTranslation("Preforms"), C_Program.TypeOfImage.Clicking);
        CreateAllPreformsMenu(PreformItem);
        
        foreach (C_Preform aPreform in this.myView.myMillingData.ListOfPreforms)
        {
            TreeViewItem item = new TreeViewItem();
            item.Tag = aPreform;
            item.Header = C_Program.TextWithImage(aPreform.Name, aPreform.Image);
            item.ToolTip = aPreform.Type.ToString();

            // Only top-level groups get the group menu with Ungroup; children below always get the
            // plain preform menu.
            if (aPreform.Type == C_Preform.TypeOfPreform.Group)
            {
                CreateGroupMenu(item);
            }
            else
            {
                CreatePreformMenu(item);
            }
            
            // Preform Parameters
            foreach (Parameter Par in aPreform.ListOfParameters)
            {
                TreeViewItem ParameterItem = new TreeViewItem();
                // Parameter items are tagged with their owning preform, so selecting or
                // double-clicking a parameter acts on that preform.
                ParameterItem.Tag = aPreform;
                ParameterItem.Header = C_Program.TextWithImage(Par.DisplayName + ": " + C_Program.FormatNumber(Par.Value, 1, 2), C_Program.TypeOfImage.Measure);
                CreatePreformMenu(ParameterItem);
                item.Items.Add(ParameterItem);
            }

            // Children appear after the parameter items of their parent.
            if (aPreform.ListOfPreforms.Count > 0)
            {
                foreach (C_Preform aChild in aPreform.ListOfPreforms)
                {
                    TreeViewItem child = new TreeViewItem();
                    child.Tag = aChild;
                    child.Header = C_Program.TextWithImage(aChild.Name, aChild.Image);
                    child.ToolTip = aChild.Type.ToString();
                    CreatePreformMenu(child);
                    // Child Parameters
                    foreach (Parameter Par in aChild.ListOfParameters)
                    {
                        TreeViewItem ParameterItem = new TreeViewItem();
                        ParameterItem.Tag = aChild;
                        ParameterItem.Header = C_Program.TextWithImage(Par.DisplayName + ": " + C_Program.FormatNumber(Par.Value, 1, 2), C_Program.TypeOfImage.Measure);
                        CreatePreformMenu(ParameterItem);
                        child.Items.Add(ParameterItem);
                    }
                   item.Items.Add(child);
                }
            }

            PreformItem.Items.Add(item);
        }
        

        
        this.TVProject.Items.Add(PreformItem);
    }

    private void MyTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Only TVProject is inspected, whichever tree raised the event.
        if (this.TVProject.SelectedItem != null)
        {
            TreeViewItem Item = (TreeViewItem)this.TVProject.SelectedItem;

            if (Item.Tag != null)
            {
                // Profiles are tested first because their tags are not preforms; a null Profile
                // just makes Equals false. Any other tag is cast to C_Preform.
                if (Item.Tag.Equals(this.myView.myMillingData.Profile))
                {
                    this.myView.OpenProfile();
                }
                else if (Item.Tag.Equals(this.myView.myMillingData.Profile2))
                {
                    this.myView.OpenProfile2();
                }
                else
                {
                    C_Preform aPreform = (C_Preform)Item.Tag;
                    this.myView.OpenPreform(aPreform);
                }
            }
        }

    }


    private void CreateProjectMenu(TreeViewItem Item)
    {
        ContextMenu myMenu = new ContextMenu();
        MenuItem Mi;

        Mi = new MenuItem();
        Mi.Header = Translations.Languages.GetTranslation("Edit");
        Mi.Click += this.EditPoject_Click;
        myMenu.Items.Add(Mi);

        Item.ContextMenu = myMenu;
    }

    private void EditPoject_Click(object sender, RoutedEventArgs e)
    {
        // After the project dialog returns, only the project tree is rebuilt so changed name, side
        // or sort settings show; the sort tree keeps its items.
        this.myView.OpenProject();
        this.ReloadProject();
    }
    #endregion Project

    #region Profiles
    private void CreateProfileMenu(TreeViewItem Item)
    {
        ContextMenu myMenu = new ContextMenu();
        MenuItem Mi;

        Mi = new MenuItem();
        // The item's profile is copied so EditProfile_Click can tell Profile from Profile2.
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Edit");
        Mi.Click += this.EditProfile_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Ghost");
        Mi.Click += this.GhostProfile_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Delete");
        Mi.Click += this.RemoveProfile_Click;
        myMenu.Items.Add(Mi);

        Item.ContextMenu = myMenu;
    }

    private void EditProfile_Click(object sender, RoutedEventArgs e)
    {
        MenuItem mi = (MenuItem)sender;
        C_Profile Profile = (C_Profile)mi.Tag;

        // Two separate checks rather than else-if; the profile is matched by reference against
        // both slots.
        if (Profile == this.myView.myMillingData.Profile)
        {
            this.myView.OpenProfile();
        }

        if (Profile == this.myView.myMillingData.Profile2)
        {
            this.myView.OpenProfile2();
        }
    }

    private void GhostProfile_Click(object sender, RoutedEventArgs e)
    {
        // The flag is read from Profile and the menu's Tag is not used, so the same toggle runs
        // from Profile and Profile2 items.
        this.myView.Ghost(!this.myView.myMillingData.Profile.Ghost);
    }

    private void RemoveProfile_Click(object sender, RoutedEventArgs e)
    {
        // Remove is called without the menu's Tag, so the view decides what is removed.
        this.myView.Remove();
    }
    #endregion Profiles

    #region Preforms
    private void CreateAllPreformsMenu(TreeViewItem Item)
    {
        ContextMenu myMenu = new ContextMenu();
        MenuItem Mi;

        Mi = new MenuItem();
        Mi.Header = Translations.Languages.GetTranslation("Clean");
        Mi.Click += this.ClearAllPreforms_Click;
        myMenu.Items.Add(Mi);

        Item.ContextMenu = myMenu;
    }

    private void ClearAllPreforms_Click(object sender, RoutedEventArgs e)
    {
        // Clears through the view; LastPreform is not changed here.
        this.myView.ClearPreforms();
    }

    /// <summary>
    /// Shared by plain preforms, group children and parameter items; every entry carries the owning
    /// preform as Tag.
    /// </summary>
    private void CreatePreformMenu(TreeViewItem Item)
    {
        ContextMenu myMenu = new ContextMenu();
        MenuItem Mi;

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Edit");
        Mi.Click += this.EditPreform_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Add as template");
        Mi.Click += this.AddTemplate_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Delete");
        Mi.Click += this.RemovePreform_Click;
        myMenu.Items.Add(Mi);

        Item.ContextMenu = myMenu;
    }

    private void CreateGroupMenu(TreeViewItem Item)
    {
        ContextMenu myMenu = new ContextMenu();
        MenuItem Mi;

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Edit");
        Mi.Click += this.EditPreform_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        // This entry uses the key "Add template", while the preform menu uses "Add as template",
        // so each needs its own translation.
        Mi.Header = Translations.Languages.GetTranslation("Add template");
        Mi.Click += this.AddTemplate_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Ungroup");
        Mi.Click += this.UnGroupPreform_Click;
        myMenu.Items.Add(Mi);

        Mi = new MenuItem();
        Mi.Tag = Item.Tag;
        Mi.Header = Translations.Languages.GetTranslation("Delete");
        Mi.Click += this.RemovePreform_Click;
        myMenu.Items.Add(Mi);

        Item.ContextMenu = myMenu;
    }

    private void EditPreform_Click(object sender, RoutedEventArgs e)
    {
        MenuItem mi = (MenuItem)sender;
        C_Preform aPreform = (C_Preform)mi.Tag;
        this.myView.OpenPreform(aPreform);
    }

    private void UnGroupPreform_Click(object sender, RoutedEventArgs e)
    {
        MenuItem mi = (MenuItem)sender;
        C_Preform aPreform = (C_Preform)mi.Tag;
        // The group preform from the Tag is passed to the view to be split up.
        this.myView.UnGroup(aPreform);
    }

    private void AddTemplate_Click(object sender, RoutedEventArgs e)
    {
        MenuItem mi = (MenuItem)sender;
        C_Preform aPreform = (C_Preform)mi.Tag;
        // The template dialog is modal and receives the preform; the trees are not rebuilt
        // afterwards.
        W_Text Template = new W_Text(aPreform);
        Template.ShowDialog();
    }

    private void RemovePreform_Click(object sender, RoutedEventArgs e)
    {
        MenuItem mi = (MenuItem)sender;
        C_Preform aPreform = (C_Preform)mi.Tag;
        // Removal goes through the view with the preform from the menu's Tag.
        this.myView.Remove(aPreform);
        // The removed preform must not stay as LastPreform, or a later deselect would call Select
        // on it; another highlighted preform stays tracked.
        if (this.LastPreform == aPreform) this.LastPreform = null;
    }
    #endregion Preforms

    private void OnChangeLanguage()
    {
        // Only the tab headers are updated; tree headers are translated as they are built, so they
        // switch language on the next rebuild.
        this.TabProject.Header = Translations.Languages.GetTranslation("Project");
        this.TabSort.Header = Translations.Languages.GetTranslation("Sort");
    }

    /// <summary>
    /// Matches MyView_ChangeDraw's signature so Dispatcher.Invoke can call it back on the UI
    /// thread.
    /// </summary>
    private delegate void DelegateChangeDraw();
}
