/*
 * Constants shared across the image processing code: layer slot indices, region selectors, return
 * codes, render flag bits, the material count and the object code.
 */
namespace BRANENO.Vp.Base
{
    public class VpIF
    {
        public const int LAYER_MARGIN = 8; // レイヤー 最大値が動的に変化する箇所は LAYER_MARGINの分も用意しておく
        /// <summary>
        /// Matches the twelve indices 0 to 11 defined below.
        /// </summary>
        public const int LAYER_NUM = 12;

        /// <summary>
        /// Channels are stored in B, G, R order. Each source layer sits three above its
        /// destination, for example DST_G 1 and SRC_G 4.
        /// </summary>
        public const int LAYER_DST_B = 0;
        public const int LAYER_DST_G = 1;
        public const int LAYER_DST_R = 2;

        public const int LAYER_SRC_B = 3;
        public const int LAYER_SRC_G = 4;
        public const int LAYER_SRC_R = 5;

        public const int LAYER_CODE = 6;
        public const int LAYER_EDGE = 7;
        public const int LAYER_TEXTURE = 8;
        public const int LAYER_FOCUS = 9;

        public const int LAYER_WORK1 = 10;  // TEST
        public const int LAYER_WORK2 = 11;  // TEST

        public const int REGION_ABST = 1;
        public const int REGION_REAL = 2;

        /// <summary>
        /// Negative for error and zero for normal.
        /// </summary>
        public const int RETURN_ERROR = -1;
        public const int RETURN_NORMAL = 0;

        public const int AJAG_SCALE   = 16; // ジャギーの減衰を開始するエッジレベル

        /// <summary>
        /// Each flag is a separate bit, so flags combine with OR, for example RENDER_REGION_G |
        /// RENDER_DRAW_L = 0x11.
        /// </summary>
        public const int RENDER_REGION_G = 0x01;
        public const int RENDER_REGION_B = 0x02;
        public const int RENDER_REGION_L = 0x04;
        public const int RENDER_REGION_H = 0x08;
        public const int RENDER_DRAW_L = 0x10;
        public const int RENDER_DRAW_H = 0x20;

        // オブジェクト検出用
        public const int NUM_MATERIAL  = 20;    // 注目素材の数　※試験 ( 0 - 4 : 中景, 5 - 19 : 近景 )

        // コード定義
        public const int CODE_OBJECT   = 0x80; // オブジェクトコード

    }
}
