/*
 * Renders a preview of every rack's painting style on the current photo and lets the user pick
 * one. Each layout change resizes the shared AppVp.LayerMotif to the reported image size, copies
 * the original photo into it and sets IsRequireVp. A 500 ms timer then starts the render on a
 * worker thread, or cancels a running one and retries on the next tick. The worker paints each
 * rack into AppVp.LayerPaint and hands it to the UI thread cell by cell. Closing cancels work and
 * returns the shared layers to the size they had when the window opened.
 */
using System;
using System.Windows.Forms;

using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.ControlDT;
using BRANENO.Vp.Base;
using System.Threading.Tasks;
using System.Resources;

namespace WellaRen
{
    public partial class FormPainters : Form
    {
        private const int Space = 4;
        private const int MinSize = 400;

        private FormMain ParentWindow;
        private AppVp6Desktop AppVp;
        private ResourceManager LocRM;

        private CoreGuiSelectImage ControlPainters;
        private CoreBitmapLayer LayerOrg;
        /// <summary>
        /// Size of LayerMotif when the window opened, restored in FormClosing so the main window
        /// gets back a layer of its own size.
        /// </summary>
        private int SizeMonitorOrgX;
        private int SizeMonitorOrgY;

        /// <summary>
        /// Rack being rendered; written by the worker and read by TaskPainterVpFinish while the
        /// worker waits in Invoke, so both see the same value.
        /// </summary>
        private int IndexListRack;
        /// <summary>
        /// Set by UpdateListImage and cleared by the timer just before a render starts; a layout
        /// change during a render leaves it set so a new pass follows.
        /// </summary>
        private bool IsRequireVp;
        /// <summary>
        /// The render started last; it runs all the racks, so it stays running between the racks,
        /// when AppVp.IsWorking is false.
        /// </summary>
        private Task TaskRender;
        private string TitleBase;

        private delegate void TaskPainterVpFinishDelegate();

        public FormPainters(FormMain parentWindow, AppVp6Desktop vp,CoreBitmapLayer orgLayer)
        {
            InitializeComponent();

            ParentWindow = parentWindow;
            AppVp = vp;
            LocRM = ParentWindow.LocRM;

            LayerOrg = orgLayer;
            SizeMonitorOrgX = AppVp.LayerMotif.SizeX;
            SizeMonitorOrgY = AppVp.LayerMotif.SizeY;
            TitleBase = string.Copy(Text);
        }
        private void FormPainters_Shown(object sender, EventArgs e)
        {
            if (AppVp.SettingApp.WindowPainters.Width > 0 && AppVp.SettingApp.WindowPainters.Height > 0)
            {
                SetBounds(AppVp.SettingApp.WindowPainters.X, AppVp.SettingApp.WindowPainters.Y, AppVp.SettingApp.WindowPainters.Width, AppVp.SettingApp.WindowPainters.Height);
            }
            if (AppVp.SettingApp.IsWindowPaintersMaximized == true)
            {
                WindowState = FormWindowState.Maximized;
            }

            ControlPainters = new CoreGuiSelectImage();
            ControlPainters.Setup(picturePainters, Space, AppVp.SettingApp.PaintMotifSizeX, AppVp.SettingApp.PaintMotifSizeY, MinSize, AppVp.SettingApp.NumberOfRack, AppVp.SettingApp.IndexRack);
            UpdateListImage();
            SetTitle();

            // The timer starts only after ControlPainters exists, since the render it triggers
            // writes into the grid.
            timerFlow = new Timer();
            timerFlow.Enabled = true;
            timerFlow.Interval = 500;
            timerFlow.Tick += timerFlow_Tick;
            timerFlow.Start();
        }

        private void FormPainters_FormClosing(object sender, FormClosingEventArgs e)
        {
            // New renders are stopped first, then a running one is cancelled and waited for before
            // the shared layers are resized below.
            timerFlow.Stop();
            if (AppVp.IsWorking == true)
            {
                AppVp.Cancel();
            }
            WaitPainterVp();

            AppVp.SettingApp.IsWindowPaintersMaximized = (WindowState == FormWindowState.Maximized);
            if (AppVp.SettingApp.IsWindowPaintersMaximized == true)
            {
                AppVp.SettingApp.WindowPainters.X = RestoreBounds.Left;
                AppVp.SettingApp.WindowPainters.Y = RestoreBounds.Top;
                AppVp.SettingApp.WindowPainters.Width = RestoreBounds.Width;
                AppVp.SettingApp.WindowPainters.Height = RestoreBounds.Height;
            }

            // Refills the motif from LayerOrg at its opening size by nearest copy and rebuilds
            // LayerPaint from it.
            AppVp.LayerMotif.Setup(SizeMonitorOrgX, SizeMonitorOrgY, 3, false);
            AppVp.LayerMotif.CopyNearest(LayerOrg, 0, 0, null, 0, null, null);
            AppVp.LayerPaint.Setup(AppVp.LayerMotif);
        }

