using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Vp.Score;
using Xunit;

namespace WellaRen.Tests
{
    // The rack manager, scores and registration through the main window's own handlers; each modal
    // window is answered from a timer on its message loop, as a user answers it.
    public class ManagerTests
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static object Get(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
                if (t.GetField(name, All) is FieldInfo f) return f.GetValue(o);
        }

        static void Call(object o, string name, params object[] args)   // an event handler by default
        {
            MethodInfo method = o.GetType().GetMethod(name, All);
            try { method.Invoke(o, args.Length == method.GetParameters().Length ? args : new object[] { null, EventArgs.Empty }); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        static void Click(object form, string name) => Click(Get(form, name));
        static void Click(object o)   // as a user clicks: never a disabled item
        {
            if (o is ToolStripItem item) { Assert.True(item.Enabled, item.Text); item.PerformClick(); }
            else ((Button)o).PerformClick();
        }

        static string Said(Form box) => (string)Get(box, "msgbox_text");   // Mono's message box

        static string Rack(AppVp6Desktop app) => string.Join(",", Enumerable.Range(0, app.SettingApp.NumberOfRack)
            .Select(r => app.SettingApp.SlotIndexPainter[app.SettingApp.RackIndexSlot[r]]));

        static int Depth;   // Modal calls under way, one inside another's answer

        // runs the action, giving each modal window it opens to the next answer; a window too many (one
        // an answer opens too), a failing answer or a window left open 10 s is cancelled and fails
        static List<Form> Modal(Action action, params Action<Form>[] answers)
        {
            var seen = Application.OpenForms.Cast<Form>().ToList();
            int before = seen.Count, idle = 0, depth = ++Depth;
            bool busy = false;
            Exception failure = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                if (Depth != depth) return;
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(o => o.Modal && o.Visible && !seen.Contains(o));
                if (f == null)
                {
                    if (busy || ++idle < 200) return;
                    idle = 0;
                    failure = failure ?? new TimeoutException("a window stayed open");
                    foreach (Form o in seen.Skip(before).Where(o => o.Visible)) o.DialogResult = DialogResult.Cancel;
                    return;
                }
                idle = 0;
                seen.Add(f);
                if (busy || seen.Count - before > answers.Length)
                {
                    failure = failure ?? new InvalidOperationException("a window too many: " + f.Text);
                    f.DialogResult = DialogResult.Cancel;
                    return;
                }
                busy = true;
                try { answers[seen.Count - before - 1](f); }
                catch (Exception ex) { failure = failure ?? ex; if (!f.IsDisposed) f.DialogResult = DialogResult.Cancel; }
                busy = false;
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); Depth--; }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.Equal(answers.Length, seen.Count - before);
            return seen.GetRange(before, answers.Length);
        }

