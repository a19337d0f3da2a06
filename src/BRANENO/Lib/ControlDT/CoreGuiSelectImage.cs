/*
 * Lays out a grid of equally sized thumbnail cells in a PictureBox, draws caller-supplied images
 * into them and tracks which cell the mouse points at. Setup fixes the count, spacing and aspect
 * and allocates per-cell storage. MakeLayout then picks the grid and reports whether images must
 * be supplied again through SetImage. Cells are painted once onto an off-screen canvas, and Draw
 * copies that canvas to the control before adding hover and selection frames. IndexOfOrgImage
 * keeps the selection given to Setup, while IndexOfImage follows hover and clicks.
 */
#define _DEBUG_CHECK

using System;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.Debug;
using BRANENO.Lib.Geometric;
using System.Drawing;
using System.Windows.Forms;

namespace BRANENO.Lib.ControlDT
{
    using Color = System.Drawing.Color;
    public class CoreGuiSelectImage
    {
        private PictureBox CntrolPicture;

        /// <summary>
        /// Composed thumbnails on white. Draw copies it to the control, so frames can be redrawn
        /// without repainting images.
        /// </summary>
        private System.Drawing.Bitmap BitmapCanvas;         //、描画リスト用イメージ。
        /// <summary>
        /// Cached copy of each cell's image at cell size, reused by MakeLayout when the cell size
        /// has not changed.
        /// </summary>
        private CoreBitmapLayer[] LayerImage;  //、描画リスト用イメージ。
        private Size SizeImage;       //! リスト表示するイメージサイズ。
        private Size SizeImageAdjust; //! 小さい画像は大きめに拡大して描画させる。
        private CoreRect[] RectImage;     //、描画リスト用イメージの座標(ActivePictureBox)。
        /// <summary>
        /// Cleared by MakeLayout and set once a cell's image has been drawn; the selection frame
        /// appears only on a ready cell.
        /// </summary>
        private bool[] IsReadyImage;       //、描画リスト用イメージのReady。

        private int NumberOfImage;
        private int IndexOfImage;
        /// <summary>
        /// Selection passed to Setup; it never changes afterwards, and EditMouseMove falls back to
        /// it.
        /// </summary>
        private int IndexOfOrgImage;

        private int NumListX;         //、描画リストのイメージ数。
        private int NumListY;         //、描画リストのイメージ数。
        private int PosListX;         //、描画リストの左上スタート座標。
        private int PosListY;         //、描画リストの左上スタート座標。
        private int SizeListX;         //、描画リストのサイズ。
        private int SizeListY;         //、描画リストのサイズ。
        private int AspectX;
        private int AspectY;
        private int Space;
        private int MinImageSize;

        public Size ImageSize
        {
            get { return SizeImage; }
        }

        public Size ImageSizeAdjust
        {
            get { return SizeImageAdjust; }
        }

        public int Index
        {
            get { return IndexOfImage; }
        }

        /// <summary>
        /// Must run before MakeLayout; it creates a blank image of the control's size when the
        /// PictureBox has none.
        /// </summary>
        public void Setup(PictureBox picture, int space, int aspectX, int aspectY, int minImageSize, int numberOfImage, int indexOfImage)
        {
            CntrolPicture = picture;
            if (CntrolPicture.Image == null)
            {
                System.Drawing.Bitmap b = new System.Drawing.Bitmap(CntrolPicture.Width, CntrolPicture.Height);
                CntrolPicture.Image = b;
            }

            Space = space;
            AspectX = aspectX;
            AspectY = aspectY;
            MinImageSize = minImageSize;
            NumberOfImage = numberOfImage;
            IndexOfImage = indexOfImage;
            IndexOfOrgImage = indexOfImage;

            //	ビットマップ描画リストを作る。
            LayerImage = new CoreBitmapLayer[NumberOfImage];
            RectImage = new CoreRect[NumberOfImage];
            IsReadyImage = new bool[NumberOfImage];
            for (int i = 0; i < NumberOfImage; ++i)
            {
                RectImage[i] = new CoreRect();
                LayerImage[i] = new CoreBitmapLayer(10);
            }

        }