        private void timerFlow_Tick(object sender, EventArgs e)
        {
            if (IsRequireVp == true)
            {
                if (AppVp.LayerPaint.SizeX > 0 && AppVp.LayerPaint.SizeY > 0)
                {
                    if (AppVp.IsWorking == false)
                    {
                        IsRequireVp = false;
                        TaskRender = ExePainterVpAsync();
                    }
                    else
                    {
                        // The flag stays set, so the next tick, 500 ms later, starts a fresh
                        // render.
                        AppVp.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// ResizeEnd fires once at the end of a drag, so previews are rebuilt once rather than at
        /// every step; maximize does not raise it, so SizeChanged covers that case.
        /// </summary>
        private void FormPainters_ResizeEnd(object sender, EventArgs e)
        {
            if (ControlPainters != null)
            {
                if (AppVp.SettingApp.WindowPainters.Width != Bounds.Width || AppVp.SettingApp.WindowPainters.Height != Bounds.Height)
                {
                    //Update
                    UpdateListImage();
                }
                AppVp.SettingApp.WindowPainters.X = Bounds.Left;
                AppVp.SettingApp.WindowPainters.Y = Bounds.Top;
                AppVp.SettingApp.WindowPainters.Width = Bounds.Width;
                AppVp.SettingApp.WindowPainters.Height = Bounds.Height;
            }
        }
        private void FormPainters_SizeChanged(object sender, EventArgs e)
        {
            if (ControlPainters != null)
            {
                if (AppVp.SettingApp.IsWindowPaintersMaximized != (WindowState == FormWindowState.Maximized))
                {
                    AppVp.SettingApp.IsWindowPaintersMaximized = (WindowState == FormWindowState.Maximized);

                    //update
                    UpdateListImage();
                }
            }
        }
        private void SetTitle()
        {
            string localizedPainter, localizedDescription;
            int index = ControlPainters.Index;
            // Regular slots take name and description from the engine through their painter index;
            // others use the stored ScoreTitle and ScoreDescription, giving "Base - Name.
            // Description".
            if (AppVp.SettingApp.SlotStatus[index] == SLOT_STATUS.Regular)
            {
                int indexPainter = AppVp.SettingApp.SlotIndexPainter[index];
                localizedPainter = AppVp.Vp.GetPainterName(indexPainter);
                localizedDescription = AppVp.Vp.GetPainterDescription(indexPainter);
            }
            else
            {
                localizedPainter = AppVp.SettingApp.ScoreTitle[index];
                localizedDescription = AppVp.SettingApp.ScoreDescription[index];
            }
            Text = string.Format("{0} - {1}. {2}", TitleBase, localizedPainter, localizedDescription);
        }

        private void UpdateListImage()
        {
            if (ControlPainters.MakeLayout() == true)
            {
                if (AppVp.IsWorking == true)
                {
                    AppVp.Cancel();
                }
                WaitPainterVp();

                // Previews are rendered at the image size the new layout reports, e.g. 200x150
                // gives a 200x150 motif, so render cost follows the window size.
                AppVp.LayerMotif.Setup(ControlPainters.ImageSizeAdjust.Width, ControlPainters.ImageSizeAdjust.Height,3, false);
                AppVp.LayerMotif.CopyNearest(LayerOrg, 0, 0, null, 0, null, null);
                AppVp.LayerPaint.Setup(AppVp.LayerMotif);
                IsRequireVp = true;
            }
        }

        /// <summary>
        /// Cancels the render that runs, this window's or the main window's, and waits until its
        /// worker has stopped. Messages are handled meanwhile, since the worker hands each cell over
        /// through Invoke.
        /// </summary>
        private void WaitPainterVp()
        {
            while ((AppVp.IsWorking == true) || ((TaskRender != null) && (TaskRender.IsCompleted == false)))
            {
                AppVp.Cancel();
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        private Task ExePainterVpAsync()
        {
            return Task.Run(() =>
            {
                ExePainterVp();
                return;
            });
        }

        private void ExePainterVp()
        {
            TaskPainterVpFinishDelegate TaskFinish = new TaskPainterVpFinishDelegate(TaskPainterVpFinish);

            IndexListRack = 0;
            while(IndexListRack < AppVp.SettingApp.NumberOfRack)
            {
                // Each call renders one rack into AppVp.LayerPaint; a cancel requested from the UI
                // thread ends the loop with IndexListRack at -1.
                AppVp.ExeVp(IndexListRack,false, VpBase.OR_TestView.Non, null,false,true);
                if (AppVp.IsCancel == true)
                {
                    IndexListRack = -1;
                    return;
                }

                // Invoke blocks until the UI thread has copied LayerPaint into the cell, so the
                // next ExeVp cannot overwrite the layer during the copy.
                this.Invoke(TaskFinish);
                ++IndexListRack;
            }
        }
        private void TaskPainterVpFinish()
        {
            if(IndexListRack >= 0)
            {
                ControlPainters.SetImage(IndexListRack, AppVp.LayerPaint);
            }
            else
            {
                ControlPainters.Clear();
            }
        }
        private void picturePainters_MouseMove(object sender, MouseEventArgs e)
        {
            ControlPainters.EditMouseMove(Cursor.Position);
            SetTitle();
        }

        private void picturePainters_Click(object sender, EventArgs e)
        {
            // The clicked cell becomes the active rack; FormClosing then restores the shared
            // layers.
            AppVp.SettingApp.IndexRack = ControlPainters.EditMouseClick(Cursor.Position);
            Close();
        }

        private void picturePainters_MouseLeave(object sender, EventArgs e)
        {
            ControlPainters.Draw(true);
        }

    }
}