        // the main window as it starts the first time (Shown counts the start and sets the title, the
        // first tick runs InitApp), keeping its slots, setting.dat and regist.txt in a folder of its own
        static void Run(Action<FormMain, AppVp6Desktop, string> test, string regist = null)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ManagerTests" + Guid.NewGuid().ToString("N"))).FullName;
            FormMain main = new FormMain();
            try
            {
                var app = (AppVp6Desktop)Get(main, "AppVp");
                app.PathAppData = app.Manager.PathData = dir;
                app.SettingApp.TimesExe = 1;
                main.UpdateTitle();
                if (regist != null) File.WriteAllText(Path.Combine(dir, "regist.txt"), regist);
                Call(main, "InitApp");
                test(main, app, dir);
            }
            finally
            {
                foreach (Form f in Application.OpenForms.OfType<FormHelp>().ToArray()) f.Dispose();
                main.Dispose();
                Directory.Delete(dir, true);
            }
        }

        static void OpenManager(FormMain main, Action<Form> use) => Modal(() => Call(main, "menuItemManager_Click"), use);

        // a drag, by default with the left button, on the manager's list from a row onto another row,
        // or outside (-1)
        static void Drag(Form m, ListBox list, int row, int onto, MouseButtons button = MouseButtons.Left)
        {
            Rectangle a = list.GetItemRectangle(row), b = onto < 0 ? a : list.GetItemRectangle(onto);
            int x = onto < 0 ? list.Width + 20 : 10;
            Call(m, "listBoxPainter_MouseDown", list, new MouseEventArgs(button, 1, 10, a.Y + 5, 0));
            Call(m, "listBoxPainter_MouseMove", list, new MouseEventArgs(button, 0, x, b.Y + 5, 0));
            Call(m, "listBoxPainter_MouseUp", list, new MouseEventArgs(button, 1, x, b.Y + 5, 0));
        }

        [Fact]
        public void ManagerEditsTheRackAndTheMainComboFollowsAndKeepsIt()
        {
            Run((main, app, dir) =>
            {
                for (int n = 15; n > 0; n--) { app.SettingApp.IndexRack = n; app.SlotDelete(); }   // Rabica left
                var model = Enumerable.Range(1, 15).Append(0).ToList();
                string Model() => string.Join(",", model);
                OpenManager(main, m =>
                {
                    var list = (ListBox)Get(m, "listBoxPainter");
                    var adds = (ToolStripMenuItem[])Get(m, "MenuAddRegularItem");
                    // the last painter stays; Reset asks: No keeps the rack, Yes brings back the sixteen
                    Assert.False(((ToolStripItem)Get(m, "MenuDelete")).Enabled);
                    Call(m, "MenuDel_Click");
                    Assert.Equal(main.LocRM.GetString("MessageSureReset"), Said(Modal(() => Click(m, "MenuInit"), f => f.DialogResult = DialogResult.No)[0]));
                    Assert.Equal("0", Rack(app));
                    Modal(() => Click(m, "MenuInit"), f => f.DialogResult = DialogResult.Yes);
                    Assert.Equal(string.Join(",", Enumerable.Range(0, 16)), Rack(app));
                    // Delete the first; Add painter offers only it, the used ones ticked and disabled
                    Click(m, "MenuDelete");
                    Assert.True(!adds[0].Checked && adds.Skip(1).All(a => a.Checked && !a.Enabled));
                    Click(adds[0]);
                    Click(m, "MenuOrderUp");
                    Assert.EndsWith("14,0,15", Rack(app));
                    Click(m, "MenuOrderDown");
                    Assert.Equal(Model(), Rack(app));
                    // the last row dragged onto a row above, then the top row shown dropped outside
                    int to = list.TopIndex + 1;
                    Drag(m, list, 15, to);
                    model.RemoveAt(15);
                    model.Insert(to, 0);
                    Assert.Equal(Model(), Rack(app));
                    model.RemoveAt(list.TopIndex);
                    Drag(m, list, list.TopIndex, -1);
                    Assert.Equal(Model(), Rack(app));
                    Assert.Equal(15, list.Items.Count);
                    // a row clicked, then another pressed with the right button and let go outside:
                    // nothing moves or goes
                    Drag(m, list, list.TopIndex, list.TopIndex);
                    Drag(m, list, list.TopIndex + 1, -1, MouseButtons.Right);
                    Assert.Equal(Model(), Rack(app));
                    Click(m, "MenuHelp");
                    Assert.Contains(Application.OpenForms.OfType<FormHelp>(), h => h.Owner == m && h.Visible);
                    Click(m, "buttonOK");
                });
                var combo = (ComboBox)Get(main, "comboPainter");
                Assert.Equal((15, app.SettingApp.IndexRack), (combo.Items.Count, combo.SelectedIndex));
                var saved = new AppVp6Desktop();
                saved.LoadSetting(dir + "\\setting.dat");
                Assert.Equal(Model(), Rack(saved));
            });
        }

        // a score that the project's encoder makes of Rabica's recipe, as a score editor saves one
        static void MakeScore(string dir, string path)
        {
            Directory.CreateDirectory(Path.Combine(dir, "Slot1"));
            var maker = new AppVp6Desktop();
            maker.PathAppData = maker.Manager.PathData = dir;
            maker.SetupVpCache("WellaRen.Assets");
            maker.LoadScoreImage(null);
            VpProcScore s = maker.Manager;
            s.InitOverride(0, 0, "Rabica", "");
            (s.Header.Title, s.Header.Author, s.Header.Copyright) = ("Evening study", "Ann Tester", "(c) Ann Tester");
            s.OverrideCorrect(false);
            s.CorrectBrushScalePower();
            // the header, then a class for each procedure that has score properties
            int[] flow = Enumerable.Range(-1, s.NumberOfProcedure + 1).Where(np => np < 0 || s.OverridePropertyPict[s.Procedure[np].ProcedureCode] != null).ToArray();
            s.NumberOfFlow = flow.Length;
            for (int i = 0; i < flow.Length; i++)
                (s.OverrideClassPict[i], s.OverrideProcedureIndex[i]) = i == 0 ? (0, 0) : (s.Procedure[flow[i]].ProcedureCode, flow[i]);
            s.EncodeScore(false, true);
            Assert.True(CoreBitmapLayerDT.SaveLayer(path, s.BitmapScoore));
        }

        // the file dialog's Open with the file name typed in, once the dialog shows its folder (Mono's
        // dialog deadlocks if closed while its thread still makes the thumbnails of the pictures)
        static void Choose(Form m, string file)
        {
            for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            object dialog = Get(m, "openFileDialogScore");
            ((ComboBox)Get(dialog, "fileNameComboBox")).Text = file;
            Click(dialog, "openSaveButton");
        }

        [Fact]
        public void AScoreAddsAPaintingSlotWithItsLicenceAndAPhotoLeavesNone()
        {
            Run((main, app, dir) =>
            {
                // the folder where the user keeps scores, as the dialog remembers it
                string scores = app.SettingApp.ScoreFolder = Directory.CreateDirectory(Path.Combine(dir, "scores")).FullName;
                string score = Path.Combine(scores, "score.png"), photo = Path.Combine(scores, "photo.png");
                MakeScore(Path.Combine(dir, "maker"), score);
                using (var picture = new Bitmap(120, 80)) picture.Save(photo, System.Drawing.Imaging.ImageFormat.Png);
                OpenManager(main, m =>
                {
                    // the first time, the notice (read and ticked) comes before the file dialog
                    var seen = Modal(() => Click(m, "MenuAddScore"),
                        f => { ((CheckBox)Get(f, "checkDone")).Checked = true; Click(f, "buttonOK"); }, f => Choose(m, score));
                    Assert.IsType<FormMessage>(seen[0]);
                    Assert.Equal(17, ((ListBox)Get(m, "listBoxPainter")).Items.Count);
                    Assert.Equal(SLOT_STATUS.Score, app.SettingApp.SlotStatus[app.SettingApp.RackIndexSlot[16]]);
                    Bitmap banner = app.RackSign[16];   // the score's own banner, not a clear one
                    Assert.Equal((200, 40, 255), (banner.Width, banner.Height, (int)banner.GetPixel(100, 20).A));
                    string[] header = null;
                    Modal(() => Click(m, "buttonLicense"), f =>
                    {
                        header = new[] { "labelTitle", "labelAuthor", "labelCopyright", "labelBaseAgent" }.Select(n => ((Control)Get(f, n)).Text).ToArray();
                        Click(f, "buttonOK");
                    });
                    Assert.Equal(new[] { "Evening study", "Ann Tester", "(c) Ann Tester", "Rabica" }, header);
                    // a photo: no notice now, the message, and no slot left behind
                    seen = Modal(() => Click(m, "MenuAddScore"), f => Choose(m, photo), f => f.DialogResult = DialogResult.OK);
                    Assert.Equal(main.LocRM.GetString("MessageIsnotScore"), Said(seen[1]));
                    Assert.Equal((17, 15), (((ListBox)Get(m, "listBoxPainter")).Items.Count, app.SettingApp.SlotStatus.Count(st => st == SLOT_STATUS.Empty)));
                    // a file that is no picture: nothing is added
                    File.WriteAllText(photo, "no picture");
                    Modal(() => Click(m, "MenuAddScore"), f => Choose(m, photo));
                    Assert.Equal((17, 15), (((ListBox)Get(m, "listBoxPainter")).Items.Count, app.SettingApp.SlotStatus.Count(st => st == SLOT_STATUS.Empty)));
                    Click(m, "buttonOK");
                });
                Assert.Equal(17, ((ComboBox)Get(main, "comboPainter")).Items.Count);
                // the main window paints with the score's slot, here on a small motif
                var motif = new CoreBitmapLayer(10);
                motif.Setup(96, 64, 3, false);
                motif.CopyNearest(app.LayerMotif, 0, 0, null, 0, null, null);
                app.LayerMotif = motif;
                app.ExeVp(16, true);
                Assert.True(app.IsFinishPaint);
                Assert.False(motif.Bitmap.SequenceEqual(app.LayerPaint.Bitmap));
            });
        }

        // Edleen's slot as installed paints through the painter's data; made a score slot, through the
        // slot's own files, the recipe as the override correction leaves it (trace contrasts all 0)
        [Fact]
        public void ASlotPaintingThroughItsOwnFilesHasNoBlackStrokes()
        {
            Run((main, app, dir) =>
            {
                var motif = new CoreBitmapLayer(10);
                motif.Setup(96, 64, 3, false);
                motif.CopyNearest(app.LayerMotif, 0, 0, null, 0, null, null);
                app.LayerMotif = motif;
                int slot = app.SettingApp.RackIndexSlot[12];
                app.SettingApp.SlotSignature[slot] = false;
                Func<int> black = () =>
                {
                    app.ExeVp(12, true);
                    Assert.True(app.IsFinishPaint);
                    CoreBitmapLayer p = app.LayerPaint;
                    return Enumerable.Range(0, 96 * 64).Select(i => p.GetIndex(i % 96, i / 96, 0)).Count(k => p.Bitmap[k] + p.Bitmap[k + 1] + p.Bitmap[k + 2] < 30);
                };
                Assert.Equal(0, black());
                app.SettingApp.SlotStatus[slot] = SLOT_STATUS.Score;
                app.SetupOverrideVpCache();     // as the manager does once a score is added
                Assert.Equal(0, black());
            });
        }

        [Theory]
        [InlineData("Ann Tester")]
        [InlineData("Ann Tester\r\n12345678")]
        public void WrongKeysAndRegistFilesLeaveTheTrial(string regist)
        {
            Run((main, app, dir) =>
            {
                string trial = main.LocRM.GetString("AppTitle") + main.LocRM.GetString("TrialTitle");
                Assert.Equal(trial, main.Text);
                var said = new List<string>();
                // three wrong tries: a message each, and the third closes the window
                Modal(() => Call(main, "MenuRegist_Click"), r =>
                {
                    ((TextBox)Get(r, "textBoxName")).Text = "Ann Tester";
                    ((TextBox)Get(r, "textBoxPass")).Text = "12345678";
                    for (int i = 0; i < 3; i++)
                    {
                        Assert.Equal(DialogResult.None, r.DialogResult);
                        said.Add(Said(Modal(() => Click(r, "buttonOK"), f => f.DialogResult = DialogResult.OK)[0]));
                    }
                });
                Assert.Equal(Enumerable.Repeat(main.LocRM.GetString("MessageRegistNg"), 3), said);
                Assert.Equal((0, trial, regist), (app.SettingApp.IsRegistered, main.Text, File.ReadAllText(Path.Combine(dir, "regist.txt"))));
                OpenManager(main, m =>
                {
                    Assert.False(((CheckBox)Get(m, "checkSignature")).Enabled);
                    Click(m, "buttonOK");
                });
            }, regist);
        }
    }
}
