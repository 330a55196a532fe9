/*
 * Wraps the Litecad64.dll property calls so that a string property of a native object can be read
 * as a .NET string.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

using ElvoVan.Common.UI;
using MyCAM.Classes;


public static partial class Lcad
{
    [DllImport("Litecad64.dll",
        EntryPoint = "lcPropGetStr2", ExactSpelling = true, CharSet = CharSet.Unicode)]
    public static extern int PropGetStr2(
        IntPtr hObject,
        int idProp);
    [DllImport("Litecad64.dll",
        EntryPoint = "lcPropGetChar", ExactSpelling = true, CharSet = CharSet.Unicode)]
    public static extern int PropGetChar(int iChar);

    /// <summary>
    /// Uses the return value of PropGetStr2 as the character count, then fetches each character by
    /// index with PropGetChar and builds the string from them.
    /// </summary>
    public static string PropGetStr(IntPtr hObject, int idProp)
    {
        int nLen;
        string s_Prop = "";
        nLen = PropGetStr2(hObject, idProp);
        // A count of zero or less returns an empty string, and no PropGetChar call is made.
        if (nLen > 0)
        {
            int i;
            int iChar;
            char[] t = new char[nLen];
            for (i = 0; i < nLen; i++)
            {
                iChar = PropGetChar(i);
                t[i] = Convert.ToChar(iChar);
            }
            s_Prop = new string(t);
        }
        else
            s_Prop = "";
        return s_Prop;
    }

}
