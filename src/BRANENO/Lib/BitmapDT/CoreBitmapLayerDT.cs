using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace BRANENO.Lib.BitmapDT {
    using Bitmap = System.Drawing.Bitmap;

    public static partial class CoreBitmapLayerDT {
        public static bool Load(string filename, BRANENO.Lib.Bitmap.CoreBitmapLayer layer, BRANENO.Lib.Geometric.CoreRect areaSrc = null, int numLayer = 0, int indexLayerDst = 0, BRANENO.Lib.Geometric.CoreRect areaDst = null, bool isRvsY = true, bool isAlphaBlend = false) {
            try {
                Bitmap bitmap = LoadBitmap(filename);
                if (bitmap != null && layer != null) {
                    if (numLayer == 0) {
                        numLayer = 3;
                    }
                    layer.Setup(bitmap.Width, bitmap.Height, numLayer, false);
                    if (isAlphaBlend) {
                        InputWithAlpha(layer, bitmap, areaSrc, numLayer, indexLayerDst, areaDst, isRvsY);
                    }
                    else {
                        Input(layer, bitmap, areaSrc, numLayer, indexLayerDst, areaDst, isRvsY);
                    }
                    bitmap.Dispose();
                    bitmap = null;
                    return true;
                }
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception LoadLayer:{0}", e.Message));
            }
            return false;
        }

        public static Bitmap LoadBitmap(string filename) {
            try {
                FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                Bitmap bitmap = new Bitmap(stream);
                stream.Close();
                stream.Dispose();
                stream = null;
                return bitmap;
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception LoadBitmap:{0}", e.Message));
            }
            return null;
        }

        public static bool SaveLayer(string filename, BRANENO.Lib.Bitmap.CoreBitmapLayer layer, BRANENO.Lib.Geometric.CoreRect areaSrc = null, int numLayer = 0, int indexLayerSrc = 0, bool isRvsY = true) {
            try {
                int sx = layer.SizeX;
                int sy = layer.SizeY;
                if (areaSrc != null) {
                    sx = areaSrc.Width();
                    sy = areaSrc.Height();
                }
                Bitmap bitmap = new Bitmap(sx, sy);
                Output(layer, bitmap, null, numLayer, indexLayerSrc, areaSrc, isRvsY);
                bool ret = SaveBitmap(filename, bitmap);
                bitmap.Dispose();
                bitmap = null;
                return ret;
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception SaveLayer:{0}", e.Message));
            }
            return false;
        }

        public static bool SaveBitmap(string filename, Bitmap bitmap) {
            try {
                ImageFormat format;
                string ext = Path.GetExtension(filename);
                if (string.Compare(ext, ".jpg", true) == 0 || string.Compare(ext, ".jpeg", true) == 0) {
                    format = ImageFormat.Jpeg;
                }
                else if (string.Compare(ext, ".png", true) == 0 || string.Compare(ext, ".ping", true) == 0) {
                    format = ImageFormat.Png;
                }
                else if (string.Compare(ext, ".tif", true) == 0 || string.Compare(ext, ".tiff", true) == 0) {
                    format = ImageFormat.Tiff;
                }
                else if (string.Compare(ext, ".bmp", true) == 0) {
                    format = ImageFormat.Bmp;
                }
                else if (string.Compare(ext, ".gif", true) == 0) {
                    format = ImageFormat.Gif;
                }
                else if (string.Compare(ext, ".ico", true) == 0) {
                    format = ImageFormat.Icon;
                }
                else {
                    return false;
                }

                FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
                bitmap.Save(stream, format);
                stream.Close();
                stream.Dispose();
                stream = null;
                return true;
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception SaveBitmap:{0}", e.Message));
            }
            return false;
        }

        public static bool RotateExif(Bitmap bitmap) {
            RotateFlipType rotate = RotateFlipType.RotateNoneFlipNone;
            foreach (PropertyItem item in bitmap.PropertyItems) {
                if (item.Id == 274) {
                    switch (item.Value[0]) {
                    case 7:
                        continue;
                    case 3:
                        rotate = RotateFlipType.Rotate180FlipNone;
                        continue;
                    case 6:
                        rotate = RotateFlipType.Rotate90FlipNone;
                        continue;
                    case 8:
                        rotate = RotateFlipType.Rotate270FlipNone;
                        continue;
                    }
                }
            }
            if (rotate != RotateFlipType.RotateNoneFlipNone) {
                bitmap.RotateFlip(rotate);
                return true;
            }
            return false;
        }
    }
}
