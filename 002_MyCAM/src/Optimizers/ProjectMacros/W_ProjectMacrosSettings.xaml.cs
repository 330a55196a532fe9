/*
 * Builds a form at run time from the entries in C_ProjectMacrosSettings.Current.Data, one grid row
 * per entry. Each row has a label on the left and an editor on the right, chosen by the entry's
 * Type and Options: a check box for BOOL, and a text box or combo box for NUMBER and TEXT. Each
 * editor is registered in the grid's name scope under the entry's Name. Save_Click later looks the
 * controls up by those names and writes the edited values back into the same entries. Save_Click
 * sets IsSaved just before closing, so a window closed any other way leaves it false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Indentation.CSharp;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Utils;
using MyCAM.CodeEditor;
using MoonSharp.Interpreter;
using MyCAM.Output;
using MyCAM.Settings;
using System.Windows.Annotations;
using MyCAM.Classes;
using System.Linq;

namespace MyCAM.Optimizers.ProjectMacros
{
    /// <summary>
    /// Interaction logic for W_ProjectMacrosSettings.xaml
    /// </summary>
    public partial class W_ProjectMacrosSettings : Window
    {
        /// <summary>
        /// Returns true if the user saves the settings
        /// return: bool
        /// </summary>
        public bool IsSaved { get; set; } = false;
        /// <summary>
        /// Creates a new instance of the class W_ProjectMacrosSettings.
        /// </summary>
        public W_ProjectMacrosSettings(string title)
        {
            InitializeComponent();
            this.Title = title;

            // Column 0 holds the labels and column 1 the editors.
            myGrid.ColumnDefinitions.Add(new ColumnDefinition());
            myGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Every row has the same fixed height, which the window size calculation after the
            // loop relies on.
            double rowHeigh = 50;//Px
            // Starts at -1 so the first increment gives row index 0. After the loop it holds the
            // last row index, or -1 when there are no entries.
            int rowCount=-1;

            // The try wraps a single entry, so a failing entry is reported through C_States and
            // the loop goes on with the next one. A row and label already added for the failing
            // entry stay in the grid.
            foreach(var item in C_ProjectMacrosSettings.Current.Data)
            try{
                rowCount++;
                myGrid.RowDefinitions.Add(new RowDefinition(){Height = new GridLength(rowHeigh)});

                Label label=new Label();
                label.Content=item.Name;
                label.VerticalAlignment = VerticalAlignment.Center;
                label.HorizontalAlignment = HorizontalAlignment.Left;
                label.Margin=new Thickness(15,0,0,0);

                myGrid.Children.Add(label);
                Grid.SetColumn(label,0);
                Grid.SetRow(label,rowCount);
                // An unrecognized Type gets only a label. In Save_Click no control is then found
                // under its name, so the "Item not found" message appears and the value is left
                // unchanged.
                switch(item.Type)
                {
                    case "BOOL":
                        CheckBox checkBox =new CheckBox();
                        checkBox.Name=item.Name;
                        // The value is read through its string form, so a stored true and the text
                        // "True" both check the box. Anything Convert.ToBoolean cannot read
                        // throws, and the catch skips the entry.
                        checkBox.IsChecked=Convert.ToBoolean(item.Value.ToString());
                        checkBox.VerticalAlignment = VerticalAlignment.Center;
                        checkBox.HorizontalAlignment = HorizontalAlignment.Right;
                        checkBox.Margin=new Thickness(0,0,15,0);

                        myGrid.Children.Add(checkBox);
                        Grid.SetColumn(checkBox,1);
                        Grid.SetRow(checkBox,rowCount);
                        // Registering the name is what lets Save_Click find this control with
                        // FindName, since the control is created in code rather than declared in
                        // XAML.
                        this.RegisterNameSafe(item.Name, checkBox);
                        break;
                    case "NUMBER":
                        if(item.Options==null)
                        {
                            TextBox number =new TextBox();
                            number.Name=item.Name;
                            // Going through double normalizes the shown text, so a stored text
                            // "003" shows as 3. A value that is not a number throws, and the entry
                            // is skipped.
                            number.Text=Convert.ToDouble(item.Value.ToString()).ToString();
                            number.VerticalAlignment = VerticalAlignment.Center;
                            number.HorizontalAlignment = HorizontalAlignment.Right;
                            number.Margin=new Thickness(0,0,15,0);
                            number.Width=150;
                            // Only plain number boxes get the key filter; TEXT boxes accept any
                            // key.
                            number.KeyDown+=TextBox_KeyDown;

                            myGrid.Children.Add(number);
                            Grid.SetColumn(number,1);
                            Grid.SetRow(number,rowCount);
                            this.RegisterNameSafe(item.Name, number);
                        }
                        else
                        {
                            ComboBox number =new ComboBox();
                            number.Name=item.Name;
                            number.ItemsSource=item.Options;
                            number.VerticalAlignment = VerticalAlignment.Center;
                            number.HorizontalAlignment = HorizontalAlignment.Right;
                            number.Margin=new Thickness(0,0,15,0);
                            number.Width=150;

                            // The current value is matched against the options by their string
                            // forms, and the first match gives the selected index. If no option
                            // matches, First throws and the entry is skipped after its label was
                            // added but before the combo box is.
                            number.SelectedIndex=item.Options.IndexOf(item.Options.First(x=>x.ToString()==item.Value.ToString()));

                            myGrid.Children.Add(number);
                            Grid.SetColumn(number,1);
                            Grid.SetRow(number,rowCount);
                            this.RegisterNameSafe(item.Name, number);
                        }
                        break;  
                    case "TEXT":
                        if(item.Options==null)
                        {
                            TextBox text =new TextBox();
                            text.Name=item.Name;
                            text.Text=item.Value.ToString();
                            text.VerticalAlignment = VerticalAlignment.Center;
                            text.HorizontalAlignment = HorizontalAlignment.Right;
                            text.Margin=new Thickness(0,0,15,0);
                            text.Width=150;

                            myGrid.Children.Add(text);
                            Grid.SetColumn(text,1);
                            Grid.SetRow(text,rowCount);
                            this.RegisterNameSafe(item.Name, text);
                        }
                        else
                        {
                            ComboBox text =new ComboBox();
                            text.Name=item.Name;
                            text.ItemsSource=item.Options;
                            text.VerticalAlignment = VerticalAlignment.Center;
                            text.HorizontalAlignment = HorizontalAlignment.Right;
                            text.Margin=new Thickness(0,0,15,0);
                            text.Width=150;

                            // Same selection rule as the NUMBER combo box: compared as strings,
                            // first match wins, and no match skips the entry.
                            text.SelectedIndex=item.Options.IndexOf(item.Options.First(x=>x.ToString()==item.Value.ToString()));

                            myGrid.Children.Add(text);
                            Grid.SetColumn(text,1);
                            Grid.SetRow(text,rowCount);
                            this.RegisterNameSafe(item.Name, text);
                        }
                        break;  
                }
            }catch(Exception e){C_States.Add(C_States.TypeState.SomethingWentWrong,C_States.Exception(e.Message));}

            this.Width=400;
            // Height is all rows plus 100 px for the button area, capped at 500. For example, 6
            // entries give 6*50+100 = 400, while 10 entries give 600, which is cut to 500. With no
            // entries rowCount is -1 and the height is 100.
            double height = (rowCount+1)*rowHeigh + 50 + 50; //The button + something

            if(height<500)
            {
                this.Height=height;
            }
            else
            {
                this.Height=500;
            }
        }
        /// <summary>
        /// Copies each control's value back into the matching entry of
        /// C_ProjectMacrosSettings.Current.Data, in list order. No save method is called here.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in C_ProjectMacrosSettings.Current.Data)
            {
                // A missing control only shows a message. The loop continues, the switch below
                // finds nothing to read, and that entry keeps its old value.
                if (myGrid.FindName(item.Name) == null)
                {
                    MessageBox.Show("Item not found " + item.Name);
                }
                switch (item.Type)
                {
                    case "BOOL":
                        if (myGrid.FindName(item.Name) is CheckBox checkbox)
                        {
                            // IsChecked is a nullable bool, so the stored value is a bool? rather
                            // than a plain bool.
                            item.Value = checkbox.IsChecked;
                        }
                        break;
                    case "NUMBER":
                        if (item.Options == null)
                        {
                            if (myGrid.FindName(item.Name) is TextBox number)
                            {
                                // Parsed with the current culture, so the decimal separator must
                                // match it. A box that holds no number keeps the window open.
                                if (!double.TryParse(number.Text, out double value))
                                {
                                    // Entries earlier in the list have already been updated at
                                    // this point. IsSaved stays false because the method returns
                                    // before setting it.
                                    C_States.Add(C_States.TypeState.ParametersWasWrong, item.Name);
                                    return;
                                }
                                item.Value = value;
                            }
                        }
                        else
                        {
                            if (myGrid.FindName(item.Name) is ComboBox number)
                            {
                                // Stores the option at the selected index converted to double, not
                                // the combo box's displayed text.
                                item.Value = Convert.ToDouble(item.Options[number.SelectedIndex]);
                            }
                        }
                        break;
                    case "TEXT":
                        if (item.Options == null)
                        {
                            if (myGrid.FindName(item.Name) is TextBox value)
                            {
                                item.Value = value.Text;
                            }
                        }
                        else
                        {
                            if (myGrid.FindName(item.Name) is ComboBox value)
                            {
                                // TEXT options are stored as their string form.
                                item.Value = Convert.ToString(item.Options[value.SelectedIndex]);
                            }
                        }
                        break;
                }
            }
            // Reached only when every entry was processed without the early return for an
            // unreadable number.
            this.IsSaved=true;
            this.Close();
        }

        /// <summary>
        /// Registers the control in myGrid's name scope, first trying to remove an earlier
        /// registration under the same name so the newest control wins. Blank names and a null
        /// element are skipped. Any failure is swallowed, and in that case Save_Click will not find
        /// the control.
        /// </summary>
        private void RegisterNameSafe(string name, object element)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(name) || element == null) return;
                if (myGrid.FindName(name) != null)
                {
                    // nome già registrato: prova a rimuovere la registrazione esistente
                    try { myGrid.UnregisterName(name); } catch { }
                }
                myGrid.RegisterName(name, element);
            }
            catch
            {
                // in caso di fallimento, ignora silenziosamente per evitare eccezioni in runtime
            }
        }

        /// <summary>
        /// Lets through only digit keys from the top row and the numeric keypad, the period, the
        /// minus key and Backspace. Every other key is marked handled, so the text box does not act
        /// on it.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // number regardless of the numeric keypad / tastierino numerico
            // Numeri (0-9)
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                e.Handled = false; // Permetti il numero
            // Punto
            else if (e.Key == Key.OemPeriod)
                e.Handled = false; // Permetti il punto
            // Trattino (-)
            else if (e.Key == Key.OemMinus)
                e.Handled = false; // Permetti il trattino
            // Backspace
            else if (e.Key == Key.Back)
                e.Handled = false; // Permetti il backspace
            else
                e.Handled = true; // Blocca tutto il resto

        }
    }
}
