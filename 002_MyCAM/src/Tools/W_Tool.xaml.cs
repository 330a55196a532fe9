/*
 * Edits one tool's settings in a dialog, working on either an existing C_Tool passed in or a new
 * one built with C_Tool(true). Both constructors run Initialize, which fills the type combo,
 * snapshots the tool's parameters and binds the parameter grid, and then copy the tool's fields
 * into the text boxes and check boxes. Changing the type rebuilds the grid through Create, and
 * committed cell edits refresh the ViewTool preview. Saving either writes the fields back into the
 * existing tool and saves the collection, or adds a new tool to C_Tools. Closing without a
 * successful save puts the snapshotted parameters back on the tool.
 */
using MyCAM.Classes;
using ElvoVan.Common.Core;
using ElvoVan.Translations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MyCAM.Classes.C_States;


namespace MyCAM.Tools
{
    /// <summary>
    /// Lógica de interacción para W_Tool.xaml
    /// </summary>
    public partial class W_Tool : Window
    {
        #region Variables

        // BOOLEANAS:
        // ***************************************************

        private bool NewTool = false;
        /// <summary>
        /// Set only after a successful save; Window_Closing reads it to decide whether to roll the
        /// parameter list back.
        /// </summary>
        private bool IsSaved = false;

        // OBJETOS/LISTAS
        // ***************************************************
        private C_Tool myTool;
        /// <summary>
        /// Copies of the tool's parameters taken in Initialize before any editing. They are built
        /// as new Parameter objects so grid edits don't touch them, and Window_Closing restores
        /// them when the dialog closes unsaved.
        /// </summary>
        private List<Parameter> InitParameters = new();
        #endregion

        #region Constructors

        /// <summary>
        /// Set when a grid cell edit ends and cleared after the preview refresh in
        /// DataGrid_CurrentCellChanged, so the preview redraws once per edit rather than on every
        /// cell move.
        /// </summary>
        private bool IsEdited = false;

        /// <summary>
        /// For editing an existing tool
        /// </summary>
        /// <param name="tool"></param>
        public W_Tool(C_Tool tool)
        {
            InitializeComponent();

            this.myTool = tool;
            // Initialize must run after myTool is set, because it reads the tool's parameter list
            // and type.
            Initialize();

            this.T_Name.Text = this.myTool.Name;
            // Uses the enum's integer value as a position in the combo, so it relies on Initialize
            // adding the items in the enum's own numeric order.
            this.CB_Type.SelectedIndex = (int)this.myTool.Type;
            this.T_RPM.Text = this.myTool.RPM.ToString();
            this.T_CutSpeed.Text = this.myTool.CutSpeed.ToString();
            this.T_InsertSpeed.Text = this.myTool.InsertSpeed.ToString();
            this.CheckIsClockWise.IsChecked = this.myTool.IsClockWise;
            this.CheckAir.IsChecked = this.myTool.AirSwitch;
            this.T_AirPercentage.Text = this.myTool.AirPercentage.ToString();
            this.CheckOil.IsChecked = this.myTool.OilSwitch;
            this.T_OilPercentage.Text = this.myTool.OilPercentage.ToString();
        }

        /// <summary>
        /// For creating a new one
        /// </summary>
        public W_Tool()
        {
            InitializeComponent();

            this.myTool = new C_Tool(true);
            // Makes B_Save_Click add this object to C_Tools instead of updating a tool in place.
            this.NewTool = true;
            Initialize();

            this.T_Name.Text = this.myTool.Name;
            this.CB_Type.SelectedIndex = (int)this.myTool.Type;
            this.T_RPM.Text = this.myTool.RPM.ToString();
            this.T_CutSpeed.Text = this.myTool.CutSpeed.ToString();
            this.T_InsertSpeed.Text = this.myTool.InsertSpeed.ToString();
            this.CheckIsClockWise.IsChecked = this.myTool.IsClockWise;
            this.CheckAir.IsChecked = this.myTool.AirSwitch;
            this.T_AirPercentage.Text = this.myTool.AirPercentage.ToString();
            this.CheckOil.IsChecked = this.myTool.OilSwitch;
            this.T_OilPercentage.Text = this.myTool.OilPercentage.ToString();
        }

