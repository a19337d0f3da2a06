/*
 * Groups a target bitmap, layer indices, colour values, a scaling flag, an edge-blur amount and a
 * weighting table as public fields with no behaviour. The three layer indices start at -1 and
 * AjagScale starts at 1.
 */
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Table;

namespace BRANENO.Lib.Draw
{
    public class CoreDrawParam
    {
        public CoreBitmapLayer Bitmap;  //! 描画イメージ

        public int IndexLayerRGB = -1;     //! RGBレイヤー
        public int IndexLayerAlpha = -1;   //! アルファレイヤー
        public int IndexLayerFocus = -1;   //! フォーカスレイヤー
        public int IndexPointS;   //! 最小座標
        public int IndexPointE;   //! 最大座標
        public int ColorR;         //! RGBカラーを使う
        public int ColorG;         // 〃
        public int ColorB;         // 〃
        public int ColorA;         //! アルファカラーを使う

        public bool IsScaled;      //! 座標系はバイクビック指定かどうか
        public int AjagScale = 1;     //! 輪郭のぼかし
        public CoreTable TblWightFocus; //! フォーカス度合いの重み付けテーブル
    }
}
