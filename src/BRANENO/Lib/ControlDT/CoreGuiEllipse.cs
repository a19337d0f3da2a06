/*
 * Overlays editable, rotatable ellipses on a PictureBox image and lets the mouse add, move,
 * resize, rotate and remove them. Each ellipse is kept as a box in units of 1/10000 of the image
 * area plus a rotation in degrees. Both live in arrays the caller passes to Setup, so every edit
 * lands directly in the caller's data. Setup must run first: it snapshots the picture so that Draw
 * can repaint the clean image under the ellipses each time. A drag goes through EditMouseDown,
 * which picks a target and snapshots it via SetupEditCore, then repeated EditMouseDrag calls, then
 * EditMouseUp to drop or normalise the result.
 */
#define _DEBUG_CHECK

using System;
using BRANENO.Lib.Geometric;
using System.Drawing;
using System.Windows.Forms;

namespace BRANENO.Lib.ControlDT
{
    public class CoreGuiEllipse
    {
        private PictureBox CntrolPicture;

        /// <summary>
        /// Untouched copy of the picture's image taken in Setup; Draw paints it first so that
        /// earlier outlines are wiped before the ellipses are redrawn.
        /// </summary>
        private System.Drawing.Bitmap OrgBitmap;

        /// <summary>
        /// Works in 256 steps per turn, so wherever it is called degrees are converted with factors
        /// of 360/256 and 256/360.
        /// </summary>
        private CoreAngle Angle = new CoreAngle();
        /// <summary>
        /// Set true by Add, Del and SetupEditCore; within this class only Setup clears it.
        /// </summary>
        public bool IsModefied = false;//!  描画更新通知。
        private int MaxEllipse;
        /// <summary>
        /// Count of used entries in RectEllipse and Rotation; Add never pushes it past MaxEllipse.
        /// </summary>
        public int NumberOfEllipse;

        /// <summary>
        /// Image area in pixels: it starts as the whole PictureBox and is then passed through
        /// CorrectProportion with the bitmap's width and height. All 0..10000 coordinates are
        /// scaled against its Width() and Height().
        /// </summary>
        CoreRect RectImage = new CoreRect();
        /// <summary>
        /// Shared with the caller, because the array reference is stored rather than copied. x1..x2
        /// and y1..y2 are the unrotated box in 1/10000 units. Entries up to MaxEllipse must already
        /// exist, because Add writes into them.
        /// </summary>
        private CoreRect[] RectEllipse;
        /// <summary>
        /// Degrees passed to Graphics.RotateTransform, which turns the ellipse about its box
        /// centre.
        /// </summary>
        private int[] Rotation;

        //	マウス動作
        public enum MOUSE_OP { nop = 0, Move, L,R,T,B,Rorate};
        /// <summary>
        /// Current drag mode, nop when idle; the hit test only ever chooses Move, L, R, T or B.
        /// </summary>
        public MOUSE_OP MouseOp = MOUSE_OP.nop;

        /// <summary>
        /// Ellipse being edited, or -1 when there is none; EditMouseDrag and EditMouseUp do nothing
        /// at -1.
        /// </summary>
        private int IndexEdit;
        /// <summary>
        /// Screen coordinates of the press. EditMove measures the drag from here, so a drag is
        /// absolute rather than cumulative and rounding does not build up.
        /// </summary>
        private Point OrgMousePos;
        private CoreRect OrgFocusRect = new CoreRect();
        private int OrgFocusRotation;
        /// <summary>
        /// Centre of the edited ellipse in pixels relative to RectImage. It stays fixed for the
        /// whole drag, so handle edits keep the ellipse symmetric about it.
        /// </summary>
        private Point OrgFocusCenter;