        public void Clear()
        {
            BitmapCanvas = new System.Drawing.Bitmap(CntrolPicture.Width, CntrolPicture.Height);

            Graphics dc = Graphics.FromImage(BitmapCanvas);
            dc.Clear(Color.White);
            dc.Dispose();

            //	DCを描画先のPictureBoxにセットする。
            CoreBitmapControl.SetBitmap(CntrolPicture, BitmapCanvas);
            Draw(true);
        }

        /// <summary>
        /// Tries every column count from 1 to NumberOfImage with enough rows for all images; for
        /// example, 5 images in 2 columns need 2 rows plus 1 for the remainder, so 3. Each cell
        /// loses its margin, is fitted to AspectX:AspectY, and the largest cell area wins, a tie
        /// keeping fewer columns. Returns false without a control, or when the cell size matches
        /// the previous layout and cached images are redrawn. True means the caller should call
        /// SetImage again.
        /// </summary>
        public bool MakeLayout()
        {
            if (CntrolPicture == null)
            {
                return false;
            }

            int sizeOld = 0;
            int widthOld = SizeImage.Width;
            int heightOld = SizeImage.Height;
            for (int numListX = 1; numListX <= NumberOfImage; ++numListX)
            {
                int numListY = NumberOfImage / numListX;
                if ((NumberOfImage % numListX) > 0)
                {
                    numListY++;
                }

                CoreRect rectTemp = new CoreRect(0, 0, CntrolPicture.Width / numListX - 2 * Space, CntrolPicture.Height / numListY - 2 * Space);
                rectTemp.CorrectProportion(AspectX, AspectY);
                int x = rectTemp.Width();
                int y = rectTemp.Height();
                int size = x * y;

                if (size > sizeOld)
                {
                    sizeOld = size;
                    NumListX = numListX;
                    NumListY = numListY;
                    SizeImage.Width = x;
                    SizeImage.Height = y;
                    SizeListX = x + 2 * Space;
                    SizeListY = y + 2 * Space;
                }
            }

            // Centres the grid by splitting the leftover width and height evenly on both sides.
            PosListX = ((CntrolPicture.Width - NumListX * SizeListX) / 2);
            PosListY = ((CntrolPicture.Height - NumListY * SizeListY) / 2);
            for (int i = 0; i < NumberOfImage; ++i)
            {
                int indexX = i % NumListX;
                int indexY = i / NumListX;
                int xs = PosListX + indexX * SizeListX;
                int ys = PosListY + indexY * SizeListY;
                // Each cell is inset by Space on every side, leaving room for the frames Draw puts
                // around it.
                RectImage[i].Set(xs + Space, ys + Space, xs + SizeListX - Space, ys + SizeListY - Space);
                IsReadyImage[i] = false;
            }

            // When both sides fall below MinImageSize, ImageSizeAdjust becomes a MinImageSize
            // square fitted to the aspect, while the cells in RectImage keep the smaller size.
            SizeImageAdjust = SizeImage;
            if ((SizeImage.Width < MinImageSize) && (SizeImage.Height < MinImageSize))
            {
                CoreRect r = new CoreRect(0, 0, MinImageSize, MinImageSize);
                r.CorrectProportion(AspectX, AspectY);
                SizeImageAdjust.Width = r.Width();
                SizeImageAdjust.Height = r.Height();
            }

            // Replaces the canvas with a blank one, so every cell has to be redrawn below or
            // through SetImage.
            Clear();

            if ((SizeImage.Width == widthOld) && (SizeImage.Height == heightOld))
            {
                for (int i = 0; i < NumberOfImage; ++i)
                {
                    if (LayerImage[i] != null)
                    {
                        // A cached layer is redrawn only if its size still equals its cell; other
                        // cells stay blank and not ready.
                        if ((LayerImage[i].SizeX == RectImage[i].Width()) && (LayerImage[i].SizeY == RectImage[i].Height()))
                        {
                            CoreBitmapLayerDT.Output(LayerImage[i], BitmapCanvas, RectImage[i]);
                            IsReadyImage[i] = true;
                        }
                    }
                }

                CoreBitmapControl.SetBitmap(CntrolPicture, BitmapCanvas);
                Draw(true);

                return false;
            }

            return true;
        }
        /// <summary>
        /// Resizes the cell's cache layer, copies layer into it, paints it onto the canvas and
        /// marks the cell ready. Out-of-range indices are ignored. Draw runs without isRedraw, so
        /// no Refresh is requested here.
        /// </summary>
        public void SetImage(int index, CoreBitmapLayer layer)
        {
            if ((index >= 0) && (index < NumberOfImage))
            {
                LayerImage[index].Setup(RectImage[index].Width(), RectImage[index].Height(), 3);
                LayerImage[index].Copy(layer, 0,0,null);

                CoreBitmapLayerDT.Output(LayerImage[index], BitmapCanvas, RectImage[index]);
                CoreBitmapControl.SetBitmap(CntrolPicture, BitmapCanvas);

                IsReadyImage[index] = true;
                Draw();
            }
        }

