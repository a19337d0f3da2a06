/*
 * Material parameter header of eleven ints followed by four bytes, 48 bytes when marshaled, so
 * field order and types fix its binary layout.
 */
using System.Runtime.InteropServices;

namespace BRANENO.Vp.Material
{
    // マテリアルパラメータの構造体
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct VpMaterialHeadSt
    {
        // マテリアル内容
        public int Power;
        public int Scale;
        public int Frequency;
        public int Blot;

        public int WaveF;
        public int WaveA;
        public int Thickness;

        public int SizeX;                // マテリアル名画像の記録サイズ
        public int SizeY;

        public int MinV;                 // 補正値
        public int MaxV;

        public byte R;                   // 色はマテリアル名画像＋
        public byte G;
        public byte B;

        /// <summary>
        /// M fills the fourth byte after R, G and B, keeping the struct a multiple of 4 bytes.
        /// </summary>
        public byte M;                   // テクスチャの記録モード

    };
}
