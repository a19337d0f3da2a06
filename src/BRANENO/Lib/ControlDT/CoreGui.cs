/*
 * Renders images into new bitmaps scaled to fit a target box, and converts between CoreRect and
 * System.Drawing.Rectangle. CreateThumbnail and CreateThumbnailWithBorder size the output,
 * optionally through CoreRect.CorrectProportion, then draw the source at the largest scale that
 * fits inside an inner margin; OverwriteBitmap draws one bitmap into another in place. The drawing
 * methods each dispose their Graphics before returning.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using BRANENO.Lib.Geometric;

namespace BRANENO.Lib.ControlDT
{
    using Bitmap = System.Drawing.Bitmap;
    using Color = System.Drawing.Color;

    public class CoreThumbnail
    {
        public enum PosType
        {
            Top,
            Center,
            Bottom
        }
        /// <summary>
        /// With isTrim the requested w×h is first replaced by the size CorrectProportion derives
        /// from the image's proportions. The scale is the smaller of the two axis ratios after
        /// removing space on each side, and pos puts the image at the top-left, the centre or the
        /// bottom-right. Example: a 400×200 image into 100×100 with space 5 gives sx 0.225, sy
        /// 0.45, scale 0.225, a drawn size of 91×46, centred at (4.5, 27). A null or zero-sized
        /// image yields just the blank, optionally white, bitmap.
        /// </summary>
        public static Image CreateThumbnail(Image image, int w, int h, int space = 0, bool isTrim = false
            , PosType pos = PosType.Center, bool isFillWhite = true)
        {
            if (isTrim && image != null)
            {
                CoreRect r1 = new CoreRect(0, 0, w, h);
                r1.CorrectProportion(image.Width, image.Height, CoreRect.ProportionType.Small);
                w = r1.Width();
                h = r1.Height();
            }
            Bitmap bitmap = new Bitmap(w, h);

            Graphics gpz = Graphics.FromImage(bitmap);
            if (isFillWhite)
            {
                gpz.FillRectangle(new SolidBrush(Color.White), 0, 0, w, h);
            }
            if (image != null)
            {
                if (image.Width > 0 && image.Height > 0)
                {
                    float sx = (float)(w - space * 2) / (float)(image.Width);
                    float sy = (float)(h - space * 2) / (float)(image.Height);
                    float s = Math.Min(sx, sy);
                    float fw = (float)(image.Width * s + 1);
                    float fh = (float)(image.Height * s + 1);

                    float fx, fy;
                    switch (pos)
                    {
                        case PosType.Top:
                            fx = 0;
                            fy = 0;
                            break;
                        case PosType.Center:
                            fx = (float)(w - fw) / 2;
                            fy = (float)(h - fh) / 2;
                            break;
                        case PosType.Bottom:
                            fx = w - fw;
                            fy = h - fh;
                            break;
                        default:
                            fx = 0;
                            fy = 0;
                            break;
                    }
                    gpz.DrawImage(image, fx, fy, fw, fh);
                }
            }
            gpz.Dispose();
            return bitmap;
        }
        /// <summary>
        /// Adjusts the box by CorrectProportion whenever an image is given, fills it white and
        /// centres the image as CreateThumbnail does. The border pen is twice widthBorder wide and
        /// centred on the image's edge, so about widthBorder of it lies over the image and the rest
        /// outside it.
        /// </summary>
        public static Image CreateThumbnailWithBorder(Image image, int w, int h
            , int space, int widthBorder, Color borderColor)
        {

            CoreRect r1 = new CoreRect(0, 0, w, h);
            if (image != null)
            {
                r1.CorrectProportion(image.Width, image.Height, CoreRect.ProportionType.Small);
            }
            w = r1.Width();
            h = r1.Height();

            Bitmap bitmap = new Bitmap(w, h);

            Graphics gpz = Graphics.FromImage(bitmap);
            gpz.FillRectangle(new SolidBrush(Color.White), 0, 0, w, h);
            if (image != null)
            {
                if (image.Width > 0 && image.Height > 0)
                {
                    float sx = (float)(w - space * 2) / (float)(image.Width);
                    float sy = (float)(h - space * 2) / (float)(image.Height);
                    float scale = Math.Min(sx, sy);
                    float fw = (float)(image.Width * scale + 1);
                    float fh = (float)(image.Height * scale + 1);
                    float fx = (float)(w - fw) / 2;
                    float fy = (float)(h - fh) / 2;
                    gpz.DrawImage(image, fx, fy, fw, fh);

                    Pen pen = new Pen(borderColor, widthBorder * 2);
                    gpz.DrawRectangle(pen, fx, fy, fw - 1, fh - 1);
                    pen.Dispose();
                }
            }
            gpz.Dispose();
            return bitmap;
        }
        public static void OverwriteBitmap(Bitmap bitmapDst, Bitmap bitmapSrc, int scale = 100)
        {
            Graphics gpz = Graphics.FromImage(bitmapDst);



            // scale is a percentage capped at 100 that shrinks the destination area around its
            // centre: a 200×100 destination at 50 gives a 100×50 area offset by (50, 25).
            int dw = bitmapDst.Width * Math.Min(100, scale) / 100;
            int dh = bitmapDst.Height * Math.Min(100, scale) / 100;
            int dsx = (bitmapDst.Width - dw) / 2;
            int dsy = (bitmapDst.Height - dh) / 2;

            CoreRect r1 = new CoreRect(0, 0, dw, dh);
            // The source is drawn into the rectangle CorrectProportion derives from the area and
            // the source size, shifted by that rectangle's own x1, y1 inside the centred area.
            r1.CorrectProportion(bitmapSrc.Width, bitmapSrc.Height, CoreRect.ProportionType.Small);

            gpz.DrawImage(bitmapSrc, dsx + r1.x1, dsy + r1.y1, r1.Width(), r1.Height());
            gpz.Dispose();
        }

    }

    public class CoreRectangle
    {
        static public void SetRect(CoreRect dst, Rectangle src)
        {
            if (dst == null)
            {
                dst = new CoreRect();
            }
            dst.Set(src.Left, src.Top, src.Right, src.Bottom);
        }
        /// <summary>
        /// dst is passed by ref because Rectangle is a struct; without it the caller's rectangle
        /// would stay unchanged.
        /// </summary>
        static public void SetRect(ref Rectangle dst, CoreRect src)
        {
            dst.X = src.x1;
            dst.Y = src.y1;
            dst.Width = src.Width();
            dst.Height = src.Height();
        }
    }


}
