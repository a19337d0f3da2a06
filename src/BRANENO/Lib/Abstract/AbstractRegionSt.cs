/*
 * Per-region record of a connected component, holding status, region code, texture, focus flag,
 * pixel count, centroid and stroke indices as public fields with no logic.
 */
using BRANENO.Lib.Geometric;

namespace BRANENO.Lib.Abstract
{
    /// <summary>
    /// Being a class, every reference to one instance shares the same fields.
    /// </summary>
    public class AbstractRegionSt
    {
        #region Field
        public byte Status;                         // IFT状態値．
        public byte Code;                           // 連結成分の領域番号（処理によって変化する場合がある）．
        public byte Texture;                        // 連結成分の テクスチャ特徴 の値．
        public byte Focus;                          // 処理対象なら１を与える．処理対象でないなら０を与える．
        public int Pixels;                          // 連結成分を構成するピクセル数．
        public CorePointSt Gravity;                       // 重心座標．
        public int IndexStroke;                     // アブストローク初期化インデックス
        public int NumberOfStroke;                  // アブストローク制御番号
        #endregion
    }
}
