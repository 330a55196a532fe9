/*
 * Hosts the script editor for project macros. The constructor loads the given file into the
 * embedded code editor and translates the window and menu captions. The Save item writes the
 * editor's whole text back through C_ProjectMacrosScript. The other menu items open the editor's
 * completion window with help entries. For Help, the user selects a keyword in the script before
 * clicking, and the entries shown depend on that selection.
 */
using System.Windows;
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

namespace MyCAM.Optimizers.ProjectMacros
{
    /// <summary>
    /// Interaction logic for W_ProjectMacrosScriptEdit.xaml
    /// </summary>
    public partial class W_ProjectMacrosScriptEdit : Window
    {
        public W_ProjectMacrosScriptEdit(string filename)
        {
            InitializeComponent();

            // Loading comes right after InitializeComponent, because myCodeEditor only exists once
            // the XAML part of the window has been built.
            myCodeEditor.LoadFile(filename);
            this.Title = ElvoVan.Translations.Languages.GetTranslation("Edit script");
            B_Save.Header = ElvoVan.Translations.Languages.GetTranslation("Save");
            B_Help.Header = ElvoVan.Translations.Languages.GetTranslation("Help");
            B_ProjectMacrosSettings.Header = ElvoVan.Translations.Languages.GetTranslation("Project macros settings");
            B_MachineSettings.Header = ElvoVan.Translations.Languages.GetTranslation("Machine setting");
            B_ClampsSettings.Header = ElvoVan.Translations.Languages.GetTranslation("Clamps settings");
            B_ProfileSettings.Header = ElvoVan.Translations.Languages.GetTranslation("Profiles settings");
        }
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            // Sends the full editor text, not only the selection. The second argument is passed as
            // true here, while the settings editor calls its own Save with the text alone.
            C_ProjectMacrosScript.Save(myCodeEditor.myTextEditor.Text, true);
        }

        private void B_Help_Click(object sender, RoutedEventArgs e)
        {
            // The selection must match a keyword exactly, including case and any surrounding
            // spaces. A selection such as "Profile " or an empty selection falls to the default
            // list. For example, selecting MillingData in the script shows the help entries of
            // NG_MillingData.
            switch (myCodeEditor.myTextEditor.SelectedText)
            {
                case "myMethods":
                    myCodeEditor.ShowCompletionWindow(myMethods.ScriptHelp());
                    break;
                case "MillingData":
                    myCodeEditor.ShowCompletionWindow(CuttingAndMilling.NoGraphics.NG_MillingData.ScriptHelp());
                    break;
                case "Profile":
                    myCodeEditor.ShowCompletionWindow(CuttingAndMilling.NoGraphics.NG_Profile.ScriptHelp());
                    break;
                case "Preform":
                    myCodeEditor.ShowCompletionWindow(CuttingAndMilling.NoGraphics.NG_Preform.ScriptHelp());
                    break;
                default:
                    // The default list offers only MillingData and myMethods. Help for Profile and
                    // Preform appears only when those words are selected in the script.
                    myCodeEditor.ShowCompletionWindow(new C_CompletionData[]{new C_CompletionData("MillingData", ElvoVan.Translations.Languages.GetTranslation("Contains all the milling data"))
                                                                        ,new C_CompletionData("myMethods", ElvoVan.Translations.Languages.GetTranslation("Contains general methods"))});
                    break;
            }
        }

        private void B_ProjectMacrosSettings_Click(object sender, RoutedEventArgs e)
        {
            // Each settings button shows the help of one settings class whatever the selection,
            // unlike B_Help_Click.
            myCodeEditor.ShowCompletionWindow(C_ProjectMacrosSettings.ScriptHelp());
        }

        private void B_MachineSettings_Click(object sender, RoutedEventArgs e)
        {
            myCodeEditor.ShowCompletionWindow(C_MachineSettings.ScriptHelp());
        }

        private void B_ClampsSettings_Click(object sender, RoutedEventArgs e)
        {
            myCodeEditor.ShowCompletionWindow(C_ClampSettings.ScriptHelp());
        }

        private void B_ProfileSettings_Click(object sender, RoutedEventArgs e)
        {
            myCodeEditor.ShowCompletionWindow(C_ProfilesSettings.ScriptHelp());
        }
    }
}
