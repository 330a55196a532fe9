/*
 * A WPF panel for creating a new preform or editing an existing one, with a parameter grid, tool,
 * reference and layer tabs, and anchor and origin-point pickers. Initialize stores the view once;
 * Create or Edit then resets shared state through Init and fills the tabs. myPreform is null while
 * creating and set while editing, and most handlers branch on that. Save checks the input, builds
 * or redraws the preform, applies tool, layers, flags, anchor and reference offsets, and records a
 * before/after pair in the milling data clipboard. Close without a prior B_Save click runs Save
 * again with the values captured at Edit time.
 */
using cadex;
using MyCAM.Classes;
using MyCAM.Draw.Preforms;
using MyCAM.MyCAD;
using MyCAM.Optimizers.Anchors;
using MyCAM.Tools;
using ElvoVan.Common.Core;
using ElvoVan.Common.UI;
using ElvoVan.Translations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using static MyCAM.Draw.Preforms.C_Preform;

namespace MyCAM.View
{
    /// <summary>
    /// Interaction logic for UC_Preform.xaml
    /// </summary>
    public partial class UC_Preform : UserControl
    {
        /// <summary>
        /// Set only by B_Save_Click, and reset by Init. Close reads it to decide whether to roll
        /// the preform back to its Edit-time values.
        /// </summary>
        private bool IsSaved = false;

        /// <summary>
        /// Assigned by Initialize. Every later method that inserts, updates or filters goes through
        /// this view.
        /// </summary>
        private C_View myView;
        private TypeOfPreform myType;
        /// <summary>
        /// Null while creating and set by Edit. The Imported and Group branches of Save, the
        /// reference handlers and the move buttons all use it.
        /// </summary>
        private C_Preform myPreform;

        /// <summary>
        /// Copies of the parameters taken when Edit starts, so grid edits cannot change them. Close
        /// shows them again to roll back an unsaved edit.
        /// </summary>
        private List<Parameter> InitialParameters = new List<Parameter>();
        /// <summary>
        /// Edit overwrites this only for Imported preforms. For other types, Close still selects
        /// the Center entry.
        /// </summary>
        private C_Drawing.OriginPoint InitialPoint = C_Drawing.OriginPoint.Center;

        /// <summary>
        /// Offsets read by InitRef when editing starts. Close passes them to SaveRef so unsaved
        /// reference moves are undone.
        /// </summary>
        private double YOffset = 0;
        private double ZOffset = 0;

        /// <summary>
        /// InitialLayers holds new C_Layer copies for rollback. Layers is the list bound to
        /// DataGridLayers, and when editing it holds the preform's own C_Layer objects, so cell
        /// edits change those objects directly.
        /// </summary>
        private List<C_Layer> InitialLayers = new List<C_Layer>();
        private List<C_Layer> Layers = new List<C_Layer>();

        /// <summary>
        /// Snapshot of the preform before the latest Save, paired with the new state in the
        /// clipboard. Null until Edit or the first Save sets it.
        /// </summary>
        private C_Preform PBefore;

        /// <summary>
        /// Constructor
        /// </summary>
        public UC_Preform()
        {
            InitializeComponent();
        }

        /// <summary>
        /// User Control is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Labels and the items of CB_Anchors and CB_Point are filled only by OnChangeLanguage.
            // The selected-index assignments elsewhere therefore need a language change to have
            // fired first.
            Languages.OnChangeLanguage += OnChangeLanguage;
            C_Style.ChangeStyle += OnChangeStyle;
        }

