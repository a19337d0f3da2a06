/*
 * Bundle of shared inputs that each image processing module receives. It holds the canvas and
 * abstract layers, palette, file data, region references and a cancel token. It is a plain holder
 * with no logic.
 */
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Palette;
using BRANENO.Lib.File;
using BRANENO.Lib.Abstract;

namespace BRANENO.Vp.Base
{
    /// <summary>
    /// 画像処理モジュールに渡すパラメータ
    /// </summary>
    public class VpCommonParam
    {
        public System.Threading.CancellationToken CancelToken; // キャンセルを受け取る
        public uint ImageID;
        public CoreBitmapLayer Canvas;       // リサイズ後のキャンバス
        public CoreBitmapLayer Abstract;    // リサイズ後の縮小版の基盤（複数の画像処理モジュールを通して縮小版を出力し続ける）
        public CoreAbstract Awareness;     // Abstractの認識
        public CorePalette Palette;       // 色情報へのアクセス
        public CoreFileData FileData;       // ファイルデータ
        /// <summary>
        /// Typed as object, so a module must cast it to the concrete region class before use.
        /// </summary>
        public object RegionAbst;           // 縮小版領域クラスへの参照
        public object RegionReal;           // 実際の領域クラスへの参照
    }
}
