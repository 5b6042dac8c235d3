/*
 * Declares delegate signatures that each take a WinForms Control plus a text, item or visibility
 * argument.
 */
using System;
using System.Windows.Forms;

namespace BelveLio.utils
{
    public delegate void SetTextCallback(Control ctrl, String text);
    public delegate void SetComboItemCallback(Control ctrl, object val, Boolean clear);
    public delegate void SetControlVisibleCallback(Control ctrl, Boolean visibility);
    /// <summary>
    /// Unlike the others, this callback returns a String.
    /// </summary>
    public delegate String GetTextCallback(Control ctrl);
}