        /// <summary>
        /// rect and rotation must hold at least maxEllipse entries, and the picture must already
        /// have an Image.
        /// </summary>
        public void Setup(PictureBox picture, int maxEllipse, int numberOfEllipse, CoreRect[] rect, int[] rotation)
        {
            CntrolPicture = picture;
            MaxEllipse = maxEllipse;

            // Releases the previous snapshot when Setup is called again.
            if (OrgBitmap != null)
            {
                OrgBitmap.Dispose();
            }
            // A copy is needed rather than the Image reference, because Draw paints into
            // CntrolPicture.Image itself.
            OrgBitmap = new System.Drawing.Bitmap( CntrolPicture.Image);
            RectImage.Set(0, 0, CntrolPicture.Width, CntrolPicture.Height);
            RectImage.CorrectProportion(OrgBitmap.Width, OrgBitmap.Height);

            NumberOfEllipse = numberOfEllipse;
            RectEllipse = rect;
            Rotation = rotation;
            IsModefied = false;

            MouseOp = MOUSE_OP.nop;
            // Clears any unfinished drag left over from earlier data.
            IndexEdit = -1;

            Draw();
        }

        /// <summary>
        /// Repaints the snapshot and then every ellipse into the PictureBox's image; isRedraw also
        /// makes the control refresh on screen.
        /// </summary>
        public void Draw(bool isRedraw = false)
        {
            Graphics dc = Graphics.FromImage(CntrolPicture.Image);

            if (OrgBitmap != null)
            {
                dc.DrawImage(OrgBitmap, 0, 0);
            }

            for (int i = 0; i < NumberOfEllipse; ++i)
            {
                int x1, y1, x2, y2;
                // Scales 1/10000 units to pixels, after which x2 and y2 become width and height.
                // Example: width 400, x1 2500 and x2 7500 give x1 100, width 200 and centre 200.
                x1 = (RectImage.Width() * RectEllipse[i].x1) / 10000;
                x2 = (RectImage.Width() * RectEllipse[i].x2) / 10000;
                x2 = x2 - x1;
                y1 = (RectImage.Height() * RectEllipse[i].y1) / 10000;
                y2 = (RectImage.Height() * RectEllipse[i].y2) / 10000;
                y2 = y2 - y1;

                int cx = x1 + x2 / 2;
                int cy = y1 + y2 / 2;
                // Reset for each ellipse so that one rotation is not added to the next. Translate,
                // rotate and translate back turns the drawing about the ellipse centre.
                dc.ResetTransform();
                dc.TranslateTransform(cx, cy);
                dc.RotateTransform(Rotation[i]);
                dc.TranslateTransform(-cx, -cy);

                dc.DrawEllipse(Pens.White, x1, y1, x2, y2);

                // Four 4x4 dots mark the left, right, top and bottom handles. They are drawn under
                // the same rotation so they follow the ellipse, and EditMouseDown hit-tests the
                // same points.
                int tempX = x1;
                int tempY = y1 + y2 / 2;
                dc.FillEllipse(Brushes.White, tempX - 2, tempY - 2, 4, 4);
                tempX = x1 + x2;
                tempY = y1 + y2 / 2;
                dc.FillEllipse(Brushes.White, tempX - 2, tempY - 2, 4, 4);
                tempX = x1 + x2 / 2;
                tempY = y1;
                dc.FillEllipse(Brushes.White, tempX - 2, tempY - 2, 4, 4);
                tempX = x1 + x2 / 2;
                tempY = y1 + y2;
                dc.FillEllipse(Brushes.White, tempX - 2, tempY - 2, 4, 4);
            }

            dc.Dispose();
            if (isRedraw)
            {
                CntrolPicture.Refresh();
            }
        }


