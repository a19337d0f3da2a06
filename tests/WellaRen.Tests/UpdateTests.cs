/*
 * Exercises CoreUpdate against a local HttpListener serving a news text and a setup file, checks
 * its tag parsing, and starts the built program under mono with a temporary HOME to see where it
 * keeps its data. In the first test the listener thread answers news, setup and news, and the
 * counter it shares with the test shows the setup was fetched only once over two checks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.Update;
using Xunit;

namespace WellaRen.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void NewerVersionDownloadsSetupOnceAndCallsHandler()
        {
            // A version newer than the program's: the check with no stored version compares with the assembly's.
            Version v = typeof(CoreUpdate).Assembly.GetName().Version;
            Version newer = new Version(v.Major, v.Minor, v.Build + 1, 0);
            byte[] setup = Encoding.ASCII.GetBytes("setup " + Guid.NewGuid());
            string setupName = "TestSetup" + Guid.NewGuid().ToString("N") + ".txt";

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the HttpListener to take.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = string.Format("http://127.0.0.1:{0}/", port);
            // The first line carries no tag, so the tags must be found past it; the setup URL
            // points back at this listener under the random name.
            string news = string.Format("a line without tags\r\n<Version:{0}>\r\n<SetupUrl:{1}{2}>\r\n<UpdateMessage:New>\r\n", newer, root, setupName);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            int setupRequests = 0;
            Thread server = new Thread(() =>
            {
                try
                {
                    // news, setup, news: at most three requests, and Stop ends a waiting GetContext
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        byte[] body = ctx.Request.Url.AbsolutePath.EndsWith(setupName) ? setup : Encoding.ASCII.GetBytes(news);
                        // A reference comparison: body is the setup array itself only when the
                        // path ended with the setup name.
                        if (body == setup) Interlocked.Increment(ref setupRequests);
                        ctx.Response.ContentLength64 = body.Length;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            // A background thread does not keep the test process alive if it is still waiting.
            server.IsBackground = true;
            server.Start();
            string local = null;
            try
            {
                ManualResetEvent called = new ManualResetEvent(false);
                CoreUpdate first = new CoreUpdate(root + "news.txt", null, () => called.Set(), true);
                Assert.True(called.WaitOne(10000));
                Assert.True(first.IsCanUpdate);
                Assert.Equal(newer, first.NewVersion);
                Assert.Equal("New", first.UpdateMessage);
                string appData;
                CoreFileDT.MakePath(out appData, CoreFileDT.LocationType.AppDataRoot);
                local = first.LocalUpdateExe;
                // The setup is saved under the AppDataRoot folder with the file name taken from
                // the URL.
                Assert.Equal(Path.Combine(appData, setupName), local);
                Assert.Equal(setup, File.ReadAllBytes(local));

                // The next start passes the stored NewVersion: the same version is not newer.
                bool calledAgain = false;
                CoreUpdate second = new CoreUpdate(root + "news.txt", newer, () => calledAgain = true, true);
                // Polls up to 200 times 50 ms, ten seconds, until the news has been read and
                // NewVersion set.
                for (int i = 0; (i < 200) && (second.NewVersion == null); i++)
                {
                    Thread.Sleep(50);
                }
                // A further 200 ms gives any handler call or download that would follow the read
                // time to happen before the checks.
                Thread.Sleep(200);
                Assert.Equal(newer, second.NewVersion);
                Assert.False(calledAgain);
                Assert.Null(second.LocalUpdateExe);
                // Still one setup request over both checks, so the second did not download.
                Assert.Equal(1, setupRequests);
            }
            finally
            {
                listener.Stop();
                if (local != null) File.Delete(local);
            }
        }

        [Fact]
        public void NewsTagsAreFoundAnywhereIgnoringCase()
        {
            CoreUpdate update = new CoreUpdate(null, new Version(1, 0), null);
            string news = "Stand-in text, no tags here.\n<version:1.2.10.0>\n<SetupUrl:http://127.0.0.1/s.exe>\n<UpdateMessage:>\n";
            Assert.Equal("1.2.10.0", update.GetValue(news, "<Version:", ">"));
            Assert.Equal("http://127.0.0.1/s.exe", update.GetValue(news, "<SetupUrl:", ">"));
            // an empty or missing tag gives null, so no download starts
            Assert.Null(update.GetValue(news, "<UpdateMessage:", ">"));
            Assert.Null(update.GetValue(news, "<Missing:", ">"));
            // Without the closing > the tag gives null.
            Assert.Null(update.GetValue("<Version:1.0", "<Version:", ">"));
        }

        [Fact]
        public void TheProgramKeepsItsDataOutsideTheVersionFolder()
        {
            // an update installs a newer version: the data stays only where no version names the folder
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UpdateTests" + Guid.NewGuid().ToString("N"))).FullName;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WellaRen.exe");   // beside its Assets, not the shadow copy
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
            // HOME and TMPDIR point at the temporary folder and XDG_CONFIG_HOME is removed, so the
            // program's application data resolves to .config under that HOME.
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["TMPDIR"] = home;
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            string root = Path.Combine(home, ".config", "WellaRen", "WellaRen");
            var program = System.Diagnostics.Process.Start(start);
            try
            {
                // Polls up to 1200 times 50 ms, one minute, for the program to create Slot1.
                for (int i = 0; i < 1200 && !Directory.Exists(Path.Combine(root, "Slot1")); i++) Thread.Sleep(50);
                Assert.True(Directory.Exists(Path.Combine(root, "Slot1")));
            }
            finally
            {
                program.Kill();
                program.WaitForExit();
                Directory.Delete(home, true);
            }
        }
    }
}