        /// <summary>
        /// Must run before Create or Edit, because both, through Save and the Init helpers, use
        /// myView.
        /// </summary>
        public void Initialize(C_View View)
        {
            myView = View;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Initialize the user control
        /// </summary>
        private void Init()
        {
            // Clears everything a previous Create or Edit left behind: the preform, snapshots,
            // offsets, layer lists and the enabled state of tabs and checkboxes. Create and Edit
            // then switch on only what their mode needs.
            IsSaved = false;
            myPreform = null;
            Parameters.ItemsSource = null;
            InitialParameters = new List<Parameter>();
            InitialLayers = new List<C_Layer>();
            Layers = new List<C_Layer>();

            TabTool.IsEnabled = true;
            TabReference.IsEnabled = true;
            TabLayers.IsEnabled = true;

            B_Filter.IsChecked = false;

            YOffset = 0;
            ZOffset = 0;

            CB_Point.SelectedItem = null;
            CB_Point.IsEnabled = false;

            CheckIsClockWise.IsEnabled = true;
            CheckStopBefore.IsEnabled = true;
            CheckStopAfter.IsEnabled = true;

            UC_ViewAngle.IsEnabled = false;
            // The angle view stays disabled and empty unless Edit calls InitAngle, so a new
            // preform never shows it.
            UC_ViewAngle.ClearView();

            PBefore = null;
        }

        /// <summary>
        /// Initializes the control to create a preform
        /// </summary>
        public void Create(TypeOfPreform Type)
        {
            // Init must run first, because InitTool and InitLayers below read the fields it resets
            // (myPreform, Layers).
            Init();

            myType = Type;
            // Passing null asks CreateParameters for the type's starting parameter set.
            Parameters.ItemsSource = CreateParameters(Type, null);

            B_Refresh.Visibility = Visibility.Hidden;
            B_Plus.Visibility = Visibility.Visible;
            B_Filter.Visibility = Visibility.Hidden;
            // Index 0 is the None entry, by the order in which OnChangeLanguage adds the anchor
            // items.
            CB_Anchors.SelectedIndex = 0;

            // There is no preform yet to carry Y/Z references, so the reference tab stays off in
            // create mode.
            TabReference.IsEnabled = false;
            CheckIsClockWise.IsChecked = false;
            CheckStopBefore.IsChecked = false;
            CheckStopAfter.IsChecked = false;

            // myPreform is null here, so InitTool chooses tools from the type and the grid
            // parameters.
            InitTool();
            InitRef();
            InitLayers();

            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Edits the preform
        /// </summary>
        public void Edit(C_Preform Preform)
        {
            Init();
            // Taken before any change, so the first Save in this session records the pre-edit
            // state in the clipboard.
            PBefore = Preform.Clone(new ModelPrs_SceneNode(), -9999, -9999, -9999, -9999);

            foreach (Parameter p in Preform.ListOfParameters)
            {
                // Rollback copies. The grid below gets its own list from CreateParameters, so
                // later cell edits leave these values as they are.
                InitialParameters.Add(new Parameter(p.Name, p.Value, "-"));
            }

            myPreform = Preform;
            myType = myPreform.Type;
            Parameters.ItemsSource = CreateParameters(myType, Preform.ListOfParameters);

            B_Refresh.Visibility = Visibility.Visible;
            B_Plus.Visibility = Visibility.Hidden;
            B_Filter.Visibility = Visibility.Visible;
            // The stored anchor's index selects the matching entry among the items
            // OnChangeLanguage added.
            CB_Anchors.SelectedIndex = myPreform.myAnchor.GetIndex();

            CheckIsClockWise.IsChecked = myPreform.IsClockWise;
            CheckStopBefore.IsChecked = myPreform.StopBefore;
            CheckStopAfter.IsChecked = myPreform.StopAfter;

            if (myType == TypeOfPreform.Imported)
            {
                CB_Point.IsEnabled = true;
                // The enum value is used as a list index, so this works only while the enum's
                // numeric order matches the order of the CB_Point items added in OnChangeLanguage.
                CB_Point.SelectedIndex = (int)myPreform.myDrawing.Point;
                InitialPoint = myPreform.myDrawing.Point;
            }

            // A group is only moved, never drawn with a tool. Its tabs and direction flags are
            // locked and the tool, reference, layer and angle setup is skipped; CheckRestrictions
            // likewise skips the tool check for groups.
            if (myType == TypeOfPreform.Group)
            {
                TabTool.IsEnabled = false;
                TabReference.IsEnabled = false;
                TabLayers.IsEnabled = false;

                CheckIsClockWise.IsEnabled = false;
                CheckStopBefore.IsEnabled = false;
                CheckStopAfter.IsEnabled = false;
            }
            else
            {
                InitTool();
                InitRef();
                InitLayers();
                InitAngle();
            }

            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Save button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from Save is logged as a state message instead of being raised, and
            // the panel then stays open.
            try
            {
                if (Save())
                {
                    // Set before Close so that Close keeps the saved result instead of rolling
                    // back.
                    IsSaved = true;
                    Close();
                }
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.ErrorSavingPreform, C_States.Exception(ex.Message));
            }
        }

        /// <summary>
        /// Refresh the preform
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void B_Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Applies the current input without closing. IsSaved stays false, so a later Close
                // still rolls back to the Edit-time values.
                Save();
            }
            catch (Exception exp)
            {
                C_States.Add(C_States.TypeState.ErrorRefresh, C_States.Exception(exp.Message));
            }
        }

        /// <summary>
        /// Plus button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void B_Plus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In create mode myPreform stays null after Save, so each click inserts one more
                // new preform built from the current grid values.
                Save();
            }
            catch (Exception exp)
            {
                C_States.Add(C_States.TypeState.ErrorSavingPreform, C_States.Exception(exp.Message));
            }
        }

        /// <summary>
        /// Filter button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void B_Filter_Click(object sender, RoutedEventArgs e)
        {
            // The checked state is passed on as is. Close calls Filter(false, null) to turn
            // filtering off again.
            myView.myMillingData.Filter(B_Filter.IsChecked.Value, myPreform);
        }

        /// <summary>
        /// Close button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void B_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Leaving the Reference tab hides the preform's reference markers. They stay on only
            // while that tab is shown.
            if (!TabReference.IsSelected)
            {
                if (myPreform != null)
                {
                    myPreform.ViewReferences = false;
                }
            }
        }

        /// <summary>
        /// Save the preform
        /// </summary>
        private bool Save()
        {
            //Check restrictions
            if (CheckRestrictions())
            {
                //Get items source
                List<Parameter> Inputs = new List<Parameter>();
                // Fresh Parameter copies, so the drawing code works on values that are independent
                // of the grid rows.
                foreach (Parameter item in Parameters.ItemsSource)
                {
                    Inputs.Add(new Parameter(item.Name, item.Value, "-"));
                }

                C_Preform p = null;
                // Imported and Group both dereference myPreform, so these two types are expected
                // only in edit mode.
                switch (myType)
                {
                    case TypeOfPreform.Imported:

                        // Without a selection the drawing keeps its current origin point.
                        if (CB_Point.SelectedItem != null)
                        {
                            DisplayName item = CB_Point.SelectedItem as DisplayName;
                            myPreform.myDrawing.Point = (C_Drawing.OriginPoint)item.Value;
                        }
                        myPreform.Draw(Inputs);

                        break;

                    case TypeOfPreform.Group:
                        // Groups are only moved to X, Y, Z. First throws if one of these names is
                        // missing, and the exception reaches the click handler's catch.
                        myPreform.Move(Inputs.First(x => x.Name == "X").Value, Inputs.First(x => x.Name == "Y").Value, Inputs.First(x => x.Name == "Z").Value);

                        break;
                    default:
                        if (myPreform != null)
                        {
                            myPreform.Draw(Inputs);
                        }
                        else
                        {
                            // A new preform is built from the inputs, marked by the milling data's
                            // current side, and inserted into the view. myPreform stays null.
                            p = new C_Preform(myView.myRoot, myType, Inputs);
                            p.IsRightSide = myView.myMillingData.Side == MyCAM.Project.C_MillingData.TypeOfSide.Right;
                            myView.Insert(p);
                        }
                        break;
                }

                // In edit mode everything below applies to the edited preform. In create mode it
                // applies to the one just inserted.
                if (myPreform != null)
                {
                    p = myPreform;
                }

                // For non-group preforms this second Draw runs after the tool and the layer list
                // are assigned.
                if (p.Type != TypeOfPreform.Group)
                {
                    // GetTool returns null if any tool field fails to parse, and that null is
                    // stored as the preform's tool.
                    p.myTool = GetTool();
                    // The list is assigned, not copied. The preform and the layer grid then share
                    // one list, so later add and remove actions change the preform's layers.
                    p.ListOfLayers = Layers;
                    p.Draw(Inputs);
                }

                p.IsClockWise = CheckIsClockWise.IsChecked.Value;
                p.StopBefore = CheckStopBefore.IsChecked.Value;
                p.StopAfter = CheckStopAfter.IsChecked.Value;

                // The anchor type comes from the selected combo index and is set up against the
                // milling profile.
                SetAnchor(CB_Anchors.SelectedIndex, myView.myMillingData.Profile, p);

                // Reset to null and rebuilt with new copies so the grid shows the values just
                // applied. A plain List gives the grid no change notification.
                Parameters.ItemsSource = null;

                //Create parameters
                List<Parameter> iP = new List<Parameter>();
                foreach (Parameter item in Inputs)
                {
                    iP.Add(new Parameter(item.Name, item.Value, "-"));
                }
                Parameters.ItemsSource = iP;

                // Called without arguments, so SaveRef parses the offsets typed in the reference
                // text boxes and writes the resulting Y/Z positions into the new grid list.
                SaveRef();

                // Read after SaveRef, from the rebuilt grid list. Types without an "Angle"
                // parameter use 0.
                var List = ((List<Parameter>)Parameters.ItemsSource);
                double Angle = 0;
                if (List.Exists(x => x.Name == "Angle"))
                    Angle = List.First(x => x.Name == "Angle").Value;

                UC_ViewAngle.UpdateView(Angle, p);

                // The clipboard gets the pair (current, previous). Example: Edit snapshots state
                // A, a Refresh stores (B, A) and sets PBefore to B, and a second Refresh stores
                // (C, B).
                if (PBefore != null)
                {
                    myView.myMillingData.Clipboard.Add(p, PBefore);
                }

                // Each Save records only the step from the state left by the one before it.
                PBefore = p.Clone(new ModelPrs_SceneNode(), -9999, -9999, -9999, -9999);

                myView.Update(false);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Close the UC
        /// </summary>
        public void Close()
        {
            // Rollback for an unsaved edit: the Edit-time parameters, layers and origin point go
            // back into the controls, and Save applies them. Create mode has nothing to roll back,
            // because its preforms were already inserted.
            if (!IsSaved)
            {
                if (myPreform != null)
                {
                    Parameters.ItemsSource = null;
                    Parameters.ItemsSource = InitialParameters;
                    // Layers now points to the copies made in InitLayers, which Save then assigns
                    // to the preform.
                    Layers = InitialLayers;
                    CB_Point.SelectedIndex = (int)InitialPoint;
                    Save();
                    // Runs after Save because Save's own SaveRef call reads the text boxes. This
                    // call then overrides those offsets with the values captured by InitRef.
                    SaveRef(YOffset, ZOffset);
                }
            }

            // Undoes this session's filter and reference display before the panel hides.
            if(myPreform != null)
            {
                myView.myMillingData.Filter(false, null);
                myPreform.ViewReferences = false;
            }

            myView.Update(true);

            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Add keys
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void T1_KeyDown(object sender, KeyEventArgs e)
        {
            // Allows only top-row or numpad digits, period, minus and Tab; marking any other key
            // handled blocks it. & binds tighter than |, so this reads as (D0..D9) or
            // (NumPad0..NumPad9). The numpad decimal key (Key.Decimal) is not in the list and is
            // blocked.
            if (e.Key >= Key.D0 & e.Key <= Key.D9 | e.Key >= Key.NumPad0 & e.Key <= Key.NumPad9)
                e.Handled = false;
            else if (e.Key == Key.OemPeriod)
                e.Handled = false;
            else if (e.Key == Key.OemMinus)
                e.Handled = false;
            else if (e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }

        /// <summary>
        /// Add keys
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void T2_KeyDown(object sender, KeyEventArgs e)
        {
            // Same filter as T1_KeyDown without the period key, so these boxes accept whole
            // numbers only.
            if (e.Key >= Key.D0 & e.Key <= Key.D9 | e.Key >= Key.NumPad0 & e.Key <= Key.NumPad9)
                e.Handled = false;
            else if (e.Key == Key.OemMinus)
                e.Handled = false;
            else if (e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }

        /// <summary>
        /// Check if the preform has any restrictions
        /// </summary>
        /// <returns></returns>
        private bool CheckRestrictions()
        {
            // Reads the grid list as it is, so the checks see the values currently typed.
            List<Parameter> Inputs = (List<Parameter>)Parameters.ItemsSource;

            // Every non-group preform needs a selected tool. Groups skip this check.
            if (CB_Tool.SelectedItem == null && myType != TypeOfPreform.Group)
            {
                C_States.Add(C_States.TypeState.NoToolSelected, "");
                return false;
            }
            else
            {
                // Save continues only when this returns true. Group preforms pass a null tool
                // here.
                return HasRestrictions(myType, Inputs, (C_Tool)CB_Tool.SelectedItem);
            }
        }

        /// <summary>
        /// Initializes the tool
        /// </summary>
        private void InitTool()
        {
            // The list is cleared before the tool source is replaced.
            CB_Tool.ItemsSource = null;
            if (myPreform != null)
            {
                // In edit mode the tools come from the preform itself. In create mode they depend
                // on the type and the current parameters, which is why Parameters_CellEditEnding
                // calls this again.
                CB_Tool.ItemsSource = C_Tools.GetTools(myPreform);
            }
            else
            {
                List<Parameter> p = (List<Parameter>)Parameters.ItemsSource;
                CB_Tool.ItemsSource = C_Tools.GetTools(myType, p);
            }
            CB_Tool.DisplayMemberPath = "Name";
            // Selecting the first tool fires CB_Tool_SelectionChanged, which fills the fields with
            // that tool's defaults.
            CB_Tool.SelectedIndex = 0;

            if (myPreform != null)
            {
                if (myPreform.myTool != null)
                {
                    // This selection fires the handler again and fills defaults. The assignments
                    // after it must follow, so the preform's stored RPM, speeds, direction and
                    // coolant values overwrite those defaults.
                    CB_Tool.SelectedItem = myPreform.myTool.Tool;

                    T_RPM.Text = myPreform.myTool.RPM.ToString();
                    T_CutSpeed.Text = myPreform.myTool.CutSpeed.ToString();
                    T_InsertSpeed.Text = myPreform.myTool.InsertSpeed.ToString();
                    CheckClockWise.IsChecked = myPreform.myTool.IsClockWise;
                    CheckAir.IsChecked = myPreform.myTool.AirSwitch;
                    T_Air.Text = myPreform.myTool.AirPercentage.ToString();
                    CheckOil.IsChecked = myPreform.myTool.OilSwitch;
                    T_Oil.Text = myPreform.myTool.OilPercentage.ToString();
                }
            }
        }

        /// <summary>
        /// Get selected tool
        /// </summary>
        /// <returns></returns>
        private C_CustomTool GetTool()
        {
            try
            {
                // Builds a new custom tool from the selected tool's Id and the typed settings. A
                // parse failure of any field, or a missing selection, ends in the catch.
                C_CustomTool Tool = new C_CustomTool();
                C_Tool selectedTool = (C_Tool)CB_Tool.SelectedValue;
                Tool.Id = selectedTool.Id;
                Tool.RPM = Convert.ToDouble(T_RPM.Text);
                Tool.CutSpeed = Convert.ToDouble(T_CutSpeed.Text);
                Tool.InsertSpeed = Convert.ToDouble(T_InsertSpeed.Text);
                Tool.IsClockWise = CheckClockWise.IsChecked.Value;
                Tool.AirSwitch = CheckAir.IsChecked.Value;
                Tool.AirPercentage = Convert.ToDouble(T_Air.Text);
                Tool.OilSwitch = CheckOil.IsChecked.Value;
                Tool.OilPercentage = Convert.ToDouble(T_Oil.Text);

                return Tool;
            }
            catch (Exception exp)
            {
                C_States.Add(C_States.TypeState.SomethingWentWrong, C_States.Exception(exp.Message));
                // The caller receives null and assigns it as the preform's tool.
                return null;
            }
        }

        /// <summary>
        /// Selected Tool is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CB_Tool_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, such as the one caused by clearing ItemsSource in InitTool, leaves
            // the fields unchanged.
            C_Tool selectedItem = (C_Tool)CB_Tool.SelectedItem;
            if (selectedItem != null)
            {
                T_RPM.Text = selectedItem.RPM.ToString();
                T_CutSpeed.Text = selectedItem.CutSpeed.ToString();
                T_InsertSpeed.Text = selectedItem.InsertSpeed.ToString();
                CheckClockWise.IsChecked = selectedItem.IsClockWise;
                CheckAir.IsChecked = selectedItem.AirSwitch;
                T_Air.Text = selectedItem.AirPercentage.ToString();
                CheckOil.IsChecked = selectedItem.OilSwitch;
                T_Oil.Text = selectedItem.OilPercentage.ToString();
            }
        }

        /// <summary>
        /// Cell edit is ending
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Parameters_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A parameter change can change which tools apply, so the tool list is rebuilt. In
            // create mode this also resets the tool fields to the first tool's defaults.
            InitTool();
        }

        /// <summary>
        /// Shows the Y/Z reference offsets and records them in YOffset/ZOffset for rollback. The
        /// move step boxes restart at 1 on each call.
        /// </summary>
        private void InitRef()
        {
            if(myPreform != null)
            {
                T_HrzMove.Text = "1";
                T_VrtMove.Text = "1";

                if(myPreform.YRef != null)
                {
                    T_YRef.Text = myPreform.YRef.Offset.ToString();
                    YOffset = myPreform.YRef.Offset;
                }
                else
                {
                    // When there is no reference, the text box holds a message instead of a
                    // number. SaveRef parses the box only when the reference exists.
                    T_YRef.Text = Languages.GetTranslation("There is no reference");
                }

                if (myPreform.ZRef != null)
                {
                    T_ZRef.Text = myPreform.ZRef.Offset.ToString();
                    ZOffset = myPreform.ZRef.Offset;
                }
                else
                {
                    T_ZRef.Text = Languages.GetTranslation("There is no reference");
                }
            }
            else
            {
                T_YRef.Text = Languages.GetTranslation("There is no reference");
                T_ZRef.Text = Languages.GetTranslation("There is no reference");
            }
        }

        /// <summary>
        /// A value of -1 means "parse the text box". An explicit -1 offset is therefore treated the
        /// same as passing no argument.
        /// </summary>
        private void SaveRef(double Yoffset = -1 , double Zoffset = -1)
        {
            if(myPreform != null)
            {
                // X is never changed by a reference and always keeps the preform's value. Y and Z
                // keep their values unless a reference recalculates them.
                double X = myPreform.GetParameter("X", 0);
                double Y = myPreform.GetParameter("Y", 0);
                double Z = myPreform.GetParameter("Z", 0);

                // This list is the grid's current source, which Save has just rebuilt, so the
                // positions written here show in the grid.
                var List = ((List<Parameter>)Parameters.ItemsSource);

                if (myPreform.YRef != null)
                {
                    if (Yoffset == -1)
                    {
                        myPreform.YRef.Offset = Convert.ToDouble(T_YRef.Text);
                    }
                    else
                    {
                        myPreform.YRef.Offset = Yoffset;
                    }
                    // The position is read back from the reference after its offset is set, and
                    // that position becomes the grid's Y value.
                    Y = myPreform.YRef.Position;
                    List.First(x => x.Name == "Y").Value = Y;
                }

                if (myPreform.ZRef != null)
                {
                    if(Zoffset == -1)
                    {
                        myPreform.ZRef.Offset = Convert.ToDouble(T_ZRef.Text);
                    }
                    else
                    {
                        myPreform.ZRef.Offset = Zoffset;
                    }                    
                    Z = myPreform.ZRef.Position;
                    List.First(x => x.Name == "Z").Value = Z;
                }

                // Moves the preform to the final X, Y, Z after both references are applied.
                myPreform.Move(X, Y, Z);
            }
        }

        /// <summary>
        /// Moves sideways, perpendicular to the preform's angle, by the Horizontal step. Example:
        /// Angle 0, step 1 gives a direction of 90°, sin = 1 and cos = 0, so Y grows by 1 and Z
        /// stays the same.
        /// </summary>
        private void Left_Click(object sender, RoutedEventArgs e)
        {
            var List = ((List<Parameter>)Parameters.ItemsSource);

            double X = List.First(x => x.Name == "X").Value;
            double Y = List.First(x => x.Name == "Y").Value;
            double Z = List.First(x => x.Name == "Z").Value;

            // The 90° turn makes the horizontal move perpendicular to the direction used by
            // Top_Click and Bottom_Click. Types without "Angle" use 0.
            double Angle = 90 + (List.FirstOrDefault(x => x.Name == "Angle")?.Value ?? 0);

            double AddY = Math.Sin(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_HrzMove.Text);
            double AddZ = Math.Cos(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_HrzMove.Text);

            // With a reference, the step changes the reference offset and the new Y comes from the
            // reference position. Without one, the step is added straight to Y.
            if (myPreform.YRef != null)
            {
                myPreform.YRef.Offset += AddY;
                // Save's SaveRef parses this text back, so the offset that stays is the number as
                // formatted here.
                T_YRef.Text = C_Program.FormatNumber(myPreform.YRef.Offset, 1, 2);
                Y = myPreform.YRef.Position;
            }
            else
            {
                Y += AddY;
            }
            List.First(x => x.Name == "Y").Value = Y;

            if (myPreform.ZRef != null)
            {
                myPreform.ZRef.Offset += AddZ;
                T_ZRef.Text = C_Program.FormatNumber(myPreform.ZRef.Offset, 1, 2);
                Z = myPreform.ZRef.Position;
            }
            else
            {
                Z += AddZ;
            }            
            List.First(x => x.Name == "Z").Value = Z;

            myPreform.Move(X, Y, Z);

            // Save rebuilds the parameters from the grid values just changed, redraws, and records
            // the move in the clipboard.
            Save();
        }

        /// <summary>
        /// Mirror of Left_Click: the same step vector is subtracted instead of added.
        /// </summary>
        private void Right_Click(object sender, RoutedEventArgs e)
        {
            var List = ((List<Parameter>)Parameters.ItemsSource);

            double X = List.First(x => x.Name == "X").Value;
            double Y = List.First(x => x.Name == "Y").Value;
            double Z = List.First(x => x.Name == "Z").Value;

            double Angle = 90 + (List.FirstOrDefault(x => x.Name == "Angle")?.Value ?? 0);

            double AddY = Math.Sin(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_HrzMove.Text);
            double AddZ = Math.Cos(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_HrzMove.Text);

            if (myPreform.YRef != null)
            {
                myPreform.YRef.Offset -= AddY;
                T_YRef.Text = C_Program.FormatNumber(myPreform.YRef.Offset, 1, 2);
                Y = myPreform.YRef.Position;
            }
            else
            {
                Y -= AddY;
            }
            List.First(x => x.Name == "Y").Value = Y;

            if (myPreform.ZRef != null)
            {
                myPreform.ZRef.Offset -= AddZ;
                T_ZRef.Text = C_Program.FormatNumber(myPreform.ZRef.Offset, 1, 2);
                Z = myPreform.ZRef.Position;
            }
            else
            {
                Z -= AddZ;
            }
            List.First(x => x.Name == "Z").Value = Z;

            myPreform.Move(X, Y, Z);

            Save();
        }

        /// <summary>
        /// Moves along the angle direction by the Vertical step, with no 90° turn. Example: Angle
        /// 30, step 2 gives AddY = 2·sin 30° = 1 and AddZ = 2·cos 30° ≈ 1.732, and both are
        /// subtracted.
        /// </summary>
        private void Bottom_Click(object sender, RoutedEventArgs e)
        {
            var List = ((List<Parameter>)Parameters.ItemsSource);

            double X = List.First(x => x.Name == "X").Value;
            double Y = List.First(x => x.Name == "Y").Value;
            double Z = List.First(x => x.Name == "Z").Value;

            double Angle = List.FirstOrDefault(x => x.Name == "Angle")?.Value ?? 0;

            double AddY = Math.Sin(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_VrtMove.Text);
            double AddZ = Math.Cos(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_VrtMove.Text);

            if (myPreform.YRef != null)
            {
                myPreform.YRef.Offset -= AddY;
                T_YRef.Text = C_Program.FormatNumber(myPreform.YRef.Offset, 1, 2);
                Y = myPreform.YRef.Position;
            }
            else
            {
                Y -= AddY;
            }

            List.First(x => x.Name == "Y").Value = Y;

            if (myPreform.ZRef != null)
            {
                myPreform.ZRef.Offset -= AddZ;
                T_ZRef.Text = C_Program.FormatNumber(myPreform.ZRef.Offset, 1, 2);
                Z = myPreform.ZRef.Position;
            }
            else
            {
                Z -= AddZ;
            }

            List.First(x => x.Name == "Z").Value = Z;

            myPreform.Move(X, Y, Z);

            Save();
        }

        /// <summary>
        /// Mirror of Bottom_Click, adding the step vector. At Angle 0 with step 1, Z grows by 1 and
        /// Y stays the same.
        /// </summary>
        private void Top_Click(object sender, RoutedEventArgs e)
        {
            var List = ((List<Parameter>)Parameters.ItemsSource);

            double X = List.First(x => x.Name == "X").Value;
            double Y = List.First(x => x.Name == "Y").Value;
            double Z = List.First(x => x.Name == "Z").Value;

            double Angle = List.FirstOrDefault(x => x.Name == "Angle")?.Value ?? 0;

            double AddY = Math.Sin(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_VrtMove.Text);
            double AddZ = Math.Cos(MyCAM.Classes.C_Calculate.DegreesToRadians(Angle)) * Convert.ToDouble(T_VrtMove.Text);

            if (myPreform.YRef != null)
            {
                myPreform.YRef.Offset += AddY;
                T_YRef.Text = C_Program.FormatNumber(myPreform.YRef.Offset, 1, 2);
                Y = myPreform.YRef.Position;
            }
            else
            {
                Y += AddY;
            }

            List.First(x => x.Name == "Y").Value = Y;

            if (myPreform.ZRef != null)
            {
                myPreform.ZRef.Offset += AddZ;
                T_ZRef.Text = C_Program.FormatNumber(myPreform.ZRef.Offset, 1, 2);
                Z = myPreform.ZRef.Position;
            }
            else
            {
                Z += AddZ;
            }

            List.First(x => x.Name == "Z").Value = Z;

            myPreform.Move(X, Y, Z);

            Save();
        }

        /// <summary>
        /// Turning off all reference views first and unchecking the Z button means only the Y
        /// reference stays visible.
        /// </summary>
        private void B_YRef_Checked(object sender, RoutedEventArgs e)
        {
            myPreform.ViewReferences = false;
            B_ZRef.IsChecked = false;

            if (myPreform != null)
            {
                if (myPreform.YRef != null)
                {
                    myPreform.YRef.Visibility = true;
                }
            }

            myView.Update(false);
        }

        /// <summary>
        /// Hides the references and updates the view without closing the panel.
        /// </summary>
        private void B_YRef_Unchecked(object sender, RoutedEventArgs e)
        {
            myPreform.ViewReferences = false;
            myView.Update(false);
        }

        /// <summary>
        /// Same as B_YRef_Checked with the roles reversed, so only the Z reference stays visible.
        /// </summary>
        private void B_ZRef_Checked(object sender, RoutedEventArgs e)
        {
            myPreform.ViewReferences = false;
            B_YRef.IsChecked = false;

            if (myPreform != null)
            {
                if (myPreform.ZRef != null)
                {
                    myPreform.ZRef.Visibility = true;
                }
            }

            myView.Update(false);
        }

        private void B_ZRef_Unchecked(object sender, RoutedEventArgs e)
        {
            myPreform.ViewReferences = false;
            myView.Update(false);
        }

        /// <summary>
        /// Called from Edit only for non-group preforms. The angle view gets the profile node, plus
        /// the first clamp's node when there is one, along with the current angle from the grid.
        /// </summary>
        public void InitAngle()
        {
            UC_ViewAngle.IsEnabled = true;

            if (myPreform != null)
            {
                List<ModelPrs_SceneNode> ListOfNodes = new List<ModelPrs_SceneNode>() { myView.myMillingData.Profile.GetNode() };

                if(myView.myMillingData.ListOfClamps.Count > 0)
                {
                    ListOfNodes.Add(myView.myMillingData.ListOfClamps[0].GetNode(myView.myMillingData.Profile));
                }

                var List = ((List<Parameter>)Parameters.ItemsSource);
                double Angle = 0;
                if (List.Exists(x => x.Name == "Angle"))
                    Angle = List.First(x => x.Name == "Angle").Value;

                UC_ViewAngle.Initialize(ListOfNodes, Angle, myPreform);
            }
        }

        /// <summary>
        /// InitialLayers gets independent copies for rollback. Layers gets the preform's own layer
        /// objects, so cell edits take effect right away, while adding or removing rows changes
        /// only this list until Save assigns it.
        /// </summary>
        private void InitLayers()
        {
            if(myPreform != null)
            {   
                foreach(C_Layer l in myPreform.ListOfLayers)
                {
                    InitialLayers.Add(new C_Layer(myPreform, l.Depth, l.Distance, l.Steps));
                }

                Layers.AddRange(myPreform.ListOfLayers);
                DataGridLayers.ItemsSource = Layers;
            }
            else
            {
                DataGridLayers.ItemsSource = Layers;
            }
        }

        private void B_AddLayer_Click(object sender, RoutedEventArgs e)
        {
            DataGridLayers.ItemsSource = null;
            if (myPreform != null)
            {
                // A new layer in edit mode takes its depth and steps from the preform's
                // Depth/Steps parameters (0 if missing) and a distance of 10. In create mode it
                // uses fixed values 6, 10 and 1.
                Layers.Add(new C_Layer(myPreform.GetParameter("Depth", 0) , 10 , myPreform.GetParameter("Steps", 0)));
            }
            else
            {
                Layers.Add(new C_Layer(6, 10, 1));
            }
            // ItemsSource is set to null and back because a plain List gives the grid no change
            // notification.
            DataGridLayers.ItemsSource = Layers;
        }

        private void B_RemoveLayer_Click(object sender, RoutedEventArgs e)
        {
            if(DataGridLayers.SelectedItem != null)
            {
                // Removes the row object itself. In edit mode that object can also sit in the
                // preform's layer list, but that list changes only once Save assigns Layers.
                Layers.Remove((C_Layer)DataGridLayers.SelectedItem);
                DataGridLayers.ItemsSource = null;
                DataGridLayers.ItemsSource = Layers;
            }
        }

        /// <summary>
        /// The langauge is changed
        /// </summary>
        private void OnChangeLanguage()
        {
            // Updates every caption from the translation tables.
            TabPreform.Header = Languages.GetTranslation("Preform");
            L_Clockwise.Content = Languages.GetTranslation("Clockwise");
            L_StopBefore.Content = Languages.GetTranslation("Stop before");
            L_StopAfter.Content = Languages.GetTranslation("Stop after");
            L_Anchor.Content = Languages.GetTranslation("Anchor");
            L_OriginPoint.Content = Languages.GetTranslation("Origin point");
            ColName.Header = Languages.GetTranslation("Name");
            ColValue.Header = Languages.GetTranslation("Value");
            TabTool.Header = Languages.GetTranslation("Tool");
            L_Tool.Content = Languages.GetTranslation("Tool");
            L_RPM.Content = Languages.GetTranslation("RPM");
            L_CutSpeed.Content = Languages.GetTranslation("Cut speed");
            L_InsertSpeed.Content = Languages.GetTranslation("Insertion speed");
            L_TurnClockwise.Content = Languages.GetTranslation("Turn clockwise");
            L_Air.Content = Languages.GetTranslation("Air");
            L_AirP.Content = Languages.GetTranslation("Air") + " %";
            L_Oil.Content = Languages.GetTranslation("Oil");
            L_OilP.Content = Languages.GetTranslation("Oil") + " %";
            TabReference.Header = Languages.GetTranslation("Reference");
            L_Horizontal.Content = Languages.GetTranslation("Horizontal");
            L_Vertical.Content = Languages.GetTranslation("Vertical");
            L_YRef.Content = "Y " + Languages.GetTranslation("Reference");
            L_ZRef.Content = "Z " + Languages.GetTranslation("Reference");
            TabLayers.Header = Languages.GetTranslation("Layers");
            ColDepth.Header = Languages.GetTranslation("Depth");
            ColDistance.Header = Languages.GetTranslation("Distance");
            ColSteps.Header = Languages.GetTranslation("Steps");

            // Rebuilding the combo items clears their selection. The item order must match the
            // indexes used by Edit, Close and SetAnchor.
            CB_Anchors.Items.Clear();
            CB_Anchors.Items.Add(new DisplayName(Languages.GetTranslation("None"), C_Anchor.TypeOfAnchor.None));
            CB_Anchors.Items.Add(new DisplayName(Languages.GetTranslation("Left"), C_Anchor.TypeOfAnchor.Left));
            CB_Anchors.Items.Add(new DisplayName(Languages.GetTranslation("Right"), C_Anchor.TypeOfAnchor.Right));
            CB_Anchors.Items.Add(new DisplayName(Languages.GetTranslation("Proportional"), C_Anchor.TypeOfAnchor.Proportional));
            CB_Anchors.DisplayMemberPath = "Name";

            // The origin-point items follow the order that Edit and Close rely on when they cast
            // C_Drawing.OriginPoint to an index.
            CB_Point.Items.Clear();
            CB_Point.Items.Add(new DisplayName(Languages.GetTranslation("Center"), C_Drawing.OriginPoint.Center));
            CB_Point.Items.Add(new DisplayName(Languages.GetTranslation("Top left"), C_Drawing.OriginPoint.TopLeft));
            CB_Point.Items.Add(new DisplayName(Languages.GetTranslation("Top right"), C_Drawing.OriginPoint.TopRight));
            CB_Point.Items.Add(new DisplayName(Languages.GetTranslation("Bottom left"), C_Drawing.OriginPoint.BottomLeft));
            CB_Point.Items.Add(new DisplayName(Languages.GetTranslation("Bottom right"), C_Drawing.OriginPoint.BottomRight));
            CB_Point.Items.Add(new DisplayName(Languages.GetTranslation("Drawn point"), C_Drawing.OriginPoint.PointDrawed));
            CB_Point.DisplayMemberPath = "Name";

            B_Filter.ToolTip = Languages.GetTranslation("View only this preform");
        }

        /// <summary>
        /// The style is changed
        /// </summary>
        /// <param name="theStyle"></param>
        private void OnChangeStyle(C_Style.Styles theStyle)
        {
            // Only the Dark and Light styles change the backgrounds. Any other value leaves the
            // current brushes in place.
            switch (theStyle)
            {
                case C_Style.Styles.Dark:
                    G.Background = Brushes.LightGray;
                    Parameters.Background = Brushes.LightGray;
                    Parameters.RowBackground = Brushes.LightGray;
                    DataGridLayers.Background = Brushes.LightGray;
                    break;

                case C_Style.Styles.Light:
                    G.Background = Brushes.GhostWhite;
                    Parameters.Background = Brushes.GhostWhite;
                    Parameters.RowBackground = Brushes.GhostWhite;
                    DataGridLayers.Background = Brushes.GhostWhite;
                    break;
            }
        }
    }
}