        /// <summary>
        /// Adds a box 1000 units square, a tenth of each image side, centred on a client-area
        /// point. Example: width 400 and a point 200 px right of RectImage.x1 give x 5000 and a box
        /// from 4500 to 5500. Does nothing when capacity is full.
        /// </summary>
        private void Add(Point point)
        {
            if (NumberOfEllipse < MaxEllipse)
            {
                int x = (10000 * (point.X - RectImage.x1)) / RectImage.Width();
                int y = (10000 * (point.Y - RectImage.y1)) / RectImage.Height();
                RectEllipse[NumberOfEllipse].x1 = x - 500;
                RectEllipse[NumberOfEllipse].y1 = y - 500;
                RectEllipse[NumberOfEllipse].x2 = x + 500;
                RectEllipse[NumberOfEllipse].y2 = y + 500;
                Rotation[NumberOfEllipse] = 0;
                NumberOfEllipse++;
                IsModefied = true;

                Draw(true);
            }
        }

        /// <summary>
        /// Removes IndexEdit by shifting later entries down one place. Set copies values, so each
        /// slot keeps its own CoreRect object. IndexEdit itself is left unchanged.
        /// </summary>
        private void Del()
        {


            for (int i = IndexEdit; i < (NumberOfEllipse - 1); ++i)
            {
                RectEllipse[i].Set(RectEllipse[i + 1]);
                Rotation[i] = Rotation[i + 1];
            }
            NumberOfEllipse--;
            IsModefied = true;

            Draw(true);

        }

        /// <summary>
        /// Moves the whole box by the pointer's offset from the press, added to the snapshot
        /// OrgFocusRect. Both points are screen coordinates, so their difference needs no
        /// conversion. Redraw is skipped while the offset rounds to zero units.
        /// </summary>
        public void EditMove(Point pointScreen)
        {
            if ((RectImage.Width() > 0) && (RectImage.Height() > 0))
            {
                int xdif = (10000 * (pointScreen.X - OrgMousePos.X)) / RectImage.Width();
                int ydif = (10000 * (pointScreen.Y - OrgMousePos.Y)) / RectImage.Height();

                if ((xdif != 0) || (ydif != 0))
                {
                    RectEllipse[IndexEdit].x1 = OrgFocusRect.x1 + xdif;
                    RectEllipse[IndexEdit].y1 = OrgFocusRect.y1 + ydif;
                    RectEllipse[IndexEdit].x2 = OrgFocusRect.x2 + xdif;
                    RectEllipse[IndexEdit].y2 = OrgFocusRect.y2 + ydif;

                    Draw(true);
                }
            }
        }

        /// <summary>
        /// Resizes from one handle and turns the ellipse so that handle follows the pointer. The
        /// pointer's angle about the fixed centre, minus the handle's resting direction (180 for L,
        /// 0 for R, 270 for T, 90 for B), gives the new rotation. The pointer is then rotated back
        /// by that angle onto the unrotated axis, where the dragged edge is set and the opposite
        /// edge is mirrored across the centre.
        /// </summary>
        public void EditPoint(Point pointScreen)
        {
            if ((RectImage.Width() > 0) && (RectImage.Height() > 0))
            {

                Point pointView = CntrolPicture.PointToClient(pointScreen);

                int cx = OrgFocusCenter.X;
                int cy = OrgFocusCenter.Y;
                int nowX;
                int nowY;
                nowX = pointView.X - RectImage.x1;
                nowY = pointView.Y - RectImage.y1;
                // GetAngle's result is treated as 256 steps per turn, so multiplying by 360/256
                // gives degrees.
                int angleNow = (360 * Angle.GetAngle(nowX - cx, nowY - cy)) / 256;
                int angle = 0;

                switch (MouseOp)
                {
                    case MOUSE_OP.L:
                        angle = angleNow - 180;
                        Angle.Rotate(-256 * angle / 360, ref nowX, ref nowY, cx, cy);
                        RectEllipse[IndexEdit].x1 = (10000 * nowX) / RectImage.Width();
                        RectEllipse[IndexEdit].x2 = (10000 * (cx + Math.Abs(cx - nowX))) / RectImage.Width();
                        break;
                    case MOUSE_OP.R:
                        angle = angleNow;
                        Angle.Rotate(-256 * angle / 360, ref nowX, ref nowY, cx, cy);
                        RectEllipse[IndexEdit].x2 = (10000 * nowX) / RectImage.Width();
                        RectEllipse[IndexEdit].x1 = (10000 * (cx - Math.Abs(nowX - cx))) / RectImage.Width();
                        break;
                    case MOUSE_OP.T:
                        angle = angleNow - 270;
                        Angle.Rotate(-256 * angle / 360, ref nowX, ref nowY, cx, cy);
                        RectEllipse[IndexEdit].y1 = (10000 * nowY) / RectImage.Height();
                        RectEllipse[IndexEdit].y2 = (10000 * (cy + Math.Abs(cy - nowY))) / RectImage.Height();
                        break;
                    case MOUSE_OP.B:
                        angle = angleNow - 90;
                        Angle.Rotate(-256 * angle / 360, ref nowX, ref nowY, cx, cy);
                        RectEllipse[IndexEdit].y2 = (10000 * nowY) / RectImage.Height();
                        RectEllipse[IndexEdit].y1 = (10000 * (cy - Math.Abs(cy - nowY))) / RectImage.Height();
                        break;
                }
                // Stored in every handle mode, so the rotation is replaced rather than built on
                // OrgFocusRotation.
                Rotation[IndexEdit] = angle;
                Draw(true);
            }
        }

