using System.Windows;
using System.Windows.Input;
using MyCAM.Draw.Preforms;

namespace MyCAM.Optimizers.Templates;

/// <summary>
/// Asks the name of a template: a new one made from a preform, or a new name for one already kept.
/// </summary>
public partial class W_Text : Window
{
    #region Public Properties
    public bool Changed { get; private set; }
    #endregion

    #region Private Properties
    private readonly C_Preform? myPreform;
    private readonly C_Templates.XmlPreform? myTemplate;
    #endregion

    #region Constructor
    public W_Text(C_Preform preform) : this(string.Empty)
    {
        myPreform = preform;
    }

    public W_Text(C_Templates.XmlPreform template) : this(template.Name)
    {
        myTemplate = template;
    }

    private W_Text(string name)
    {
        InitializeComponent();

        L_Name.Content = ElvoVan.Translations.Languages.GetTranslation("Name") + ":";
        T_Name.Text = name;
        T_Name.SelectAll();
        T_Name.Focus();
    }
    #endregion

    #region Private Methods
    private void T_Name_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (myTemplate is not null)
            {
                myTemplate.Name = T_Name.Text;
                Changed = true;
                Close();
            }
            // Add reports a name already taken and keeps the dialog open for another one.
            else if (myPreform is not null && C_Templates.Add(myPreform, T_Name.Text))
                Close();
        }
        else if (e.Key == Key.Escape)
            Close();
    }
    #endregion
}
