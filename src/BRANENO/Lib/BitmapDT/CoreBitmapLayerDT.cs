/*
 * Moves pictures between image files, System.Drawing bitmaps and CoreBitmapLayer byte layers. Load
 * reads a file through LoadBitmap, sizes the layer to the picture and copies it in with Input or
 * InputWithAlpha. SaveLayer makes a bitmap the size of the layer or of an area, fills it with
 * Output and writes it through SaveBitmap, which picks the format from the extension. All three
 * copy methods share Transfer, which clips the two areas, locks the bitmap and walks it pixel by
 * pixel. File and GDI+ errors are caught, written to the console and returned as false or null;
 * RotateExif turns a bitmap in place according to one of its property items.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace BRANENO.Lib.BitmapDT {
    using Bitmap = System.Drawing.Bitmap;

    public static partial class CoreBitmapLayerDT {
        /// <summary>
        /// Returns true once the pixels are copied in, and false when the file doesn't load as a
        /// picture, layer is null, or anything throws. A numLayer of 0 becomes 3 before
        /// layer.Setup, which is given the bitmap's width and height, so the whole picture is
        /// copied unless areaSrc or areaDst narrow it.
        /// </summary>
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

        //----
        // Bitmap <-> layer. The bitmap is read and written as 32 bit B, G, R, A (LockBits);
        // areaSrc/areaDst are each in their own object's coordinates (null: all of it), and the
        // smaller of the two sizes is moved without scaling. With isRvsY the rows are turned
        // over: the layer keeps the picture bottom row first, as the engine works on it.

        // copies B, G, R (and A for numLayer 4) of the bitmap into layers indexLayerDst.. ;
        // numLayer 0 is 3, or 4 for a layer of exactly four layers from indexLayerDst
        public static void Input(BRANENO.Lib.Bitmap.CoreBitmapLayer layer, Bitmap bitmap, BRANENO.Lib.Geometric.CoreRect areaSrc = null, int numLayer = 0, int indexLayerDst = 0, BRANENO.Lib.Geometric.CoreRect areaDst = null, bool isRvsY = true) {
            Transfer(TransferType.Input, layer, bitmap, areaSrc, numLayer, indexLayerDst, areaDst, isRvsY);
        }

        // lays the bitmap over what the layer holds, by the bitmap's alpha
        // (numLayer 0 is 3; with 4 the layer's layer 3 gathers the alpha)
        public static void InputWithAlpha(BRANENO.Lib.Bitmap.CoreBitmapLayer layer, Bitmap bitmap, BRANENO.Lib.Geometric.CoreRect areaSrc = null, int numLayer = 0, int indexLayerDst = 0, BRANENO.Lib.Geometric.CoreRect areaDst = null, bool isRvsY = true) {
            Transfer(TransferType.InputWithAlpha, layer, bitmap, areaSrc, numLayer, indexLayerDst, areaDst, isRvsY);
        }

        // writes layers indexLayerSrc.. into the bitmap: B, G, R and A (255 unless numLayer is 4);
        // one or two layers give a grey picture of the first
        public static void Output(BRANENO.Lib.Bitmap.CoreBitmapLayer layer, Bitmap bitmap, BRANENO.Lib.Geometric.CoreRect areaDst = null, int numLayer = 0, int indexLayerSrc = 0, BRANENO.Lib.Geometric.CoreRect areaSrc = null, bool isRvsY = true) {
            // In Output the bitmap is the target, so areaDst is the bitmap's area and areaSrc the
            // layer's; Transfer takes the bitmap's area first either way.
            Transfer(TransferType.Output, layer, bitmap, areaDst, numLayer, indexLayerSrc, areaSrc, isRvsY);
        }

        private enum TransferType { Input, InputWithAlpha, Output }

        /// <summary>
        /// Every public copy goes through here. areaBitmap is in bitmap pixels, areaLayer is turned
        /// into x1, y1, x2, y2 by layer.SetArea, and indexLayer is the first layer written (Input)
        /// or read (Output). Nothing happens for a null layer or bitmap, an empty layer, or areas
        /// that clip away to nothing.
        /// </summary>
        private static unsafe void Transfer(TransferType type, BRANENO.Lib.Bitmap.CoreBitmapLayer layer, Bitmap bitmap, BRANENO.Lib.Geometric.CoreRect areaBitmap, int numLayer, int indexLayer, BRANENO.Lib.Geometric.CoreRect areaLayer, bool isRvsY) {
            if (layer == null || bitmap == null || layer.Size <= 0) {
                return;
            }
            // rest is how many layers lie at and after indexLayer. Example: a five-layer layer
            // with indexLayer 2 gives rest 3, so numLayer 0 or 4 ends as 3; a one-layer layer
            // gives numLayer 1. InputWithAlpha never defaults to 4, so it gathers alpha only when
            // asked to.
            int rest = layer.Layers - indexLayer;
            if (numLayer <= 0) {
                numLayer = (rest == 4 && type != TransferType.InputWithAlpha) ? 4 : 3;
            }
            numLayer = Math.Min(Math.Min(numLayer, 4), rest);
            // A negative indexLayer would push rest above Layers, so it is refused here, since the
            // clamp above does not catch it.
            if (numLayer <= 0 || indexLayer < 0) {
                return;
            }
            Rectangle rb = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            if (areaBitmap != null) {
                rb.Intersect(new Rectangle(areaBitmap.x1, areaBitmap.y1, areaBitmap.Width(), areaBitmap.Height()));
            }
            int x1, y1, x2, y2;
            layer.SetArea(out x1, out y1, out x2, out y2, areaLayer);
            x1 = Math.Max(0, x1);
            y1 = Math.Max(0, y1);
            x2 = Math.Min(layer.SizeX, x2);
            y2 = Math.Min(layer.SizeY, y2);
            // Each area is clipped to its own object, and the copy takes the smaller width and
            // height, starting at rb.X, rb.Y in the bitmap and at x1, y1 in the layer. Example: a
            // 100×80 bitmap into a 60×60 layer moves 60×60 pixels.
            int w = Math.Min(rb.Width, x2 - x1);
            int h = Math.Min(rb.Height, y2 - y1);
            if (w <= 0 || h <= 0) {
                return;
            }
            // the whole bitmap is locked and the area found in it: Mono's libgdiplus gives a wrong
            // stride for a locked part; a part written keeps the rest (ReadWrite)
            bool isWhole = rb.X == 0 && rb.Y == 0 && w == bitmap.Width && h == bitmap.Height;
            // Both input modes only read the bitmap. WriteOnly is enough when Output covers every
            // pixel.
            ImageLockMode mode = type != TransferType.Output ? ImageLockMode.ReadOnly : isWhole ? ImageLockMode.WriteOnly : ImageLockMode.ReadWrite;
            // Format32bppArgb gives four bytes per pixel in B, G, R, A order whatever the file
            // held; the pb[0..3] accesses and the step of 4 rely on this.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), mode, PixelFormat.Format32bppArgb);
            try {
                // fixed pins the layer's byte array so the raw pointer stays valid while the rows
                // are walked.
                fixed (byte* ptr = &layer.Bitmap[0]) {
                    for (int j = 0; j < h; j++) {
                        // The long cast keeps row × Stride from overflowing int on tall pictures.
                        byte* pb = (byte*)data.Scan0 + (long)(rb.Y + j) * data.Stride + rb.X * 4;
                        // With isRvsY, bitmap row j goes to layer row y1 + h − 1 − j. For h 60 and
                        // y1 0, bitmap row 0 lands on layer row 59.
                        byte* pl = ptr + layer.GetIndex(x1, isRvsY ? y1 + h - 1 - j : y1 + j, indexLayer);
                        int c;
                        for (int i = 0; i < w; i++) {
                            switch (type) {
                            case TransferType.Input:
                                for (c = 0; c < numLayer; c++) {
                                    pl[c] = pb[c];
                                }
                                break;
                            case TransferType.InputWithAlpha:
                                int a = pb[3];
                                for (c = 0; c < numLayer && c < 3; c++) {
                                    // Each colour moves towards the bitmap's by alpha/255,
                                    // rounded. Layer 100, bitmap 200 and alpha 128 give 100 +
                                    // (100×128 + 127)/255 = 100 + 50 = 150; alpha 0 leaves the
                                    // layer as it was.
                                    pl[c] = (byte)(pl[c] + ((pb[c] - pl[c]) * a + 127) / 255);
                                }
                                if (numLayer == 4) {
                                    // Layer 3 gathers coverage as a + old × (255 − a)/255: old 0
                                    // becomes a, and old 255 with a 100 gives 100 + 155 = 255.
                                    pl[3] = (byte)(a + (pl[3] * (255 - a) + 127) / 255);
                                }
                                break;
                            default:
                                if (numLayer >= 3) {
                                    pb[0] = pl[0];
                                    pb[1] = pl[1];
                                    pb[2] = pl[2];
                                }
                                else {
                                    pb[0] = pb[1] = pb[2] = pl[0];
                                }
                                pb[3] = numLayer == 4 ? pl[3] : (byte)255;
                                break;
                            }
                            pb += 4;
                            // pl steps by layer.SizeP bytes per pixel, and the numLayer bytes at
                            // pl are treated as that pixel's layers from indexLayer on.
                            pl += layer.SizeP;
                        }
                    }
                }
            }
            finally {
                // Unlocking in finally releases the bitmap, and commits what Output wrote, even
                // when the copy throws.
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Returns the loaded bitmap, or null after logging when the file is missing, can't be
        /// opened or isn't a picture GDI+ can read. The caller owns the result and disposes it, as
        /// Load does.
        /// </summary>
        public static Bitmap LoadBitmap(string filename) {
            try {
                // GDI+ reads from the bitmap's stream for as long as the bitmap lives: it is given a
                // copy in memory, and the file is closed at once, also when it is no picture
                MemoryStream memory = new MemoryStream();
                using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
                    stream.CopyTo(memory);
                }
                memory.Position = 0;
                Bitmap bitmap = new Bitmap(memory);
                return bitmap;
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception LoadBitmap:{0}", e.Message));
            }
            return null;
        }

        /// <summary>
        /// Writes the layers from indexLayerSrc, limited to areaSrc if one is given, to a picture
        /// file whose type comes from the extension. Returns false on an unknown extension or any
        /// exception.
        /// </summary>
        public static bool SaveLayer(string filename, BRANENO.Lib.Bitmap.CoreBitmapLayer layer, BRANENO.Lib.Geometric.CoreRect areaSrc = null, int numLayer = 0, int indexLayerSrc = 0, bool isRvsY = true) {
            try {
                int sx = layer.SizeX;
                int sy = layer.SizeY;
                if (areaSrc != null) {
                    sx = areaSrc.Width();
                    sy = areaSrc.Height();
                }
                // The new 32-bit ARGB bitmap has exactly areaSrc's size, or the layer's, and
                // Output fills it from its own (0,0), so the saved picture holds only the chosen
                // area.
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
                // The extension is compared without regard to case. Any extension not listed
                // returns false before a file is created.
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

                // FileMode.Create replaces an existing file of that name.
                using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
                    bitmap.Save(stream, format);
                }
                return true;
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception SaveBitmap:{0}", e.Message));
            }
            return false;
        }

        /// <summary>
        /// Looks for the property item with id 274 and turns the bitmap in place by 180° for value
        /// 3, 90° for 6 or 270° for 8, returning true only when it turned it. Any other value, 7
        /// included, leaves it unturned, as does a missing item. With several matching items, the
        /// last 3, 6 or 8 found wins.
        /// </summary>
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
