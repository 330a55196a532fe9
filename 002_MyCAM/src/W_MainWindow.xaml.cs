/*
 * Starts the program's settings, tools, templates, macros and languages when the main window
 * loads, then shapes the menus for one of two modes. With IsAlsoCuttingMachine set, the window
 * offers a visualization panel (the left side) and a list of cuts; otherwise it offers left, right
 * and double milling sides. Most menu handlers pass the command to whichever panel is visible, so
 * it reaches only the one on screen. The static LeftView, RightView and DoubleView handles are set
 * while loading, and later handlers rely on them. With synchronizing on, four file watchers reload
 * tools, clamp, machine and profile settings on the UI thread after their files are written.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MyCAM.Classes;
using MyCAM.CuttingAndMilling;
using MyCAM.Input;
using MyCAM.Optimizers.PreformMacros;
using MyCAM.Optimizers.ProjectMacros;
using MyCAM.Optimizers.Templates;
using MyCAM.Project;
using MyCAM.Settings;
using MyCAM.Tools;
using MyCAM.View;
using ElvoVan.Common.UI;
using ElvoVan.Translations;

namespace MyCAM;

public partial class W_MainWindow : Window
{
    public W_MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs the whole startup in a fixed order. The language files load in the background while the
    /// settings load synchronously. The mode-dependent menus and panels are set up before the
    /// licence check. The stored style and language are applied last. Each settings class gets
    /// Initialize(false) here, while the file watchers below call Initialize(true) on a reload.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Initialize Program
        C_Program.Refresh();

        // Initialize Languages; the loading is awaited before a language is chosen at the end.
        Task loadingLanguages = Languages.Initialize(C_Program.PathLanguages);

        // Initialize 	Profiles Settings
        C_ProfilesSettings.Initialize(false);

        // Initialize Machine Settings
        C_MachineSettings.Initialize(false);

        // Initialize Clamp Settings
        C_ClampSettings.Initialize(false);

        // Initialize App Settings
        C_AppSettings.Initialize();

        // Initialize Templates
        C_Templates.Initialize();

        // Initialize Preform Macros
        C_Macros.Initialize();

        // Initialize tools
        C_Tools.Initialize(false);

        // Change some tooltip
        B_InsertCircle.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.Circle, @"-");
        B_InsertRectangle.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.Rectangle, @"-");
        B_InsertKeySlot.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.KeySlot, @"-");
        B_InsertSlot.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.Slot, @"-");
        B_InsertHole.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.Hole, @"-");
        B_InsertSideMilling.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.SideMilling, @"-");

        // Enable UIs
        ListOfCuts.Visibility = Visibility.Visible;
        // All four panels start visible; the mode branch below hides the ones its mode does not
        // use, through ChangeView or ChangeSide.
        LeftSide.Visibility = Visibility.Visible;
        RightSide.Visibility = Visibility.Visible;
        DoubleSide.Visibility = Visibility.Visible;

        // Cutting mode removes the side-switch menus and the preform macros entries and shows the
        // list of cuts. ChangeView(1) hides the left panel until Visualization is chosen, and the
        // right and double panels stay hidden for good. The list gets a reference to this window,
        // which is why ChangeView is public.
        if (C_AppSettings.Current.IsAlsoCuttingMachine)
        {
            M_Main.Items.Remove(M_Left);
            M_Main.Items.Remove(M_Right);
            M_Main.Items.Remove(M_Double);
            M_File.Items.Remove(SeparatorPreformMacros);
            M_File.Items.Remove(M_PreformMacros);
            ChangeView(1);
            RightSide.Visibility = DoubleSide.Visibility = Visibility.Hidden;
            ListOfCuts.MainWindow = this; // I need a reference
        }
        else
        {
            // Milling mode drops the visualization and list entries and selects the left side.
            // ChangeSide(0) removes the preform macros entries and puts them back right after the
            // preform import entry. The insert-project entry and its separator go, leaving the
            // project-macro insert.
            M_Main.Items.Remove(M_Visualization);
            M_Main.Items.Remove(M_ListOfCuts);
            ListOfCuts.Visibility = Visibility.Hidden;
            ChangeSide(0);
            M_Insert.Items.Remove(B_InsertProject); // Insteat of it B_InsertProjectMacro
            M_Insert.Items.Remove(SeparatorInsertProject);
        }

        // View of all sides
        LeftView = LeftSide.myViewer.View;
        RightView = RightSide.myViewer.View;
        DoubleView = DoubleSide.myViewer.View;
        // Each side's milling data is tagged with the side it belongs to. The three static view
        // handles are null until these assignments run, so handlers such as B_CleanAll_Click or
        // Double_Click depend on loading having reached this point.
        LeftView.myMillingData.Side = Project.C_MillingData.TypeOfSide.Left;
        RightView.myMillingData.Side = Project.C_MillingData.TypeOfSide.Right;
        DoubleView.myMillingData.Side = Project.C_MillingData.TypeOfSide.Double;

        // Setting of Settings Menu
        if (!C_AppSettings.Current.ShowClampSettings) M_Settings.Items.Remove(B_Clamps);
        // The clamp and machine dialogs are reachable only when the app settings allow them;
        // otherwise their menu entries are removed for this session.
        if (!C_AppSettings.Current.ShowMachineSettings) M_Settings.Items.Remove(B_Machine);

        // Symbolic startup of licence
        if (!await C_Program.Initialize()) 
        {
            // A false result from the licence start closes the window.
            Close();
        }

        // Red color key
        KeyDown += W_MainWindow_KeyDown;

        // Continue last project
        if (C_AppSettings.Current.LastProject != string.Empty &&
            File.Exists(C_AppSettings.Current.LastProject) && C_Program.LicenseActivated)
            C_File.Open(C_AppSettings.Current.LastProject, C_AppSettings.Current.IsProjectAlsoCutting);
        // The last project is reopened only when its stored path is non-empty, the file exists and
        // the licence is active, and it passes the stored IsProjectAlsoCutting flag. Without an
        // active licence, a FailedToActivateLicense state is added instead.
        if (!C_Program.LicenseActivated)
            C_States.Add(C_States.TypeState.FailedToActivateLicense);

        // Folder watcher
        if (C_AppSettings.Current.Synchronize) StartMonitoring();

        // Initialize last style and add on ChangeStyle event
        C_Style.ChangeStyle += OnChangeStyle;
        // The handler is subscribed before LoadSetting applies the stored style, so the menu
        // background can follow the style set here, not only later changes.
        LoadSetting();

        // A missing languages folder is reported, and the texts stay untranslated.
        try { await loadingLanguages; }
        catch (Exception ex) { C_States.Add(C_States.TypeState.ErrorOpening, C_States.Exception(ex.Message)); }

        // Change language - this must be the last, here has to be the event call from language setting! And this changes the titles
        Languages.OnChangeLanguage += OnChangeLanguage;
        // Subscribing before SetLanguage lets OnChangeLanguage write every menu header for the
        // stored language, including those of entries removed above.
        Languages.SetLanguage(C_AppSettings.Current.Language);
    }

    /// <summary>
    /// Enter ends any viewport manipulation in all three side viewers, visible or not. Space
    /// deletes only in the side views currently shown.
    /// </summary>
    private void W_MainWindow_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // FinishManipulation runs only on viewports whose select-view mode is off, and before
            // DisableSelectView. Swapping the two steps would make every viewport look finished
            // and skip the call.
            if (!LeftSide.myViewer.UC_Viewports.IsEnabledSelectView)
                LeftSide.myViewer.UC_Viewports.FinishManipulation();
            if (!RightSide.myViewer.UC_Viewports.IsEnabledSelectView)
                RightSide.myViewer.UC_Viewports.FinishManipulation();
            if (!DoubleSide.myViewer.UC_Viewports.IsEnabledSelectView)
                DoubleSide.myViewer.UC_Viewports.FinishManipulation();

            LeftSide.myViewer.UC_Viewports.DisableSelectView();
            RightSide.myViewer.UC_Viewports.DisableSelectView();
            DoubleSide.myViewer.UC_Viewports.DisableSelectView();
        }

        if (e.Key == Key.Space)
        {
            // In cutting mode only the left panel can be visible, so Space acts on the left view
            // alone there.
            if (LeftSide.IsVisible)
                LeftView.Delete();
            if (RightSide.IsVisible)
                RightView.Delete();
            if (DoubleSide.IsVisible)
                DoubleView.Delete();
        }
    }

    #region Functions

    /// <summary>
    /// Static handles to the three side views, assigned in Window_Loaded. The null! default means
    /// reading them earlier yields null. Being static, they can be reached without an instance of
    /// this window.
    /// </summary>
    public static C_View LeftView { get; set; } = null!;
    public static C_View RightView { get; set; } = null!;
    public static C_View DoubleView { get; set; } = null!;

    /// <summary>
    /// Applies the stored style and each side's view settings. Called at startup and again after
    /// the application settings dialog closes, so edits there take effect at once.
    /// </summary>
    private void LoadSetting()
    {
        // Style
        C_Style.SetStyle(C_AppSettings.Current.Style);

        // ViewSettings
        LeftSide.LoadSettings();
        RightSide.LoadSettings();
        DoubleSide.LoadSettings();
    }


    /// <summary>
    /// Only Dark and Light change the menu background; any other style value leaves the current
    /// background as it is.
    /// </summary>
    private void OnChangeStyle(C_Style.Styles theStyle)
    {
        switch (theStyle)
        {
            case C_Style.Styles.Dark:
                M_Main.Background = Brushes.Gray;
                break;
            case C_Style.Styles.Light:
                M_Main.Background = Brushes.DarkGray;
                break;
        }
    }

    /// <summary>
    /// Rewrites every menu header from the current translations, including entries removed from
    /// their menus, so a reinserted entry such as M_PreformMacros already has the right text. The "
    /// [DXF]" suffixes are appended untranslated.
    /// </summary>
    private void OnChangeLanguage()
    {
        M_File.Header = Languages.GetTranslation("File");
        B_OpenProject.Header = Languages.GetTranslation("Open project");
        B_SaveProject.Header = Languages.GetTranslation("Save project");
        B_SaveProjectAs.Header = Languages.GetTranslation("Save project as");
        B_CloseProject.Header = Languages.GetTranslation("Close project");
        B_ImportProfile.Header = Languages.GetTranslation("Import profile") + @" [DXF]";
        B_ImportPreform.Header = Languages.GetTranslation("Import preform") + @" [DXF]";
        M_PreformMacros.Header = Languages.GetTranslation("Preform macros");
        B_OpenXml.Header = Languages.GetTranslation("Open xml");
        B_ReadCode.Header = Languages.GetTranslation("Read code");
        B_SaveAsMacro.Header = Languages.GetTranslation("Save macro");
        B_OpenMacros.Header = Languages.GetTranslation("Open macro");
        B_HelpFile.Header = Languages.GetTranslation("Help file");
        M_ProjectMacros.Header = Languages.GetTranslation("Project macros");
        B_OpenProjectMacro.Header = Languages.GetTranslation("Open project");
        B_SaveProjectMacro.Header = Languages.GetTranslation("Save project");
        B_SaveProjectMacroAs.Header = Languages.GetTranslation("Save project as");
        B_EditScriptProjectMacro.Header = Languages.GetTranslation("Edit script");
        B_EditSettingsProjectMacro.Header = Languages.GetTranslation("Edit settings");
        B_OpenFormatOpenFile.Header = Languages.GetTranslation("Open file (open format)");
        B_OpenFormatReadCode.Header = Languages.GetTranslation("Read code (open format)");
        B_Clean.Header = Languages.GetTranslation("Clean current side");
        B_CleanAll.Header = Languages.GetTranslation("Clean all sides");
        M_Insert.Header = Languages.GetTranslation("Insert");
        B_InsertProject.Header = Languages.GetTranslation("Project");
        B_InsertProjectMacro.Header = Languages.GetTranslation("Project macro");
        B_InsertProfile.Header = Languages.GetTranslation("Profile") + @" [DXF]";
        B_InsertPreform.Header = Languages.GetTranslation("Preform") + @" [DXF]";
        B_InsertRectProfile.Header = Languages.GetTranslation("Rectangular profile");
        B_InsertTemplates.Header = Languages.GetTranslation("Templates");
        B_InsertCircle.Header = Languages.GetTranslation("Circle");
        B_InsertRectangle.Header = Languages.GetTranslation("Rectangle");
        B_InsertKeySlot.Header = Languages.GetTranslation("Key slot");
        B_InsertSlot.Header = Languages.GetTranslation("Slot");
        B_InsertHole.Header = Languages.GetTranslation("Hole");
        B_InsertSideMilling.Header = Languages.GetTranslation("Side milling");
        M_Settings.Header = Languages.GetTranslation("Settings");
        B_Tool.Header = Languages.GetTranslation("Tools");
        B_Loader.Header = Languages.GetTranslation("Loader");
        B_App.Header = Languages.GetTranslation("Application");
        B_Machine.Header = Languages.GetTranslation("Machine");
        B_Clamps.Header = Languages.GetTranslation("Clamps");
        B_Profiles.Header = Languages.GetTranslation("Profiles");
        B_Backup.Header = Languages.GetTranslation("Backup");
        B_Restore.Header = Languages.GetTranslation("Restore");
        M_About.Header = Languages.GetTranslation("About");
        M_Visualization.Header = Languages.GetTranslation("Visualization");
        M_ListOfCuts.Header = Languages.GetTranslation("List of cuts");
        M_Left.Header = Languages.GetTranslation("Left");
        M_Right.Header = Languages.GetTranslation("Right");
        M_Double.Header = Languages.GetTranslation("Double");
    }

    #endregion

    #region File

    // File
    private void B_OpenProject_Click(object sender, RoutedEventArgs e)
    {
        // ChangeSide and ChangeView each leave one panel of their group visible, so these
        // IsVisible checks send the command to the panel on screen. Open(false) here and
        // Open(true) in B_InsertProject_Click select opening a project versus inserting one.
        if (ListOfCuts.IsVisible) C_ListOfCuts.Open();
        if (LeftSide.IsVisible) LeftSide.myViewer.View.Open(false);
        if (RightSide.IsVisible) RightSide.myViewer.View.Open(false);
        if (DoubleSide.IsVisible) DoubleSide.myViewer.View.Open(false);
    }

    /// <summary>
    /// Saving follows the same visibility routing as opening.
    /// </summary>
    private void B_SaveProject_Click(object sender, RoutedEventArgs e)
    {
        if (ListOfCuts.IsVisible) C_ListOfCuts.Save();
        if (LeftSide.IsVisible) LeftSide.myViewer.View.Save();
        if (RightSide.IsVisible) RightSide.myViewer.View.Save();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.View.Save();
    }

    private void B_SaveProjectAs_Click(object sender, RoutedEventArgs e)
    {
        if (ListOfCuts.IsVisible) C_ListOfCuts.SaveAs();
        if (LeftSide.IsVisible) LeftSide.myViewer.View.SaveAs();
        if (RightSide.IsVisible) RightSide.myViewer.View.SaveAs();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.View.SaveAs();
    }

    /// <summary>
    /// Profile and preform import share one viewer Import method; true here selects a profile, and
    /// false in the handler below selects a preform.
    /// </summary>
    private void B_ImportProfile_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.Import(true);
        if (RightSide.IsVisible) RightSide.myViewer.Import(true);
        if (DoubleSide.IsVisible) DoubleSide.myViewer.Import(true);
    }

    private void B_ImportPreform_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.Import(false);
        if (RightSide.IsVisible) RightSide.myViewer.Import(false);
        if (DoubleSide.IsVisible) DoubleSide.myViewer.Import(false);
    }

    private void B_OpenXml_Click(object sender, RoutedEventArgs e)
    {
        // The XML, read-code and macro commands always use the left viewer, whichever side is
        // shown.
        LeftSide.myViewer.OpenXml();
    }

    private void B_ReadCode_Click(object sender, RoutedEventArgs e)
    {
        LeftSide.myViewer.ReadCode();
    }

    private void B_SaveAsMacro_Click(object sender, RoutedEventArgs e)
    {
        LeftSide.myViewer.SaveMacro();
    }

    private void B_OpenMacros_Click(object sender, RoutedEventArgs e)
    {
        LeftSide.myViewer.OpenMacros();
    }

    private void B_HelpFile_Click(object sender, RoutedEventArgs e)
    {
        C_Macros.HelpFile();
    }

    private void B_OpenProjectMacro_Click(object sender, RoutedEventArgs e)
    {
        // Project macro commands act only while the left panel is visible, and work on the left
        // view's milling data. Save's second argument is false for Save and true for Save As.
        if (LeftSide.IsVisible) C_ProjectMacrosManager.Open(LeftSide.myViewer.View.myMillingData);
    }

    private void B_SaveProjectMacro_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) C_ProjectMacrosManager.Save(LeftSide.myViewer.View.myMillingData, false);
    }

    private void B_SaveProjectMacroAs_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) C_ProjectMacrosManager.Save(LeftSide.myViewer.View.myMillingData, true);
    }

    private void B_EditScriptProjectMacro_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) C_ProjectMacrosScript.Edit();
    }

    private void B_EditSettingsProjectMacro_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) C_ProjectMacrosSettings.Edit();
    }

    private void B_OpenFormatOpenFile_Click(object sender, RoutedEventArgs e)
    {
        // The open-format file command depends on the mode: in cutting mode it reads into the list
        // of cuts, otherwise into the milling data.
        if (C_AppSettings.Current.IsAlsoCuttingMachine)
            C_InputListOfCuts.Run();
        else
            C_InputMillingData.OpenFile();
    }

    private void B_OpenFormatReadCode_Click(object sender, RoutedEventArgs e)
    {
        // The reader gets all three views so it can fill whichever sides the code describes.
        C_InputMillingData.ReadCode(LeftView, RightView, DoubleView);
    }

    /// <summary>
    /// Clears the current panel and resets the stored last project, then saves the app settings, so
    /// the next startup does not reopen it. In cutting mode the left view is cleared with a first
    /// argument of false, and the last project is reset only when the list of cuts is shown. In
    /// milling mode each visible side is cleared with true.
    /// </summary>
    private void B_Clean_Click(object sender, RoutedEventArgs e)
    {
        // Clear
        if (C_AppSettings.Current.IsAlsoCuttingMachine)
        {
            if (LeftSide.IsVisible) LeftView.Clear(false, false);
            if (ListOfCuts.IsVisible)
            {
                C_ListOfCuts.Clear();
                C_AppSettings.Current.LastProject = string.Empty;
                C_AppSettings.Save(false, true);
            }
        }
        else
        {
            if (LeftSide.IsVisible) LeftView.Clear(true, false);
            if (RightSide.IsVisible) RightView.Clear(true, false);
            if (DoubleSide.IsVisible) DoubleView.Clear(true, false);

            C_AppSettings.Current.LastProject = string.Empty;
            C_AppSettings.Save(false, true);
        }

        // Reload || ListOfCuts Cut from view
        if (ListOfCuts.IsVisible) C_ListOfCuts.Clear();
    }

    /// <summary>
    /// Clears all three views and the list of cuts whatever the mode or visibility, then forgets
    /// and saves the last project.
    /// </summary>
    private void B_CleanAll_Click(object sender, RoutedEventArgs e)
    {
        // Clear
        LeftView.Clear(true, false);
        RightView.Clear(true, false);
        DoubleView.Clear(true, false);
        C_ListOfCuts.Clear();
        C_AppSettings.Current.LastProject = string.Empty;
        C_AppSettings.Save(false, true);
    }

    #endregion

    #region Insert

    // Insert
    private void B_InsertProject_Click(object sender, RoutedEventArgs e)
    {
        // Inserting a project reuses View.Open with true, adding to the left side instead of
        // replacing it as B_OpenProject_Click does.
        if (LeftSide.IsVisible) LeftSide.myViewer.View.Open(true);
    }

    private void B_InsertProjectMacro_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) C_ProjectMacrosManager.Insert(LeftSide.myViewer.View.myMillingData);
    }

    /// <summary>
    /// Each insert command below goes to the visible side viewer, as the File handlers do.
    /// </summary>
    private void B_InsertProfile_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.OpenProfile();
        if (RightSide.IsVisible) RightSide.myViewer.OpenProfile();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.OpenProfile();
    }

    private void B_InsertPreform_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.OpenPreform();
        if (RightSide.IsVisible) RightSide.myViewer.OpenPreform();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.OpenPreform();
    }

    private void B_InsertRectProfile_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawProfile();
        if (RightSide.IsVisible) RightSide.myViewer.DrawProfile();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawProfile();
    }

    private void B_InsertTemplates_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawTemplate();
        if (RightSide.IsVisible) RightSide.myViewer.DrawTemplate();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawTemplate();
    }

    private void B_InsertCircle_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawCircle();
        if (RightSide.IsVisible) RightSide.myViewer.DrawCircle();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawCircle();
    }

    private void B_InsertRectangle_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawRectangle();
        if (RightSide.IsVisible) RightSide.myViewer.DrawRectangle();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawRectangle();
    }

    private void B_InsertKeySlot_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawKeySlot();
        if (RightSide.IsVisible) RightSide.myViewer.DrawKeySlot();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawKeySlot();
    }

    private void B_InsertSlot_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawSlot();
        if (RightSide.IsVisible) RightSide.myViewer.DrawSlot();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawSlot();
    }

    private void B_InsertHole_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawHole();
        if (RightSide.IsVisible) RightSide.myViewer.DrawHole();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawHole();
    }

    private void B_InsertSideMilling_Click(object sender, RoutedEventArgs e)
    {
        if (LeftSide.IsVisible) LeftSide.myViewer.DrawSideMilling();
        if (RightSide.IsVisible) RightSide.myViewer.DrawSideMilling();
        if (DoubleSide.IsVisible) DoubleSide.myViewer.DrawSideMilling();
    }

    #endregion

    #region Settings

    // Settings
    private void B_Tool_Click(object sender, RoutedEventArgs e)
    {
        // Settings dialogs are modal.
        W_Tools toolsWindow = new();
        toolsWindow.ShowDialog();
    }

    private void B_Loader_Click(object sender, RoutedEventArgs e)
    {
        W_Loader loaderWindow = new();
        loaderWindow.ShowDialog();
    }

    private void B_App_Click(object sender, RoutedEventArgs e)
    {
        W_AppSettings appSettings = new();
        appSettings.ShowDialog();
        // Only the application settings dialog is followed by LoadSetting.
        LoadSetting();
    }

    private void B_Machine_Click(object sender, RoutedEventArgs e)
    {
        W_MachineSettings machineSettings = new();
        machineSettings.ShowDialog();
    }

    private void B_Clamps_Click(object sender, RoutedEventArgs e)
    {
        W_ClampSettings clampSettings = new();
        clampSettings.ShowDialog();
    }

    private void B_Profiles_Click(object sender, RoutedEventArgs e)
    {
        W_ProfilesSettings profilesSettings = new();
        profilesSettings.ShowDialog();
    }

    private void B_Backup_Click(object sender, RoutedEventArgs e)
    {
        C_Backup.Backup();
    }

    private void B_Restore_Click(object sender, RoutedEventArgs e)
    {
        C_Backup.Restore();
    }

    #endregion

    #region About

    // About
    private void M_About_Click(object sender, RoutedEventArgs e)
    {
        About window = new(Languages.GetTranslation("About"), "MyCAM - 3d", "V3.0.0");
        C_Program.OpenWindow(window, this);
    }

    #endregion

    #region Sides

    // Switch sides
    private void Left_Click(object sender, RoutedEventArgs e)
    {
        // Switches straight to the left side when it already has a profile or the right side has
        // none. Otherwise a W_Side dialog for side 0 asks first, and the switch happens only if
        // its Go is true. For example, an empty left side with a right profile loaded shows the
        // dialog.
        if (LeftView.myMillingData.Profile != null | RightView.myMillingData.Profile == null)
            ChangeSide(0);
        else
        {
            W_Side side = new(0);
            side.ShowDialog();
            if (side.Go) ChangeSide(0);
        }
    }

    /// <summary>
    /// Mirror of Left_Click: goes straight to the right side unless the right side is empty while
    /// the left has a profile, in which case W_Side(1) must confirm.
    /// </summary>
    private void Right_Click(object sender, RoutedEventArgs e)
    {
        if (RightView.myMillingData.Profile != null | LeftView.myMillingData.Profile == null)
            ChangeSide(1);
        else
        {
            W_Side side = new(1);
            side.ShowDialog();
            if (side.Go) ChangeSide(1);
        }
    }

    private void Double_Click(object sender, RoutedEventArgs e)
    {
        // The double side opens directly once it holds both profiles. Otherwise both single sides
        // must exist and fit on the table together, and then W_Side(2) must confirm.
        if (DoubleView.myMillingData.Profile != null & DoubleView.myMillingData.Profile2 != null)
            ChangeSide(2);
        else
        {
            // Each failed check adds its own state, so a missing left and a missing right profile
            // report two states in one click.
            bool run = true;

            // Checking the double side
            if (LeftView.myMillingData.Profile == null)
            {
                C_States.Add(C_States.TypeState.LeftSideDoesntExist);
                run = false;
            }

            if (RightView.myMillingData.Profile == null)
            {
                C_States.Add(C_States.TypeState.RightSideDoesntExist);
                run = false;
            }

            // The run test comes first, so Length is never read from a missing profile. Example:
            // left 2000 plus right 1500 gives 3500, which exceeds a LengthTable of 3000 and
            // reports ProfilesAreTooLong.
            if (run && RightView.myMillingData.Profile.Length + LeftView.myMillingData.Profile.Length >
                C_MachineSettings.Current.LengthTable)
            {
                C_States.Add(C_States.TypeState.ProfilesAreTooLong);
                run = false;
            }

            if (run)
            {
                W_Side side = new(2);
                side.ShowDialog();
                if (side.Go) ChangeSide(2);
            }
        }
    }

    /// <summary>
    /// Hides all three sides and dims their menu entries, then shows and highlights the chosen one;
    /// a value other than 0, 1 or 2 leaves all hidden. The preform macros entries are removed every
    /// time and reinserted only for side 0. If B_ImportPreform sits at index 5, the separator goes
    /// to 6 and the macros menu to 7.
    /// </summary>
    private void ChangeSide(int side)
    {
        LeftSide.Visibility = Visibility.Hidden;
        RightSide.Visibility = Visibility.Hidden;
        DoubleSide.Visibility = Visibility.Hidden;

        M_Left.Opacity = 0.7;
        M_Left.Background = Brushes.Transparent;
        M_Right.Opacity = 0.7;
        M_Right.Background = Brushes.Transparent;
        M_Double.Opacity = 0.7;
        M_Double.Background = Brushes.Transparent;

        M_File.Items.Remove(SeparatorPreformMacros);
        M_File.Items.Remove(M_PreformMacros);

        switch (side)
        {
            case 0:
                LeftSide.Visibility = Visibility.Visible;
                M_Left.Background = Brushes.White;
                M_Left.Opacity = 1;
                int position = M_File.Items.IndexOf(B_ImportPreform);
                M_File.Items.Insert(position + 1, SeparatorPreformMacros);
                M_File.Items.Insert(position + 2, M_PreformMacros);
                break;
            case 1:
                RightSide.Visibility = Visibility.Visible;
                M_Right.Background = Brushes.White;
                M_Right.Opacity = 1;
                break;
            case 2:
                DoubleSide.Visibility = Visibility.Visible;
                M_Double.Background = Brushes.White;
                M_Double.Opacity = 1;
                break;
        }
    }

    #endregion

    #region Views

    private void Visualization_Click(object sender, RoutedEventArgs e)
    {
        ChangeView(0);
    }

    private void ListOfCuts_Click(object sender, RoutedEventArgs e)
    {
        ChangeView(1);
    }

    /// <summary>
    /// Shows the visualization (0) or the list of cuts (1) and highlights its menu entry; any other
    /// value leaves both hidden. The right and double panels are not touched here, because cutting
    /// mode keeps them hidden.
    /// </summary>
    public void ChangeView(int view)
    {
        ListOfCuts.Visibility = Visibility.Hidden;
        LeftSide.Visibility = Visibility.Hidden;

        M_Visualization.Opacity = 0.7;
        M_Visualization.Background = Brushes.Transparent;
        M_ListOfCuts.Opacity = 0.7;
        M_ListOfCuts.Background = Brushes.Transparent;

        switch (view)
        {
            case 0:
                LeftSide.Visibility = Visibility.Visible;
                M_Visualization.Background = Brushes.White;
                M_Visualization.Opacity = 1;
                break;
            case 1:
                ListOfCuts.Visibility = Visibility.Visible;
                M_ListOfCuts.Background = Brushes.White;
                M_ListOfCuts.Opacity = 1;
                break;
        }
    }

    #endregion

    /// <summary>
    /// For each of the tools, clamps, machine and profiles settings, watches the folder of its
    /// ExternalPath, filtered to that one file name and to last-write changes only. Each watcher is
    /// stored in the owning class's static Watcher property and wired to its own handler below.
    /// Called only from Window_Loaded, and only when Synchronize is set.
    /// </summary>
    private void StartMonitoring()
    {
        #region Tools

        // Folder path
        string Path = System.IO.Path.GetDirectoryName(C_Tools.ExternalPath);
        // File name
        string fileName = System.IO.Path.GetFileName(C_Tools.ExternalPath);

        // Create FileSystemWatcher
        C_Tools.Watcher = new FileSystemWatcher(Path!, fileName)
        {
            // Monitor only for file changes
            NotifyFilter = NotifyFilters.LastWrite
        };
        // Events
        C_Tools.Watcher.Changed += Tools_OnFileChanged;

        // Begin monitoring
        C_Tools.Watcher.EnableRaisingEvents = true;

        #endregion

        #region Clamps

        // Folder path
        Path = System.IO.Path.GetDirectoryName(C_ClampSettings.ExternalPath);
        // File name
        fileName = System.IO.Path.GetFileName(C_ClampSettings.ExternalPath);

        // Create FileSystemWatcher
        C_ClampSettings.Watcher = new FileSystemWatcher(Path!, fileName)
        {
            // Monitor only for file changes
            NotifyFilter = NotifyFilters.LastWrite
        };
        // Events
        C_ClampSettings.Watcher.Changed += Clamps_OnFileChanged;

        // Begin monitoring
        C_ClampSettings.Watcher.EnableRaisingEvents = true;

        #endregion

        #region Machine

        // Folder path
        Path = System.IO.Path.GetDirectoryName(C_MachineSettings.ExternalPath);
        // File name
        fileName = System.IO.Path.GetFileName(C_MachineSettings.ExternalPath);

        // Create FileSystemWatcher
        C_MachineSettings.Watcher = new FileSystemWatcher(Path!, fileName)
        {
            // Monitor only for file changes
            NotifyFilter = NotifyFilters.LastWrite
        };
        // Events
        C_MachineSettings.Watcher.Changed += Machine_OnFileChanged;

        // Begin monitoring
        C_MachineSettings.Watcher.EnableRaisingEvents = true;

        #endregion

        #region Profile

        // Folder path
        Path = System.IO.Path.GetDirectoryName(C_ProfilesSettings.ExternalPath);
        // File name
        fileName = System.IO.Path.GetFileName(C_ProfilesSettings.ExternalPath);

        // Create FileSystemWatcher
        C_ProfilesSettings.Watcher = new FileSystemWatcher(Path!, fileName)
        {
            // Monitor only for file changes
            NotifyFilter = NotifyFilters.LastWrite
        };
        // Events
        C_ProfilesSettings.Watcher.Changed += Profile_OnFileChanged;

        // Begin monitoring
        C_ProfilesSettings.Watcher.EnableRaisingEvents = true;

        #endregion
    }


    /// <summary>
    /// Matches the watcher handler signature, so a handler can post itself back to the dispatcher
    /// with the same sender and arguments.
    /// </summary>
    private delegate void DelegatesOnFileChanged(object sender, FileSystemEventArgs e);

    /// <summary>
    /// Watcher events arrive off the UI thread; BeginInvoke posts this handler to the dispatcher,
    /// and the second pass takes the else branch. A locked file skips the reload for that event, so
    /// a later write is needed to load it. An IOException is reported as ErrorOpening with the
    /// path.
    /// </summary>
    private void Tools_OnFileChanged(object sender, FileSystemEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
            Dispatcher.BeginInvoke(new DelegatesOnFileChanged(Tools_OnFileChanged), sender, e);
        else
        {
            try
            {
                if (!C_Program.IsFileLocked(C_Tools.ExternalPath)) C_Tools.Initialize(true);
            }
            catch (IOException ex)
            {
                C_States.Add(C_States.TypeState.ErrorOpening, C_States.FileError(C_Tools.ExternalPath, ex.Message));
            }
        }
    }

    /// <summary>
    /// Same dispatcher pattern and lock check as Tools_OnFileChanged, reloading the clamp settings.
    /// </summary>
    private void Clamps_OnFileChanged(object sender, FileSystemEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
            Dispatcher.BeginInvoke(new DelegatesOnFileChanged(Clamps_OnFileChanged), sender, e);
        else
        {
            try
            {
                if (!C_Program.IsFileLocked(C_ClampSettings.ExternalPath)) C_ClampSettings.Initialize(true);
            }
            catch (IOException ex)
            {
                C_States.Add(C_States.TypeState.ErrorOpening,
                    C_States.FileError(C_ClampSettings.ExternalPath, ex.Message));
            }
        }
    }

    /// <summary>
    /// Same pattern, reloading the machine settings.
    /// </summary>
    private void Machine_OnFileChanged(object sender, FileSystemEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
            Dispatcher.BeginInvoke(new DelegatesOnFileChanged(Machine_OnFileChanged), sender, e);
        else
        {
            try
            {
                if (!C_Program.IsFileLocked(C_MachineSettings.ExternalPath)) C_MachineSettings.Initialize(true);
            }
            catch (IOException ex)
            {
                C_States.Add(C_States.TypeState.ErrorOpening,
                    C_States.FileError(C_MachineSettings.ExternalPath, ex.Message));
            }
        }
    }

    /// <summary>
    /// Same pattern, reloading the profiles settings.
    /// </summary>
    private void Profile_OnFileChanged(object sender, FileSystemEventArgs e)
    {
        if (!Dispatcher.CheckAccess())
            Dispatcher.BeginInvoke(new DelegatesOnFileChanged(Profile_OnFileChanged), sender, e);
        else
        {
            try
            {
                if (!C_Program.IsFileLocked(C_ProfilesSettings.ExternalPath)) C_ProfilesSettings.Initialize(true);
            }
            catch (IOException ex)
            {
                C_States.Add(C_States.TypeState.ErrorOpening,
                    C_States.FileError(C_ProfilesSettings.ExternalPath, ex.Message));
            }
        }
    }
}
