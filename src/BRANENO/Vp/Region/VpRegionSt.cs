/*
 * Region record matching VpPlaneSt's layout and 36-byte size, except its second and third ints
 * name a run of strokes rather than planes.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using BRANENO.Vp.Brush;
using BRANENO.Vp.Line;

namespace BRANENO.Vp.Region
{
    // 板体構造体
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct VpRegionSt
    {
        public int Pixels;              // 色領域のピクセル数
        /// <summary>
        /// Strokes run from IndexStroke for NumberOfStroke entries, so IndexStroke 8 with 3 strokes
        /// covers entries 8 to 10.
        /// </summary>
        public int NumberOfStroke;      // 色領域のストローク数
        public int IndexStroke;         // 色領域でのストロークの記録Index

        public int x1;                  // 板体の外接矩形
        public int y1;
        public int x2;
        public int y2;

        public byte R;                  // 色のＲＧＢＡ値
        public byte G;
        public byte B;
        public byte A;

        public byte Code;               // 色の大分類コード

        // テクスチャ用
        public byte Focus;              // テクスチャ用属性値ビット列
        public byte Edge;

        public byte Texture;            // テクスチャタイプ
    };
}
