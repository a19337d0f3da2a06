/*
 * Classifies single UTF-16 chars into script categories by fixed code-point ranges. GetType tries
 * the kanji, hiragana, katakana, letter and digit tests in that order and returns the first match.
 * IsSplit is a separate test that GetType does not consult, so separators come back as Other.
 */
using System;

namespace BRANENO.Lib.String
{
    public class CoreWord
    {
        public string[] Words;

        /* ---------------------------------------
            文字の種類
        --------------------------------------- */
        public enum CharType
        {
            Alpha,      // 半角アルファベット
            Number,     // 半角数字

            Hira,       // ひらがな
            Kata,       // カタカナ
            Kan,        // 漢字

            Split,      // 区切り文字
            Other,      // その他
        };

        /* ---------------------------------------
            文字判定
        --------------------------------------- */
        public static CharType GetType(char c)
        {
            // The order resolves overlapping ranges. U+30A0, U+30FC and U+3099–U+309C pass both
            // IsHira and IsKata, and GetType reports them as Hira.
            if (IsKan(c))       { return CharType.Kan;    }
            if (IsHira(c))      { return CharType.Hira;   }
            if (IsKata(c))      { return CharType.Kata;   }
            if (IsAlpha(c))     { return CharType.Alpha;  }
            if (IsNumber(c))    { return CharType.Number; }
            // GetType never returns Split; spaces and punctuation fall through to here.
            return CharType.Other;
        }

        /*----------------------------------------------------------
            ひらがな
        ------------------------------------------------------------*/
        public static bool IsHira(char c)
        {
            // This range is the whole hiragana block, including its combining marks.
            if (0x3041 <= c && c <= 0x309F) return true;    //ひらがな
            if (c == 0x30FC) return true;                   //ー
            if (c == 0x30A0) return true;                   //゠
            //  ひらがな（https://ja.wikipedia.org/wiki/%E3%81%B2%E3%82%89%E3%81%8C%E3%81%AA%E3%81%AE%E5%AD%97%E7%A2%BC%E3%83%96%E3%83%AD%E3%83%83%E3%82%AF%E3%81%AB%E3%82%88%E3%82%8BUnicode%E3%81%AE%E4%B8%80%E8%A6%A7 ）
            return false;
        }

        /*----------------------------------------------------------
            カタカナ
        ------------------------------------------------------------*/
        public static bool IsKata(char c)
        {
            if( 0x30A0 <= c && c <= 0x30FF )    return true;    //カタカナ
            if( 0x3099 <= c && c <= 0x309C )    return true;    //結合文字記号
            if( 0x31F0 <= c && c <= 0x31FF )    return true;    //拡張カタカナ
            if (0xFF65 <= c && c <= 0xFF9F) return true;    //半角カタカナ
            // カタカナ（https://ja.wikipedia.org/wiki/%E3%82%AB%E3%82%BF%E3%82%AB%E3%83%8A ）
            return false;
        }
        
        /*----------------------------------------------------------
            漢字
        ------------------------------------------------------------*/
        public static bool IsKan(char c)
        {
            // Only BMP chars can match; a character outside the BMP arrives as two surrogate chars
            // and is classed as Other.
            if (0x4E00 <= c && c <= 0x9FCF) return true;    //汎用 : CJK統合漢字
            if (0xF900 <= c && c <= 0xFAFF) return true;    //汎用 : CJK互換漢字
            if (0x3400 <= c && c <= 0x4DBF) return true;    //追加 : CJK統合漢字拡張A
            return false;
        }

        /*----------------------------------------------------------
            Number
        ------------------------------------------------------------*/
        public static bool IsNumber(char c)
        {
            // Only ASCII digits and full-width digits count; digits from other scripts are Other.
            if (0x30 <= c && c <= 0x39) return true;    // 半角
            if (0xFF10 <= c && c <= 0xFF19) return true;    // 全角数字
            return false;
        }

        /*----------------------------------------------------------
            Alpahbet
        ------------------------------------------------------------*/
        public static bool IsAlpha(char c)
        {
            // アルファベット（半角）
            // アルファベット（全角）
            if ('a' <= c && c <= 'z') return true;
            // ASCII letters and the full-width Latin letter ranges only; accented Latin letters
            // are Other.
            if ('A' <= c && c <= 'Z') return true;
            if (0xFF41 <= c && c <= 0xFF5A) return true;
            if (0xFF21 <= c && c <= 0xFF3A) return true;
            return false;
        }

        /*----------------------------------------------------------
            Split (区切り文字)
        ------------------------------------------------------------*/
        public static bool IsSplit(char c)
        {
            // ASCII space, period, comma and double quote, plus their full-width forms checked
            // below.
            if (c == ' ') return true;
            if (c == '.') return true;
            if (c == ',') return true;

            if (c == '"') return true;

            if (c == 0x3000 || c == 0xFF0E) return true;    // 全角スペース・ピリオド
            if (c == 0xFF0C || c == 0xFF02) return true;    // 全角カンマ・引用符
            return false;
        }
    }
}
