/*
 * Pairs a score value with its position as two ints, 8 bytes in declared order.
 */
using System.Runtime.InteropServices;

namespace BRANENO.Lib.Abstract
{
    // スコア要素の構造体
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct AbstractElementSt
    {
        public int Score;               // スコア値
        public int Pos;                 // スコア位置
    };
}
