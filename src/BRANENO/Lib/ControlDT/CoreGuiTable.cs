/*
 * Lets the user edit a 256-entry byte lookup table as a curve drawn in a PictureBox. Setup fits up
 * to 16 control points to the table, Draw paints the curve, the points and the edited segments
 * into the picture's image, and the mouse handlers pick or insert a point on press, move it on
 * drag and, on release, rebuild the table by linear interpolation between the points before
 * fitting new points to the result. Table values grow upward while display rows grow downward.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;


namespace BRANENO.Lib.ControlDT
{
    using Color = System.Drawing.Color;
    public class CoreGuiTable
    {
        private const int MaxControlPoint = 16;
        private const int MinDistancePoint = 4;

        /// <summary>
        /// Set once a mouse release has rewritten the table; Setup clears it.
        /// </summary>
        public bool IsModefied;

        private PictureBox CntrolPicture;
        /// <summary>
        /// Control points as table index (X) and value (Y), kept in increasing X order; only the
        /// first NumberOfControlPoint entries are valid.
        /// </summary>
        private int[] ControlPointX = new int[MaxControlPoint];
        private int[] ControlPointY = new int[MaxControlPoint];
        private byte[] Data;
        private int NumberOfControlPoint;
        /// <summary>
        /// Index of the point being dragged, or -1 when none is.
        /// </summary>
        private int IndexEdit;
        private Point OrgMousePos;
        /// <summary>
        /// Picture area proportioned to the image, used to map mouse positions to table
        /// coordinates.
        /// </summary>
        private CoreRect RectImage = new CoreRect();

        /// <summary>
        /// table must hold at least 256 entries and the picture must already have an Image, whose
        /// size sets the drawing scale and RectImage.
        /// </summary>
        public void Setup(PictureBox picture, byte[] table)
        {
            CntrolPicture = picture;
            Data = table;

            RectImage.Set(0, 0, CntrolPicture.Width, CntrolPicture.Height);
            RectImage.CorrectProportion(CntrolPicture.Image.Width, CntrolPicture.Image.Height, CoreRect.ProportionType.Normal);

            SetupControlPoint();

            IsModefied = false;
            Draw(true);
        }

        private void SetupControlPoint()
        {
            IndexEdit = -1;
            NumberOfControlPoint = 2;
            ControlPointX[0] = 0;
            ControlPointY[0] = Data[0];
            ControlPointX[1] = 255;
            ControlPointY[1] = Data[255];
            // Four passes of splitting: each pass tries the segments in turn, and after a split
            // the extra increment jumps past both new halves, so they are split again only in a
            // later pass. The loop bound is re-read, so segments created by an insert are still
            // visited. Splitting stops at 16 points.
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < NumberOfControlPoint - 1; i++)
                {
                    if (SetupControlPointCore(i))
                    {
                        i++;
                    }
                }
            }
        }
        /// <summary>
        /// Looks for the table sample between the segment's ends that lies farthest from the line
        /// joining them, as measured by DistancePointToLimitedLine, and inserts it if that distance
        /// exceeds 4. Segments 4 or fewer indices long, and samples within 2 of either end, are
        /// never split. Returns true only when a point was added.
        /// </summary>
        private bool SetupControlPointCore(int index)
        {
            if (NumberOfControlPoint < MaxControlPoint)
            {
                if (index >= 0 && index < NumberOfControlPoint - 1)
                {
                    int ca = ControlPointX[index];
                    int va = Data[ca];
                    int cc = ControlPointX[index + 1];
                    int vc = Data[cc];
                    if (cc - ca > MinDistancePoint)
                    {
                        int cx = -1;
                        int vx = -1;
                        double dd;
                        double dmax = MinDistancePoint;
                        for (int cb = ca + 2; cb < cc - 2; cb++)
                        {
                            int vb = Data[cb];
                            dd = CoreGeometric.DistancePointToLimitedLine(cb, vb, ca, va, cc, vc);
                            if (dd > dmax)
                            {
                                dmax = dd;
                                cx = cb;
                                vx = vb;
                            }
                        }
                        if (cx >= 0)
                        {
                            AddPoint(index, cx, vx);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Inserts after index by shifting the later points up one slot; when all 16 slots are used
        /// the call does nothing.
        /// </summary>
        private void AddPoint(int index, int x, int y)
        {
            if (NumberOfControlPoint < MaxControlPoint)
            {
                for (int i = NumberOfControlPoint; (i > (index + 1)); i--)
                {
                    ControlPointX[i] = ControlPointX[i - 1];
                    ControlPointY[i] = ControlPointY[i - 1];
                }
                ControlPointX[index + 1] = x;
                ControlPointY[index + 1] = y;
                NumberOfControlPoint++;
            }
        }
        /// <summary>
        /// The first and last points are never removed, so the curve keeps both ends.
        /// </summary>
        private void DelPoint(int index)
        {
            if (index > 0 && index < NumberOfControlPoint - 1)
            {
                for (int i = index; (i < (NumberOfControlPoint - 1)); i++)
                {
                    ControlPointX[i] = ControlPointX[i + 1];
                    ControlPointY[i] = ControlPointY[i + 1];
                }
                NumberOfControlPoint--;
                IndexEdit = -1;
            }
        }

        /// <summary>
        /// Paints in image pixels: column i samples table entry 256*i/width, and a value v maps to
        /// row (height-1) - height*v/256, so with height 100 the value 255 lands on row 0 and 0 on
        /// row 99. isRedraw also refreshes the control so the change shows at once.
        /// </summary>
        public void Draw(bool isRedraw = false)
        {
            Graphics gpcs = Graphics.FromImage(CntrolPicture.Image);
            int dw = CntrolPicture.Image.Width;
            int dh = CntrolPicture.Image.Height;
            gpcs.Clear(Color.White);
            // Draw Rect
            Pen penb = new Pen(Color.Gray, 1);
            gpcs.DrawRectangle(penb, 0, 0, dw - 1, dh - 1);
            penb.Dispose();


            // Draw Line
            Pen penl = new Pen(Color.Black, 1);
            int lastcy, thiscy;
            int i;
            int j;
            thiscy = (dh - 1) - (dh * Data[0] / 256);
            for (i = 1; i < dw; i++)
            {
                lastcy = thiscy;
                j = 256 * i / dw;
                thiscy = (dh - 1) - (dh * Data[j] / 256);
                gpcs.DrawLine(penl, i - 1, lastcy, i, thiscy);
            }
            penl.Dispose();

            // Draw ControlPoint
            int ps = 6;
            for (j = 0; j < NumberOfControlPoint; j++)
            {
                i = PointDataToDispX(j);
                thiscy = PointDataToDispY(j);
                gpcs.FillEllipse(Brushes.Blue, i - ps / 2, thiscy - ps / 2, ps, ps);
            }

            //Draw EditLine
            if (IndexEdit >= 0)
            {
                // While a point is selected, blue lines join it to each neighbour it has.
                Pen penEd = new Pen(Color.Blue, 1);
                if (IndexEdit > 0)
                {
                    i = PointDataToDispX(IndexEdit);
                    thiscy = PointDataToDispY(IndexEdit);
                    j = PointDataToDispX(IndexEdit - 1);
                    lastcy = PointDataToDispY(IndexEdit - 1);
                    gpcs.DrawLine(penEd, i, thiscy, j, lastcy);
                }
                if (IndexEdit < NumberOfControlPoint - 1)
                {
                    i = PointDataToDispX(IndexEdit);
                    thiscy = PointDataToDispY(IndexEdit);
                    j = PointDataToDispX(IndexEdit + 1);
                    lastcy = PointDataToDispY(IndexEdit + 1);
                    gpcs.DrawLine(penEd, i, thiscy, j, lastcy);
                }
                penEd.Dispose();
            }
            gpcs.Dispose();
            if (isRedraw)
            {
                CntrolPicture.Refresh();
            }
        }
        private int PointDataToDispX(int index)
        {
            // Out-of-range indices are clamped to the valid points.
            CoreMath.MinMaxLimit(ref index, 0, NumberOfControlPoint - 1);
            return CntrolPicture.Image.Width * ControlPointX[index] / 256;
        }
        private int PointDataToDispY(int index)
        {
            CoreMath.MinMaxLimit(ref index, 0, NumberOfControlPoint - 1);
            return (CntrolPicture.Image.Height - 1) - (CntrolPicture.Image.Height * ControlPointY[index] / 256);
        }

        /// <summary>
        /// Hit-tests with Manhattan distance: the nearest point under 10 pixels becomes the edited
        /// one. Failing that, and with room for another point, a press within 4 of a segment
        /// inserts a new point there and edits it. Returns the edited index or -1. The mouse
        /// position is taken relative to RectImage while the points are placed in image pixels.
        /// </summary>
        public int EditMouseDown(Point pointScreen)
        {
            Point pointClient = CntrolPicture.PointToClient(pointScreen);
            IndexEdit = -1;
            OrgMousePos = pointScreen;
            int dd = 10;

            if (RectImage.Width() > 0 && RectImage.Height() > 0)
            {
                {
                    int xx, yy, d;
                    int px, py;


                    px = pointClient.X - RectImage.x1;
                    py = pointClient.Y - RectImage.y1;
                    for (int i = 0; i < NumberOfControlPoint; i++)
                    {
                        xx = (PointDataToDispX(i) - px);
                        yy = (PointDataToDispY(i) - py);
                        d = Math.Abs(xx) + Math.Abs(yy);
                        if (d < dd)
                        {
                            dd = d;
                            IndexEdit = i;
                        }
                    }
                    if (IndexEdit >= 0)
                    {
                        return IndexEdit;
                    }
                    else
                    {
                        if (NumberOfControlPoint < MaxControlPoint)
                        {
                            for (int i = 0; i < NumberOfControlPoint - 1; i++)
                            {
                                int ax, ay;
                                int bx, by;
                                ax = PointDataToDispX(i);
                                ay = PointDataToDispY(i);
                                bx = PointDataToDispX(i + 1);
                                by = PointDataToDispY(i + 1);
                                if (CoreGeometric.DistancePointToLimitedLine(px, py, ax, ay, bx, by) < MinDistancePoint)
                                {
                                    IndexEdit = i + 1;
                                    // IndexEdit is i + 1 because AddPoint puts the new point right
                                    // after segment start i.
                                    AddPoint(i, PointDispToDataX(pointClient.X), PointDispToDataY(pointClient.Y));
                                    return IndexEdit;
                                }
                            }
                        }
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Interior points follow the mouse on both axes; the end points move only vertically, so
        /// the curve keeps spanning table indices 0 to 255. The order against neighbours is checked
        /// only on release.
        /// </summary>
        public void EditMouseDrag(Point pointScreen)
        {
            if (IndexEdit >= 0)
            {
                Point pointClient = CntrolPicture.PointToClient(pointScreen);
                if (IndexEdit > 0 && IndexEdit < NumberOfControlPoint - 1)
                {
                    ControlPointX[IndexEdit] = PointDispToDataX(pointClient.X);
                }
                ControlPointY[IndexEdit] = PointDispToDataY(pointClient.Y);
                Draw(true);
            }
        }
        private int PointDispToDataX(int x)
        {
            // Maps across RectImage to 0..255 with clamping; the divisor is at least 1 so an empty
            // area cannot divide by zero. Example: RectImage 200 wide at x1 0 and x 100 give
            // 256*100/200 = 128.
            return Math.Min(255, Math.Max(0, 256 * (x - RectImage.x1) / Math.Max(1, RectImage.Width())));
        }
        private int PointDispToDataY(int y)
        {
            // Inverted so the top of the area gives 256, clamped to 255, and the bottom gives 0.
            return Math.Min(255, Math.Max(0, 256 - 256 * (y - RectImage.y1) / Math.Max(1, RectImage.Height())));
        }

        public void EditMouseUp()
        {
            if (IndexEdit >= 0)
            {
                // A dragged interior point that reached or passed a neighbour's X is deleted,
                // keeping X strictly increasing.
                if (IndexEdit > 0 && IndexEdit < NumberOfControlPoint - 1)
                {
                    if (ControlPointX[IndexEdit] <= ControlPointX[IndexEdit - 1]
                        || ControlPointX[IndexEdit] >= ControlPointX[IndexEdit + 1])
                    {
                        DelPoint(IndexEdit);
                    }
                }
                // Each segment fills the table from its start X up to but not including its end X
                // by linear interpolation; equal X values skip the inner loop, so its division is
                // never by zero. Example: points (0,0) and (100,200) give entry 50 = 0 +
                // 50*200/100 = 100.
                for (int i = 0; i < NumberOfControlPoint - 1; i++)
                {
                    for (int j = ControlPointX[i]; j < ControlPointX[i + 1]; j++)
                    {
                        int yy = ControlPointY[i] + (j - ControlPointX[i]) * (ControlPointY[i + 1] - ControlPointY[i]) / (ControlPointX[i + 1] - ControlPointX[i]);
                        Data[j] = (byte)Math.Min(255, Math.Max(0, yy));
                    }
                }
                // Entry 255 is outside every half-open segment, so it takes the last point's
                // value.
                Data[255] = (byte)Math.Min(255, Math.Max(0, ControlPointY[NumberOfControlPoint - 1]));
                // Points are refitted from the new table, so the user's points may be replaced by
                // different ones.
                SetupControlPoint();
                IndexEdit = -1;
                Draw(true);

                IsModefied = true;

            }
        }

    }
}
