/*
 * Wraps .NET strings with the same method names as CoreAnsiText; Copy assigns the reference, and
 * Equal tests for a CompareTo result of zero.
 */
using System;

using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.String
{
    /* Unicode文字列型 : TextをUnicodeに変換して処理*/
    public class CoreUnicodeText
    {
        /* ----------------------------
            文字列のコピー
        ------------------------------- */
        public static void Copy(ref string dst, string src)
        {
            dst = src;
        }

        /* ----------------------------
            文字列が一致するかどうかを調べます。
        ------------------------------- */
        public static bool Equal(string dst, string src)
        {
            return dst.CompareTo(src) == 0;
        }
    }
}
