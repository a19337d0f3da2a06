/*
 * Treats byte arrays as C-style zero-terminated strings. Conversion to and from .NET strings uses
 * UTF-8 or US-ASCII, and an offset and a maxlen window limit every operation. A maxlen of zero or
 * less means "the rest of the array". Copy, Length and Search stop at the first zero byte, and the
 * numeric helpers build on them: StringToInt reads up to the terminator and returns 0 when parsing
 * fails. StringToArray splits a buffer into fields separated by byte value 44.
 */
using System;
using System.Linq;
using System.Text;

using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.String
{
    /* バイト列文字列型 : 0終端のバイト配列用処理*/
    public class CoreAnsiText
    {
        /* ----------------------------
            string からの変換
        ------------------------------- */
        // 文字列からByte配列に変換
        public static byte[] StringToByte(string src)
        {
            // Encodes the whole string as UTF-8 and adds no terminating zero.
            return Encoding.GetEncoding("utf-8").GetBytes(src);
        }

        /* ----------------------------
            string への変換
        ------------------------------- */
        // Byte配列からUnicode文字列に変換
        public static string ByteToUnicode(byte[] src)
        {
            // Decodes every byte, so zero bytes and anything after them become characters in the
            // result.
            return Encoding.GetEncoding("utf-8").GetString(src, 0, src.Length);
        }
            
        /* ----------------------------
            文字列のセット
            dst[off] に文字列 src の内容を maxlen の長さでセットします。
            （dst[off] に src[0] が入っていくようなもの）
            STRING_SetStringで指定したオフセット位置に文字列をセットする。isUnicode=0はANSIをセットする。
        ------------------------------- */
        public static void SetString(byte[] dst, string src, int maxlen = 0, int off = 0, bool isUnicode = false)
        {
            byte[] srcB;

            // US-ASCII turns any non-ASCII character into a single '?' byte, so one char maps to
            // one byte.
            if (isUnicode)
            {
                srcB = Encoding.GetEncoding("utf-8").GetBytes(src);
            }
            else
            {
                srcB = Encoding.GetEncoding("us-ascii").GetBytes(src);
            }
            
            // Zero means "fill the rest of dst"; the window is then capped to the space after off.
            if (maxlen <= 0) maxlen = dst.Length - off;

            CoreMath.MaxLimit(ref maxlen, dst.Length - off);

            // Copy adds the terminator. Writing "abc" into 8 bytes gives a,b,c,0. Writing "abcd"
            // into 3 bytes gives a,b,0, because the last byte is given up for the zero.
            Copy(dst, srcB, maxlen, off, 0);
        }

        /* ----------------------------
            文字列の読出し
            src[off] から最大 maxlen の長さで文字列 dst を取得します。
            （System.String 側に src[0] はいないので src[off] が dst[0] になるようなもの）
            STRING_GetStringで指定したオフセット位置から文字列を取りだす。isUnicode=0はANSIで取りだす。
        ------------------------------- */
        public static void GetString(out string dst, byte[] src, int maxlen = 0, int off = 0, bool isUnicode = false)
        {
            // The default is the whole array, capped to what lies after off. Exactly maxlen bytes
            // are decoded with no stop at zero, which is why StringToInt passes Length as maxlen.
            if (maxlen <= 0) maxlen = src.Length;

            CoreMath.MaxLimit(ref maxlen, src.Length - off);

            if (isUnicode)
            {
                dst = Encoding.GetEncoding("utf-8").GetString(src, off, maxlen);
            }
            else
            {
                dst = Encoding.GetEncoding("us-ascii").GetString(src, off, maxlen);
            }
        }

        /* ----------------------------
            文字列のコピー
            src[offSrc] から最大 maxlen の長さの文字列を dst[offDst] にコピーします。 （char *strncpy(char *strDest, const char *strSource, int iMaxlength); に相当）
            STRING_Copyで指定したオフセット位置の文字列をコピーする。0終端も含む。
        ------------------------------- */
        public static void Copy(byte[] dst, byte[] src, int maxlen = 0, int offDst = 0, int offSrc = 0)
        {
            // By default the window is the smaller of the source remainder and the destination
            // remainder.
            if (maxlen <= 0)
            {
                maxlen = CoreMath.Min(
                    src.Length - offSrc,
                    dst.Length - offDst);
            }

            CoreMath.MaxLimit(ref maxlen, src.Length - offSrc);
            CoreMath.MaxLimit(ref maxlen, dst.Length - offDst);

            // Copying stops as soon as a zero has been copied, so nothing after the source
            // terminator is copied.
            for (int i = 0; i < maxlen; i++)
            {
                dst[offDst + i] = src[offSrc + i];
                if (dst[offDst + i] == 0) return;
            }
            // Without a source terminator, a zero follows the copied bytes, or replaces the last
            // one when the window reaches the end of dst.
            if (offDst + maxlen < dst.Length)
            {
                dst[offDst + maxlen] = 0;
            }
            else
            {
                dst[offDst + maxlen - 1] = 0;
            }
        }

        /* ----------------------------
            文字列が maxlen で一致するかどうかを調べます。（int strnEqual(const char *strFirst, const char *strSecond, int iMaxlength) に相当）
        ------------------------------- */
        public static bool Equal(byte[] s1, byte[] s2, int maxlen = 0, int off1 = 0, int off2 = 0)
        {
            // Strings of different length are unequal at once; each length is measured within its
            // own array's remainder.
            if (Length(s1, maxlen, off1) != Length(s2, maxlen, off2)) return false;

            // 最大長の設定
            if (maxlen <= 0)
            {
                // The window starts as the larger remainder but is then capped to both, so the
                // loop never indexes past either array.
                maxlen = CoreMath.Max(
                    s1.Length - off1,
                    s2.Length - off2);
            }

            CoreMath.MaxLimit(ref maxlen, s1.Length - off1);
            CoreMath.MaxLimit(ref maxlen, s2.Length - off2);

            for (int i = 0; i < maxlen; ++i)
            {
                // 終端文字が見つかった == 1文字も違わなかった
                if (s1[off1 + i] == 0 && s2[off2 + i] == 0)
                    return true;

                //1文字でも違っていたらfalseを返す
                if (s1[off1 + i] != s2[off2 + i])
                    return false;
            }

            // Reaching the window end with no difference means equal, even without a terminator.
            return true;
        }

        /* ----------------------------
            文字列の長さ
        ------------------------------- */
        // p[off]から終端文字までの文字列の長さを取得する。終端文字は含まれない。
        public static int Length(byte[] src, int maxlen = 0, int off = 0)
        {
            // Returns the index of the first zero relative to off, or the whole window if there is
            // none.
            if (maxlen <= 0) maxlen = src.Length - off;
            CoreMath.MaxLimit(ref maxlen, src.Length - off);

            int i = 0;
            for (; i < maxlen; ++i)
            {
                if (src[off + i] == 0) return i;
            }
            return i;
        }

        /* ----------------------------
            指定文字を検索
        ------------------------------- */
        public static int Search(byte[] src, byte c, int maxlen = 0, int off = 0)
        {
            // The result is an absolute index into src, not relative to off. A zero byte before
            // the target ends the search with -1.
            if (maxlen <= 0) maxlen = src.Length - off;
            CoreMath.MaxLimit(ref maxlen, src.Length - off);

            for (int i = off; i < off + maxlen; ++i)
            {
                if (src[i] == c) return i;
                if (src[i] == 0) return -1;
            }
            return -1;
        }

        /* --------------------------------------------------------------------------
            数値←文字列
        -------------------------------------------------------------------------- */
        public static int StringToInt(byte[] src, int maxlen = 0, int off = 0)
        {
            // Reads only up to the terminator and parses it as a decimal int. Empty text,
            // non-numeric text or a value out of int range yields 0 instead of throwing.
            try
            {
                string strD;
                GetString(out strD, src, Length(src, maxlen, off), off, false);//ASCII文字列を10進数に変換
                return Convert.ToInt32(strD);
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (OverflowException)
            {
                return 0;
            }
            catch (ArgumentNullException)
            {
                return 0;
            }
        }

        /* ----------------------------
            数値→文字列
        ------------------------------- */
        public static void IntToString(byte[] dst, int val, int maxlen = 0, int off = 0)
        {
            try
            {
                // The decimal text is stored as ASCII with a zero terminator and is cut short if
                // the window is too small.
                string strD = Convert.ToString(val);//値を文字列へ変換
                SetString(dst, strD, maxlen, off, false);//変換した値をdst配列に格納
            }
            catch (FormatException)
            {
                SetString(dst, "0", maxlen, off, false);//変換した値をdst配列に格納
            }
            catch (OverflowException)
            {
                SetString(dst, "0", maxlen, off, false);//変換した値をdst配列に格納
            }
            catch (ArgumentNullException)
            {
                SetString(dst, "0", maxlen, off, false);//変換した値をdst配列に格納
            }
        }

        /* --------------------------------------------------------------------------
            実数←文字列
        -------------------------------------------------------------------------- */
        public static double StringToDouble(byte[] src, int maxlen = 0, int off = 0)
        {
            try
            {
                string strD;
                GetString(out strD, src, Length(src, maxlen, off), off, false);//ASCII文字列を実数に変換
                return Convert.ToDouble(strD);
            }
            catch (FormatException)
            {
                return 0;
            }
            catch (OverflowException)
            {
                return 0;
            }
            catch (ArgumentNullException)
            {
                return 0;
            }
        }

        /* ----------------------------
            実数→文字列
        ------------------------------- */
        public static void DoubleToString(byte[] dst, double val, int maxlen = 0, int off = 0)
        {
            try
            {
                // The text also follows the current culture and is truncated to the window like
                // IntToString.
                string strD = Convert.ToString(val);//値を文字列へ変換
                SetString(dst, strD, maxlen, off, false);//変換した値をdst配列に格納
            }
            catch (FormatException)
            {
                SetString(dst, "0", maxlen, off, false);//変換した値をdst配列に格納
            }
            catch (OverflowException)
            {
                SetString(dst, "0", maxlen, off, false);//変換した値をdst配列に格納
            }
            catch (ArgumentNullException)
            {
                SetString(dst, "0", maxlen, off, false);//変換した値をdst配列に格納
            }
        }

        /* --------------------------------------------------------------------------
            文字列の内容を整数配列に変換する
            [1]～[n]の文字列を配列にして返す
        -------------------------------------------------------------------------- */
        public static void StringToArray(int[] dst, byte[] src, int numArray)
        {
            // Works on a private 256-byte copy, so src is not modified when separators are
            // overwritten with zeros. The copy holds at most 255 source bytes because Copy
            // reserves the final zero.
            int i;
            int j;
            int k;
            byte[] data = new byte[256];

            Copy(data, src, 256 , 0, 0);
            //マイナス値対策
            for (i = 0; i < numArray; i++)
            {
                // All outputs are cleared first, so fields missing from the text stay 0.
                dst[i] = 0;
            }

            j = 0;
            for (i = 0; i < numArray; i++)
            {
                // Each separator found becomes a terminator, which lets StringToInt read one
                // field; the next field starts after it. Three fields with numArray 5 fill three
                // entries, and any fields beyond numArray are ignored.
                k = Search(data, 44, 256 , j);
                if (k >= 0)
                {
                    data[k] = 0;
                    dst[i] = StringToInt(data, 256, j);
                    j = k + 1;
                }
                else
                {
                    dst[i] = StringToInt(data, 256, j);
                    return;
                }
            }
        }

        /// <summary>
        /// Same splitting as the int version, but each value keeps only its low 8 bits: 300 becomes
        /// 44, and -1 becomes 255.
        /// </summary>
        public static void StringToArray(byte[] dst, byte[] src, int numArray)
        {
            int i;
            int j;
            int k;
            byte[] data = new byte[256];

            Copy(data, src, 256, 0, 0);
            //マイナス値対策
            for (i = 0; i < numArray; i++)
            {
                dst[i] = 0;
            }

            j = 0;
            for (i = 0; i < numArray; i++)
            {
                k = Search(data, 44, 256, j);
                if (k >= 0)
                {
                    data[k] = 0;
                    dst[i] = (byte)StringToInt(data, 256, j);
                    j = k + 1;
                }
                else
                {
                    dst[i] = (byte)StringToInt(data, 256, j);
                    return;
                }
            }
        }

    }
}