        /// <summary>
        /// Reads the cursor position itself, so the hover frame is correct whenever this is called.
        /// </summary>
        public void Draw(bool isRedraw = false)
        {
            Graphics dc = Graphics.FromImage(CntrolPicture.Image);

            dc.DrawImage(BitmapCanvas, 0, 0);

            //	マウスによるイメージピースのローライトを行う。
            bool isFocus = false;
            {
                Point p = System.Windows.Forms.Cursor.Position;
                p = CntrolPicture.PointToClient(p);
                for (int i = 0; i < NumberOfImage; ++i)
                {
                    // Only the first cell under the cursor gets the hover frame, which is Space
                    // pixels wide and extends Space beyond the cell on every side.
                    if (RectImage[i].In(p.X, p.Y))
                    {
                        Pen p1 = new Pen(Color.DodgerBlue, Space);
                        dc.DrawRectangle(
                            p1,
                            RectImage[i].x1 - Space,
                            RectImage[i].y1 - Space,
                            RectImage[i].Width() + 2 * Space,
                            RectImage[i].Height() + 2 * Space);
                        p1.Dispose();
                        isFocus = true;
                        break;
                    }
                }
            }
            //	選択状態をハイライトにより表示する。
            {
                int index = IndexOfOrgImage;
                if ((index >= 0) && (index < NumberOfImage) && (IsReadyImage[index] == true))
                {
                    int w = Space;
                    // While a cell is hovered, the selection frame thins to 1 pixel so the hover
                    // frame stands out.
                    if (isFocus)
                    {
                        w = 1;
                    }
                    Pen p2 = new Pen(Color.DodgerBlue, w);
                    dc.DrawRectangle(
                        p2,
                        RectImage[index].x1 - Space,
                        RectImage[index].y1 - Space,
                        RectImage[index].Width() + 2 * Space,
                        RectImage[index].Height() + 2 * Space);
                    p2.Dispose();
                }
            }

            dc.Dispose();

            if(isRedraw)
            {
                CntrolPicture.Refresh();
            }
        }

        /// <summary>
        /// Sets IndexOfImage to the hovered cell, or back to the original selection when the
        /// pointer is over no cell, then redraws.
        /// </summary>
        public void EditMouseMove(Point pointScreen)
        {
            Point point = CntrolPicture.PointToClient(pointScreen);
            IndexOfImage = IndexOfOrgImage;
            for (int i = 0; i < NumberOfImage; ++i)
            {
                if (RectImage[i].In(point.X, point.Y))
                {
                    IndexOfImage = i;
                    Draw(true);
                    return;
                }
            }
            Draw(true);
        }

        /// <summary>
        /// Returns the clicked cell. On a miss it returns IndexOfImage unchanged, which is whatever
        /// EditMouseMove or an earlier click last set.
        /// </summary>
        public int EditMouseClick(Point pointScreen)
        {
            Point point = CntrolPicture.PointToClient(pointScreen);
            for (int i = 0; i < NumberOfImage; ++i)
            {
                if (RectImage[i].In(point.X, point.Y))
                {
                    IndexOfImage = i;
                    break;
                }
            }

            return IndexOfImage;
        }
    }
}
