/*
 * Layer record naming NumberOfPlane consecutive plane entries from IndexPlane, plus an extra
 * attribute int; 12 bytes.
 */
using System.Runtime.InteropServices;
using BRANENO;

namespace BRANENO.Vp.Plane
{
    // 要素色に割り当てる領域の構造体（ファイル入出力用、ヘッダに続くレイヤ本体）
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct VpPlaneLayerSt
    {
        public int IndexPlane;          // Plane配列でのindex（連番）
        public int NumberOfPlane;       // Plane数
        public int Atr;                 // テクスチャ用追加属性値
    };
}
