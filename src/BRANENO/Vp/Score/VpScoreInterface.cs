/*
 * Holds one request: an operation, classification codes, base indices, table size and flags,
 * bitmap file names, and the table, layer and rectangle the request concerns.
 */
using BRANENO.Vp.Base;
using BRANENO.Lib.Table;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Geometric;

namespace BRANENO.Vp.Score
{
    /// <summary>
    /// ScoreInterface
    /// </summary>
    public class VpScoreInterface
    {
        public OrFunc Op;
        public int CodeProc;		// 処理データの分類コード
        public int CodeProp;		// 処理データの分類コード
        public int IndexBaseProc;	// 処理データの構造品関連
        public int IndexBaseProp;	// 処理データの構造品関連
        public int Volume;			// テーブルのサイズ
        public bool IsSigned;		// テーブルのデータ指定
        public bool IsModified;		// テーブルの更新
        public OrBitmap BitmapType;	// 分類コード画像の分類
        public string PropertyBitmapFilename;		// 分類コード画像の実体（プロパティ）
        public string PropertyBitmapBaseFilename;	// 分類コード画像の別分類コード（プロパティ）
        public CoreTable Table;		// テーブルデータ実体オブジェクト
        public CoreBitmapLayer Layer;	// 分類コード画像データ実体オブジェクト
        public CoreRect Bound;		// データの関係矩形
        /// <summary>
        /// Starts as a Get request with zero codes and an empty table; Layer and Bound stay null
        /// until a caller assigns them.
        /// </summary>
        public VpScoreInterface()
        {
            Op = OrFunc.Get;
            CodeProc = 0;
            CodeProp = 0;
            IndexBaseProc = 0;
            IndexBaseProp = 0;
            Volume = 0;
            IsSigned = IsModified = false;
            Table = new CoreTable();
            Layer = null;
            Bound = null;
        }
    }
}
