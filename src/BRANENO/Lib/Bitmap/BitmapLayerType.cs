namespace BRANENO.Lib.Bitmap
{
    // レイヤーの種類ごとのマージン (CoreBitmapLayer(int margin) に渡す)
    public static class BitmapLayerType
    {
        public const int NONE = 0;      // マージンなし (参照は常に画像内)
        public const int NO_ALPHA = 2;  // 3 色だけの層 (ブラシ)、縁の近傍を読む処理用に 2 画素の余白
    }
}
