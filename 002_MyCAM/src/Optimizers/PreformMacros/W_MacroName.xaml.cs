/*
 * Asks for a macro name in a dialog, with the text prefilled, selected and focused. Enter accepts
 * the name, asking for confirmation first when a stored profile's macro already has that Id.
 * Escape closes without accepting, and callers read IsSaved and Name after the window closes.
 */
using System.Windows;
using System.Windows.Input;

namespace MyCAM.Optimizers.PreformMacros;

public partial class W_MacroName : Window
{
    #region Public Properties
    /// <summary>
    /// "-" means no name was accepted. It stays that way after Escape or a declined replacement.
    /// </summary>
    public string Name { get; set; } = "-";
    #endregion

    #region Constructor
    public W_MacroName(string name)
    {
        InitializeComponent();

        L_Name.Content = ElvoVan.Translations.Languages.GetTranslation("Name") + ":";
        T_Name.Text = name;
        T_Name.SelectAll();
        T_Name.Focus();
    }

    /// <summary>
    /// False when nothing was accepted or when empty text was accepted.
    /// </summary>
    public bool IsSaved => Name != "-" & Name != string.Empty;
    #endregion

    #region Private Methods
    private void T_Name_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // The comparison is an exact match on Macro.Id.
            if (!C_Macros.ListOfXmlProfiles.Exists(x => x.Macro.Id == T_Name.Text))
            {
                Name = T_Name.Text;
                Close();
            }
            else
            {
                System.Windows.MessageBoxResult result = Classes.C_States.Add(Classes.C_States.TypeState.RemplaceName);
                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    Name = T_Name.Text;
                    Close();
                }
            }
        }
        else if (e.Key == Key.Escape)
            Close();
    }
    #endregion
}
