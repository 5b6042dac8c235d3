using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BelveLio.utils
{
    /// <summary>
    /// The GDI GradientFill call (msimg32.dll) and the two structures it takes, as GradientFill
    /// uses them.
    /// </summary>
    public sealed class Win32Helper
    {
        /// <summary>
        /// A vertex: its position and its colour, each colour channel in 16 bits (0x0000-0xff00).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;

            public TRIVERTEX(int x, int y, Color color)
            {
                this.x = x;
                this.y = y;
                Red = (ushort)(color.R << 8);
                Green = (ushort)(color.G << 8);
                Blue = (ushort)(color.B << 8);
                Alpha = (ushort)(color.A << 8);
            }
        }

        /// <summary>
        /// A rectangle given by the indexes of its upper-left and lower-right vertices.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GRADIENT_RECT
        {
            public uint UpperLeft;
            public uint LowerRight;

            public GRADIENT_RECT(uint upperLeft, uint lowerRight)
            {
                UpperLeft = upperLeft;
                LowerRight = lowerRight;
            }
        }

        /// <summary>
        /// mode is GRADIENT_FILL_RECT_H (0) or GRADIENT_FILL_RECT_V (1).
        /// </summary>
        [DllImport("msimg32.dll", SetLastError = true)]
        public static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex,
            GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);
    }
}
