/*
 * Holds one element's center and radius, then four corners of its rectangle, all as ints in
 * declared order, so the struct marshals to 44 bytes.
 */
using System.Drawing.Drawing2D;

using System.Runtime.InteropServices;
using BRANENO;
using BRANENO.Lib.Geometric;

namespace BRANENO.Lib.Draw
{
    /// 画素データの構造体
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct CoreDrawPointSt
    {
        public int x;            // 要素の中心X値
        public int y;            // 要素の中心Y値
        public int r;            // 要素の半径値

        public int cx1;          // 要素の矩型範囲左上角X値
        public int cy1;          // 要素の矩型範囲左上角Y値
        public int cx2;          // 要素の矩型範囲右下角X値
        public int cy2;          // 要素の矩型範囲右下角Y値

        /// <summary>
        /// cx3..cy4 give the other diagonal's corners, so all four corners are stored as values.
        /// </summary>
        public int cx3;          // 要素の矩型範囲左下角X値
        public int cy3;          // 要素の矩型範囲左下角Y値
        public int cx4;          // 要素の矩型範囲右上角X値
        public int cy4;          // 要素の矩型範囲右上角Y値
    };
}
