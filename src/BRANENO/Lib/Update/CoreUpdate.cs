/*
 * Checks a remote news text for a newer version and, if it finds one, downloads the update file
 * into the app data folder. The constructor wires both completion events of one shared WebClient,
 * so the steps chain through callbacks. DownloadNews starts the text download, and its handler
 * reads the tags through GetValue and fills the public fields. The handler then calls Download,
 * whose completion sets IsCanUpdate and calls the finish callback. Download depends on UrlUpdate
 * and LocalUpdateExe, which only the news handler sets.
 */
using System;
using System.Net;
using System.Windows;
using System.Reflection;
using System.ComponentModel;
using BRANENO.Lib.FileDT;

namespace BRANENO.Lib.Update
{
    public class CoreUpdate
    {
        /// <summary>
        /// Callback type with no arguments, invoked only after the update file has downloaded
        /// successfully.
        /// </summary>
        public delegate void HandlerUpdateApp();

        /// <summary>
        /// One client carries both the news text and the update file, and its completion events
        /// drive each next step.
        /// </summary>
        System.Net.WebClient Client;
        /// <summary>
        /// Baseline version: an update counts only if this compares lower than the version in the
        /// news.
        /// </summary>
        System.Version VerDownloaded;
        string UrlNews;

        // update
        public bool IsCanUpdate;
        public System.Version NewVersion;
        public string UpdateMessage;
        public string UrlUpdate;
        public string LocalUpdateExe;
        /// <summary>
        /// Optional; a null callback is skipped, but IsCanUpdate is still set.
        /// </summary>
        HandlerUpdateApp HandlerFinish;

        public CoreUpdate(string urlNews, System.Version verDownloaded, HandlerUpdateApp handleFinish, bool isDoDownloadNews=false)
        {
            UrlNews = urlNews;
            VerDownloaded = verDownloaded;
            // A null argument falls back to the running assembly's version.
            if (VerDownloaded == null)
            {
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                VerDownloaded = new System.Version(myAssembly.GetName().Version.ToString());
            }
            HandlerFinish = handleFinish;

            Client = new System.Net.WebClient();
            // Both handlers are attached before any download begins, so a fetch started by the
            // constructor is already routed.
            Client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(DownloadClient_DownloadStringCompleted);

            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadClient_DownloadFileCompleted);

            // When false, the caller must call DownloadNews itself to start the check.
            if (isDoDownloadNews == true)
            {
                DownloadNews(); 
            }
        }

        /// <summary>
        /// 新着情報をダウンロードする
        /// </summary>
        /// <param name="url"></param>
        public void DownloadNews(string url = null)
        {
            // A null or empty argument falls back to UrlNews; if that is also empty, nothing is
            // requested and no handler runs.
            if((url == null)||(url.Length <= 0))
            {
                url = UrlNews; // クラス変数設定先を使う
            }
            if((url != null)&&(url.Length > 0))
            {
                // Returns at once; the text arrives in DownloadClient_DownloadStringCompleted.
                Client.DownloadStringAsync(new System.Uri(url));
            }
            return;
        }

        void DownloadClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // A cancelled or failed fetch is only logged, and every public field is left
                // unchanged.
                if ((e.Cancelled == false) && (e.Error == null))
                {
                    // <Version:> タグよりバージョンを抽出して判定
                    string verStr;
                    // Example: a text containing "<Version:1.2.3>" yields "1.2.3".
                    verStr = GetValue(e.Result, "<Version:", ">");
                    if ((verStr != null) && (verStr.Length > 0))
                    {
                        NewVersion = new System.Version(verStr);
                        if (VerDownloaded.CompareTo(NewVersion) < 0)
                        {
                            // 最新バージョンを取得した
                            UrlUpdate = GetValue(e.Result, "<SetupUrl:", ">");
                            // GetFileName takes the URL's last segment, so ".../setup.exe" is
                            // saved as "setup.exe".
                            if ((UrlUpdate != null) && (UrlUpdate.Length > 0))
                            {
                                // アップデートのファイル名を取得
                                string filename = System.IO.Path.GetFileName(UrlUpdate);
                                // アプリが保存するフォルダパスを生成
                                string appDataPath;
                                // If the folder path cannot be made, no download starts.
                                if (CoreFileDT.MakePath(out appDataPath, CoreFileDT.LocationType.AppDataRoot) == true)
                                {
                                    // アプリが保存するフォルダ+ファイル名のファイルパスを生成 --> アップデート保存用のファイルパスに
                                    LocalUpdateExe = System.IO.Path.Combine(appDataPath, filename);
                                    // アップデートメッセージを取得、設定
                                    UpdateMessage = GetValue(e.Result, "<UpdateMessage:", ">");
                                    // ダウンロードする
                                    Download();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For a cancelled fetch, e.Error can be null, so the log shows no error text.
                    System.Console.WriteLine(System.String.Format("DownloadString error: {0}", e.Error));
                }
            }
            catch (Exception ex)
            {
                // A malformed version string makes the Version constructor throw; it is logged
                // here, and the chain stops.
                System.Console.WriteLine(System.String.Format("Exception/CoreUpdate.DownloadClient_DownloadStringCompleted: {0}", ex));
            }
            return;
        }

        /// <summary>
        /// ダウンロードをする
        /// </summary>
        public void Download()
        {
            // Precondition: UrlUpdate and LocalUpdateExe must be set. With UrlUpdate still null,
            // the Uri constructor throws.
            System.Uri urlDownload = new System.Uri(UrlUpdate);
            Client.DownloadFileAsync(urlDownload, LocalUpdateExe); // つづきは DownloadClient_DownloadFileCompleted() へ
        }

        /// <summary>
        /// ダウンロード完了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DownloadClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // IsCanUpdate is only ever set to true here; nothing in this class resets it.
            if ((e.Cancelled == false) && (e.Error == null))
            {
                IsCanUpdate = true;
                if (HandlerFinish != null)
                {
                    HandlerFinish();
                }
            }
            else
            {
                System.Console.WriteLine(System.String.Format("Download error: {0}", e.Error));
            }
            return;
        }

        /// <summary>
        /// テキストの内容からタグ指定された文字列を取得
        /// </summary>
        /// <param name="text"></param>
        /// <param name="tagStart"></param>
        /// <param name="tagEnd"></param>
        /// <returns></returns>
        public string GetValue(string text, string tagStart, string tagEnd)
        {
            try
            {
                // The search is case-insensitive and uses only the first occurrence of the start
                // tag.
                int bgnIdx = text.IndexOf(tagStart, 0, System.StringComparison.OrdinalIgnoreCase);
                if (bgnIdx >= 0)
                {
                    // Skips past the start tag, so the end tag is searched for inside the value.
                    bgnIdx += tagStart.Length;
                    int endIdx = text.IndexOf(tagEnd, bgnIdx, System.StringComparison.OrdinalIgnoreCase);
                    if (endIdx >= 0)
                    {
                        int len = endIdx - bgnIdx;
                        // An empty value such as "<Version:>" gives a length of 0 and returns
                        // null, the same as a missing tag.
                        if (len > 0)
                        {
                            return text.Substring(bgnIdx, len); // 取り出し完了
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A null text throws inside the try and ends up returning null.
                System.Console.WriteLine(System.String.Format("Exception/CoreUpdate.GetValue: {0}", ex));
            }
            return null;
        }
    }
}
