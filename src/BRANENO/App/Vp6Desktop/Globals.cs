/*
 * Fixed counts for slots, painters, materials, rack kinds and focus rectangles, the size and
 * recipe index of the done-message array, license-key generation values and a settings
 * compatibility version.
 */
namespace BRANENO.App.Vp6Desktop
{
    /// <summary>
    /// Empty is 0, so a default-initialized SLOT_STATUS reads as Empty.
    /// </summary>
    public enum SLOT_STATUS
    {
        Empty = 0,
        Regular = 1,
        Score = 2,
    }

    static class Globals
    {
        public const int VersionSetting = 1;  // 互換性チェック用

        public const int RegistDigit = 8;  // ライセンスキー生成桁数
        public const int RegistMagicA = 672;  // ライセンスキー生成定数
        public const int RegistMagicB = 2;   // ライセンスキー生成定数

        public const int NumberOfSlot     = 32;   // スロット数
        public const int NumberOfPainter  = 16;   // ぺインタ数
        public const int NumberOfMaterial = 20;   // マテリアル数
        public const int NumberOfMinRack  = 1;    // ラックの種類最小数

        public const int NumberOfFocusRect = 8;  // Focus矩型の最大数
        public const int NumberOfDoneMessage = 4;  // 描画終了メッセージ（スレッド）のための配列数

        public const int IndexDoneMessageRecipe = 0; // メッセージ配列内レシピメッセージ位置
    }
}
