/*
 * Window that hosts the code editor control and loads the given file into it when created.
 */
using System.Windows;
using System.Windows.Controls;

namespace MyCAM.CodeEditor
{

    public partial class W_CodeEditor : Window
    {
        public W_CodeEditor(string filename)
        {
            InitializeComponent();

            myCodeEditor.LoadFile(filename);
        }
    }
}
