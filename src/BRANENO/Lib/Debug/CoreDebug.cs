#define _DEBUG_CHECK

using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace BRANENO.Lib.Debug
{
    using String = System.String;
    //! デバッグ用処理をまとめたクラス
    public class CoreDebug
    {
        //! 処理時間を計測するための時計
        public Stopwatch watch;

        //! 処理時間計測開始
        public void WatchStart()
        {
            watch = new Stopwatch();
            watch.Reset();
            watch.Start();
        }

        //! 処理時間計測終了
        public void WatchStop(string s)
        {
            watch.Stop();
            DebugMessage(string.Format("経過時間<{0}> = {1} msec", s, watch.ElapsedMilliseconds));
        }
        //! 処理時間計測終了
        public void WatchStopAndPopup(string s)
        {
            watch.Stop();
            PopMessage(string.Format("経過時間<{0}> = {1} msec", s, watch.ElapsedMilliseconds));
        }

        //! メッセージボックスによるライブラリデバッグ用表示処理
        public static bool PopMessage(string message, string title = null)
        {
#if _DEBUG_CHECK
            if (title != null)
            {
                if (MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    return true;
                }
                return false;
            }

            if (MessageBox.Show(message, "BRANENO Debug", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                return true;
            }
#endif
            return false;
        }

        //! テキストによるデバッグメッセージ表示
        public static void DebugMessage(string message)
        {
#if _DEBUG_CHECK
            Console.WriteLine(String.Format("BRANENO: {0}", message));
#endif
        }

        //!--	簡易なハッシュ値を求める。
        public static uint GetHash(byte[] data, int length, int offset = 0)
        {
            uint v = 0;
            for (int i = 0; i < length; ++i)
            {
                v += (uint)(data[i + offset] + 1) * (uint)(i + 1);
            }

            return v;
        }

        //!--	簡易なハッシュ値を求める。
        public static uint GetHash(int[] data, int length, int offset = 0)
        {
            uint v = 0;
            for (int i = 0; i < length; ++i)
            {
                v += (uint)((data[i + offset] + 1) * (i + 1));
            }
            return v;
        }

        public static void Check64bitRunning()
        {
            //OSは64ビット？
            //.NET Framework 4.0 以降
            //Win2000以降
            string s = "動作環境に関する情報：";
            if (System.Environment.Is64BitOperatingSystem)
            {
                s += "64ビットOSです。";
            }

            //アプリケーションのポインタは32ビット(4バイト)？
            //.NET Framework 4.0 以降
            if (System.IntPtr.Size == 4)
            {
                s += "\r\n32ビットで動作しています。";
            }
            //.NET Framework 4.0 以降
            else if (System.IntPtr.Size == 8)
            {
                s += "\r\n64ビットで動作しています。";
            }

            //アプリケーションは64ビットで実行されているか？
            //.NET Framework 4.0 以降
            else if (System.Environment.Is64BitProcess)
            {
                s += "\r\n64ビットで動作しています。";
            }
            s += "\r\n言語：" + Application.CurrentCulture;

            MessageBox.Show(s);
        }

        public static void CheckProcess()
        {
            //現在のプロセスを取得
            System.Diagnostics.Process p =
                System.Diagnostics.Process.GetCurrentProcess();
            //情報を更新
            p.Refresh();

            //プロパティを表示
            string ms = "プロセス情報：\r\n";
            ms += string.Format("プロセス名:{0}\r\n", p.ProcessName);
            ms += string.Format("基本優先度:{0}\r\n", p.BasePriority);
            ms += string.Format("物理メモリ使用量:{0}\r\n", p.WorkingSet64);
            ms += string.Format("仮想メモリ使用量:{0}\r\n", p.VirtualMemorySize64);
            MessageBox.Show(ms);
        }

    }
}
