using MyCAM.Classes;
using System;
using System.IO;

namespace MyCAM.Optimizers.ProjectMacros
{
    /// <summary>
    /// The Lua script of a project macro, kept as main.lua in the macro folder (see
    /// C_ProjectMacrosManager).
    /// </summary>
    public static class C_ProjectMacrosScript
    {
        internal const string FileName = "main.lua";

        /// <summary>
        /// Opens the script of the macro in use in the script editor, whose Save comes back to
        /// Save(text, true).
        /// </summary>
        public static void Edit()
        {
            string path = C_ProjectMacrosManager.FileOfOpenedMacro(FileName);
            if (path != string.Empty) new W_ProjectMacrosScriptEdit(path).ShowDialog();
        }

        public static void Save(string text, bool showmsg)
        {
            string path = C_ProjectMacrosManager.FileOfOpenedMacro(FileName);
            if (path == string.Empty) return;
            try
            {
                File.WriteAllText(path, text);
                if (showmsg) C_States.Add(C_States.TypeState.SuccessfulSave);
            }
            catch (Exception ex)
            {
                C_States.Add(C_States.TypeState.ErrorSaving, C_States.FileError(path, ex.Message));
            }
        }
    }
}
