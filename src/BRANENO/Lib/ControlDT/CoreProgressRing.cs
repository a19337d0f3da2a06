/*
 * Animates a spinning ring of twelve grey spokes in a PictureBox, and provides a progress bar that
 * paints its own percentage text. The ring draws into a transparent 32-bit bitmap sized from the
 * picture at construction; a Windows Forms timer calls Draw on each tick, which advances a shared
 * counter so the spokes rotate. Start and Stop switch the timer, the picture and an optional label
 * together and call CoreWaitCursor.Wait on the picture's parent.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;


using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.ControlDT
{
    using Bitmap = System.Drawing.Bitmap;
    using Color = System.Drawing.Color;
    using String = System.String;
    public class CoreProgressRing
    {
        private PictureBox PictureControl;
        private Bitmap Bitmap;
        private Timer Timer;
        /// <summary>
        /// Rotation offset kept in 0..255 and advanced by 8 per frame, so it wraps every 32 frames.
        /// </summary>
        private int Counter;
        /// <summary>
        /// Pen width of the spokes.
        /// </summary>
        private int SizeR;
        public bool IsShow;
        /// <summary>
        /// Keeps Draw from running again while a frame is being drawn.
        /// </summary>
        private bool IsWorking;
        private CoreAngle Angle = new CoreAngle();

        private Label LabelWait;

        /// <summary>
        /// Centring happens only when a parent is given; the bitmap keeps the picture's size as it
        /// is at this moment.
        /// </summary>
        public CoreProgressRing(PictureBox picture, Control parent = null
            , Label label = null
            , int sizeR = 1, int interval = 100, bool isCenter = false)
        {
            PictureControl = picture;
            if (parent != null)
            {
                PictureControl.Parent = parent;
                if (isCenter)
                {
                    Center();
                }
            }
            LabelWait = label;

            SizeR = sizeR;

            Bitmap = new Bitmap(picture.Width, picture.Height, PixelFormat.Format32bppArgb);
            PictureControl.Image = Bitmap;


            Timer = new Timer();
            Timer.Enabled = false;
            Timer.Interval = interval;
            Timer.Tick += new EventHandler(TimerTick);

            Angle = new CoreAngle();

            IsShow = false;
        }
        public void SetParent(Control parent, bool isCenter = true)
        {
            PictureControl.Parent = parent;
            if (isCenter)
            {
                Center();
            }
        }
        public void Center()
        {
            if (PictureControl.Parent != null)
            {
                PictureControl.Left = (PictureControl.Parent.Width - PictureControl.Width) / 2;
                PictureControl.Top = (PictureControl.Parent.Height - PictureControl.Height) / 2;
            }
        }

        public void Start()
        {
            Timer.Start();
            PictureControl.Visible = true;
            IsShow = true;

            if (LabelWait != null)
            {
                LabelWait.Visible = true;
            }
            CoreWaitCursor.Wait(PictureControl.Parent, true);
        }
        public void Stop()
        {
            Timer.Stop();
            PictureControl.Visible = false;
            IsShow = false;

            if (LabelWait != null)
            {
                LabelWait.Visible = false;
            }
            CoreWaitCursor.Wait(PictureControl.Parent, false);
        }
        private void TimerTick(object sender, EventArgs e)
        {
            if (IsWorking)
            {
                Task.Delay(100);
                return;
            }
            Draw();
        }
        private void Draw()
        {
            if (IsWorking)
            {
                return;
            }
            IsWorking = true;


            Graphics gpcs = Graphics.FromImage(Bitmap);
            // Clearing to fully transparent lets whatever is behind the control show between the
            // spokes.
            gpcs.Clear(Color.FromArgb(0, 0, 0, 0));

            const int divCircle = 12;


            int cx = Bitmap.Width / 2;
            int cy = Bitmap.Height / 2;
            int sx, sy;
            int ex, ey;
            int radius = Math.Min(cx, cy);
            int sr = radius * 5 / 10;

            // Each spoke runs from half the radius to the radius, the spokes spaced 1/12 of the
            // angle range apart. The grey rises with i: c = 255 - 128*(12-i)/12 gives 127 for i 0
            // and 245 for i 11.
            for (int i = 0; i < divCircle; i++)
            {
                int a = (Counter + 256 * i / divCircle) & 255;
                byte z = 255;
                byte c = (byte)(255 - (128 * (divCircle - i) / divCircle));
                int sa = 0;



                Pen pen = new Pen(Color.FromArgb(z, c, c, c), SizeR);
                sx = cx + Angle.CosX(a, sr) + sa;
                sy = cy + Angle.SinX(a, sr) + sa;
                ex = cx + Angle.CosX(a, radius) + sa;
                ey = cy + Angle.SinX(a, radius) + sa;
                gpcs.DrawLine(pen, sx, sy, ex, ey);
                pen.Dispose();
            }
            gpcs.Dispose();

            // The image is reassigned and the control refreshed so the redrawn bitmap shows at
            // once.
            PictureControl.Image = Bitmap;
            PictureControl.Refresh();

            // At the default 100 ms interval a full cycle of 32 frames takes 3.2 seconds.
            Counter = (Counter + 8) & 255;
            IsWorking = false;
        }


    }

    public class PercentProgressBar : ProgressBar
    {
        public PercentProgressBar()
        {
            // UserPaint hands all drawing to OnPaint, and double buffering keeps the bar from
            // flickering.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
              ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Without visual styles (as under Mono) ProgressBarRenderer throws, so the trough and
            // the chunks are drawn plainly instead.
            if (ProgressBarRenderer.IsSupported)
                ProgressBarRenderer.DrawHorizontalBar(e.Graphics, this.ClientRectangle);
            else
            {
                // (Mono's own bar is painted before OnPaint, so the trough covers it.)
                e.Graphics.FillRectangle(Brushes.Gainsboro, this.ClientRectangle);
                ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }

            // Fill fraction of Value between Minimum and Maximum; the chunk width leaves a 1-pixel
            // border on each side. Example: range 0..200, Value 50 and width 102 give 0.25, a
            // 25-pixel chunk and the text 25 %.
            double per = ((double)(Value - Minimum)) / ((double)(Maximum - Minimum));
            int pw = (int)((ClientSize.Width - 2) * per);
            Rectangle cr = new Rectangle(1, 1, pw, ClientSize.Height - 2);
            if (ProgressBarRenderer.IsSupported)
                ProgressBarRenderer.DrawHorizontalChunks(e.Graphics, cr);
            else
                e.Graphics.FillRectangle(Brushes.LimeGreen, cr);

            // The percentage is truncated toward zero, not rounded.
            String t = String.Format("{0} %", (int)(per * 100));
            TextFormatFlags flg = TextFormatFlags.VerticalCenter
                                  | TextFormatFlags.HorizontalCenter
                                  | TextFormatFlags.SingleLine;
            TextRenderer.DrawText(e.Graphics, t, Font, ClientRectangle, SystemColors.ControlText, flg);
        }
    }
}
