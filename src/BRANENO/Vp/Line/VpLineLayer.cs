/*
 * One colored layer covering NumberOfPoint point entries from IndexPoint, then one RGBA byte each,
 * 12 bytes marshaled.
 */
using System.Runtime.InteropServices;
using BRANENO;

namespace BRANENO.Vp.Line
{
    // <summary>
    // 要素色に割り当てる領域の構造体（ファイル入出力用、ヘッダに続くレイヤ本体）
    // <summary>
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct VpLineLayer
    {
        public int IndexPoint;          // Point配列でのindex（連番）
        public int NumberOfPoint;       // Point数
        /// <summary>
        /// The four color bytes fill one 4-byte slot, so the struct needs no trailing padding.
        /// </summary>
        public byte R;                  // 色のＲＧＢＡ値
        public byte G;
        public byte B;
        public byte A;
    };
}
