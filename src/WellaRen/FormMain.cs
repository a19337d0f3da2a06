/*
 * Runs the main window through a polling timer instead of doing work inside event handlers.
 * Sliders, the painter combo, drag and drop, paste, focus-ellipse edits and resizes only set flag
 * fields such as IsRequireVp and IsRequireVpAbstract. timerFlow_Tick then acts on at most one flag
 * per tick: first startup, then the update check, then starting a background paint, then showing
 * its result. The loaded picture lives in LayerSource. Before each paint it is scaled into
 * AppVp.LayerMotif, and AppVp.LayerPaint is sized to match to receive the painting. Whether the
 * progress bar is visible decides between a preview painted into the window and a full-size render
 * that opens in FormImage.
 */
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.RegistApp;
using System;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.ControlDT;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Update;
using BRANENO.Vp.Base;

namespace WellaRen
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Localized string table, looked up by key for the title, menu texts, messages, painter
        /// descriptions, the help path and the update news URL.
        /// </summary>
        public ResourceManager LocRM = new ResourceManager(Resource, typeof(FormMain).Assembly);
        //
        private CoreProgressRing WaitRingPaint;
        /// <summary>
        /// Built in FormMain_Shown. Its Visible property also serves as the mode switch. Visible
        /// means a full-size render was started with OK. Hidden means preview mode. UpdateLayout,
        /// TaskPainterVp, TaskPainterVpFinish and buttonCancel_Click all branch on it.
        /// </summary>
        private PercentProgressBar ProgressBar;
        /// <summary>
        /// A single help window that is reused. OpenHelp creates a new one when this one is null,
        /// disposed or owned by a different form.
        /// </summary>
        private FormHelp HelpWindow;
        /// <summary>
        /// Created on the tick after startup. HandlerUpdateApp reads IsCanUpdate, NewVersion and
        /// LocalUpdateExe from it.
        /// </summary>
        private CoreUpdate Updater;
        /// <summary>
        /// Focus-ellipse editor over picturePaintSample. It is set up from AppVp.FocusRect,
        /// FocusRotation and NumberOfFocusRect, and after edits its NumberOfEllipse is copied back
        /// into AppVp.NumberOfFocusRect.
        /// </summary>
        private CoreGuiEllipse ControlFocus = new CoreGuiEllipse();
        /// <summary>
        /// Lock and UnLock bracket code that sets control values. Change handlers check IsLock and
        /// return, so programmatic updates are not written back into the settings as if the user
        /// made them.
        /// </summary>
        private CoreLockUI UiLocker = new CoreLockUI();
        //
        private const string Assets = "WellaRen.Assets";
        private const string Resource = "WellaRen.ResourceBraneno";
        /// <summary>
        /// Timer interval in milliseconds. It is used once the first paint has started, so from
        /// then on the flags are checked once per second.
        /// </summary>
        public const int IntervalNormal = 1000;
        /// <summary>
        /// Starting interval of 1 ms, so the deferred startup in InitApp runs on the first tick
        /// right after the window is shown.
        /// </summary>
        public const int IntervalImmediate = 1;
        /// <summary>
        /// The main window is dimmed to this opacity while a modal dialog is open and is set back
        /// to 1.0 when the dialog closes.
        /// </summary>
        public const float OpacityDisable = 0.95f;
        //
        private ToolStripMenuItem MenuRegist;
        /// <summary>
        /// Added to the help menu at runtime in InitApp. It stays hidden unless a version newer
        /// than the running assembly is known.
        /// </summary>
        private ToolStripMenuItem MenuUpdateApp;
        /// <summary>
        /// Canvas texture used as the preview background. It is loaded from a jpg in Assets by
        /// UpdateMaterial.
        /// </summary>
        private Image ImageMaterial;
        //
        private AppVp6Desktop AppVp = new AppVp6Desktop();
        /// <summary>
        /// Holds the loaded picture at its full size with 3 channels. LayerMotif and LayerPaint are
        /// always rebuilt from it, so it is the only full-size copy of the input.
        /// </summary>
        private CoreBitmapLayer LayerSource = new CoreBitmapLayer(10);
        //
        private bool IsOnMonitor;
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp. The check on each side stops a second down or
        /// up from being handled twice.
        /// </summary>
        private bool IsButtonDown;
        //
        private bool IsRequireInitApp;
        /// <summary>
        /// Set at the end of InitApp, so the update check starts on the tick after startup.
        /// </summary>
        private bool IsRequireCheckUpdateApp;
        /// <summary>
        /// Passed to ExeVp as isMakeAbstract. It is set when the source picture or the focus areas
        /// change, cleared when a paint takes it, and set again by the worker when that paint does
        /// not finish.
        /// </summary>
        private bool IsRequireVpAbstract;
        /// <summary>
        /// Request to start a paint. The tick only acts on it while LayerPaint has a size, and if a
        /// paint is still running it cancels that paint and keeps the request.
        /// </summary>
        private bool IsRequireVp;
        /// <summary>
        /// Set on the worker thread at the end of ExePainterVp. The UI-thread timer picks it up and
        /// calls TaskPainterVpFinish.
        /// </summary>
        private bool IsRequireVpFinish;
        private delegate void TaskPainterVpFinishDelegate();
        /// <summary>
        /// Used with Invoke to move progress values from the worker onto the UI thread.
        /// </summary>
        private delegate void ProgressPainterDelegate(int prog);
        //
        public FormMain()
        {
            // All setup beyond the designer controls waits for Shown and the first timer tick.
            InitializeComponent();
        }

        /// <summary>
        /// Loads setting.dat from PathAppData, restores the saved window position and size, then
        /// builds the wait ring, the progress bar and the timer. Heavy startup is left to InitApp
        /// on the first tick.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            UiLocker.Lock(false);
            AppVp.LoadSetting(AppVp.PathAppData + "\\setting.dat");
            // Counts launches. RefreshApp treats the value 1 as the first run.
            AppVp.SettingApp.TimesExe++;
            // A stored width or height of 0 means the size was never saved, so the designer size
            // is kept.
            if ((AppVp.SettingApp.WindowMain.Width > 0) && (AppVp.SettingApp.WindowMain.Height > 0))
            {
                this.SetBounds(AppVp.SettingApp.WindowMain.X, AppVp.SettingApp.WindowMain.Y, AppVp.SettingApp.WindowMain.Width, AppVp.SettingApp.WindowMain.Height);
            }
            if(AppVp.SettingApp.IsWindowMainMaximized == true)
            {
                WindowState = FormWindowState.Maximized;
            }
            UpdateTitle();
            //
            WaitRingPaint = new CoreProgressRing(pictureWaitPaint, picturePaintSample, null, 3, 100, true);
            //
            // make ProgressBar
            ProgressBar = new PercentProgressBar();
            // Added hidden with a top-right anchor. EnablePaintExeUI later moves it over buttonOK
            // and anchors it bottom-right.
            this.Controls.Add(ProgressBar);
            ProgressBar.Visible = false;
            ProgressBar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            ProgressBar.UseWaitCursor = true;
            //
            timerFlow = new System.Windows.Forms.Timer();
            // Left enabled at the 1 ms interval until TaskPainterVp starts the first paint.
            timerFlow.Enabled = true;
            timerFlow.Interval = IntervalImmediate;
            timerFlow.Tick += new EventHandler(timerFlow_Tick);
            timerFlow.Start();
            //
            IsRequireInitApp = true;
            // IsRequireInitApp is already set when the lock is released, so the first tick finds
            // it.
            UiLocker.UnLock(false);
        }

        /// <summary>
        /// Stops the timer first so no further tick can start a paint while the window closes,
        /// cancels a running paint, then saves the window state and the material-view choice.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // timer stop
            timerFlow.Stop();
            //
            if (AppVp.IsWorking == true)
            {
                AppVp.Cancel();
            }
            // 
            AppVp.SettingApp.IsWindowMainMaximized = (WindowState == FormWindowState.Maximized) ? true : false;
            // When the window is maximized, its normal size comes from RestoreBounds, so the next
            // launch restores the normal size and maximizes again instead of opening at the
            // full-screen size.
            if(AppVp.SettingApp.IsWindowMainMaximized == true)
            {
                AppVp.SettingApp.WindowMain.X = this.RestoreBounds.Left;
                AppVp.SettingApp.WindowMain.Y = this.RestoreBounds.Top;
                AppVp.SettingApp.WindowMain.Width = this.RestoreBounds.Width;
                AppVp.SettingApp.WindowMain.Height = this.RestoreBounds.Height;
            }
            CoreRectangle.SetRect(AppVp.WindowMain, AppVp.SettingApp.WindowMain);
            AppVp.SettingApp.IsViewMaterial = menuItemViewMat.Checked;
            // Settings are saved on every close. They are also saved after the manager dialog.
            AppVp.SaveSetting(AppVp.PathAppData + "\\setting.dat");
        }

        /// <summary>
        /// Runs once from the first tick. Its order matters: RefreshApp may install slots and reset
        /// requests before UpdateRack builds the combo, and LoadSourceMotif runs last so the
        /// preview is laid out with the restored window.
        /// </summary>
        private void InitApp()
        {
            UiLocker.Lock(false);
            //
            Assembly assm = Assembly.GetExecutingAssembly();
            // The selection goes rack position to slot through RackIndexSlot, and slot to painter
            // through SlotIndexPainter. Rack positions are the combo entries.
            int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
            int hIndexPainter = AppVp.SettingApp.SlotIndexPainter[hIndexSlot];
            //
            RefreshApp();
            // Description.
            for (int i = 0; i < Globals.NumberOfPainter; i++)
            {
                // Each of the 16 painter entries gets a localized description, looked up with the
                // painter's name as the resource key.
                string refName = AppVp.Vp.GetPainterName(i);
                string refDesc = LocRM.GetString(refName);
                AppVp.Vp.SetPainterDescription(i, refDesc);
            }
            //
            AppVp.LoadScoreImage(Assets);
            // Regist
            AppVp.BitmapOtameshi = (Bitmap)Image.FromStream(assm.GetManifestResourceStream(string.Format("{0}.Otameshi.png", Assets)));
            // Regist
            if (AppVp.SettingApp.IsRegistered == 0)
            {
                // A regist.txt in the app data folder is checked only while the settings still say
                // trial.
                string refNameRegist = AppVp.PathAppData + "\\regist.txt";
                CoreNameRegist nameRegist = new CoreNameRegist(8, 672, 2);

                // On success, registration is recorded in the settings so the check is skipped on
                // later launches. The signature flag is then cleared on every Regular slot
                // reachable from the rack.
                if (nameRegist.CheckLoad(refNameRegist) == true)
                {
                    AppVp.SettingApp.IsRegistered = 1;
                    UpdateTitle();
                    for (int i = 0; i < AppVp.SettingApp.NumberOfRack; i++)
                    {
                        hIndexSlot = AppVp.SettingApp.RackIndexSlot[i];
                        if (AppVp.SettingApp.SlotStatus[hIndexSlot] == SLOT_STATUS.Regular)
                        {
                            AppVp.SettingApp.SlotSignature[hIndexSlot] = false; // Regular.
                        }
                    }
                }
            }
            //
            menuItemViewMat.Checked = AppVp.SettingApp.IsViewMaterial;
            //
            UpdateSizeLimitText();
            //
            this.SuspendLayout();
            // Both menu strip and form layout are suspended while the two runtime menu items are
            // added, then laid out once.
            this.menuStripMain.SuspendLayout();
            //
            MenuUpdateApp = new ToolStripMenuItem();
            MenuUpdateApp.Text = LocRM.GetString("MenuUpdateApp");
            MenuUpdateApp.Click += new EventHandler(MenuUpdateApp_Click);
            MenuUpdateApp.Visible = false;
            menuItemHelpBase.DropDownItems.Add(MenuUpdateApp);
            //
            Version appVersion = new Version(assm.GetName().Version.ToString());
            // NewVersion was stored by an earlier update check, so the update item reappears on
            // later launches until the running assembly reaches that version.
            if (appVersion.CompareTo(AppVp.SettingApp.NewVersion) < 0)
            {
                MenuUpdateApp.Visible = true;
            }
            //
            MenuRegist = new ToolStripMenuItem();
            MenuRegist.Text = LocRM.GetString("MenuRegistration");
            MenuRegist.Click += new EventHandler(MenuRegist_Click);
            menuItemHelpBase.DropDownItems.Add(MenuRegist);
            // Registered copies never show the registration item.
            if (AppVp.SettingApp.IsRegistered != 0)
            {
                MenuRegist.Visible = false;
            }
            //
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            //
            UpdateRack();
            // Loads the cached SampleMotif.jpg, or the bundled sample, without a dialog.
            LoadSourceMotif(false);
            //
            IsRequireCheckUpdateApp = true;
            // Requesting the update check only after startup keeps it from competing with the
            // first paint setup.
            UiLocker.UnLock(false);
        }


        /// <summary>
        /// Reads the material index from the current slot's request row. When View Material is
        /// checked it shows the matching Assets jpg behind the preview; otherwise the background is
        /// cleared.
        /// </summary>
        private void UpdateMaterial()
        {
            int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
            int hIndexMat = AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Material];

            if(menuItemViewMat.Checked == true)
            {
                string refPathName;

                // If MakePath gives no path for the material, the background is cleared instead of
                // keeping the previous texture.
                if(CoreFileDT.MakePath(out refPathName, AppVp.GetMaterialName(hIndexMat), "jpg", CoreFileDT.LocationType.Assets))
                {
                    ImageMaterial = Image.FromFile(refPathName);
                    picturePaintSample.BackgroundImage = ImageMaterial;
                }
                else
                {
                    picturePaintSample.BackgroundImage = null;
                }
            }
            else
            {
                picturePaintSample.BackgroundImage = null;
            }
        }

        /// <summary>
        /// The else-if chain handles at most one stage per tick, in priority order: startup, update
        /// check, paint start, paint finish. Each flag is cleared before its work runs, so a stage
        /// that throws is reported once and not retried.
        /// </summary>
        private void timerFlow_Tick(object sender, EventArgs e)
        {
            try
            {
                if (IsRequireInitApp == true)
                {
                    IsRequireInitApp = false;
                    InitApp();
                }
                else if (IsRequireCheckUpdateApp == true)
                {
                    IsRequireCheckUpdateApp = false;
                    CoreUpdate.HandlerUpdateApp handlerUpdate = new CoreUpdate.HandlerUpdateApp(HandlerUpdateApp);
                    // Passes the news URL from resources, the last known NewVersion and
                    // HandlerUpdateApp as the callback.
                    Updater = new CoreUpdate(LocRM.GetString("UrlNews"), AppVp.SettingApp.NewVersion, handlerUpdate, true);
                }
                else if (IsRequireVp == true)
                {
                    // LayerPaint has no size until a source picture is loaded, so the request
                    // waits.
                    if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
                    {
                        if (AppVp.IsWorking == false)
                        {
                            IsRequireVp = false;
                            // After the first paint, ticks drop to once per second.
                            timerFlow.Interval = IntervalNormal;
                            TaskPainterVp();
                        }
                        else
                        {
                            // Cancelling but leaving IsRequireVp set means that a later tick, once
                            // the worker has stopped, starts a fresh paint with the latest
                            // settings. Quick slider moves therefore replace a stale render
                            // instead of queueing.
                            AppVp.Cancel();
                        }
                    }
                }
                else if (IsRequireVpFinish == true)
                {
                    IsRequireVpFinish = false;
                    TaskPainterVpFinish();
                }
            }
            catch(Exception ex)
            {
                // Any exception from the stages is shown in a message box so the timer keeps
                // running.
                MessageBox.Show(string.Format("exception timerFlow_Tick:{0}", ex.Message));
            }
        }

        /// <summary>
        /// Called after size changes and after a render ends or is cancelled. It always re-centres
        /// the wait ring. Only in preview mode, with the progress bar hidden, does it rebuild
        /// LayerMotif for the new box size, re-attach the focus editor and request a new preview.
        /// During a full render the layers are left as they are.
        /// </summary>
        private void UpdateLayout()
        {
            // Null until FormMain_Shown runs, which also filters out layout events raised during
            // InitializeComponent.
            if (WaitRingPaint != null)
            {
                WaitRingPaint.Center();
                //
                if (ProgressBar.Visible == false)
                {
                    SetupMonitorMotif();
                    //
                    ControlFocus.Setup(picturePaintSample, 8, AppVp.NumberOfFocusRect, AppVp.FocusRect, AppVp.FocusRotation);
                    //
                    IsRequireVp = true;
                }
            }
        }

        /// <summary>
        /// Relayout only when the width or height differs from the stored size. A pure move just
        /// updates the stored position.
        /// </summary>
        private void FormMain_ResizeEnd(object sender, EventArgs e)
        {
            if (WaitRingPaint != null)
            {
                if ((AppVp.SettingApp.WindowMain.Width != this.Bounds.Width) || (AppVp.SettingApp.WindowMain.Height != this.Bounds.Height))
                {
                    UpdateLayout();
                }
                //
                AppVp.SettingApp.WindowMain.X = this.Bounds.Left;
                AppVp.SettingApp.WindowMain.Y = this.Bounds.Top;
                AppVp.SettingApp.WindowMain.Width = this.Bounds.Width;
                AppVp.SettingApp.WindowMain.Height = this.Bounds.Height;
            }
        }


        /// <summary>
        /// Maximize and restore change the size without a drag-resize. They are caught here by
        /// comparing the stored maximized flag with the window state.
        /// </summary>
        private void FormMain_SizeChanged(object sender, EventArgs e)
        {
            if (WaitRingPaint != null)
            {
                if (AppVp.SettingApp.IsWindowMainMaximized != (WindowState == FormWindowState.Maximized))
                {
                    AppVp.SettingApp.IsWindowMainMaximized = (WindowState == FormWindowState.Maximized) ? true : false;
                    UpdateLayout();
                }
            }
        }


        /// <summary>
        /// Rebuilds the painter combo from the rack. Each rack sign becomes a thumbnail 32 pixels
        /// high, the stored index is clamped, and the matching painter is applied. Runs under the
        /// lock so SelectedIndexChanged does not react to the rebuild.
        /// </summary>
        public void UpdateRack()
        {
            UiLocker.Lock(false);
            //
            int hHeight = 32;
            //
            comboPainter.ItemHeight = hHeight;
            comboPainter.Items.Clear();
            // The painters' data is cached first: LoadVpBanner installs a new slot from it.
            AppVp.SetupVpCache(Assets);
            //
            for (int i = 0; i < AppVp.SettingApp.NumberOfRack; i++)
            {
                AppVp.LoadVpBanner(i);
                if(AppVp.RackSign[i] != null)
                {
                    // Width keeps the sign's aspect ratio: a 200x50 sign gives 32*200/50 = 128.
                    // Math.Max(1, ...) avoids dividing by zero for a zero-height sign.
                    int hWidth = hHeight * AppVp.RackSign[i].Width / Math.Max(1, AppVp.RackSign[i].Height);
                    Image imThumbnail = CoreThumbnail.CreateThumbnail(AppVp.RackSign[i], hWidth, hHeight, 3, false, CoreThumbnail.PosType.Center, true);
                    comboPainter.Items.Add(imThumbnail);
                }
            }
            // 
            AppVp.SettingApp.IndexRack = Math.Max(0, Math.Min(AppVp.SettingApp.IndexRack, comboPainter.Items.Count - 1));
            comboPainter.SelectedIndex = AppVp.SettingApp.IndexRack;
            // UpdatePainter ends in UpdatePainterRequest, which requests a paint for the new
            // selection.
            UpdatePainter(AppVp.SettingApp.IndexRack);
            //
            if (MenuRegist != null)
            {
                if (AppVp.SettingApp.IsRegistered != 0)
                {
                    MenuRegist.Enabled = false;
                }
            }
            //
            UiLocker.UnLock(false);
        }


        /// <summary>
        /// Title is the localized app title plus the trial suffix while the settings say not
        /// registered.
        /// </summary>
        public void UpdateTitle()
        {
            string refTitle = LocRM.GetString("AppTitle");

            // update to title
            if (AppVp.SettingApp.IsRegistered == 0)
            {
                refTitle += LocRM.GetString("TrialTitle");
            }
            this.Text = refTitle;
        }


        /// <summary>
        /// Builds the preview layers. A rectangle the size of picturePaintSample is adjusted to the
        /// source's proportions, LayerMotif is set up at that size and filled from LayerSource by
        /// nearest-neighbour copy, LayerPaint is sized to match, and the motif is shown.
        /// </summary>
        public void SetupMonitorMotif()
        {
            // The worker reads LayerMotif and paints into LayerPaint, so a running paint is
            // cancelled and waited for before both are rebuilt.
            while (AppVp.IsWorking == true)
            {
                AppVp.Cancel();
                System.Threading.Thread.Sleep(10);
            }
            CoreRect rectImage = new CoreRect(0, 0, picturePaintSample.Width, picturePaintSample.Height);

            rectImage.CorrectProportion(LayerSource.SizeX, LayerSource.SizeY);

            AppVp.LayerMotif.Setup(rectImage.Width(), rectImage.Height(), 3, false);

            AppVp.LayerMotif.CopyNearest(LayerSource, 0, 0, null, 0, null, null);

            AppVp.LayerPaint.Setup(AppVp.LayerMotif);

            CoreBitmapControl.SetBitmap(picturePaintSample, AppVp.LayerMotif);
        }

        /// <summary>
        /// Builds the layers for a full-size render. If either limit is above 0, a missing one is
        /// replaced by the source dimension and the rectangle is adjusted to the source's
        /// proportions. For example, limits 1000 and 0 on a 4000x3000 source pass 1000x3000 into
        /// CorrectProportion(4000, 3000). With both limits at 0 or below, the source size is used
        /// unchanged.
        /// </summary>
        public void SetupTableauMotif(int sizeFrameX, int sizeFrameY)
        {
            if((sizeFrameX > 0) || (sizeFrameY > 0))
            {
                if(sizeFrameX <= 0)
                {
                    sizeFrameX = LayerSource.SizeX;
                }
                if (sizeFrameY <= 0)
                {
                    sizeFrameY = LayerSource.SizeY;
                }
                //
                CoreRect rectImage = new CoreRect(0, 0, sizeFrameX, sizeFrameY);
                rectImage.CorrectProportion(LayerSource.SizeX, LayerSource.SizeY);

                AppVp.LayerMotif.Setup(rectImage.Width(), rectImage.Height(), 3, false);

                AppVp.LayerMotif.CopyNearest(LayerSource, 0, 0, null, 0, null, null);
            }
            else
            {
                AppVp.LayerMotif.Setup(LayerSource);
            }
            // LayerPaint always follows LayerMotif's size, so the painting matches whichever mode
            // set up the motif.
            AppVp.LayerPaint.Setup(AppVp.LayerMotif);
        }

        /// <summary>
        /// With isNew true, asks for a file, remembers its folder and path, applies EXIF rotation
        /// and caches it as SampleMotif.jpg. With isNew false, it reloads that cache, or copies the
        /// bundled sample into it the first time. Returns true only when a picture was loaded. A
        /// cancelled dialog or a failure returns false, and a failure shows ErOpenImage.
        /// </summary>
        private bool LoadSourceMotif(bool isNew = false)
        {
            try
            {
                Bitmap bitmap = null;
                // Built with the platform's separator: GDI+ under Mono takes no backslash path.
                string refPathName = Path.Combine(AppVp.PathAppData, "SampleMotif.jpg");

                if (isNew == true)
                {
                    openFileDialogInput.Title = LocRM.GetString("OpenMotif");
                    openFileDialogInput.InitialDirectory = AppVp.SettingApp.MotifFolder;
                    openFileDialogInput.Multiselect = false;
                    if (openFileDialogInput.ShowDialog() == DialogResult.OK)
                    {
                        // The picture is read first, so a file that fails to open leaves the
                        // painting's name as it was.
                        bitmap = new Bitmap(openFileDialogInput.FileName);
                        AppVp.SettingApp.MotifFolder = Path.GetDirectoryName(openFileDialogInput.FileName);
                        AppVp.SettingApp.PathMotif = string.Copy(openFileDialogInput.FileName);
                        CoreBitmapLayerDT.RotateExif(bitmap);
                        // The cached copy is what startup reloads, so it is saved after rotation.
                        bitmap.Save(refPathName);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (File.Exists(refPathName) == true)
                    {
                        bitmap = new Bitmap(refPathName);
                    }
                    else
                    {
                        string hPathName;
                        CoreFileDT.MakePath(out hPathName, "SampleMotif.jpg", CoreFileDT.LocationType.Assets);
                        AppVp.SettingApp.PathMotif = string.Copy(hPathName);
                        bitmap = new Bitmap(AppVp.SettingApp.PathMotif);
                        bitmap.Save(refPathName);
                    }
                }
                if (bitmap != null)
                {
                    LoadSourceMotifCore(bitmap);
                    // Disposed right after LoadSourceMotifCore returns, so that method must not
                    // keep the bitmap.
                    bitmap.Dispose();
                    bitmap = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("exception LoadSourceMotif:{0}", ex.Message));
                MessageBox.Show(LocRM.GetString("ErOpenImage"));
            }
            return false;
        }

        /// <summary>
        /// Makes a bitmap the new source. It fills LayerSource, stores the size in settings,
        /// rebuilds the preview and marks the abstract for rebuilding. It does not request a paint;
        /// callers set IsRequireVp.
        /// </summary>
        private void LoadSourceMotifCore(Bitmap bitmap)
        {
            LayerSource.Setup(bitmap.Width, bitmap.Height, 3, false);
            CoreBitmapLayerDT.Input(LayerSource, bitmap);
            AppVp.SettingApp.PaintMotifSizeX = LayerSource.SizeX;
            AppVp.SettingApp.PaintMotifSizeY = LayerSource.SizeY;

            SetupMonitorMotif();

            IsRequireVpAbstract = true;

            // Focus areas are reset only when the image ID differs from the stored one. Reloading
            // the same picture, as at startup, keeps the user's ellipses.
            uint hMotifID = LayerSource.GetSoftImageID();
            if (hMotifID != AppVp.SettingApp.MotifSoftID)
            {
                AppVp.SettingApp.MotifSoftID = hMotifID;
                AppVp.NumberOfFocusRect = 0;
            }

            // Runs after the possible reset so the editor sees the current ellipse count.
            ControlFocus.Setup(picturePaintSample, 8, AppVp.NumberOfFocusRect, AppVp.FocusRect, AppVp.FocusRotation);
        }


        /// <summary>
        /// The drop is accepted only if every dropped path is an existing file; a folder or other
        /// item makes it return with the effect left unset.
        /// </summary>
        private void FormMain_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) == true)
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string fileName in fileNames)
                {
                    if (File.Exists(fileName) == false)
                    {
                        return;
                    }
                }
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Only the first dropped file is used. It goes through the same rotate, cache and load
        /// steps as the open dialog.
        /// </summary>
        private void FormMain_DragDrop(object sender, DragEventArgs e)
        {
            string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
            //
            if ((fileNames.Length > 0) && (fileNames[0].Length > 0))
            {
                WaitRingPaint.Start();
                //
                try
                {
                    Bitmap hBitmap;
                    string refPathName = Path.Combine(AppVp.PathAppData, "SampleMotif.jpg");

                    hBitmap = new Bitmap(fileNames[0]);
                    AppVp.SettingApp.MotifFolder = Path.GetDirectoryName(fileNames[0]);
                    AppVp.SettingApp.PathMotif = string.Copy(fileNames[0]);
                    if (hBitmap != null)
                    {
                        // Rotation happens before saving and loading, so the cached copy and
                        // LayerSource are both upright.
                        CoreBitmapLayerDT.RotateExif(hBitmap);
                        hBitmap.Save(refPathName);
                        LoadSourceMotifCore(hBitmap);
                        hBitmap.Dispose();
                        hBitmap = null;
                        IsRequireVp = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(string.Format("exception Drop SourceMotif:{0}", ex.Message));
                    MessageBox.Show(LocRM.GetString("ErOpenImage"));
                }
                // Stops the wait ring whether the load worked or threw.
                WaitRingPaint.Stop();
            }
        }

        /// <summary>
        /// Starts a paint on a worker thread. If the progress bar is visible, it first resizes the
        /// layers to the output size and creates a progress reporter. A preview run gets no
        /// reporter. The wait ring started here is stopped in TaskPainterVpFinish.
        /// </summary>
        private void TaskPainterVp()
        {
            if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
            {
                WaitRingPaint.Start();
                if (AppVp.IsWorking == false)
                {
                    IsRequireVp = false;
                    // A finish the timer has not handled yet belongs to the paint before, which this
                    // one replaces.
                    IsRequireVpFinish = false;

                    IProgress<int> progress = null;

                    if (ProgressBar.Visible == true)
                    {
                        SetupTableauMotif(AppVp.SettingApp.PaintLimitX, AppVp.SettingApp.PaintLimitY);
                        // Progress<int> captures the UI synchronization context when it is
                        // constructed, so it is created here on the UI thread.
                        progress = new Progress<int>(ExePainterVpProgress);
                    }
                    //
                    ExePainterVpAsync(AppVp.SettingApp.IndexRack, IsRequireVpAbstract, progress);
                }
                else
                {
                    // Cancels the running paint and re-requests, so the tick retries once the
                    // worker stops.
                    AppVp.Cancel();
                    IsRequireVp = true;
                }
            }
        }

        // Async Thread Call
        private Task ExePainterVpAsync(int indexRack, bool isMakeAbstract, IProgress<int> progress = null)
        {
            // The task is not awaited; completion is signalled through IsRequireVpFinish, which
            // the timer polls. The abstract request is taken here on the UI thread, so a change
            // made during the run sets it again for the next run.
            IsRequireVpAbstract = false;
            return Task.Run(() => ExePainterVp(indexRack, isMakeAbstract, progress));
        }

        /// <summary>
        /// Runs on a thread-pool thread. A run that was to make the abstract and did not finish
        /// asks for it again.
        /// </summary>
        private void ExePainterVp(int indexRack, bool isMakeAbstract, IProgress<int> progress = null)
        {
            AppVp.ExeVp(indexRack, isMakeAbstract, VpBase.OR_TestView.Non, progress);

            if ((isMakeAbstract == true) && (AppVp.IsFinishPaint == false))
            {
                IsRequireVpAbstract = true;
            }
            IsRequireVpFinish = true;
        }

        private void ExePainterVpProgress(int prog)
        {
            // Invoke blocks the worker until the bar is updated on the UI thread.
            this.Invoke(new ProgressPainterDelegate(ProgressPainter), prog);
        }

        private void ProgressPainter(int prog)
        {
            ProgressBar.Value = prog;
        }

        /// <summary>
        /// Handles a finished paint on the UI thread. A full render opens the result in FormImage
        /// and returns to preview mode. A preview is shown in the window unless the cursor is over
        /// the image, where the motif and ellipses stay visible.
        /// </summary>
        private void TaskPainterVpFinish()
        {
            WaitRingPaint.Stop();
            if(AppVp.IsFinishPaint == true)
            {
                if (ProgressBar.Visible == true)
                {
                    // Hiding the progress bar first matters: UpdateLayout further down only
                    // rebuilds layers and requests a preview once the bar is hidden.
                    EnablePaintExeUI(false);
                    //
                    string refTitle;
                    int indexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
                    int indexPainter = AppVp.SettingApp.SlotIndexPainter[indexSlot];
                    //
                    if (AppVp.SettingApp.SlotStatus[indexSlot] != SLOT_STATUS.Regular)
                    {
                        refTitle = AppVp.SettingApp.ScoreTitle[indexSlot];
                    }
                    else
                    {
                        refTitle = AppVp.Vp.GetPainterName(indexPainter);
                    }
                    //
                    FormImage formImage = new FormImage(this, AppVp.LayerPaint, AppVp.SettingApp.PathMotif, refTitle, AppVp.SettingApp, AppVp.WindowPainting);
                    formImage.Show();
                    //
                    SetupMonitorMotif();
                    UpdateLayout();
                }
                else
                {
                    if(IsOnMonitor == false)
                    {
                        CoreBitmapControl.SetBitmap(picturePaintSample, AppVp.LayerPaint);
                    }
                }
            }
        }

        /// <summary>
        /// Switches between working and idle. The progress bar takes buttonOK's place and is shown
        /// while working, and every input that could change the request or source is disabled.
        /// Because the bar's visibility is the render-mode flag, this method is what changes the
        /// mode.
        /// </summary>
        private void EnablePaintExeUI(bool isWorking)
        {
            ProgressBar.SetBounds(buttonOK.Bounds.Left, buttonOK.Bounds.Top, buttonOK.Bounds.Width, buttonOK.Bounds.Height);
            ProgressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ProgressBar.Value = 0;
            ProgressBar.Visible = isWorking;
            buttonCancel.Enabled = isWorking;
            buttonOK.Visible = !isWorking;
            buttonOK.Enabled = !isWorking;
            picturePaintSample.Enabled = !isWorking;
            comboPainter.Enabled = !isWorking;
            //
            trackBarP1.Enabled = !isWorking;
            trackBarP2.Enabled = !isWorking;
            trackBarP3.Enabled = !isWorking;
            trackBarP4.Enabled = !isWorking;
            trackBarP5.Enabled = !isWorking;
            //
            menuStripMain.Enabled = !isWorking;
            menuItemExe.Enabled = !isWorking;
            menuItemPaste.Enabled = !isWorking;
            menuItemOpen.Enabled = !isWorking;
        }

        /// <summary>
        /// Enters full-render mode; the paint itself starts on the next tick.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
            {
                EnablePaintExeUI(true);
                IsRequireVp = true;
            }
        }

        /// <summary>
        /// Only acts during a full render. It cancels, restores the controls, rebuilds the preview
        /// layers through UpdateLayout and asks for a fresh preview.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (ProgressBar.Visible == true)
            {
                AppVp.Cancel();
                EnablePaintExeUI(false);
                UpdateLayout();
                IsRequireVp = true;
            }
        }

        /// <summary>
        /// Makes a rack position current. It stores the index, shows its card, then loads its
        /// material and slider values, which also requests a paint.
        /// </summary>
        public void UpdatePainter(int indexRack)
        {
            UiLocker.Lock(false);
            AppVp.SettingApp.IndexRack = indexRack;
            //
            int hIndexSlot = AppVp.SettingApp.RackIndexSlot[indexRack];
            //
            CoreBitmapControl.SetBitmap(picturePainterInfo, AppVp.RackCard[indexRack]);

            UpdateMaterial();
            UpdatePainterRequest();
            UiLocker.UnLock(false);
        }

        private void comboPainter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips programmatic selection changes, and changes made before a source picture is
            // loaded.
            if(UiLocker.IsLock == false)
            {
                if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
                {
                    UpdatePainter(comboPainter.SelectedIndex);
                }
            }
        }

        /// <summary>
        /// Owner-draws each combo entry by centring its thumbnail image. For example, a 128-pixel
        /// thumbnail in a 300-pixel row is drawn at x + 86.
        /// </summary>
        private void comboPainter_DrawItem(object sender, DrawItemEventArgs e)
        {
            // An index of -1 means no item, so there is nothing to draw.
            if (e.Index == -1)
            {
                return;
            }
            //
            e.DrawBackground();
            Image imDrawStamp = (Image)comboPainter.Items[e.Index];
            e.Graphics.DrawImage(imDrawStamp, e.Bounds.X + (e.Bounds.Width - imDrawStamp.Width) / 2, e.Bounds.Y + (e.Bounds.Height - imDrawStamp.Height) / 2);
            //
            if (((e.State & DrawItemState.ComboBoxEdit) == 0) && (e.State & DrawItemState.Focus) != 0)
            {
                // The dashed focus box is drawn only in the drop-down list, not in the closed edit
                // part. The -1 keeps the right and bottom edges inside the bounds.
                Pen hPen = new Pen(Color.Black, 1.0f);
                hPen.DashStyle = DashStyle.Dash;
                e.Graphics.DrawRectangle(hPen,
                                         e.Bounds.X,
                                         e.Bounds.Y,
                                         e.Bounds.Width - 1, e.Bounds.Height - 1);
                hPen.Dispose();
            }
        }

        /// <summary>
        /// Leaving the box returns the view to the painting. If ellipses were edited, their count
        /// is stored and a new abstract and paint are requested.
        /// </summary>
        private void picturePaintSample_MouseLeave(object sender, EventArgs e)
        {
            if (IsOnMonitor == true)
            {
                IsOnMonitor = false;
                //
                if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
                {
                    CoreBitmapControl.SetBitmap(picturePaintSample, AppVp.LayerPaint);
                    if(ControlFocus.IsModefied == true)
                    {
                        AppVp.NumberOfFocusRect = ControlFocus.NumberOfEllipse;
                        ControlFocus.IsModefied = false;
                        IsRequireVpAbstract = true;
                        IsRequireVp = true;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the image area inside the box from LayerMotif's proportions. While the button
        /// is held over the image, it drags the ellipse. Otherwise it swaps between motif and
        /// painting as the cursor crosses the image edge, and sets the cursor: an arrow over the
        /// image, a hand over the margin, where a click opens the material dialog.
        /// </summary>
        private void picturePaintSample_MouseMove(object sender, MouseEventArgs e)
        {
            if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
            {
                CoreRect rectImage = new CoreRect(0, 0, picturePaintSample.Width, picturePaintSample.Height);
                rectImage.CorrectProportion(AppVp.LayerMotif.SizeX, AppVp.LayerMotif.SizeY);

                // The cursor position is read directly so it stays correct while the mouse is
                // captured outside the box.
                Point posMouse = picturePaintSample.PointToClient(Cursor.Position);

                if (IsButtonDown == true)
                {
                    if(IsOnMonitor == true)
                    {
                        // The editor takes screen coordinates, as does EditMouseDown.
                        ControlFocus.EditMouseDrag(Cursor.Position);
                    }
                }
                else
                {
                    if (IsOnMonitor == false)
                    {
                        if (rectImage.In(posMouse.X, posMouse.Y) == true)
                        {
                            IsOnMonitor = true;
                            // The modified flag is cleared on entry, so leaving without an edit
                            // does not trigger a repaint.
                            ControlFocus.IsModefied = false;
                            CoreBitmapControl.SetBitmap(picturePaintSample, AppVp.LayerMotif);
                            ControlFocus.Draw(false);
                        }
                    }
                    else
                    {
                        if (rectImage.In(posMouse.X, posMouse.Y) == false)
                        {
                            IsOnMonitor = false;
                            CoreBitmapControl.SetBitmap(picturePaintSample, AppVp.LayerPaint);
                            if (ControlFocus.IsModefied == true)
                            {
                                ControlFocus.IsModefied = false;
                                IsRequireVpAbstract = true;
                                IsRequireVp = true;
                            }
                        }
                    }
                    //
                    if (rectImage.In(posMouse.X, posMouse.Y) == true)
                    {
                        picturePaintSample.Cursor = System.Windows.Forms.Cursors.Arrow;
                    }
                    else
                    {
                        picturePaintSample.Cursor = System.Windows.Forms.Cursors.Hand;
                    }
                }
            }
        }

        /// <summary>
        /// Any button press is tracked. Only a press over the image captures the mouse and starts
        /// an ellipse edit, so the drag keeps working past the box edge.
        /// </summary>
        private void picturePaintSample_MouseDown(object sender, MouseEventArgs e)
        {
            if(IsButtonDown == false)
            {
                IsButtonDown = true;
                //
                if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
                {
                    if (IsOnMonitor == true)
                    {
                        picturePaintSample.Capture = true;
                        ControlFocus.EditMouseDown(Cursor.Position);
                    }
                }
            }
        }

        /// <summary>
        /// Releasing over the image ends the ellipse edit and stores the ellipse count. Releasing
        /// over the margin around the image opens the material dialog.
        /// </summary>
        private void picturePaintSample_MouseUp(object sender, MouseEventArgs e)
        {
            if (IsButtonDown == true)
            {
                IsButtonDown = false;
                //
                if ((AppVp.LayerPaint.SizeX > 0) && (AppVp.LayerPaint.SizeY > 0))
                {
                    if (IsOnMonitor == true)
                    {
                        picturePaintSample.Capture = false;
                        ControlFocus.EditMouseUp();
                        AppVp.NumberOfFocusRect = ControlFocus.NumberOfEllipse;
                    }
                    else
                    {
                        menuItemMaterial_Click(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the current slot's five colour-strength values into the sliders and labels, with
        /// negative stored values shown as 0, then requests a paint. Runs under the lock so the
        /// ValueChanged handlers do not write the values back.
        /// </summary>
        public void UpdatePainterRequest()
        {
            UiLocker.Lock(true);

            int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];

            trackBarP1.Value = Math.Max(0, AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.White]);
            trackBarP2.Value = Math.Max(0, AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Cyan]);
            trackBarP3.Value = Math.Max(0, AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Magenta]);
            trackBarP4.Value = Math.Max(0, AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Yellow]);
            trackBarP5.Value = Math.Max(0, AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Black]);

            labelP1.Text = trackBarP1.Value.ToString();
            labelP2.Text = trackBarP2.Value.ToString();
            labelP3.Text = trackBarP3.Value.ToString();
            labelP4.Text = trackBarP4.Value.ToString();
            labelP5.Text = trackBarP5.Value.ToString();

            IsRequireVp = true;

            UiLocker.UnLock(true);
        }


        /// <summary>
        /// Stores the slider value into the current slot's White entry, then reloads all sliders
        /// through UpdatePainterRequest, which also requests a repaint. The other four sliders
        /// follow the same pattern for their own colour.
        /// </summary>
        private void trackBarP1_ValueChanged(object sender, EventArgs e)
        {
            if(UiLocker.IsLock == false)
            {
                labelP1.Text = trackBarP1.Value.ToString();

                int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
                AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.White] = trackBarP1.Value;

                UpdatePainterRequest();
            }
        }

        private void trackBarP2_ValueChanged(object sender, EventArgs e)
        {
            if (UiLocker.IsLock == false)
            {
                labelP2.Text = trackBarP2.Value.ToString();

                int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
                AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Cyan] = trackBarP2.Value;

                UpdatePainterRequest();
            }
        }

        private void trackBarP3_ValueChanged(object sender, EventArgs e)
        {
            if (UiLocker.IsLock == false)
            {
                labelP3.Text = trackBarP3.Value.ToString();

                int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
                AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Magenta] = trackBarP3.Value;

                UpdatePainterRequest();
            }
        }

        private void trackBarP4_ValueChanged(object sender, EventArgs e)
        {
            if (UiLocker.IsLock == false)
            {
                labelP4.Text = trackBarP4.Value.ToString();

                int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
                AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Yellow] = trackBarP4.Value;

                UpdatePainterRequest();
            }
        }

        private void trackBarP5_ValueChanged(object sender, EventArgs e)
        {
            if (UiLocker.IsLock == false)
            {
                labelP5.Text = trackBarP5.Value.ToString();

                int hIndexSlot = AppVp.SettingApp.RackIndexSlot[AppVp.SettingApp.IndexRack];
                AppVp.SettingApp.SlotRequest[hIndexSlot, (int)VpRequest.Index.Black] = trackBarP5.Value;

                UpdatePainterRequest();
            }
        }

        private void menuItemExe_Click(object sender, EventArgs e)
        {
            buttonOK_Click(sender, e);
        }

        private void menuItemOpen_Click(object sender, EventArgs e)
        {
            // A cancelled or failed open returns false, so no repaint is requested.
            if (LoadSourceMotif(true))
            {
                IsRequireVp = true;
            }
        }

        /// <summary>
        /// Copies LayerPaint at its current size to the clipboard through a temporary bitmap that
        /// is disposed once it is set.
        /// </summary>
        private void menuItemCopy_Click(object sender, EventArgs e)
        {
            Bitmap imageCopy = new Bitmap(AppVp.LayerPaint.SizeX, AppVp.LayerPaint.SizeY);
            CoreBitmapLayerDT.Output(AppVp.LayerPaint, imageCopy, null, 0, 0, null, true);
            Clipboard.SetImage(imageCopy);
            imageCopy.Dispose();
        }

        /// <summary>
        /// A pasted image becomes the new source and is cached as SampleMotif.jpg, so it is the
        /// startup picture next time. Unlike opened or dropped files, it gets no EXIF rotation.
        /// </summary>
        private void menuItemPaste_Click(object sender, EventArgs e)
        {
            if (Clipboard.ContainsImage() == true)
            {
                WaitRingPaint.Start();
                Bitmap hBitmapPaste = (Bitmap)Clipboard.GetImage();
                if(hBitmapPaste != null)
                {
                    LoadSourceMotifCore(hBitmapPaste);
                    string refPathName = Path.Combine(AppVp.PathAppData, "SampleMotif.jpg");
                    hBitmapPaste.Save(refPathName);
                    hBitmapPaste.Dispose();
                    hBitmapPaste = null;
                    IsRequireVp = true;
                }
                WaitRingPaint.Stop();
            }
        }

        /// <summary>
        /// After the manager dialog closes, the rack is rebuilt and settings are saved at once,
        /// without waiting for the window to close.
        /// </summary>
        private void menuItemManager_Click(object sender, EventArgs e)
        {
            FormManager formManager = new FormManager(this, AppVp);
            this.Opacity = FormMain.OpacityDisable;
            formManager.ShowDialog(this);
            formManager.Dispose();
            this.Opacity = 1.0f;
            //
            UpdateRack();
            AppVp.SaveSetting(AppVp.PathAppData + "\\setting.dat");
        }

        private void picturePainterInfo_Click(object sender, EventArgs e)
        {
            menuItemPainters_Click(sender, e);
        }


        /// <summary>
        /// The painters dialog gets LayerSource. Afterwards the combo is re-synced under the lock
        /// so SelectedIndexChanged does not run, then UpdatePainter applies the chosen rack entry.
        /// </summary>
        private void menuItemPainters_Click(object sender, EventArgs e)
        {
            FormPainters formPainters = new FormPainters(this, AppVp, LayerSource);
            this.Opacity = FormMain.OpacityDisable;
            formPainters.ShowDialog(this);
            formPainters.Dispose();
            this.Opacity = 1.0f;
            UiLocker.Lock(false);
            comboPainter.SelectedIndex = AppVp.SettingApp.IndexRack;
            UpdatePainter(AppVp.SettingApp.IndexRack);
            UiLocker.UnLock(false);
        }

        /// <summary>
        /// After the dialog, the new material is shown as the background and a repaint is
        /// requested.
        /// </summary>
        private void menuItemMaterial_Click(object sender, EventArgs e)
        {
            FormMaterial formMaterial = new FormMaterial(this, AppVp);
            this.Opacity = FormMain.OpacityDisable;
            formMaterial.ShowDialog(this);
            formMaterial.Dispose();
            this.Opacity = 1.0f;
            UpdateMaterial();
            IsRequireVp = true;
        }


        /// <summary>
        /// The check mark is toggled here. Only the background changes, so no repaint is requested.
        /// </summary>
        private void menuItemViewMat_Click(object sender, EventArgs e)
        {
            menuItemViewMat.Checked = !menuItemViewMat.Checked;
            UpdateMaterial();
        }


        /// <summary>
        /// Keeps only the digits and parses them. For example, "1,920 px" becomes 1920, while text
        /// with no digits or too many digits fails TryParse and leaves 0, meaning no limit. Texts
        /// set by UpdateSizeLimitText run under the lock and are not parsed.
        /// </summary>
        private void menuComboLimitX_TextChanged(object sender, EventArgs e)
        {
            if(UiLocker.IsLock == false)
            {
                try
                {
                    int limit;
                    Regex hRegex = new Regex("[^0-9]");
                    var hResult = hRegex.Replace(menuComboLimitX.Text, "");
                    int.TryParse(hResult, out limit);
                    AppVp.SettingApp.PaintLimitX = limit;
                }
                catch (Exception)
                {
                    AppVp.SettingApp.PaintLimitX = 0;
                }
            }
        }

        /// <summary>
        /// Same as the width limit, for the height.
        /// </summary>
        private void menuComboLimitY_TextChanged(object sender, EventArgs e)
        {
            if (UiLocker.IsLock == false)
            {
                try
                {
                    int limit;
                    Regex hRegex = new Regex("[^0-9]");
                    var hResult = hRegex.Replace(menuComboLimitY.Text, "");
                    int.TryParse(hResult, out limit);
                    AppVp.SettingApp.PaintLimitY = limit;
                }
                catch (Exception)
                {
                    AppVp.SettingApp.PaintLimitY = 0;
                }
            }
        }

        /// <summary>
        /// Refreshes the two limit fields each time the size submenu opens.
        /// </summary>
        private void sizeToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
            UpdateSizeLimitText();
        }

        /// <summary>
        /// Limits of 100 or more are shown through the localized format; anything smaller shows the
        /// no-limit text. Runs under the lock so the TextChanged handlers do not read these display
        /// texts back into the settings.
        /// </summary>
        private void UpdateSizeLimitText()
        {
            UiLocker.Lock(false);
            //
            if (AppVp.SettingApp.PaintLimitX >= 100)
            {
                menuComboLimitX.Text = string.Format(LocRM.GetString("LimitFormX"), AppVp.SettingApp.PaintLimitX);
            }
            else
            {
                menuComboLimitX.Text = LocRM.GetString("LimitFormXnon");
            }
            //
            if (AppVp.SettingApp.PaintLimitY >= 100)
            {
                menuComboLimitY.Text = string.Format(LocRM.GetString("LimitFormY"), AppVp.SettingApp.PaintLimitY);
            }
            else
            {
                menuComboLimitY.Text = LocRM.GetString("LimitFormYnon");
            }
            //
            UiLocker.UnLock(false);
        }

        /// <summary>
        /// When the License.txt asset check returns true, or on the first launch (TimesExe 1 after
        /// the increment in Shown), it opens the help index and calls InstallSlot and InitRequest
        /// before the rack is built. Exceptions are only written to the console, so startup
        /// continues.
        /// </summary>
        private void RefreshApp()
        {
            try
            {
                if (CoreFileDT.CheckAssetToUserFiles("", "", "License.txt", true) == true)
                {
                    string hNamePage = LocRM.GetString("PathHelp");
                    string refPage = hNamePage + "/index";
                    HelpWindow = new FormHelp();

                    HelpWindow.Show();
                    HelpWindow.SetPage(refPage);
                    AppVp.InstallSlot();
                    AppVp.InitRequest();
                }
                // After Running Patch.
                else if(AppVp.SettingApp.TimesExe == 1)
                {
                    // Show Informaiton(Help).
                    string hNamePage = LocRM.GetString("PathHelp");
                    string refPage = hNamePage + "/index";
                    HelpWindow = new FormHelp();

                    HelpWindow.Show();
                    HelpWindow.SetPage(refPage);
                    AppVp.InstallSlot();
                    AppVp.InitRequest();
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(string.Format("Exception/RefreshApp: {0}", ex));
            }
        }

        /// <summary>
        /// Callback from CoreUpdate. When an update is available, its version and the local updater
        /// path are stored in settings, a balloon shows for 5 seconds near the menu strip, and the
        /// update menu item appears.
        /// </summary>
        private void HandlerUpdateApp()
        {
            if (Updater.IsCanUpdate == true)
            {
                AppVp.SettingApp.NewVersion = Updater.NewVersion;
                AppVp.SettingApp.PathUpdater = Updater.LocalUpdateExe;
                toolTipBalloon.Show(LocRM.GetString("MessageUpdate"), menuStripMain, 220, -30, 5000);
                MenuUpdateApp.Visible = true;
            }
        }

        private void MenuUpdateApp_Click(object sender, EventArgs e)
        {
            // 更新後の再起動のみを考えて、直接PID終了
            if ((AppVp.SettingApp.PathUpdater != null) && (AppVp.SettingApp.PathUpdater.Length > 0) && (AppVp.SettingApp.NewVersion != null))
            {
                Assembly assm = Assembly.GetExecutingAssembly();
                if(assm.GetName().Version.CompareTo(AppVp.SettingApp.NewVersion) < 0)
                {
                    string refMessage = string.Format(LocRM.GetString("MessageInstall"), AppVp.SettingApp.NewVersion);
                    if (System.Windows.Forms.MessageBox.Show(refMessage, this.ProductName,
                                                     System.Windows.Forms.MessageBoxButtons.YesNo,
                                                     System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        Process hProcess = System.Diagnostics.Process.Start(AppVp.SettingApp.PathUpdater);
                        // Process.Start returns null when no new process was started, and the
                        // application then keeps running.
                        if (hProcess != null)
                        {
                            System.Windows.Forms.Application.Exit();
                        }
                    }
                }
            }
        }

        public void OpenHelp(string name, Form owner)
        {
            // 別親の場合はhelpを作り直し
            if  ((HelpWindow == null) || (HelpWindow.IsDisposed == true))
            {
                HelpWindow = new FormHelp();
                HelpWindow.Owner = owner;
                HelpWindow.Show();
            }
            else if (owner != HelpWindow.Owner)
            {
                HelpWindow.Close();
                HelpWindow = new FormHelp();
                HelpWindow.Owner = owner;
                HelpWindow.Show();
            }
            // The page path is the localized help root plus the name; "main" opens PathHelp +
            // "/main".
            string refPage = LocRM.GetString("PathHelp");
            refPage += ("/" + name);
            HelpWindow.SetPage(refPage);
        }

        private void menuItemHelp_Click(object sender, EventArgs e)
        {
            OpenHelp("main", this);
        }

        private void MenuRegist_Click(object sender, EventArgs e)
        {
            FormRegist formRegist = new FormRegist(this, AppVp);
            formRegist.ShowDialog(this);
            formRegist.Dispose();
            //
            if (AppVp.SettingApp.IsRegistered != 0)
            {
                UpdateRack();
                UpdateTitle();
            }
        }
    }
}
