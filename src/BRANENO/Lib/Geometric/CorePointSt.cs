/*
 * An integer x, y point laid out sequentially, 8 bytes when marshaled.
 */
using System.Drawing.Drawing2D;

using System.Runtime.InteropServices;

namespace BRANENO.Lib.Geometric
{
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct CorePointSt
    {
        public int x;
        public int y;
    };
}