        /// <summary>
        /// Chooses what a press will edit and returns its index, or -1. First choice is the nearest
        /// handle or centre within 10 pixels. Failing that, the box containing the pointer is
        /// moved. Failing that, a new ellipse is added at the pointer if capacity remains.
        /// </summary>
        public int EditMouseDown(Point pointScreen)
        {
            Point pointView = CntrolPicture.PointToClient(pointScreen);

            IndexEdit = -1;
            OrgMousePos = pointScreen;

            if ((RectImage.Width() > 0) && (RectImage.Height() > 0))
            {
                //	四辺接近判定
                int len = 10;
                // The closest hit so far is kept in len as a Manhattan distance in pixels. It
                // starts at 10, so only points nearer than 10 count, and a tie keeps the earlier
                // hit.
                int index = 0;
                MOUSE_OP op = MOUSE_OP.nop;
                int area = int.MaxValue;
                int indexInArea = -1;
                {
                    for (int i = 0; i < NumberOfEllipse; ++i)
                    {
                        int nowX;
                        int nowY;
                        int xsize;
                        int ysize;
                        // Recomputed on every pass because Angle.Rotate overwrites these by
                        // reference. The rotation brings the pointer into this ellipse's unrotated
                        // frame around its centre.
                        nowX = pointView.X - RectImage.x1;
                        nowY = pointView.Y - RectImage.y1;
                        int x1 = RectImage.Width() * RectEllipse[i].x1 / 10000;
                        int y1 = RectImage.Height() * RectEllipse[i].y1 / 10000;
                        int x2 = RectImage.Width() * RectEllipse[i].x2 / 10000;
                        int y2 = RectImage.Height() * RectEllipse[i].y2 / 10000;
                        int cx = (x1 + x2) / 2;
                        int cy = (y1 + y2) / 2;
                        Angle.Rotate(-256 * Rotation[i] / 360, ref nowX, ref nowY, cx, cy);

                        xsize = Math.Abs(x1 - nowX) + Math.Abs(cy - nowY);
                        if (xsize < len)
                        {
                            len = xsize;
                            index = i;
                            op = MOUSE_OP.L;
                        }
                        xsize = Math.Abs(x2 - nowX) + Math.Abs(cy - nowY);
                        if (xsize < len)
                        {
                            len = xsize;
                            index = i;
                            op = MOUSE_OP.R;
                        }
                        ysize = Math.Abs(cx - nowX) + Math.Abs(y1 - nowY);
                        if (ysize < len)
                        {
                            len = ysize;
                            index = i;
                            op = MOUSE_OP.T;
                        }
                        ysize = Math.Abs(cx - nowX) + Math.Abs(y2 - nowY);
                        if (ysize < len)
                        {
                            len = ysize;
                            index = i;
                            op = MOUSE_OP.B;
                        }
                        ysize = Math.Abs(cx - nowX) + Math.Abs(cy - nowY);
                        if (ysize < len)
                        {
                            len = ysize;
                            index = i;
                            op = MOUSE_OP.Move;
                        }

                        // Inside the unrotated box, the ellipse whose edge is closest to the
                        // pointer is remembered, so among overlapping boxes the nearest border
                        // wins.
                        if ((nowX > x1) && (nowX < x2) && (nowY > y1) && (nowY < y2))
                        {
                            int dif = Math.Min(Math.Min(Math.Min(Math.Abs(x1 - nowX), Math.Abs(x2 - nowX)), Math.Abs(y1 - nowY)), Math.Abs(y2 - nowY));
                            if (dif < area)
                            {
                                area = dif;
                                indexInArea = i;
                            }
                        }
                    }
                }

                if (op != MOUSE_OP.nop)
                {
                    SetupEditCore(index, op);
                    return index;
                }

                //	矩形移動処理
                if (indexInArea >= 0)
                {
                    SetupEditCore(indexInArea, MOUSE_OP.Move);
                    return indexInArea;
                }

                //	矩形追加処理
                if (NumberOfEllipse < MaxEllipse)
                {
                    // After adding, the bottom handle is grabbed, so dragging straight after the
                    // press resizes and turns the new ellipse.
                    Add(pointView);
                    SetupEditCore(NumberOfEllipse - 1, MOUSE_OP.B);
                    return NumberOfEllipse - 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Snapshots the target before a drag; the edit methods compute from these values instead
        /// of from the changing entry. Centre example: width 400, x1 2500 and x2 7500 give 400 *
        /// 10000 / 20000 = 200 px.
        /// </summary>
        private void SetupEditCore(int index, MOUSE_OP op)
        {
            IsModefied = true;
            IndexEdit = index;
            MouseOp = op;
            OrgFocusRect.Set(RectEllipse[index]);
            OrgFocusRotation = Rotation[index];
            OrgFocusCenter.X = RectImage.Width() * (RectEllipse[index].x1 + RectEllipse[index].x2) / 20000;
            OrgFocusCenter.Y = RectImage.Height() * (RectEllipse[index].y1 + RectEllipse[index].y2) / 20000;
        }

        public void EditMouseDrag(Point pointScreen)
        {
            if (IndexEdit >= 0)
            {
                if (MouseOp == MOUSE_OP.Move)
                {
                    EditMove(pointScreen);
                }
                else
                {
                    EditPoint(pointScreen);
                }
            }
        }

        /// <summary>
        /// Finishes a drag. An ellipse pushed almost off the image, with its near edge past 9500 or
        /// its far edge under 500, is deleted. One under 500 units in both width and height becomes
        /// a 1000-unit square on its centre. IndexEdit is not cleared here.
        /// </summary>
        public void EditMouseUp()
        {
            if (IndexEdit >= 0)
            {
                if ((RectEllipse[IndexEdit].x1 > 9500) || (RectEllipse[IndexEdit].y1 > 9500) ||
                    (RectEllipse[IndexEdit].x2 < 500) || (RectEllipse[IndexEdit].y2 < 500))
                {
                    Del();
                }
                else if ((RectEllipse[IndexEdit].Width() < 500) && (RectEllipse[IndexEdit].Height() < 500))
                {
                    int cx = RectEllipse[IndexEdit].CenterX();
                    int cy = RectEllipse[IndexEdit].CenterY();
                    RectEllipse[IndexEdit].x1 = cx - 500;
                    RectEllipse[IndexEdit].y1 = cy - 500;
                    RectEllipse[IndexEdit].x2 = cx + 500;
                    RectEllipse[IndexEdit].y2 = cy + 500;
                    Draw(true);
                }
            }
        }

    }
}
