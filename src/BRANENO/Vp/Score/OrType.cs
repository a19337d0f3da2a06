/*
 * Type kinds numbered 0 to 3; the zero default is Invaild.
 */
using System.Drawing;

namespace BRANENO.Vp.Score
{
    public enum OrType
    {
        Invaild = 0,
        // 体積
        Volume  = 1,
        // テーブル
        Table   = 2,
        // ビットマップ
        Bitmap  = 3
    }
}
