using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.ControlDT;
using BRANENO.Lib.Geometric;
using Xunit;

// Test classes that show windows must not run side by side: each answers the modal windows it
// finds open, and Mono's windows share one display connection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WellaRen.Tests
{
    // The main window's jobs as a user runs them: the window is shown, its timer starts and paints,
    // and each job goes through the window's own handlers.
    public class MainWindowTests
    {
        static T Get<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
                if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is FieldInfo f) return (T)f.GetValue(o);
            throw new MissingFieldException(name);
        }

        static void Call(object o, string name, params object[] args)
        {
            try { o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        static void Click(object form, string item) => Get<ToolStripItem>(form, item).PerformClick();

        static void Until(Func<bool> done, int seconds = 90)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(10))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
            }
        }

        static string NewDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MainWindowTests" + Guid.NewGuid().ToString("N"))).FullName;

        static CoreBitmapLayer Layer(Image image)
        {
            var layer = new CoreBitmapLayer(10);
            layer.Setup(image.Width, image.Height, 3, false);
            CoreBitmapLayerDT.Input(layer, (Bitmap)image);
            return layer;
        }

        static int Differs(CoreBitmapLayer a, CoreBitmapLayer b)
        {
            if (a.SizeX != b.SizeX || a.SizeY != b.SizeY) return int.MaxValue;
            int n = 0;
            for (int y = 0; y < a.SizeY; y++) for (int x = 0; x < a.SizeX; x++) for (int l = 0; l < 3; l++)
                if (a.Bitmap[a.GetIndex(x, y, l)] != b.Bitmap[b.GetIndex(x, y, l)]) n++;
            return n;
        }

        static PictureBox Box(FormMain main) => Get<PictureBox>(main, "picturePaintSample");

        // the preview, once the paint asked for after app.IsFinishPaint was cleared is shown (the
        // wait ring turns from a paint's start until its result is shown)
        static CoreBitmapLayer Preview(FormMain main, AppVp6Desktop app)
        {
            var ring = Get<CoreProgressRing>(main, "WaitRingPaint");
            Until(() => app.IsFinishPaint && !ring.IsShow && !Get<bool>(main, "IsRequireVp") && !Get<bool>(main, "IsRequireVpFinish"));
            return Layer(Box(main).Image);
        }

        // the main window with its app data in a folder of its own, from its start and first preview to its close
        static void Run(Action<FormMain, AppVp6Desktop, string> test, string dir = null)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string own = dir == null ? NewDir() : null;
            var main = new FormMain { ClientSize = new Size(720, 460) };
            var app = Get<AppVp6Desktop>(main, "AppVp");
            app.PathAppData = app.Manager.PathData = dir ?? own;
            try
            {
                Cursor.Position = Point.Empty;   // off the preview, which shows the motif under the pointer
                main.Show();
                Preview(main, app);
                test(main, app, dir ?? own);
            }
            finally
            {
                main.Close();
                Until(() => !app.IsWorking);
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is FormHelp || f is FormImage).ToArray()) f.Dispose();
                main.Dispose();
                if (own != null) Directory.Delete(own, true);
            }
        }

        // runs the action; the modal window it opens is answered, once up 0.5 s, from a timer on its
        // loop; on a failed answer or after 60 s, open windows are cancelled, the last first
        static void Modal(Action action, Action<Form> answer)
        {
            var before = Application.OpenForms.Cast<Form>().ToList();
            Exception failure = null;
            int ticks = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form[] open = Application.OpenForms.Cast<Form>().Where(o => o.Modal && o.Visible && !before.Contains(o)).ToArray();
                if (open.Length == 0) return;
                if (++ticks == 5) { try { answer(open[0]); } catch (Exception ex) { failure = ex; } }
                else if (ticks > 600) failure = failure ?? new TimeoutException("still open: " + open.Last().Text);
                if (failure != null && !open.Last().IsDisposed) open.Last().DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.True(ticks >= 5, "no window answered");
        }

        // a file dialog answered as a user does: the name typed into its name box, then Enter
        static void Answer(Form dialog, string file)
        {
            Func<Control, Control[]> all = null;
            all = c => c.Controls.Cast<Control>().SelectMany(k => all(k).Prepend(k)).ToArray();
            all(dialog).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            dialog.AcceptButton.PerformClick();
        }

        // a click on a cell of a dialog's picture grid
        static void Pick(Form dialog, string grid, string picture, int cell)
        {
            CoreRect r = Get<CoreRect[]>(Get<object>(dialog, grid), "RectImage")[cell];
            var box = Get<PictureBox>(dialog, picture);
            Cursor.Position = box.PointToScreen(new Point(r.CenterX(), r.CenterY()));
            Call(dialog, picture + "_Click", box, EventArgs.Empty);
        }

        static CoreRect Picture(PictureBox box, CoreBitmapLayer motif)
        {
            var r = new CoreRect(0, 0, box.Width, box.Height);
            r.CorrectProportion(motif.SizeX, motif.SizeY);
            return r;
        }

        [Fact]
        public void StartShowsTheSamplePaintedByTheCurrentPainterUnderTheTrialTitle()
        {
            Run((main, app, dir) =>
            {
                Assert.EndsWith(main.LocRM.GetString("TrialTitle"), main.Text);
                CoreBitmapLayer shown = Layer(Box(main).Image);
                Assert.Equal(0, Differs(shown, app.LayerPaint));
                Assert.True(Differs(shown, app.LayerMotif) > shown.SizeX * shown.SizeY);
            });
        }

        [Fact]
        public void ASecondStartEndsAtOnceWhileTheFirstRuns()
        {
            string dir = NewDir();
            Func<Process> start = () =>
            {
                var info = new ProcessStartInfo("mono", "WellaRen.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
                info.EnvironmentVariables["HOME"] = info.EnvironmentVariables["TMPDIR"] = dir;
                info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
                Process p = Process.Start(info);
                p.BeginOutputReadLine();
                return p;
            };
            Process first = start(), second = null;
            try
            {
                // the first holds a byte of its file in the temp folder locked
                Until(() => Directory.GetFiles(dir, "*.lock").FirstOrDefault() is string file && Locked(file), 30);
                second = start();
                Assert.True(second.WaitForExit(15000) && second.ExitCode == 0);
                Assert.False(first.HasExited);
            }
            finally
            {
                foreach (Process p in new[] { first, second }.Where(p => p != null && !p.HasExited)) { p.Kill(); p.WaitForExit(10000); }
                Directory.Delete(dir, true);
            }
        }

        static bool Locked(string file)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try { fs.Lock(0, 1); fs.Unlock(0, 1); return false; }
                catch (IOException) { return true; }
            }
        }

        [Fact]
        public void OpenDropAndPasteMakeTheSourceAndAFileThatIsNoPictureIsRefused()
        {
            Run((main, app, dir) =>
            {
                var source = Get<CoreBitmapLayer>(main, "LayerSource");
                string red = Path.Combine(dir, "red.jpg"), blue = Path.Combine(dir, "blue.png"), text = Path.Combine(dir, "notes.jpg");
                new Bitmap(400, 300).Save(red, ImageFormat.Jpeg);
                new Bitmap(300, 200).Save(blue, ImageFormat.Png);
                File.WriteAllText(text, "no picture");

                CoreBitmapLayer shown = Layer(Box(main).Image);
                app.SettingApp.MotifFolder = dir;   // File > Open, in the folder opened last
                app.IsFinishPaint = false;
                Modal(() => Click(main, "menuItemOpen"), d => Answer(d, red));
                Assert.True(Differs(shown, shown = Preview(main, app)) > 0);
                Assert.Equal(400, source.SizeX);
                using (var cached = new Bitmap(Path.Combine(dir, "SampleMotif.jpg"))) Assert.Equal(400, cached.Width);

                Action<string> drop = file =>
                {
                    var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.None);
                    Call(main, "FormMain_DragEnter", main, e);
                    Assert.Equal(DragDropEffects.Copy, e.Effect);
                    Call(main, "FormMain_DragDrop", main, e);
                };
                app.IsFinishPaint = false;
                drop(blue);
                Assert.True(Differs(shown, Preview(main, app)) > 0);
                Assert.Equal(300, source.SizeX);

                // not a picture: ErOpenImage; the source and its name stay
                Modal(() => drop(text), box => { Assert.Equal(main.LocRM.GetString("ErOpenImage"), Get<string>(box, "msgbox_text")); box.DialogResult = DialogResult.OK; });
                Assert.Equal(300, source.SizeX);
                Assert.Equal(blue, app.SettingApp.PathMotif);

                // Edit > Paste: an image the clipboard gives back becomes the source; Mono's
                // clipboard gives back none (GetImage is null), and then the source stays
                Clipboard.SetImage(new Bitmap(200, 100));
                bool carries = Clipboard.GetImage() != null;
                Click(main, "menuItemPaste");
                Assert.Equal(carries ? 200 : 300, source.SizeX);
            });
        }

        [Fact]
        public void PainterComboSlidersAndAFocusEllipseEachRepaintThePreview()
        {
            Run((main, app, dir) =>
            {
                CoreBitmapLayer last = Layer(Box(main).Image);
                Action<Action> repaints = change =>
                {
                    app.IsFinishPaint = false;
                    change();
                    CoreBitmapLayer now = Preview(main, app);
                    Assert.True(Differs(last, now) > 0);
                    last = now;
                };
                repaints(() => Get<ComboBox>(main, "comboPainter").SelectedIndex = 2);
                Assert.Equal(2, app.SettingApp.IndexRack);

                var columns = new[] { VpRequest.Index.White, VpRequest.Index.Cyan, VpRequest.Index.Magenta, VpRequest.Index.Yellow, VpRequest.Index.Black };
                repaints(() =>
                {
                    for (int i = 0; i < 5; i++) Get<TrackBar>(main, "trackBarP" + (i + 1)).Value = 10 + 20 * i;
                });
                for (int i = 0; i < 5; i++) Assert.Equal(10 + 20 * i, app.SettingApp.SlotRequest[app.SettingApp.RackIndexSlot[2], (int)columns[i]]);

                // an ellipse drawn down from the middle of the picture, then the pointer leaves it
                PictureBox box = Box(main);
                CoreRect image = Picture(box, app.LayerMotif);
                foreach (var (what, dy) in new[] { ("MouseMove", 0), ("MouseDown", 0), ("MouseMove", 40), ("MouseUp", 40) })
                {
                    Cursor.Position = box.PointToScreen(new Point(image.CenterX(), image.CenterY() + dy));
                    Call(main, "picturePaintSample_" + what, box, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                }
                Assert.Equal(1, app.NumberOfFocusRect);
                repaints(() => Call(main, "picturePaintSample_MouseLeave", box, EventArgs.Empty));
            });
        }

        // a progress reporter that holds the paint in the engine at its first report until the paint
        // is cancelled or let go
        class Held : IProgress<int>
        {
            public volatile bool At, Go;
            readonly Func<bool> cancelled;
            public Held(Func<bool> cancelled) { this.cancelled = cancelled; }
            public void Report(int value) { At = true; SpinWait.SpinUntil(() => Go || cancelled()); }
        }

        [Fact]
        public void ResizeCancelAndDropWaitForARunningPaintToStopAndAnEllipseEditedMeanwhileIsPaintedAnew()
        {
            Run((main, app, dir) =>
            {
                // a preview started as the timer starts one, held in the engine
                Func<Held> hold = () =>
                {
                    var held = new Held(() => app.IsCancel);
                    Call(main, "ExePainterVpAsync", app.SettingApp.IndexRack, false, held);
                    SpinWait.SpinUntil(() => held.At);
                    return held;
                };
                // the ellipse's abstract is asked for by the next paint, not dropped by the one running
                Held running = hold();
                PictureBox box = Box(main);
                CoreRect image = Picture(box, app.LayerMotif);
                foreach (var (what, dy) in new[] { ("MouseMove", 0), ("MouseDown", 0), ("MouseMove", 40), ("MouseUp", 40) })
                {
                    Cursor.Position = box.PointToScreen(new Point(image.CenterX(), image.CenterY() + dy));
                    Call(main, "picturePaintSample_" + what, box, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                }
                Call(main, "picturePaintSample_MouseLeave", box, EventArgs.Empty);
                Cursor.Position = Point.Empty;
                running.Go = true;
                SpinWait.SpinUntil(() => Get<bool>(main, "IsRequireVpFinish"));
                Assert.True(Get<bool>(main, "IsRequireVpAbstract"));
                CoreBitmapLayer last = Preview(main, app);

                // each step makes the layers again only once the paint has stopped, and is painted
                Func<Action, CoreBitmapLayer> stops = step =>
                {
                    hold();
                    step();
                    Assert.False(app.IsWorking);
                    return Preview(main, app);
                };
                main.ClientSize = new Size(800, 520);
                Assert.True(stops(() => Call(main, "FormMain_ResizeEnd", main, EventArgs.Empty)).SizeX > last.SizeX);
                stops(() =>
                {
                    Get<Button>(main, "buttonOK").PerformClick();
                    Get<Button>(main, "buttonCancel").PerformClick();
                });
                Assert.False(Get<ProgressBar>(main, "ProgressBar").Visible);
                string blue = Path.Combine(dir, "blue.png");
                new Bitmap(300, 200).Save(blue, ImageFormat.Png);
                stops(() => Call(main, "FormMain_DragDrop", main, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { blue }), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.Copy)));
                Assert.Equal(300, Get<CoreBitmapLayer>(main, "LayerSource").SizeX);
            });
        }

        [Fact]
        public void OkRendersIntoThePaintingWindowWhoseMenusWorkAndCancelReturnsToThePreview()
        {
            Run((main, app, dir) =>
            {
                // Paint > Size limits 800 x 800: the 640 x 480 sample is painted at 800 x 600
                Get<ToolStripComboBox>(main, "menuComboLimitX").SelectedIndex = 1;
                Get<ToolStripComboBox>(main, "menuComboLimitY").SelectedIndex = 1;
                var bar = Get<ProgressBar>(main, "ProgressBar");
                int most = 0;
                // OK just after a preview has finished, before the timer has shown it: that finish
                // neither stops the render's wait ring nor opens the unpainted layers
                Call(main, "ExePainterVpAsync", app.SettingApp.IndexRack, false, null);
                SpinWait.SpinUntil(() => Get<bool>(main, "IsRequireVpFinish"));
                Get<Button>(main, "buttonOK").PerformClick();
                for (int i = 0; i < 2; i++) Call(main, "timerFlow_Tick", null, EventArgs.Empty);
                Assert.True(Get<CoreProgressRing>(main, "WaitRingPaint").IsShow && !Application.OpenForms.OfType<FormImage>().Any());
                Until(() => (most = Math.Max(most, bar.Value)) >= 0 && Application.OpenForms.OfType<FormImage>().Any());
                Assert.True(most > 0 && !bar.Visible);
                FormImage image = Application.OpenForms.OfType<FormImage>().Single();
                Assert.Equal(new Size(800, 600), Get<Bitmap>(image, "BitmapPainting").Size);

                app.SettingApp.PathPaint = dir;   // the folder saved to last
                Modal(() => Click(image, "MenuItemSave"), d => Answer(d, Path.Combine(dir, "painting.jpg")));
                using (var b = new Bitmap(Path.Combine(dir, "painting.jpg"))) Assert.Equal(ImageFormat.Jpeg.Guid, b.RawFormat.Guid);

                Click(image, "menuItemZoom");
                Assert.Equal(PictureBoxSizeMode.AutoSize, Get<PictureBox>(image, "pictureMain").SizeMode);

                // no printer here: the print dialog is cancelled, and the page is drawn on a bitmap
                Modal(() => Click(image, "MenuItemPrint"), d => d.DialogResult = DialogResult.Cancel);
                using (var page = new Bitmap(850, 1100))
                using (var g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    Call(image, "pd_PrintPage", null, new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), null));
                    Assert.NotEqual(Color.White.ToArgb(), page.GetPixel(425, 550).ToArgb());   // 750 x 562 from y 269
                    Assert.Equal(Color.White.ToArgb(), page.GetPixel(425, 200).ToArgb());
                }

                Click(image, "menuItemHelp");
                Assert.Contains(Application.OpenForms.OfType<FormHelp>(), h => h.Owner == image);

                Click(image, "menuItemCopy");
                image.Close();

                // a painting window given no painter's name shows the painting; one given a layer
                // that makes no painting closes
                var unnamed = new FormImage(main, app.LayerPaint, app.SettingApp.PathMotif, null, app.SettingApp, new CoreRect());
                var unmade = new FormImage(main, new CoreBitmapLayer(10), app.SettingApp.PathMotif, "Rabica", app.SettingApp, new CoreRect());
                unnamed.Show();
                unmade.Show();
                Until(() => unnamed.Text.Contains(Path.GetFileNameWithoutExtension(app.SettingApp.PathMotif) + " (") && (unmade.IsDisposed || !unmade.Visible) && !Get<System.Windows.Forms.Timer>(unnamed, "Timer").Enabled);
                unnamed.Close();
                Click(main, "menuItemPaste");   // the clipboard's painting outlives its window

                app.IsFinishPaint = false;
                Get<Button>(main, "buttonOK").PerformClick();
                Until(() => app.IsWorking);
                Get<Button>(main, "buttonCancel").PerformClick();
                Assert.True(Preview(main, app).SizeX < 800 && !bar.Visible);
                Assert.Empty(Application.OpenForms.OfType<FormImage>());
            });
        }

        [Fact]
        public void AMaterialPickedFromTheMarginAndARackPickedFromThePaintersAreTaken()
        {
            Run((main, app, dir) =>
            {
                PictureBox box = Box(main);
                Assert.Equal(PictureBoxSizeMode.CenterImage, box.SizeMode);   // the picture where the margin code takes it to be
                CoreRect image = Picture(box, app.LayerMotif);
                var margin = new Point(image.x1 / 2, image.y1 / 2);
                Assert.False(image.In(margin.X, margin.Y));
                Cursor.Position = box.PointToScreen(margin);
                var e = new MouseEventArgs(MouseButtons.Left, 1, margin.X, margin.Y, 0);
                Call(main, "picturePaintSample_MouseMove", box, e);
                Call(main, "picturePaintSample_MouseDown", box, e);
                app.IsFinishPaint = false;
                Modal(() => Call(main, "picturePaintSample_MouseUp", box, e), m => Pick(m, "ControlMaterial", "pictureMaterial", 7));
                Assert.Equal(7, app.SettingApp.SlotRequest[app.SettingApp.RackIndexSlot[0], (int)VpRequest.Index.Material]);
                Preview(main, app);
                using (var jpg = new Bitmap(Path.Combine("Assets", app.GetMaterialName(7) + ".jpg")))
                    Assert.Equal(0, Differs(Layer(jpg), Layer(box.BackgroundImage)));
                Click(main, "menuItemViewMat");
                Assert.Null(box.BackgroundImage);
                Click(main, "menuItemViewMat");
                Assert.NotNull(box.BackgroundImage);

                app.IsFinishPaint = false;
                Modal(() => Click(main, "menuItemPainters"), p =>
                {
                    object grid = Get<object>(p, "ControlPainters");
                    Func<bool[]> ready = () => Get<bool[]>(grid, "IsReadyImage");
                    // resized, then closed with a click, while a rack is painted: the render has
                    // stopped before the layers are made again or put back for the main window
                    Until(() => app.IsWorking && ready().Any(r => r));
                    p.Size += new Size(80, 60);
                    Call(p, "FormPainters_ResizeEnd", p, EventArgs.Empty);
                    Assert.False(app.IsWorking);
                    Until(() => ready().All(r => r));   // every rack painted into its cell
                    p.Size -= new Size(80, 60);
                    Call(p, "FormPainters_ResizeEnd", p, EventArgs.Empty);
                    Until(() => app.IsWorking);
                    Pick(p, "ControlPainters", "picturePainters", 5);
                    Assert.False(app.IsWorking);
                });
                Assert.Equal(5, app.SettingApp.IndexRack);
                Assert.Equal(5, Get<ComboBox>(main, "comboPainter").SelectedIndex);
                Preview(main, app);
            });
        }

        [Fact]
        public void ClosingSavesTheSettingsAndTheNextStartRestoresThem()
        {
            string dir = NewDir();
            var bounds = new Rectangle(40, 30, 760, 500);
            try
            {
                Run((main, app, d) =>
                {
                    Get<ComboBox>(main, "comboPainter").SelectedIndex = 2;
                    Get<TrackBar>(main, "trackBarP3").Value = 70;
                    Get<ToolStripComboBox>(main, "menuComboLimitX").SelectedIndex = 2;
                    Get<ToolStripComboBox>(main, "menuComboLimitY").SelectedIndex = 1;
                    main.Bounds = bounds;
                    Call(main, "FormMain_ResizeEnd", main, EventArgs.Empty);   // the end of a user's move and resize
                }, dir);
                Run((main, app, d) =>
                {
                    Assert.Equal(bounds, main.Bounds);
                    Assert.Equal(2, Get<ComboBox>(main, "comboPainter").SelectedIndex);
                    Assert.Equal(70, Get<TrackBar>(main, "trackBarP3").Value);
                    Assert.Equal(string.Format(main.LocRM.GetString("LimitFormX"), 1200), Get<ToolStripComboBox>(main, "menuComboLimitX").Text);
                    Assert.Equal(800, app.SettingApp.PaintLimitY);
                }, dir);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
