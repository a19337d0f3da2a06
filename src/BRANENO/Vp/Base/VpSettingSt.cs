/*
 * Plain settings holder for one processing run: the input file, the resized canvas with its size
 * and channel indices, abstract and material choices, focus rectangles, the request reply array,
 * and cancel and progress hooks. It has no logic.
 */
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Abstract;
using BRANENO.Lib.File;
using BRANENO.Lib.Geometric;
using BRANENO.Vp.Proc;
using System.Threading;
using System;

namespace BRANENO.Vp.Base
{
    public class VpSettingSt
    {
        public CoreFileData FileData;       // 入力ファイル
        public CoreBitmapLayer Canvas;       // リサイズ後のキャンバス
        public int SizeCanvasX;               // リサイズ後の幅
        public int SizeCanvasY;               // リサイズ後の高さ
        public int IndexLayerR;               // リサイズ後のレイヤーインデックスR
        public int IndexLayerG;               // リサイズ後のレイヤーインデックスG
        public int IndexLayerB;               // リサイズ後のレイヤーインデックスB
        public int SizeAbstract;              // Abstractの大きさ
        public int IndexMaterial;             // Material番号
        public int Triming;                   // トリミング固定値
        public bool RequireMakeAbstract;      // Abstractを要求
        public int[] Request;                 // 要求の返信
        /// <summary>
        /// Kept separately from the FocusRect and FocusRotation arrays; nothing here checks that
        /// the count matches their lengths.
        /// </summary>
        public int NumberOfFocusRect;         // 集中矩形の数
        public CoreRect[] FocusRect;          // 集中矩形のリスト
        public int[] FocusRotation;           // 集中矩形の回転のリスト
        public VpProcManager ProcOnDevelop;   // 開発途中の処理(画像エディタからの処理要求)
        /// <summary>
        /// Left at default, the token equals CancellationToken.None and never signals cancel.
        /// </summary>
        public CancellationToken CancelToken; // キャンセルを受け取る
        /// <summary>
        /// A reference field, so it stays null unless the caller assigns it.
        /// </summary>
        public IProgress<int> Progress;    // プログレス値を受け取る
    }
}
