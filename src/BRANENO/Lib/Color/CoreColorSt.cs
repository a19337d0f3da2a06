using System.Runtime.InteropServices;

namespace BRANENO.Lib.Color
{
    // A colour as its R, G, B, A bytes
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct CoreColorSt
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;
    };
}
