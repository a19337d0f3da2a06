/*
 * Marks a run inside a CoreDrawPointSt array: Offset 10 with NumberOfData 3 covers indices 10 to
 * 12.
 */
using System.Drawing.Drawing2D;

using System.Runtime.InteropServices;

namespace BRANENO.Lib.Draw
{
    /// データ参照帯の構造体
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct CoreDrawBandSt
    {
        public int Offset;       // CoreDrawPointSt配列の開始Index
        public int NumberOfData; // CoreDrawPointSt配列のデータ数
    };
}
