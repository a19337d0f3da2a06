/*
 * One y with two x values, a horizontal span, stored as three ints, 12 bytes.
 */
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace BRANENO.Lib.Geometric
{
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct CoreStrokeSt
    {
        public int x1;
        public int x2;
        public int y;
    };
}