        private void Initialize()
        {
            // Each item pairs a translated label with its enum value; B_Save_Click and the
            // selection handler cast SelectedItem back to DisplayName and read Value.
            this.CB_Type.Items.Add(new DisplayName(Languages.GetTranslation("None"), C_Tool.TypeOfTool.None));
            this.CB_Type.Items.Add(new DisplayName(Languages.GetTranslation("Milling"), C_Tool.TypeOfTool.Milling));
            this.CB_Type.Items.Add(new DisplayName(Languages.GetTranslation("Drilling"), C_Tool.TypeOfTool.Drilling));
            this.CB_Type.Items.Add(new DisplayName(Languages.GetTranslation("Milling disk"), C_Tool.TypeOfTool.MillingDisk));

            // Shows the DisplayName's Name in the drop-down instead of its ToString text.
            this.CB_Type.DisplayMemberPath = "Name";

            foreach (Parameter param in this.myTool.ListOfParameters)
            {
                InitParameters.Add(new Parameter(param.Name, param.Value,"-"));
            }

            // Binds the grid to the parameter set for the tool's current type before the
            // constructor sets the combo's index.
            Create(this.myTool.Type);

            ViewTool.Initialize(myTool);

            OnChangeLanguage();
        }

        #endregion

        #region Events
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                // VARIABLES
                // *************************

                string Name = this.T_Name.Text;
                // With no selection td is null and reading Value throws, which the catch below
                // reports.
                DisplayName td = (DisplayName)this.CB_Type.SelectedItem;
                C_Tool.TypeOfTool Type = (C_Tool.TypeOfTool)td.Value;
                double RPM = Convert.ToDouble(this.T_RPM.Text);
                double CutSpeed = Convert.ToDouble(this.T_CutSpeed.Text);
                double InsertSpeed = Convert.ToDouble(this.T_InsertSpeed.Text);
                // IsChecked.Value throws if a check box is in the indeterminate (null) state.
                bool IsClockWise = this.CheckIsClockWise.IsChecked.Value;
                bool Air = this.CheckAir.IsChecked.Value;
                double AirPercentage = Convert.ToDouble(this.T_AirPercentage.Text);
                bool Oil = this.CheckOil.IsChecked.Value;
                double OilPercentage = Convert.ToDouble(this.T_OilPercentage.Text);
                List<Parameter> Parameters = (List<Parameter>)this.DataGrid.ItemsSource;

