/*
 * Brush header of nine ints in fixed order, 36 bytes marshaled; padding holds a slot, so removing
 * it shifts every later field.
 */
using System.Runtime.InteropServices;

namespace BRANENO.Vp.Brush
{
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct VpBrushHeadSt
    {
        public int SizeData;
        public int SizeX;
        public int SizeY;
        public int DirH;
        public int DirT;
        public int DirM;
        public int padding;
        public int TextureZoom;
        public int HoleZoom;
    }
}
