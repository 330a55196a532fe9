/*
 * Hosts the 3D viewport, a toolbar and six side panels (preform, clamp, template, spindle, move,
 * joystick), and routes user commands to one shared C_View. The constructor builds that C_View
 * around the viewport and hands the same instance to every child panel, so they all act on the
 * same scene and milling data. Each panel's IsVisibleChanged handler hides the other panels when
 * it becomes visible, then ChangeVisibility opens or collapses the side area depending on whether
 * any panel is still visible. File, macro and code commands open dialogs and pass the chosen path
 * or code to C_View, C_MillingData or C_Macros. Language and style changes arrive as events
 * subscribed on Loaded, and they refresh tooltips and toolbar colours.
 */
using Microsoft.Win32;
using MyCAM.Classes;
using MyCAM.Input;
using MyCAM.Optimizers.PreformMacros;
using MyCAM.Optimizers.Templates;
using MyCAM.Settings;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MyCAM.View;

public partial class UC_View : UserControl
{
    /// <summary>
    /// Created once in the constructor and never replaced; the child panels, the View property and
    /// every command handler all use this one instance.
    /// </summary>
    private C_View myView;
    public UC_View()
    {
        // Must run first, because the named XAML elements such as UC_Viewports and the panels are
        // not assigned until it returns.
        InitializeComponent();

        // The C_View needs the viewport from UC_Viewports, so it is built before any Initialize
        // call, and each panel then receives the same object.
        myView = new C_View(UC_Viewports.Viewport, this);
        UC_Viewports.Initialize(myView);
        UC_Preform.Initialize(myView);
        UC_Clamp.Initialize(myView);
        UC_Template.Initialize(myView);
        UC_Spindle.Initialize(myView);
        UC_Move.Initialize(myView);
        UC_Joystick.Initialize(myView);
    }
    //
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs once layout exists so the side area starts collapsed when no panel is visible. The
        // mirror tooltips are set here with a fixed "-" text, and OnChangeLanguage does not update
        // them.
        ChangeVisibility();
        B_HorizontalMirror.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.HorizontalMirror, "-");
        B_VerticalMirror.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.VerticalMirror, "-");
        //Languages
        ElvoVan.Translations.Languages.OnChangeLanguage += OnChangeLanguage;
        //Style
        C_Style.ChangeStyle += OnChangeStyle;
    }
    /// <summary>
    /// Gives outside code the same C_View the panels use, so commands issued from elsewhere affect
    /// the same scene.
    /// </summary>
    public C_View View
    {
        get { return myView; }
    }
    //Preform
    private void UC_Preform_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Each panel handler passes its own index (0 to 5) to AllHidden. Hiding the others raises
        // their IsVisibleChanged too, but they are no longer visible, so they only rerun
        // ChangeVisibility. When a panel is hidden, only ChangeVisibility runs.
        if (UC_Preform.IsVisible) AllHidden(0);
        ChangeVisibility();
    }
    //Clamps
    private void UC_Clamp_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (UC_Clamp.IsVisible) AllHidden(1);
        ChangeVisibility();
    }
    //Template
    private void UC_Template_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (UC_Template.IsVisible) AllHidden(2);
        ChangeVisibility();
    }
    //Spindle
    private void UC_Spindle_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (UC_Spindle.IsVisible) AllHidden(3);
        ChangeVisibility();
    }
    //Move
    private void UC_Move_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (UC_Move.IsVisible) AllHidden(4);
        ChangeVisibility();
    }
    //Joystick
    private void UC_Joystick_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (UC_Joystick.IsVisible) AllHidden(5);
        ChangeVisibility();
    }
    //
    private void AllHidden(int Except)
    {
        // Each index 0 to 5 spares exactly one panel. Any other value, such as the 9999 used by
        // Undo and Redo, matches no panel and hides all six. Hidden still keeps the panel's layout
        // space, but IsVisible becomes false, which is what ChangeVisibility tests.
        if (Except != 0) UC_Preform.Visibility = Visibility.Hidden;
        if (Except != 1) UC_Clamp.Visibility = Visibility.Hidden;
        if (Except != 2) UC_Template.Visibility = Visibility.Hidden;
        if (Except != 3) UC_Spindle.Visibility = Visibility.Hidden;
        if (Except != 4) UC_Move.Visibility = Visibility.Hidden;
        if (Except != 5) UC_Joystick.Visibility = Visibility.Hidden;
    }
    //
    private void ChangeVisibility()
    {
        // The non-short-circuit | reads all six flags, and the result equals ||. If any panel is
        // visible, C2 and C3 size to content, C3 keeps at least 400 width and the splitter shows.
        // Otherwise both get zero width and are disabled, so the viewport fills the control.
        if (UC_Preform.IsVisible | UC_Clamp.IsVisible | UC_Template.IsVisible | UC_Spindle.IsVisible | UC_Move.IsVisible | UC_Joystick.IsVisible)
        {
            C3.MinWidth = 400;
            C2.Width = GridLength.Auto;
            C3.Width = GridLength.Auto;
            C2.IsEnabled = true;
            C3.IsEnabled = true;
            Splitter.Visibility = Visibility.Visible;
        }
        else
        {
            C3.MinWidth = 0;
            C2.Width = new GridLength(0);
            C3.Width = new GridLength(0);
            C2.IsEnabled = false;
            C3.IsEnabled = false;
            Splitter.Visibility = Visibility.Hidden;
        }
    }
    //Style
    private void OnChangeStyle(C_Style.Styles theStyle)
    {
        // Only Dark and Light are handled; any other style value leaves the toolbar backgrounds as
        // they were.
        switch (theStyle)
        {
            case C_Style.Styles.Dark:
                ToolBarTray.Background = System.Windows.Media.Brushes.DarkGray;
                ToolBar.Background = System.Windows.Media.Brushes.DarkGray;
                break;
            case C_Style.Styles.Light:
                ToolBarTray.Background = System.Windows.Media.Brushes.WhiteSmoke;
                ToolBar.Background = System.Windows.Media.Brushes.WhiteSmoke;
                break;
        }
    }
    //
    public void Update()
    {
        // Only refreshes the clamps drawn in the view; nothing else is redrawn here.
        myView.UpdateClamps();
    }
    private string ShowFileDialog(bool IsProfile)
    {
        // Opens a DXF picker starting in the user's Documents folder and returns the chosen full
        // path, or an empty string on cancel or error. The IsProfile argument does not change the
        // dialog.
        OpenFileDialog openFileDlg = new OpenFileDialog
        {
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            CheckFileExists = true,
            CheckPathExists = true,
            Title = "MyCAM",
            Filter = "DXF Files (*.dxf)|*.dxf|All files (*.*)|*.*",
            FilterIndex = 1,
            RestoreDirectory = true,
            ShowReadOnly = true
        };
        //
        try
        {
            // OpenFile opens the chosen file to show that it can be read. The stream is disposed
            // at once, and only the path is returned for the importer to open again.
            if (openFileDlg.ShowDialog() == true && openFileDlg.OpenFile() is System.IO.Stream stream)
            {
                stream.Dispose();
                return openFileDlg.FileName;
            }
        }
        catch (Exception ex)
        {
            // An error message appears only when a file name had been chosen. In every failure
            // case the method returns an empty string, which callers read as "nothing chosen".
            if (openFileDlg.FileName != string.Empty)
            {
                System.Windows.MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// Same flow as the DXF picker but filtered to XML; OpenXml uses it to load project files.
    /// </summary>
    private string ShowFileDialog()
    {
        OpenFileDialog openFileDlg = new OpenFileDialog
        {
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            CheckFileExists = true,
            CheckPathExists = true,
            Title = "MyCAM",
            Filter = "XML Files (*.xml)|*.xml|All files (*.*)|*.*",
            FilterIndex = 1,
            RestoreDirectory = true,
            ShowReadOnly = true
        };
        //
        try
        {
            if (openFileDlg.ShowDialog() == true && openFileDlg.OpenFile() is System.IO.Stream stream)
            {
                stream.Dispose();
                return openFileDlg.FileName;
            }
        }
        catch (Exception ex)
        {
            if (openFileDlg.FileName != string.Empty)
            {
                System.Windows.MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
            }
        }
        return string.Empty;
    }
    //
    public void OpenProfile()
    {
        // The flag sets the tree window's mode: OpenProfile passes true and OpenPreform passes
        // false. ShowDialog blocks until the window closes.
        W_Tree myWindow = new W_Tree(myView, true);
        myWindow.ShowDialog();
    }
    public void OpenPreform()
    {
        W_Tree myWindow = new W_Tree(myView, false);
        myWindow.ShowDialog();
    }
    public void Import(bool IsProfile)
    {
        // An empty path means the dialog was cancelled or the file could not be read, so nothing
        // is imported. Otherwise IsProfile chooses between ImportProfile and ImportPreform.
        string FilePath = ShowFileDialog(IsProfile);
        if (FilePath != string.Empty)
        {
            if (IsProfile) myView.ImportProfile(FilePath);
            else myView.ImportPreform(FilePath);
        }
    }
    public void OpenXml()
    {
        string FilePath = ShowFileDialog();
        if (FilePath != string.Empty)
        {
            // Loads the project through the static C_MillingData, then shows the file name in the
            // main window title, e.g. a path ending in part.xml gives "MyCAM - part.xml".
            C_MillingData.Open(FilePath);
            System.Windows.Application.Current.MainWindow.Title = "MyCAM - " + System.IO.Path.GetFileName(FilePath);
        }
    }
    public void ReadCode()
    {
        W_ReadCode myWindow = new W_ReadCode();
        myWindow.ShowDialog();
        // Code is read after the modal window closes, and an empty string means nothing was
        // entered. Existing preforms are cleared before GetProject, so the decoded project
        // replaces them instead of adding to them.
        if (myWindow.Code != string.Empty)
        {
            myView.ClearPreforms();
            C_MillingData.GetProject(myView, myWindow.Code);
        }
    }
    public void SaveMacro()
    {
        // Only the first preform is stored with the profile, so at least one preform must exist.
        if (myView.myMillingData.ListOfPreforms.Count == 0)
        {
            // With no preforms it records a NothingSelected state and returns without opening the
            // name dialog.
            C_States.Add(C_States.TypeState.NothingSelected);
            return;
        }
        // The name dialog opens prefilled with C_Macros.GetSaveName(), and saving happens only
        // when the dialog reports IsSaved.
        W_MacroName myWindow = new W_MacroName(C_Macros.GetSaveName());
        myWindow.ShowDialog();
        if (myWindow.IsSaved) C_Macros.Save(myView.myMillingData.ListOfPreforms[0], myView.myMillingData.Profile, myWindow.Name);
    }
    public void OpenMacros()
    {
        W_ListOfXmlProfiles myWindow = new W_ListOfXmlProfiles();
        myWindow.ShowDialog();
    }
    public void DrawProfile()
    {
        // The profile and template drawing commands only forward to C_View; the drawing itself
        // happens there.
        myView.OpenProfile();
    }
    public void DrawTemplate()
    {
        myView.OpenTemplate();
    }
    public void DrawCircle()
    {
        // Each Draw method below passes one preform type to OpenNewPreform; adding a new preform
        // shape follows the same pattern.
        myView.OpenNewPreform(Draw.Preforms.C_Preform.TypeOfPreform.Circle);
    }
    public void DrawRectangle()
    {
        myView.OpenNewPreform(Draw.Preforms.C_Preform.TypeOfPreform.Rectangle);
    }
    public void DrawKeySlot()
    {
        myView.OpenNewPreform(Draw.Preforms.C_Preform.TypeOfPreform.KeySlot);
    }
    public void DrawSlot()
    {
        myView.OpenNewPreform(Draw.Preforms.C_Preform.TypeOfPreform.Slot);
    }
    public void DrawHole()
    {
        myView.OpenNewPreform(Draw.Preforms.C_Preform.TypeOfPreform.Hole);
    }
    public void DrawSideMilling()
    {
        myView.OpenNewPreform(Draw.Preforms.C_Preform.TypeOfPreform.SideMilling);
    }
    //
    public void ViewCube(bool Value)
    {
        // The three view toggles write straight to the viewport's flags and are not saved to
        // settings.
        UC_Viewports.Viewport.ViewCubeEnabled = Value;
    }
    public void ViewGridplane(bool Value)
    {
        UC_Viewports.Viewport.GridPlaneEnabled = Value;
    }
    public void ViewTrihedron(bool Value)
    {
        UC_Viewports.Viewport.TrihedronEnabled = Value;
    }
    //ToolBar
    private void Save_Click(object sender, RoutedEventArgs e)
    {
        myView.Save();
    }
    private void SaveAs_Click(object sender, RoutedEventArgs e)
    {
        myView.SaveAs();
    }
    private void Open_Click(object sender, RoutedEventArgs e)
    {
        myView.Open(false);
    }
    private void Send_Click(object sender, RoutedEventArgs e)
    {
        myView.Send();
    }
    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        myView.Edit();
    }
    private void ReadCode_Click(object sender, RoutedEventArgs e)
    {
        ReadCode();
    }
    private void AddTemplate_Click(object sender, RoutedEventArgs e)
    {
        myView.AddTemplate();
    }
    private void Clamps_Click(object sender, RoutedEventArgs e)
    {
        // Clamp editing is ignored while IsAlsoCuttingMachine is set; ViewClamps_Click checks the
        // same flag.
        if (!C_AppSettings.Current.IsAlsoCuttingMachine) myView.OpenClamps();
    }
    private async void ViewClamps_Click(object sender, RoutedEventArgs e)
    {
        if (!C_AppSettings.Current.IsAlsoCuttingMachine)
        {
            // The toggle state is saved before UpdateClamps runs so that the redraw reads the new
            // ViewClamps value. The await keeps the UI thread free during the save.
            C_AppSettings.Current.ViewClamps = (bool)B_ViewClamps.IsChecked;
            await C_AppSettings.Save(false, true);
            myView.UpdateClamps();
        }
    }
    private void Undo_Click(object sender, RoutedEventArgs e)
    {
        // 9999 matches no panel index, so every panel is hidden and the side area collapses before
        // the history steps back. Redo does the same before stepping forward.
        AllHidden(9999);
        ChangeVisibility();
        myView.myMillingData.Clipboard.Back();
    }
    private void Redo_Click(object sender, RoutedEventArgs e)
    {
        AllHidden(9999);
        ChangeVisibility();
        myView.myMillingData.Clipboard.Forward();
    }
    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        myView.Copy();
    }
    private void Paste_Click(object sender, RoutedEventArgs e)
    {
        myView.Paste();
    }
    private void PasteProperties_Click(object sender, RoutedEventArgs e)
    {
        // Calls PastePropierties on C_View, spelled as it stands; the button's tooltip reads
        // "Paste tool".
        myView.PastePropierties();
    }
    private void Group_Click(object sender, RoutedEventArgs e)
    {
        myView.Group();
    }
    private void UnGroup_Click(object sender, RoutedEventArgs e)
    {
        myView.UnGroup(null);
    }
    private void FitToScreen_Click(object sender, RoutedEventArgs e)
    {
        // Fit and select-view act on the viewport control directly instead of through C_View.
        UC_Viewports.FitToScreen();
    }
    private void SelectView_Click(object sender, RoutedEventArgs e)
    {
        UC_Viewports.EnableSelectView();
    }
    private void AlignX_Click(object sender, RoutedEventArgs e)
    {
        myView.AlignX();
    }
    private void AlignY_Click(object sender, RoutedEventArgs e)
    {
        myView.AlignY();
    }
    private void AlignZ_Click(object sender, RoutedEventArgs e)
    {
        myView.AlignZ();
    }
    private void HorizontalMirror_Click(object sender, RoutedEventArgs e)
    {
        myView.HorizontalMirror();
    }
    private void VerticalMirror_Click(object sender, RoutedEventArgs e)
    {
        myView.VerticalMirror();
    }
    private void Array_Click(object sender, RoutedEventArgs e)
    {
        myView.Array();
    }
    private void Locate_Click(object sender, RoutedEventArgs e)
    {
        myView.Locate();
    }
    private void Reference_Click(object sender, RoutedEventArgs e)
    {
        myView.Reference();
    }
    private void Joystick_Click(object sender, RoutedEventArgs e)
    {
        myView.Joystick();
    }
    private void Spindle_Click(object sender, RoutedEventArgs e)
    {
        myView.Spindle();
    }
    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        myView.Delete();
    }
    private void DeleteAll_Click(object sender, RoutedEventArgs e)
    {
        myView.DeleteAll();
    }
    //Languages
    private void OnChangeLanguage()
    {
        // Rebuilds every toolbar tooltip in the new language. The three align tooltips join the
        // translated phrase with the axis letter, e.g. the translation followed by " X".
        B_AlingX.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.AlingX, ElvoVan.Translations.Languages.GetTranslation("IT COPY THE POSITION IN") + " X");
        B_AlingY.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.AlingY, ElvoVan.Translations.Languages.GetTranslation("IT COPY THE POSITION IN") + " Y");
        B_AlingZ.ToolTip = C_Program.DoToolTip(C_Program.TypeOfImage.AlingZ, ElvoVan.Translations.Languages.GetTranslation("IT COPY THE POSITION IN") + " Z");
        B_Save.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Save");
        B_SaveAs.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Save as");
        B_Open.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Open");
        B_Send.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Send");
        B_Edit.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Edit");
        B_ReadQR.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Read code");
        B_AddTemplate.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Add as template");
        B_MoveClamps.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Move clamps");
        B_ViewClamps.ToolTip = ElvoVan.Translations.Languages.GetTranslation("View clamps");
        B_Undo.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Undo");
        B_Redo.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Redo");
        B_Copy.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Copy");
        B_Paste.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Paste");
        B_PastePropierties.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Paste tool");
        B_Group.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Group");
        B_UnGroup.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Ungroup");
        B_Array.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Array");
        B_Position.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Position");
        B_Reference.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Reference");
        B_Spindle.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Spindle");
        B_Delete.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Delete");
        B_DeleteAll.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Delete all");
        B_SelectView.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Select view");
        B_FitToScreen.ToolTip = ElvoVan.Translations.Languages.GetTranslation("Fit to screen");
        // Also resyncs the View clamps toggle with the saved setting on each language change, so
        // it matches C_AppSettings after settings are loaded or changed.
        B_ViewClamps.IsChecked = C_AppSettings.Current.ViewClamps;
    }
}