                // The existing tool object is updated field by field and then the tool collection
                // is saved; the grid's parameter list is not reassigned on this path.
                if (!NewTool)
                {
                    this.myTool.Name = Name;
                    this.myTool.Type = Type;
                    this.myTool.RPM = RPM;
                    this.myTool.CutSpeed = CutSpeed;
                    this.myTool.InsertSpeed = InsertSpeed;
                    this.myTool.IsClockWise = IsClockWise;
                    this.myTool.AirSwitch = Air;
                    this.myTool.AirPercentage = AirPercentage;
                    this.myTool.OilSwitch = Oil;
                    this.myTool.OilPercentage = OilPercentage;

                    C_Tools.Save(true,"-");
                    this.IsSaved = true;

                    this.Close();
                }
                else
                {
                    // A new tool is built from the form values and the grid's list; if C_Tools.Add
                    // returns false, the dialog stays open and IsSaved stays false.
                    if (C_Tools.Add(new C_Tool(Name, Type, RPM, CutSpeed, InsertSpeed, IsClockWise, Air, AirPercentage, Oil, OilPercentage, Parameters)) == true)
                    {
                        this.IsSaved = true;
                        this.Close();
                    }
                }
            }
            catch(Exception ee)
            {
                // Any parse, cast or save failure is reported through C_States and the dialog
                // stays open.
                Add(TypeState.SomethingWentWrong, Exception(ee.Message));
            }
            
        }

        /// <summary>
        /// Rebuilds the parameter grid for the given type: C_Tool.Create takes the tool's current
        /// list, or an empty one when there is no tool, and returns the list to display.
        /// </summary>
        private void Create(C_Tool.TypeOfTool type)
        {
            List<Parameter> lp;
            if (myTool != null)
            {
                lp = myTool.ListOfParameters;
            } else
            {
                lp = new List<Parameter>();
            }
            

            lp = C_Tool.Create(type, lp);

            this.T_CutSpeed.IsEnabled = true;

            // For drilling, the cut speed box is forced to "0" and disabled; every other type
            // leaves it enabled with its current text.
            if (type == C_Tool.TypeOfTool.Drilling)
            {
                this.T_CutSpeed.Text = "0";
                this.T_CutSpeed.IsEnabled = false;
            }

            // Clearing ItemsSource first makes the grid rebind even when Create returns the same
            // List instance, since List<T> sends no change notifications.
            this.DataGrid.ItemsSource = null;
            this.DataGrid.ItemsSource = lp;
        }

        private void CB_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the same DisplayName-to-enum conversion as B_Save_Click and rebuilds the grid
            // for the newly chosen type.
            DisplayName td = (DisplayName)this.CB_Type.SelectedItem;
            C_Tool.TypeOfTool Type = (C_Tool.TypeOfTool)td.Value;
            Create(Type);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Closing without a successful save (a cancel, the close button or a failed Add) swaps
            // the tool's parameters back to the snapshot, which discards grid edits; both operands
            // of & are evaluated.
            if (!this.IsSaved & this.myTool != null)
            {
                myTool.ListOfParameters = this.InitParameters;
            }


        }

        /// <summary>
        /// Key filter for decimal fields: main-row and numpad digits, the main-keyboard period and
        /// Tab pass through. Every other key, including the numpad decimal key, is marked handled
        /// so the text box ignores it.
        /// </summary>
        private void T1_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else if (e.Key == Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }



        /// <summary>
        /// Same filter as T1_KeyDown without the period key, for fields that take whole numbers
        /// only.
        /// </summary>
        private void T2_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }

            else if (e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }


        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            this.IsEdited = true;
        }

        /// <summary>
        /// Runs when the current cell changes; only after an edit has ended does it redraw the
        /// ViewTool preview for the selected type.
        /// </summary>
        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (this.IsEdited)
            {
                DisplayName td = (DisplayName)this.CB_Type.SelectedItem;
                C_Tool.TypeOfTool Type = (C_Tool.TypeOfTool)td.Value;

                ViewTool.Refresh(Type);
                this.IsEdited = false;
            }

        }

        #endregion

        /// <summary>
        /// Sets all captions from the translation table; the Air and Oil labels append fixed,
        /// untranslated suffixes.
        /// </summary>
        private void OnChangeLanguage()
        {
            

            Title = Languages.GetTranslation("Tool");
            this.ColName.Header = Languages.GetTranslation("Name");
            this.ColValue.Header = Languages.GetTranslation("Value");

            this.L_Name.Content = Languages.GetTranslation("Name");
            this.L_Type.Content = Languages.GetTranslation("Type");
            this.L_RPM.Content = Languages.GetTranslation("RPM");
            this.L_CutSpeed.Content = Languages.GetTranslation("Cut speed");
            this.L_InsertSpeed.Content = Languages.GetTranslation("Insertion speed");
            this.L_Clockwise.Content = Languages.GetTranslation("Turn clockwise");
            this.L_Air.Content = Languages.GetTranslation("Air") + " ON/OFF";
            this.L_AireP.Content = Languages.GetTranslation("Air") + " %";
            this.L_Oil.Content = Languages.GetTranslation("Oil") + " ON/OFF";
            this.L_OilP.Content = Languages.GetTranslation("Oil") + " %";
        }
    }
}
