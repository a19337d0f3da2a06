/*
 * Runs the painting engine as a whole and procedure by procedure on small synthetic bitmaps. Store
 * writes a recipe, a colour map, two brushes and two materials with the program's own savers,
 * reads each file into one cache keyed by file name, and deletes the folder. Each test then paints
 * a fresh canvas and counts, with Changed, the bytes that differ from an untouched copy or a plain
 * run. Some tests add a cache entry between two runs, or cancel through a progress reporter, to
 * check what the engine does when data or time is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Abstract;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.ColorMap;
using BRANENO.Lib.Draw;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.Palette;
using BRANENO.Lib.Table;
using BRANENO.Vp.Base;
using BRANENO.Vp.Blur;
using BRANENO.Vp.Brush;
using BRANENO.Vp.Color;
using BRANENO.Vp.Detail;
using BRANENO.Vp.Form;
using BRANENO.Vp.Line;
using BRANENO.Vp.Low;
using BRANENO.Vp.Material;
using BRANENO.Vp.Plane;
using BRANENO.Vp.Proc;
using BRANENO.Vp.Region;
using BRANENO.Vp.Stroke;
using Xunit;

namespace WellaRen.Tests
{
    public class EngineTests
    {
        // ---- data made with the program's own writers, fed to the cache as AppVp6Desktop.SetupOverrideVpCache does

        static CoreFileDT Store(VpProcEditor recipe, params string[] skip)
        {
            // A new GUID makes the folder name unique for each call. Once the folder is deleted,
            // the returned cache is the only copy of the data.
            string dir = Path.Combine(Path.GetTempPath(), "EngineTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // With a null recipe no .vps file is written, so the cache holds only the colour map,
            // the brushes and the materials.
            recipe?.SaveSource(Path.Combine(dir, "Test.vps"));
            var map = new CoreColorMap();                       // the painter's colours, hues turned by a third
            map.InitSrc();
            // 200 by 200 samples span 40 to 139 in the first argument and 20 to 69 in the second,
            // each repeated by the integer divisions, with the third fixed at 90.
            for (int i = 0; i < 200; i++) for (int j = 0; j < 200; j++) map.AddSrc(40 + i / 2, 20 + j / 4, 90);
            map.FixSrc(); map.InitReq(); map.AddReq();
            // The shift is 84, a third of 252, wrapped by modulo; for example hue 200 maps to (200
            // + 84) % 252 = 32.
            for (int h = 0; h < 252; h++) map.TransH[h] = (byte)((h + 84) % 252);
            var cmp = new CoreFileDT(); map.SaveCore(cmp.FileData); cmp.Save(Path.Combine(dir, "Rabica.cmp"));
            // Edleen1 is 8 wide and 20 high and Edleen2 20 wide and 8 high; the trace test picks
            // them by its loop value 1 and 2.
            SaveBrush(Path.Combine(dir, "Edleen1.brs"), 8, 20);
            SaveBrush(Path.Combine(dir, "Edleen2.brs"), 20, 8);
            // PaperMedium is a checkerboard of 3-pixel squares alternating 160 and 220; x0 is 0 on
            // every fourth column and 255 elsewhere.
            SaveMaterial(Path.Combine(dir, "PaperMedium.mat"), 24, (x, y) => 160 + 60 * ((x / 3 + y / 3) % 2));
            SaveMaterial(Path.Combine(dir, "x0.mat"), 16, (x, y) => x % 4 == 0 ? 0 : 255);
            var store = new CoreFileDT();
            // A name in skip is never added to the cache, which lets the detail test start without
            // x0.mat.
            foreach (string path in Directory.GetFiles(dir).Where(p => !skip.Contains(Path.GetFileName(p))))
            {
                store.Load(path);
                // The key is the bare file name, the same name the tests later pass to LoadCache
                // or as a procedure's Name.
                store.FileData.AddIntoCache(Path.GetFileName(path));
            }
            Directory.Delete(dir, true);
            return store;
        }

        static void SaveBrush(string path, int w, int h)
        {
            // Layer 2 is 252 inside the ellipse that fills the box and 0 outside, and layer 1
            // alternates 100 and 160 by column. For w 8 and h 20, the centre (4, 10) gives 0 + 0 <
            // 4, while the corner (0, 0) gives 4 + 4 = 8 and stays 0.
            var shape = Layer(w, h, 3, (x, y, l) => l == 2 ? (4 * (2 * x - w) * (2 * x - w) / (w * w) + 4 * (2 * y - h) * (2 * y - h) / (h * h) < 4 ? 252 : 0)
                                                 : l == 1 ? 100 + 60 * (x % 2) : 0);
            var brush = new VpBrush();
            // 252 is passed here as well, the same value the ellipse uses for inside pixels.
            brush.Encode(shape, 252);
            var file = new CoreFileDT(); brush.SaveCore(file.FileData); file.Save(path);
        }

        static void SaveMaterial(string path, int size, Func<int, int, int> tone)
        {
            var mat = new VpMaterial();
            mat.Make(Layer(size, size, 1, (x, y, l) => tone(x, y)));
            mat.Head.Power = 100;
            mat.Head.Scale = 100;
            // The buffer gets 48 bytes plus one per texel, 48 + 24 × 24 = 624 for PaperMedium,
            // before the material saves into it.
            var file = new CoreFileDT(); file.FileData.Alloc(48 + size * size); mat.Save(file, path);
        }

        static CoreBitmapLayer Layer(int w, int h, int layers, Func<int, int, int, int> value, int margin = 0)
        {
            // The margin goes to the constructor and every write goes through GetIndex, so the
            // tests never depend on the bitmap's memory layout. Values are cast to byte, so a
            // result above 255 wraps.
            var layer = new CoreBitmapLayer(margin);
            layer.Setup(w, h, layers);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) for (int l = 0; l < layers; l++)
                layer.Bitmap[layer.GetIndex(x, y, l)] = (byte)value(x, y, l);
            return layer;
        }

        // sky, a red disk and a dark bar, B G R in layers 0 1 2
        static CoreBitmapLayer Picture(int layers = 3) => Layer(64, 48, layers, (x, y, l) =>
            (x - 40) * (x - 40) + (y - 20) * (y - 20) < 120 ? new[] { 40, 40, 220 }[l % 3]
            : y > 36 ? 30 + l * 10 : new[] { 230, 160 + y, 90 + 2 * x }[l % 3]);

        static int Changed(CoreBitmapLayer a, CoreBitmapLayer b, int layers = 3)
        {
            // Only a's size and the first layers layers are walked, so b must be at least as
            // large. With 3 layers, a 64 by 48 picture has 9216 bytes, and the tests' bound of 64
            // × 48 = 3072 means more than one changed byte per pixel on average.
            int n = 0;
            for (int y = 0; y < a.SizeY; y++) for (int x = 0; x < a.SizeX; x++) for (int l = 0; l < layers; l++)
                if (a.Bitmap[a.GetIndex(x, y, l)] != b.Bitmap[b.GetIndex(x, y, l)]) n++;
            return n;
        }

        /// <summary>
        /// The abstract is an all-zero 12-layer bitmap the size of the canvas, and a null store
        /// gives a null FileData for procedures that read no cached file.
        /// </summary>
        static VpCommonParam Common(CoreFileDT store, CoreBitmapLayer canvas) => new VpCommonParam
        {
            Canvas = canvas, Abstract = Layer(canvas.SizeX, canvas.SizeY, 12, (x, y, l) => 0), FileData = store?.FileData, ImageID = 1, Palette = new CorePalette()
        };

        static CoreTable Table(double p, double m, double vmin, double vmax, bool valid = true)
        {
            // IsValid is set after Sigmoid, so a test can pass a table that is built but marked
            // invalid.
            var t = new CoreTable(); t.Sigmoid(p, m, vmin, vmax); t.IsValid = valid; return t;
        }

        /// <summary>
        /// Records every progress value and cancels its source at the first value of 50 or more,
        /// stopping the engine partway. Without a source it only records.
        /// </summary>
        class CancelAt : IProgress<int>
        {
            public List<int> Values = new List<int>();
            public CancellationTokenSource Cancel;
            public void Report(int value) { Values.Add(value); if (Cancel != null && value >= 50) Cancel.Cancel(); }
        }

        // ---- the whole engine

        [Fact]
        public void EntryPaintsWithEveryProcedureKindAndACancelledTokenStopsIt()
        {
            var recipe = new VpProcEditor();
            // Each of the 15 procedure kinds is enumerated into a fresh st and given its defaults.
            // Every integer parameter then gets one value in all three slots.
            for (int k = 0; k < 15; k++)
            {
                var st = new VpProcManager.VpProcSt();
                recipe.EnumProcType(k, st);
                recipe.Default(st);
                for (int i = 0; i < st.NumberOfInt; i++)
                {
                    // Region gets 3 and 1 for its two integers and the filter's SlickLen gets 8.
                    // Every other parameter keeps the value of its slot 1.
                    int v = st.ProcedureCode == VpProcManager.PROC_REGION ? new[] { 3, 1 }[i]
                          : st.ProcedureCode == VpProcManager.PROC_FILTER && st.NameInt[i] == "SlickLen" ? 8 : st.ParamInt[i, 1];
                    st.ParamInt[i, 0] = st.ParamInt[i, 1] = st.ParamInt[i, 2] = v;
                }
                recipe.Add(st);
            }
            var store = Store(recipe);
            var loaded = new VpProcEditor();
            // The recipe makes a round trip through the cache: saved as Test.vps, found by
            // LoadCache, then parsed. Codes 1 to 15 in order show that every kind survived.
            Assert.True(store.FileData.LoadCache("Test.vps") && loaded.LoadSourceCore(store.FileData));
            Assert.Equal(Enumerable.Range(1, 15), loaded.Procedure.Take(loaded.NumberOfProcedure).Select(p => p.ProcedureCode));

            // The same recipe paints fresh copies of the picture twice, once to the end and once
            // cancelled by CancelAt at 50.
            foreach (bool cancel in new[] { false, true })
            {
                var picture = Picture();
                var canvas = Picture();
                var progress = new CancelAt { Cancel = cancel ? new CancellationTokenSource() : null };
                // Layer indices R 2, G 1, B 0 match Picture's B G R order, and the canvas size
                // matches the 64 by 48 bitmap.
                new VpBase().Entry(new VpSettingSt
                {
                    FileData = store.FileData, Canvas = canvas, SizeCanvasX = 64, SizeCanvasY = 48,
                    IndexLayerR = 2, IndexLayerG = 1, IndexLayerB = 0, SizeAbstract = 100, IndexMaterial = 1,
                    RequireMakeAbstract = true, Request = new[] { 0, 50, 50, 50, 50, 50, 0, 0 }, ProcOnDevelop = loaded,
                    CancelToken = cancel ? progress.Cancel.Token : CancellationToken.None, Progress = progress
                });
                if (!cancel)
                {
                    Assert.Equal(100, progress.Values.Last());              // every procedure ran, none threw
                    Assert.True(Changed(picture, canvas) > 64 * 48);
                }
                else
                {
                    Assert.True(progress.Values.Last() >= 50 && progress.Values.Last() < 100);  // nothing reported after the cancel
                    Assert.Equal(0, Changed(picture, canvas));              // the painting is dropped, the picture stays
                }
            }
        }

        // ---- rules the procedures rest on

        [Fact]
        public void ColorAppliesOnlyTheMapThatTheCacheHolds()
        {
            var store = Store(null);
            var color = new VpColor();
            // Every CoreTable field of the parameters is found by reflection and given an invalid
            // table, so any table field added later is covered too.
            Func<string, CoreBitmapLayer> run = name =>
            {
                var canvas = Picture(12);
                var a = new VpColorParam { Common = Common(store, canvas), Name = name, Master = 256, WightMap = 256, WightSkin = 256 };
                foreach (var f in typeof(VpColorParam).GetFields().Where(f => f.FieldType == typeof(CoreTable)))
                    f.SetValue(a, Table(0, 0.5, 0, 1, false));
                color.Exe(a);
                return canvas;
            };
            // Rabica is in the cache, so its colour map changes more than 1000 bytes.
            Assert.True(Changed(Picture(), run("Rabica")) > 1000);
            store.FileData.LoadCache("Rabica.cmp");                       // the cache's bytes are a colour map now
            Assert.Equal(0, Changed(Picture(), run("Purts")));            // a miss reads nothing from them
        }

        [Fact]
        public void MajorityAndRegionsWorkOnTheCodeLayer()
        {
            // codes: 1 on the left 12 columns with a stray 3, 2 on the right; source colours by code, painting elsewhere
            var canvas = Layer(20, 10, 12, (x, y, l) => l == 6 ? (x == 5 && y == 5 ? 3 : x < 12 ? 1 : 2)
                                                      : l >= 3 && l <= 5 ? (x < 12 ? 50 : 200) : l < 3 ? 7 : 0, 8);
            var common = Common(null, canvas);
            // With FilterMajor 1, the stray 3 at (5, 5) has to become 1, while columns 11 and 12
            // on either side of the code boundary keep 1 and 2.
            new VpLow().Major(new VpLowParam { Common = common, FilterMajor = 1, TblFilter = new CoreTable() });
            Assert.Equal(1, canvas.Bitmap[canvas.GetIndex(5, 5, 6)]);
            Assert.Equal(1, canvas.Bitmap[canvas.GetIndex(11, 5, 6)]);
            Assert.Equal(2, canvas.Bitmap[canvas.GetIndex(12, 5, 6)]);

            var region = new VpRegion(true);
            region.Exe(new VpRegionParam { Common = common, Func = VpRegion.FUNC_BIT_PAINT, TblWight = new CoreTable() });
            Assert.Equal(2, region.NumberOfRegion);
            // 20 × 10 = 200 pixels, so the two regions together must cover the whole canvas.
            Assert.Equal(200, region.Region.Take(2).Sum(r => r.Pixels));
            Assert.Equal(50, region.BackColor.R);                         // the region with most border is the ground
            // The regions' x1 values must be 0 and 12, the two sides of the code boundary.
            Assert.Equal(new[] { 0, 12 }, region.Region.Take(2).Select(r => r.x1).OrderBy(v => v));
            Assert.Equal(200, canvas.Bitmap[canvas.GetIndex(15, 2, 2)]);  // painted with the source colour

            // the abstract keeps code and colours in its own layers
            var abst = Layer(20, 10, 12, (x, y, l) => l == CoreAbstract.LAYER_CODE ? (y < 3 ? 4 : 5) : l == CoreAbstract.LAYER_RED ? (y < 3 ? 90 : 10) : 0, 8);
            var small = new VpRegion(false);
            // This pass gets only an Abstract, whose code layer is 4 in rows 0 to 2 and 5 below.
            // The red layer, 90 above and 10 below, has to come back as the two regions' R.
            small.Exe(new VpRegionParam { Common = new VpCommonParam { Abstract = abst }, TblWight = new CoreTable() });
            Assert.Equal(2, small.NumberOfRegion);
            Assert.Equal(new[] { 10, 90 }, small.Region.Take(2).Select(r => (int)r.R).OrderBy(v => v));
        }

        [Fact]
        public void DetailLoadsItsTextureOnceTheCacheHasIt()
        {
            // later holds x0.mat; store is built without it, so the first run finds no texture.
            var later = Store(null);
            var store = Store(null, "x0.mat");
            var detail = new VpDetail();
            Func<int> run = () =>
            {
                // the painting grey, the picture in the source layers; the texture's lines (x % 4 == 0) let the picture through
                var canvas = Picture(12);
                canvas.Set(128, 0, 3, null);
                var before = Layer(64, 48, 3, (x, y, l) => 128);
                // Every sigmoid table spans a fixed value range (0 to 1, 1 to 1 or 0 to 0), and
                // FractalPower is 0.
                var a = new VpDetailParam { Common = Common(store, canvas), Index = 1, Name = "x0", FractalDim = 50, FractalPower = 0 };
                a.TblLevel = Table(0, 0.5, 0, 1); a.TblBrush = Table(0, 0.5, 1, 1); a.TblDist = Table(0, 0.5, 1, 1); a.TblDistFocus = Table(0, 0.5, 1, 1);
                a.TblEdge = Table(0, 0.5, 0, 0); a.TblEdgeFocus = Table(0, 0.5, 0, 0); a.TblContrast = new CoreTable();
                detail.Exe(a);
                return Changed(before, canvas);
            };
            Assert.Equal(0, run());                                       // no texture: nothing drawn
            later.FileData.LoadCache("x0.mat");
            // The texture's bytes are added under the same name x0. The second run has to find
            // them, so the first run's miss must not stop a later load.
            store.FileData.AddIntoCache("x0.mat", later.FileData.Data, later.FileData.Size);
            int changed = run();                                          // the same name again: now it loads
            // The bounds are 1536 and 64 × 48 × 3 / 3 = 3072 changed bytes, with both ends
            // excluded.
            Assert.True(changed > 64 * 48 / 2 && changed < 64 * 48 * 3 / 3);
        }

        [Fact]
        public void TraceLaysTwistedBrushesAlongEdgesOnly()
        {
            var store = Store(null);
            foreach (int order in new[] { 1, 2 })                         // a tall brush (X runs) and a wide one (Y runs)
            {
                // dark left, light right, edge strength at the seam, grey painting
                var canvas = Layer(60, 40, 12, (x, y, l) => l < 3 ? 128 : l < 6 ? (x < 30 ? 20 : 230) : l == 7 ? (x == 29 || x == 30 ? 255 : 0) : l == 9 ? 200 : 0, 10);
                var stroke = new VpStroke();
                // Both Edleen brushes are in the cache, and SetupBrush has to return 0 for each.
                Assert.Equal(0, stroke.SetupBrush(new VpStrokeBrushParam
                {
                    Common = Common(store, canvas), Name = "Edleen" + order, Scale = 300, ScalePower = 1000, MinLength = 4,
                    Wight = 100, TexPow = 100, MaxF = 256, MaxL = 256, TblContrast = new CoreTable(), TblTexture = new CoreTable()
                }));
                stroke.Trace(new VpStrokeTraceParam
                {
                    Common = Common(store, canvas), Mode = VpStroke.TWIST_BOTH, Step = 50, Smooth = 10,
                    TblStep = new CoreTable(), TblLength = new CoreTable(), TblEdge = new CoreTable(),
                    TblContrastRgb = new CoreTable(), TblContrastHsl = new CoreTable()
                });
                // Green bytes that changed from 128 count as near when within 15 columns of column
                // 30. None may lie farther out, so strokes stay near the seam.
                int near = 0, far = 0;
                for (int y = 0; y < 40; y++) for (int x = 0; x < 60; x++)
                    if (canvas.Bitmap[canvas.GetIndex(x, y, 1)] != 128) { if (Math.Abs(x - 30) < 16) near++; else far++; }
                Assert.True(near > 100);
                Assert.Equal(0, far);
            }
        }

        [Fact]
        public void SlickRubsWithinAreasButNotAcrossEdges()
        {
            // left: noisy grey, right: black and white halves
            var canvas = Layer(60, 40, 12, (x, y, l) => l < 3 ? (x < 30 ? 100 + (x * 7 + y * 13) % 40 : y < 20 ? 0 : 255) : l == 9 ? 128 : 0, 8);
            // Sums squared deviations from an integer mean over layer 0, rows 5 to 34 and the
            // given columns. Columns 5 to 24 lie in the noise, 35 to 54 in the black and white
            // halves.
            Func<int, int, long> variance = (x1, x2) =>
            {
                var v = new List<int>();
                for (int y = 5; y < 35; y++) for (int x = x1; x < x2; x++) v.Add(canvas.Bitmap[canvas.GetIndex(x, y, 0)]);
                int mean = (int)v.Average();
                return v.Sum(a => (long)(a - mean) * (a - mean));
            };
            long noise = variance(5, 25), sharp = variance(35, 55);
            new VpBlur().Exe(new VpBlurParam
            {
                Common = Common(null, canvas), Channel = VpBlur.ChannelInDst, SlickLoop = 8, SlickSkip = 8, SlickDir = 8, SlickLen = 40,
                SlickCapa = 40, TblWight = new CoreTable(), TblSlickLen = new CoreTable(), TblSlickCapa = new CoreTable(), TblBlurLH = new CoreTable()
            });
            Assert.True(variance(5, 25) < noise / 2);                      // the noise is rubbed smoother
            Assert.Equal(sharp, variance(35, 55));                        // black stays black, white stays white
        }

        // ---- sizes, counts and failures at the engine's edges

        [Fact]
        public void PlaneNoiseMovesOutlinesAndTheShadowFallsOnTheWholeCanvas()
        {
            // regions, planes and their render on the abstract, a canvas twice its size: noise alone, then a shadow alone
            Func<int, int, CoreBitmapLayer> paint = (noise, shadow) =>
            {
                // Each call builds a recipe of region, plane and render with every MeltPower
                // parameter at 0. NoiseA and ShadowWight come from the arguments, ShadowDist is
                // four times the weight, and every other parameter keeps its default.
                var recipe = new VpProcEditor();
                foreach (int code in new[] { VpProcManager.PROC_REGION, VpProcManager.PROC_PLANE, VpProcManager.PROC_RENDER })
                {
                    var st = new VpProcManager.VpProcSt { ProcedureCode = code };
                    recipe.Default(st);
                    for (int i = 0; i < st.NumberOfInt; i++)
                    {
                        string name = st.NameInt[i];
                        int v = name.StartsWith("MeltPower") ? 0 : name == "NoiseA" ? noise
                              : name == "ShadowWight" ? shadow : name == "ShadowDist" ? 4 * shadow : st.ParamInt[i, 1];
                        st.ParamInt[i, 0] = st.ParamInt[i, 1] = st.ParamInt[i, 2] = v;
                    }
                    recipe.Add(st);
                }
                // The disk has radius 30 (900 = 30²) around (130, 100). The dark block lies below
                // row 120 and left of column 80.
                var canvas = Layer(200, 150, 3, (x, y, l) => (x - 130) * (x - 130) + (y - 100) * (y - 100) < 900 ? new[] { 40, 40, 220 }[l]
                                                          : y > 120 && x < 80 ? 30 + l * 10 : new[] { 230, 160, 90 + x / 2 }[l]);
                new VpBase().Entry(new VpSettingSt
                {
                    Canvas = canvas, SizeCanvasX = 200, SizeCanvasY = 150, IndexLayerR = 2, IndexLayerG = 1, IndexLayerB = 0, SizeAbstract = 100,
                    RequireMakeAbstract = true, Request = new[] { 0, 50, 50, 50, 50, 50, 0, 0 }, ProcOnDevelop = recipe
                });
                return canvas;
            };
            // The three paints differ only in noise or only in shadow, so each is compared with
            // the plain one.
            CoreBitmapLayer plain = paint(0, 0), noisy = paint(50, 0), shaded = paint(0, 100);
            Assert.True(Changed(plain, noisy) > 1000);
            int darker = 0;
            // Green bytes in rows 100 to 149 are counted where the shaded paint is darker than the
            // plain one.
            for (int y = 100; y < 150; y++) for (int x = 0; x < 200; x++)
                if (shaded.Bitmap[shaded.GetIndex(x, y, 1)] < plain.Bitmap[plain.GetIndex(x, y, 1)]) darker++;
            Assert.True(darker > 1000);                                   // the lowest third is shaded too
        }

        [Fact]
        public void DeformedFormReadsTheAwarenessMapWithinItsOwnSize()
        {
            // an even map half the canvas's size; the grid zoomed out so that its points reach every edge
            var canvas = Layer(200, 150, 12, (x, y, l) => 100, 8);
            // The awareness map is 100 by 75, half of 200 by 150, with every byte 200 and its
            // whole rect set.
            var awareness = new CoreAbstract { SizeX = 100, SizeY = 75, Abstract = Layer(100, 75, 12, (x, y, l) => 200, 8) };
            awareness.AwareWholeRect.Set(0, 0, 100, 75);
            var abst = Layer(100, 75, 12, (x, y, l) => 0, 8);
            new VpForm().Exe(new VpFormParam
            {
                Common = new VpCommonParam { Canvas = canvas, Abstract = abst, Awareness = awareness, ImageID = 1 }, ZoomRect = -128, TblFocus = new CoreTable()
            });
            // Every byte of the abstract's first 8 layers must be 200, which holds only if every
            // point read landed inside the awareness map.
            for (int y = 0; y < 75; y++) for (int x = 0; x < 100; x++) for (int l = 0; l < 8; l++)
                Assert.True(abst.Bitmap[abst.GetIndex(x, y, l)] == 200, $"({x}, {y}) layer {l}");
        }

        [Fact]
        public void ProceduresCopyWhenUnnamedOrPastTheDefaultCount()
        {
            var manager = new VpProcManager();
            var st = new VpProcManager.VpProcSt();
            manager.Get(st);                                              // a slot that no procedure has named
            var recipe = new VpProcEditor();
            // PROC_MAX + 8 copies of the same unnamed slot go in; Copy must keep all of them, past
            // PROC_MAX.
            for (int i = 0; i < VpProcManager.PROC_MAX + 8; i++) recipe.Add(st);
            manager.Copy(recipe);
            Assert.Equal(VpProcManager.PROC_MAX + 8, manager.NumberOfProcedure);
        }

        [Fact]
        public void ALineLayerThatFillsThePointBufferIsStillDrawn()
        {
            // one square plane; the draw buffer two points short of full, as after many layers
            var plane = new VpPlane();
            plane.Init();
            plane.NumberOfLayer = plane.Layer[0].NumberOfPlane = plane.NumberOfPlane = 1;
            plane.Plane[0] = new VpPlaneSt { NumberOfElement = 1, Focus = 100, R = 50, G = 50, B = 50, A = 255 };
            plane.Element[1] = plane.NumberOfPoint = 4;
            // The corners are 16 × (10, 10), (50, 10), (50, 40) and (10, 40), that is (160, 160),
            // (800, 160), (800, 640) and (160, 640), in this order.
            for (int i = 0; i < 4; i++) { plane.Point[i].x = 16 * (i == 1 || i == 2 ? 50 : 10); plane.Point[i].y = 16 * (i < 2 ? 10 : 40); }
            var line = new VpLine(plane);
            // The buffer holds 1,000,100 points, and 999,998 of them are marked as used.
            line.Draw.Point = new CoreDrawPointSt[1000100];
            line.Draw.NumberOfPoint = 1000000 - 2;
            var canvas = Layer(64, 48, 12, (x, y, l) => 200, 8);
            var common = Common(null, canvas);
            line.Encode(new VpLineEncodeParam
            {
                Common = common, LayerBit = 2, MaxFocus = 255, MaxLight = 255, MinRadius = 5000, MaxRadius = 5000, A = 255,
                TblMinEdge = new CoreTable(), TblTaper = new CoreTable(), TblMelt = new CoreTable()
            });
            line.Decode(new VpLineDecodeParam { Common = common, LayerBit = 2, MaxFocus = 255, TblFocus = new CoreTable() });
            // More than 100 bytes of layers 0 to 2 must differ from the all-200 canvas, showing
            // the plane was still drawn.
            Assert.True(Changed(Layer(64, 48, 3, (x, y, l) => 200), canvas) > 100);
        }

        [Fact]
        public void APaintThatFailsIsNotReportedAsFinished()
        {
            var app = new AppVp6Desktop();
            app.InstallSlot();
            app.SetupVpCache("WellaRen.Assets");
            app.LayerMotif.Setup(0, 0, 3, false);                         // no picture to paint
            // The motif layer is 0 by 0, so the paint fails; IsFinishPaint must stay false.
            app.ExeVp(0, true);
            Assert.False(app.IsFinishPaint);
        }
    }
}
