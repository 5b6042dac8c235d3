/*
 * Paints a two-color linear gradient over a rectangle through the Win32 GradientFill call on the
 * Graphics object's device context. Two vertices carry the start color at the top-left corner and
 * the end color at the bottom-right, one gradient rectangle joins them, and the direction value is
 * passed as the fill mode.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BelveLio.utils
{
    public sealed class GradientFill
    {
        /// <summary>
        /// Values match the GDI modes GRADIENT_FILL_RECT_H (0) and GRADIENT_FILL_RECT_V (1), so the
        /// enum is cast straight to the mode argument.
        /// </summary>
        public enum FillDirection
        {
            LeftToRight = 0,
            TopToBottom = 1,
        }

        static public bool Fill(Graphics gr, Rectangle rc, Color startColor, Color endColor,
            FillDirection fillDir)
        {
            Win32Helper.TRIVERTEX[] vert = new Win32Helper.TRIVERTEX[2];
            vert[0] = new Win32Helper.TRIVERTEX(
                rc.X,
                rc.Y,
                startColor);
            vert[1] = new Win32Helper.TRIVERTEX(
                rc.Right,
                rc.Bottom,
                endColor);

            Win32Helper.GRADIENT_RECT[] gRect = new Win32Helper.GRADIENT_RECT[] { new Win32Helper.GRADIENT_RECT(0, 1) };

            // While the HDC is held the Graphics object must not be drawn on; it is released right
            // after the call.
            IntPtr hdc = gr.GetHdc();

            bool succeeded = Win32Helper.GradientFill(hdc,
                vert, (uint) vert.Length, gRect, (uint) gRect.Length, (uint) fillDir);

            // Debug.Assert is compiled only into debug builds; release callers see failure only
            // through the return value.
            Debug.Assert(succeeded, string.Format("GradientFill failed: {0}",
                Marshal.GetLastWin32Error()));

            gr.ReleaseHdc(hdc);

            return succeeded;
        }
    }
}
