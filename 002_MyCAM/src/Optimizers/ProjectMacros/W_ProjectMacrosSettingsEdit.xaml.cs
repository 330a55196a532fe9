/*
 * Hosts a text editor for the project macros settings file itself. The constructor loads the file
 * and translates the captions, and Save passes the whole editor text to
 * C_ProjectMacrosSettings.Save. The other menu items insert JSON fragments at the cursor or list
 * the allowed item types. The fragments carry the Name, Type, Value and Options fields that
 * W_ProjectMacrosSettings reads from each entry.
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
using System.Windows.Annotations;
using MyCAM.Classes;

namespace MyCAM.Optimizers.ProjectMacros
{
    /// <summary>
    /// Interaction logic for W_ProjectMacrosSettingsEdit.xaml
    /// </summary>
    public partial class W_ProjectMacrosSettingsEdit : Window
    {
        /// <summary>
        /// Initializes a new instance of the W_ProjectMacrosSettingsEdit class, loading the given file into the editor and setting up localized titles for the window and menu items.
        /// </summary>
        /// <param name="filename">The path of the file to load into the editor.</param>
        public W_ProjectMacrosSettingsEdit(string filename)
        {
            InitializeComponent();

            myCodeEditor.LoadFile(filename);
            this.Title = ElvoVan.Translations.Languages.GetTranslation("Edit settings");
            B_Save.Header = ElvoVan.Translations.Languages.GetTranslation("Save");
            B_Help.Header = ElvoVan.Translations.Languages.GetTranslation("Help");
            B_AddVar.Header = ElvoVan.Translations.Languages.GetTranslation("Add var");
            B_AddItem.Header = ElvoVan.Translations.Languages.GetTranslation("Add item");
            B_HelpItemType.Header = ElvoVan.Translations.Languages.GetTranslation("Help item type");
        }
        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            // The text is passed on as written, without any check in this method.
            C_ProjectMacrosSettings.Save(myCodeEditor.myTextEditor.Text);
        }

        private void B_AddVar_Click(object sender, RoutedEventArgs e)
        {
            // Inserts an empty JSON property with a trailing comma, so it fits before another
            // property inside an object.
            string txt = "\"Name\": \"\",";
            myCodeEditor.AddTextAtCurrentPosition(txt);
        }

        private void B_AddItem_Click(object sender, RoutedEventArgs e)
        {
            // Template for one entry: Name and Type are empty strings, Value and Options are null.
            // With Options null, the settings window shows a text box or check box rather than a
            // combo box. Type must be set to one of the names listed by B_HelpItemType_Click, or
            // that window shows no editor for the entry.
            string txt = "{\r\n      \"Name\": \"\",\r\n      \"Type\": \"\",\r\n      \"Value\": null,\r\n      \"Options\": null\r\n    }";
            myCodeEditor.AddTextAtCurrentPosition(txt);
        }

        private void B_HelpItemType_Click(object sender, RoutedEventArgs e)
        {
            // These three strings are exactly the Type values handled by the switch in the
            // settings window. Each description shows example values for its type.
            myCodeEditor.ShowCompletionWindow(new C_CompletionData[]{new C_CompletionData("BOOL","true | false"),
                                                                    new C_CompletionData("NUMBER","11 | 11.1"),
                                                                    new C_CompletionData("TEXT","\"text\" | \"also text\"")});
        }

        private void B_Help_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
