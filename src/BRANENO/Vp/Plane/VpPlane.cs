/*
 * Turns regions of a region map whose focus lies in a chosen range into outline polygons, then
 * draws them onto the canvas. Each Encode call adds one layer. MakePlane marks region pixels with
 * value 64 in the work channel, and Vectorize traces their outlines into points in 1/16-pixel
 * units. Optional steps then rescale the points to the canvas size, deform them by erosion, noise
 * and melting, and spread per-point attributes. Storage is flat: a Layer holds a range of Plane, a
 * Plane a range of Element, and Element[e] to Element[e+1] a range of Point. Decode fills the
 * background, can draw and blur a shadow in byte 10, then draws the selected layers through
 * CorePolygon.
 */
using System;

using BRANENO.Lib;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Palette;
using BRANENO.Lib.Polygon;
using BRANENO.Lib.Noise;

namespace BRANENO.Vp.Plane {
    public class VpPlane {
        //定数
        public const int POINT_ATR_NON = 0; //属性なし
        public const int POINT_ATR_EDGE = 1; //エッジ属性付き

        //定数(API向け)
        public const int MAX_LAYER = 6; //レイヤ数最大値

        //定数(API向け)
        public const int WRITE_CODE_DRAW = 1; //ペイント領域の記録
        /// <summary>
        /// WRITE_CODE_INIT makes the background fill also write the palette BackCode into byte 6,
        /// while any non-zero WriteToCode makes the main pass write plane codes.
        /// </summary>
        public const int WRITE_CODE_INIT = 2; //初期値の記録

        //乱数基準値
        public const int RandomMagic = 73;

        //クラス
        public VpPlaneLayerSt[] Layer = new VpPlaneLayerSt[MAX_LAYER];
        /// <summary>
        /// Grown by 1000 entries whenever NumberOfPlane reaches the length.
        /// </summary>
        public VpPlaneSt[] Plane = new VpPlaneSt[1000];
        public int NumberOfLayer; //レイヤ数
        public int NumberOfPlane; //面数
        public int NumberOfElement; //エレメント数
        public int NumberOfPoint; //頂点数
        /// <summary>
        /// Element[e] is the first Point index of element e, and Vectorize keeps one entry past the
        /// last element, so Element[e+1] - Element[e] gives each element's point count.
        /// </summary>
        public int[] Element = new int[1000];
        public CorePointSt[] Point = new CorePointSt[10000];
        /// <summary>
        /// Parallel to Point; written only while Param.Atr is non-zero.
        /// </summary>
        public VpPlaneAtrSt[] PointAtr = new VpPlaneAtrSt[10000]; //点の属性
        /// <summary>
        /// Snapshot of one element's points, so erosion reads unmoved neighbours.
        /// </summary>
        public CorePointSt[] WorkPoint = new CorePointSt[10000];
        private CorePolygon Polygon = new CorePolygon();
        private FractalNoise NoiseX = new FractalNoise();
        private FractalNoise NoiseY = new FractalNoise();
        private CoreRect Boundary = new CoreRect();
        private CorePolygonParam PolygonParam = new CorePolygonParam();
        private CoreAngle Angle = new CoreAngle();

        //変数
        public bool IsAtr; //属性付きフラグ
        /// <summary>
        /// Set by each Encode call; MakePlane, Vectorize, AddPoint, ScaleAbstGeometric,
        /// TransGeometric and DiffuseAtr all read it.
        /// </summary>
        private VpPlaneEncodeParam Param; //パラメータ
        private BRANENO.Vp.Region.VpRegion Region; //リージョンの情報
        private CoreBitmapLayer Target; //リージョンの画像
        /// <summary>
        /// Smallest move, in 1/16 pixel, that makes AddPoint record another traced point. Encode
        /// sets it to max(16, 16*SizeR/1600), so SizeR 3200 gives 32.
        /// </summary>
        private int Resolution; //輪郭の必要分解能
        private int Margin; //マージン
        private int SizeRealX; //実サイズ
        private int SizeRealY; //実サイズ
        private int SizeX; //ターゲットサイズ
        private int SizeY; //ターゲットサイズ
        private int SizeP; //ターゲットサイズ
        private int SizeL; //ターゲットサイズ
        private int SizeR; //ターゲットサイズ
        /// <summary>
        /// Byte offsets of the region's channels within a pixel, added to a pixel index to reach
        /// that channel.
        /// </summary>
        private int IndexCode; //コードレイヤ番地
        private int IndexFocus; //濃度レイヤ番地
        private int IndexEdge; //エッジレイヤ番地
        private int IndexRed; //Rレイヤ番地
        private int IndexGreen; //Gレイヤ番地
        private int IndexBlue; //Bレイヤ番地
        private int IndexWork; //ワークレイヤ番地

        //登録初期化
        public void Init() {
            // Starts a new series of layers: counts go back to zero, so later Encode calls
            // overwrite earlier planes and points.
            NumberOfLayer = 0;
            NumberOfPlane = NumberOfElement = NumberOfPoint = 0;
            Layer[0].IndexPlane = 0;
            Layer[0].NumberOfPlane = 0;
            Layer[0].Atr = 0;
            IsAtr = false;
        }

        //エンコード
        public void Encode(VpPlaneEncodeParam param) {
            Param = param;
            IsAtr = false;
            // Calls beyond MAX_LAYER, or with a focus range wholly outside 0–255, are ignored
            // without changing any state except IsAtr.
            if(NumberOfLayer >= MAX_LAYER) {
                return;
            }
            if(param.MinFocus > 255 || param.MaxFocus < 0) {
                return;
            }
            //戻り値を要求するとPGが複雑化することと、処理は失敗しないので、ありえないパラメータならskipする

            //情報設定
            if(Param.Target == 2) {
                // Target 2 selects the real region map and any other value the abstract one; the
                // sizes cached below come from that region's Target bitmap.
                Region = (BRANENO.Vp.Region.VpRegion)Param.Common.RegionReal;
            } else {
                Region = (BRANENO.Vp.Region.VpRegion)Param.Common.RegionAbst;
            }
            //セクションとレイヤを取り出す
            Target = Region.Target;
            //サイズをキャッシュする
            Margin = Target.Margin;
            SizeX = Target.SizeX;
            SizeY = Target.SizeY;
            SizeL = Target.SizeL;
            SizeP = Target.SizeP;
            SizeR = Target.SizeR;
            //実サイズをキャッシュする
            SizeRealX = Param.Common.Canvas.SizeX;
            SizeRealY = Param.Common.Canvas.SizeY;
            //輪郭の必要分解能を計算する
            Resolution = CoreMath.Max(16, 16 * SizeR / 1600);
            //レイヤ番地をキャッシュする
            IndexCode = Region.IndexCode;
            IndexFocus = Region.IndexFocus;
            IndexEdge = Region.IndexEdge;
            IndexRed = Region.IndexRed;
            IndexGreen = Region.IndexGreen;
            IndexBlue = Region.IndexBlue;
            IndexWork = Region.IndexWork;
            //基本情報を設定する
            if(Param.MinFocus < Param.MaxFocus) {
                // Reached only when MinFocus < MaxFocus; otherwise no layer is added.
                // Layer[NumberOfLayer] is the working layer for every step below, which is why the
                // count is incremented only at the end.
                Layer[NumberOfLayer].IndexPlane = NumberOfPlane;
                Layer[NumberOfLayer].Atr = Param.Atr;
                //輪郭を取得する
                MakePlane(param.Merge);
                //キャンセルチェック
                param.Common.CancelToken.ThrowIfCancellationRequested();
                //抽象→実寸座標の座標変換を行う
                if(SizeX != SizeRealX || SizeY != SizeRealY) {
                    // Runs only when the region bitmap size differs from the canvas, so that
                    // points end up in canvas coordinates before the deformation step.
                    ScaleAbstGeometric();
                }
                //座標変換を行う
                if(Param.ScaleL != 100 || Param.ScaleH != 100 || Param.ErosionL != 0 || Param.ErosionH != 0 || Param.MeltPowerL > 0 || Param.MeltPowerH > 0 || Param.NoiseA > 0) {
                    //粗密、溶解、ノイズ
                    TransGeometric();
                }
                //属性フェイズが点にある場合はエンコードの工程で発散する
                if(param.Atr != 0) {
                    // IsAtr tells later users that PointAtr holds focus and edge values for this
                    // encode; Param.Atr also sets the number of diffusion passes.
                    IsAtr = true;
                    DiffuseAtr();
                }
                //番地を加算する
                NumberOfLayer++;
            }
        }

        //ベクタ化
        public unsafe void MakePlane(int merge) {
            // The work channel's margin is set to 0 before tracing, as the inline note states.
            Target.SetMargin(0, IndexWork); //WORKはベクトル化時に境界マージンが0
            // A positive merge builds that many nested planes from rising focus thresholds instead
            // of one plane per region.
            if(merge > 0) {
                int i, j, x, g, focusFrom, pixels, quota, p, all, sum, sr, sg, sb, code;
                byte* now;
                CoreRectSt bounds;
                all = 0;
                // Total weighted pixel count for focus values at or above MinFocus; when TblMerge
                // is valid, each histogram bin is weighted by its table value divided by 256.
                for(x = 0; x < 256; x++) { //先に全ピクセル数を数えておく
                    if(x >= Param.MinFocus) {
                        if(Param.TblMerge.IsValid) {
                            all += Region.HistgramFocus[x] * Param.TblMerge.Tbl[x] / 256;
                        } else {
                            all += Region.HistgramFocus[x];
                        }
                    }
                }
                focusFrom = Param.MinFocus;
                fixed(byte* _t = &Target.Bitmap[0]) {
                    for(i = 0; i < merge; i++) {
                        // The quotas split the total into merge+1 equal parts, and the focus where
                        // the running sum reaches a quota becomes the threshold. For example,
                        // merge 3 and a total of 800 give quotas 200, 400 and 600.
                        quota = all * (i + 1) / (merge + 1);
                        sum = 0;
                        for(x = Param.MinFocus; x < 256; x++) {
                            if(Param.TblMerge.IsValid) {
                                sum += Region.HistgramFocus[x] * Param.TblMerge.Tbl[x] / 256;
                            } else {
                                sum += Region.HistgramFocus[x];
                            }
                            if(sum >= quota) {
                                break;
                            }
                        }
                        // focusFrom rises by at least 1 on each pass, so each merged plane takes
                        // every region at or above a higher focus, and each plane is contained in
                        // the one before it.
                        focusFrom = CoreMath.Max(x, focusFrom + 1);
                        // The work channel is cleared for each merged plane, because each plane
                        // marks its own union of regions.
                        Target.Set(0, IndexWork, null); //WORK
                        pixels = x = sr = sg = sb = 0;
                        code = -1;
                        Boundary.InitBound();
                        for(j = 0; j < Region.NumberOfRegion; j++) {
                            if(Region.Region[j].Focus >= focusFrom) {
                                for(p = Region.Region[j].IndexStroke; p < Region.Region[j].IndexStroke + Region.Region[j].NumberOfStroke; p++) {
                                    now = _t + Target.GetIndex(Region.Stroke[p].x1, Region.Stroke[p].y, IndexWork);
                                    // Strokes are horizontal runs from x1 to x2 on row y, so their
                                    // two ends are enough to grow the bounding box.
                                    for(g = Region.Stroke[p].x1; g <= Region.Stroke[p].x2; g++) {
                                        *now = 64; //領域を記録する
                                        now += SizeP;
                                    }
                                    Boundary.SetBound(Region.Stroke[p].x1, Region.Stroke[p].y);
                                    Boundary.SetBound(Region.Stroke[p].x2, Region.Stroke[p].y);
                                }
                                // Colour and focus are pixel-weighted averages over the union,
                                // with x reused as the focus sum; the code is taken from the first
                                // qualifying region.
                                pixels += Region.Region[j].Pixels;
                                sr += Region.Region[j].R * Region.Region[j].Pixels;
                                sg += Region.Region[j].G * Region.Region[j].Pixels;
                                sb += Region.Region[j].B * Region.Region[j].Pixels;
                                x += Region.Region[j].Focus * Region.Region[j].Pixels;
                                if(code < 0) {
                                    code = Region.Region[j].Code;
                                }
                            }
                        }
                        // A union with no pixels makes no plane.
                        if(pixels > 0) {
                            Boundary.FixBound();
                            if(NumberOfPlane >= Plane.Length) {
                                Array.Resize<VpPlaneSt>(ref Plane, NumberOfPlane + 1000);
                            }
                            Plane[NumberOfPlane].x1 = Boundary.x1;
                            Plane[NumberOfPlane].y1 = Boundary.y1;
                            Plane[NumberOfPlane].x2 = Boundary.x2;
                            Plane[NumberOfPlane].y2 = Boundary.y2;
                            Plane[NumberOfPlane].R = (byte)(sr / pixels);
                            Plane[NumberOfPlane].G = (byte)(sg / pixels);
                            Plane[NumberOfPlane].B = (byte)(sb / pixels);
                            // Merged planes are fully opaque; in the other branch, planes copy the
                            // region's A.
                            Plane[NumberOfPlane].A = 255;
                            Plane[NumberOfPlane].Focus = (byte)(x / pixels);
                            Plane[NumberOfPlane].Code = (byte)code;
                            Plane[NumberOfPlane].Pixels = pixels;
                            Plane[NumberOfPlane].NumberOfElement = 0;
                            bounds.x1 = Boundary.x1;
                            bounds.y1 = Boundary.y1;
                            bounds.x2 = Boundary.x2;
                            bounds.y2 = Boundary.y2;
                            // Passing isSingle false lets Vectorize keep every outline start it
                            // finds inside the bounds, not only the first.
                            Vectorize(bounds, false);
                            // If tracing produced no element, NumberOfPlane is not advanced, so
                            // the slot is reused by the next plane.
                            if(Plane[NumberOfPlane].NumberOfElement > 0) {
                                NumberOfPlane++;
                            }
                        }
                    }
                }
            } else {
                // With merge 0, each region whose focus lies in MinFocus..MaxFocus becomes its own
                // plane with the region's own values.
                int i, p, focus;
                CoreRectSt bounds;
                Target.Set(0, IndexWork, null); //WORK
                fixed(byte* _t = &Target.Bitmap[0]) {
                    for(i = 0; i < Region.NumberOfRegion; i++) { //All region scan
                        focus = Region.Region[i].Focus;
                        if(focus >= Param.MinFocus && focus <= Param.MaxFocus) {
                            if(NumberOfPlane >= Plane.Length) {
                                Array.Resize<VpPlaneSt>(ref Plane, NumberOfPlane + 1000);
                            }
                            Plane[NumberOfPlane].x1 = Region.Region[i].x1;
                            Plane[NumberOfPlane].y1 = Region.Region[i].y1;
                            Plane[NumberOfPlane].x2 = Region.Region[i].x2;
                            Plane[NumberOfPlane].y2 = Region.Region[i].y2;
                            Plane[NumberOfPlane].R = Region.Region[i].R;
                            Plane[NumberOfPlane].G = Region.Region[i].G;
                            Plane[NumberOfPlane].B = Region.Region[i].B;
                            Plane[NumberOfPlane].A = Region.Region[i].A;
                            Plane[NumberOfPlane].Focus = Region.Region[i].Focus;
                            Plane[NumberOfPlane].Code = Region.Region[i].Code;
                            Plane[NumberOfPlane].Pixels = Region.Region[i].Pixels;
                            Plane[NumberOfPlane].NumberOfElement = 0;
                            for(p = Region.Region[i].IndexStroke; p < Region.Region[i].IndexStroke + Region.Region[i].NumberOfStroke; p++) {
                                byte* A = _t + Target.GetIndex(Region.Stroke[p].x1, Region.Stroke[p].y, IndexWork);
                                for(int j = Region.Stroke[p].x1; j <= Region.Stroke[p].x2; j++) {
                                    *A = 64; //領域を記録する
                                    A += SizeP;
                                }
                            }
                            bounds.x1 = Region.Region[i].x1;
                            bounds.y1 = Region.Region[i].y1;
                            bounds.x2 = Region.Region[i].x2;
                            bounds.y2 = Region.Region[i].y2;
                            // Passing isSingle true stops after the first traced outline of the
                            // region.
                            Vectorize(bounds, true);
                            if(Plane[NumberOfPlane].NumberOfElement > 0) {
                                NumberOfPlane++;
                            }
                            // The region's marks are reset to 0, so the next region is traced on
                            // an unmarked work channel.
                            for(p = Region.Region[i].IndexStroke; p < Region.Region[i].IndexStroke + Region.Region[i].NumberOfStroke; p++) { //画像を消す
                                byte* A = _t + Target.GetIndex(Region.Stroke[p].x1, Region.Stroke[p].y, IndexWork);
                                for(int j = Region.Stroke[p].x1; j <= Region.Stroke[p].x2; j++) {
                                    *A = 0;
                                    A += SizeP;
                                }
                            }
                        }
                    }
                }
            }
            // The plane count of the current layer is how far NumberOfPlane advanced since Encode
            // stored IndexPlane.
            Layer[NumberOfLayer].NumberOfPlane = NumberOfPlane - Layer[NumberOfLayer].IndexPlane;
        }

        //ベクタ化
        public unsafe void Vectorize(CoreRectSt boundary, bool isSingle) {
            // Directions 0–3 step right, down, left and up.
            int[] step_x = { 1, 0, -1, 0 };
            int[] step_y = { 0, 1, 0, -1 };
            // Offsets into the 2×2 cell window whose top-left is (tx, ty): SizeP moves one x and
            // SizeL one y. For each direction, check_point is the cell ahead on the left and
            // inv_check_point the cell ahead on the right.
            int[] check_point = { SizeP, SizeL + SizeP, SizeL, 0 };
            int[] inv_check_point = { SizeL + SizeP, SizeL, 0, SizeP };
            int i;
            int tx, ty, dir;
            int x, y;
            int point_offset_x, number_of_point, number_of_point_h;
            int point_offset_y;
            int focus; //濃度
            int edge; //エッジ
            bool abort;
            byte* _t0, _t1;

            x = y = 0;
            // Minimum point count for an outline to be kept: MinSpaceL and MinSpaceH in
            // thousandths of SizeR, each at least 4, blended by plane focus. For example, SizeR
            // 1000, MinSpaceL 10, MinSpaceH 50 and focus 128 give 10 + 40*128/256 = 30.
            number_of_point = Param.MinSpaceL * SizeR / 1000;
            number_of_point = CoreMath.Max(4, number_of_point);
            number_of_point_h = CoreMath.Max(4, Param.MinSpaceH * SizeR / 1000);
            number_of_point += (number_of_point_h - number_of_point) * Plane[NumberOfPlane].Focus / 256;
            // Points are stored as 16*cell plus these fixed offsets, in the same 1/16-pixel units
            // that AjagScale 16 in Decode uses.
            point_offset_x = 8;
            point_offset_y = 24;
            // The plane's elements start at the current element count, and Element receives the
            // start point of the next outline.
            Plane[NumberOfPlane].IndexElement = NumberOfElement;
            Element[NumberOfElement] = NumberOfPoint;
            focus = edge = 0;
            abort = false;
            fixed(byte* _p = &Target.Bitmap[0]) {
                // The scan begins one cell before x1 and y1, because the start test looks at the
                // cell at (x+1, y+1).
                for(y = boundary.y1 - 1; y < boundary.y2 + 1 && !abort; y++) { //scan Y
                    for(x = boundary.x1 - 1; x < boundary.x2 + 1 && !abort; x++) { //scan X
                        _t1 = _p + Target.GetIndex(x, y, 0);
                        _t0 = _t1 + IndexWork;
                        // An outline starts where this cell has no visit bit (32), the cell to the
                        // right is unmarked and the cell diagonally below-right is marked (64).
                        if((_t0[0] & 32) == 0 && (_t0[SizeP] & 64) == 0 && (_t0[SizeL + SizeP] & 64) != 0) {
                            i = NumberOfPoint;
                            tx = x;
                            ty = y;
                            dir = 0;
                            if(Param.Atr != 0) {
                                focus = _t1[IndexFocus];
                                edge = _t1[IndexEdge];
                            }
                            // The first point is always stored by passing resolution -1, and a
                            // false result from AddPoint aborts the whole scan.
                            if(!AddPoint(16 * tx + point_offset_x, 16 * ty + point_offset_y, -1, focus, edge)) { //必ず最初の点(-1)は記録する
                                abort = true;
                                break;
                            }
                            do {
                                _t1 = _p + Target.GetIndex(tx, ty, 0);
                                _t0 = _t1 + IndexWork;
                                // Wall following keeps the marked cells on the right: a marked
                                // cell ahead-left turns left, an unmarked cell ahead-right turns
                                // right, and otherwise the walk goes straight, until it returns to
                                // (x, y).
                                if((_t0[check_point[dir]] & 64) != 0) {
                                    dir = CoreMath.Circular(dir - 1, 4);
                                } else if((_t0[inv_check_point[dir]] & 64) == 0) {
                                    dir = CoreMath.Circular(dir + 1, 4);
                                }
                                // The visit bit on the window's top-left cell stops a traced
                                // outline from being started again later in the scan.
                                _t0[0] |= 32; //visit
                                tx += step_x[dir];
                                ty += step_y[dir];
                                if(Param.Atr != 0) {
                                    focus = _t1[IndexFocus];
                                    edge = _t1[IndexEdge];
                                }
                                // Later points are stored only when they move more than Resolution
                                // from the last stored point.
                                if(!AddPoint(16 * tx + point_offset_x, 16 * ty + point_offset_y, Resolution, focus, edge)) {
                                    abort = true;
                                    break;
                                }
                            } while(tx != x || ty != y);
                            if(abort) {
                                break;
                            }
                            // Outlines shorter than number_of_point are dropped by rewinding
                            // NumberOfPoint to i; kept ones close the element and write the start
                            // of the next.
                            if(NumberOfPoint - Element[NumberOfElement] >= number_of_point) {
                                NumberOfElement++;
                                if(NumberOfElement >= Element.Length) {
                                    Array.Resize<int>(ref Element, NumberOfElement + 1000);
                                }
                                Element[NumberOfElement] = NumberOfPoint;
                            } else {
                                NumberOfPoint = i;
                            }
                            // In single mode, one kept or dropped outline ends the scan.
                            if(isSingle) {
                                abort = true;
                                break;
                            }
                        }
                    }
                }
            }
            // The element count of the plane follows from how far NumberOfElement advanced.
            Plane[NumberOfPlane].NumberOfElement = NumberOfElement - Plane[NumberOfPlane].IndexElement;
        }


        //頂点を追加する
        public bool AddPoint(int x, int y, int resolution, int focus, int edge) {
            // Point grows by 1000 entries when full, and PointAtr does the same only while
            // attributes are enabled.
            if(NumberOfPoint >= Point.Length) {
                Array.Resize<CorePointSt>(ref Point, NumberOfPoint + 1000);
            }
            if(Param.Atr != 0) {
                if(NumberOfPoint >= PointAtr.Length) {
                    Array.Resize<VpPlaneAtrSt>(ref PointAtr, NumberOfPoint + 1000);
                }
            }
            // A point is skipped when it lies within resolution of the last stored point on both
            // axes; a negative resolution or an empty list always stores it. With Resolution 16, a
            // point one cell (16 units) away is dropped, while one 32 units away is stored.
            if(resolution < 0 || NumberOfPoint <= 0 || (Math.Abs(x - Point[NumberOfPoint - 1].x) > resolution || Math.Abs(y - Point[NumberOfPoint - 1].y) > resolution)) {
                Point[NumberOfPoint].x = x;
                Point[NumberOfPoint].y = y;
                if(Param.Atr != 0) {
                    PointAtr[NumberOfPoint].Focus = (byte)focus;
                    PointAtr[NumberOfPoint].Edge = (byte)edge;
                }
                NumberOfPoint++;
                // Returning false here makes Vectorize abort its scan.
                if(NumberOfPoint > 10000000) { //突起物の結合がループになっていた場合など
                    return (false);
                }
            }
            return (true);
        }

        //抽象→実寸座標の座標変換
        public void ScaleAbstGeometric() {
            // Scales every point of the current layer by the ratio of canvas size to region size,
            // in long math. For example, a region 400 wide and a canvas 1600 wide turn x 800 into
            // 3200.
            long x, y;
            int m, n, o, p, q;
            if(SizeX > 0 && SizeY > 0) {
                if(SizeRealX != SizeX || SizeRealY != SizeY) {
                    for(m = Layer[NumberOfLayer].IndexPlane; m < Layer[NumberOfLayer].IndexPlane + Layer[NumberOfLayer].NumberOfPlane; m++) {
                        for(n = 0; n < Plane[m].NumberOfElement; n++) {
                            o = Plane[m].IndexElement + n;
                            p = Element[o];
                            // q is the element's point count, taken from consecutive Element
                            // entries.
                            q = Element[o + 1] - p;
                            for(int k, j = 0; j < q; j++) {
                                k = p + j;
                                x = (long)SizeRealX * Point[k].x / SizeX;
                                y = (long)SizeRealY * Point[k].y / SizeY;
                                Point[k].x = (int)x;
                                Point[k].y = (int)y;
                            }
                        }
                    }
                }
            }
        }

        //座標変換
        public void TransGeometric() {
            int i;
            int j, k, m, n, o, p, q, v, dy, x, y, dx;
            int prev2, prev1, next2, next1, d;
            int melt_angle;
            int melt, scale, erosion;
            CoreRect bounds_old = new CoreRect();
            CoreRect bounds_new = new CoreRect();
            int margin;
            // The box runs from 16 to 16*(SizeReal-2) on each axis: the noise step clamps points
            // into it, and melting leaves points outside it unmoved.
            margin = 16 * 1;
            int x_min = margin, y_min = margin, x_max = 16 * (SizeRealX - 1 - 1), y_max = 16 * (SizeRealY - 1 - 1);
            // Converts degrees to a scale of 128 per 180 degrees, for comparison with
            // Angle.GetSub.
            melt_angle = 128 * Param.MeltAngleL / 180;
            int noiseA = 0; //ノイズ量
            if(Param.NoiseA > 0) {
                // Noise amplitude in 1/16 pixel, at least 5. For example, SizeR 1600 and NoiseA 10
                // give 16*1600*10/400 = 640.
                noiseA = CoreMath.Max(5, 16 * SizeR * Param.NoiseA / 400);
                NoiseX.Setup(Param.NoiseF * 0.01, 255);
                NoiseY.Setup(Param.NoiseF * 0.01, 255);
                NoiseX.New(SizeX, SizeY, false, (uint)(Param.Common.ImageID + RandomMagic));
                NoiseY.New(SizeX, SizeY, false, (uint)(Param.Common.ImageID + RandomMagic + 1));
            }
            for(i = Layer[NumberOfLayer].IndexPlane; i < Layer[NumberOfLayer].IndexPlane + Layer[NumberOfLayer].NumberOfPlane; i++) {
                for(j = 0; j < Plane[i].NumberOfElement; j++) {
                    k = Plane[i].IndexElement + j;
                    m = Element[k];
                    n = Element[k + 1] - m;
                    // When a focus table is valid, its value v for the plane interpolates between
                    // the L and H settings by v/256; otherwise the L setting alone is used, and
                    // melt_angle keeps its MeltAngleL value. For example, MeltPowerL 2, MeltPowerH
                    // 10 and v 128 give 6.
                    if(Param.TblMelt.IsValid) {
                        v = Param.TblMelt.Tbl[Plane[i].Focus];
                        melt = Param.MeltPowerL + (Param.MeltPowerH - Param.MeltPowerL) * v / 256;
                        melt_angle = 128 * (Param.MeltAngleL + (Param.MeltAngleH - Param.MeltAngleL) * v / 256) / 180;
                    } else {
                        melt = Param.MeltPowerL;
                    }
                    if(Param.TblScale.IsValid) {
                        v = Param.TblScale.Tbl[Plane[i].Focus];
                        scale = Param.ScaleL + (Param.ScaleH - Param.ScaleL) * v / 256;
                    } else {
                        scale = Param.ScaleL;
                    }
                    if(Param.TblErosion.IsValid) {
                        v = Param.TblErosion.Tbl[Plane[i].Focus];
                        erosion = Param.ErosionL + (Param.ErosionH - Param.ErosionL) * v / 256;
                    } else {
                        erosion = Param.ErosionL;
                    }
                    //粗密
                    if(erosion != 0) {
                        // Erosion moves each point along the perpendicular of the chord from point
                        // k-2 to point k+2, by erosion/256 of its length, and the sign of erosion
                        // picks the side. The WorkPoint copy keeps points already moved from
                        // affecting later ones.
                        if(n >= WorkPoint.Length) {
                            Array.Resize<CorePointSt>(ref WorkPoint, n + 1000);
                        }
                        for(k = 0; k < n; k++) {
                            WorkPoint[k] = Point[m + k];
                        }
                        for(k = 0; k < n; k++) {
                            o = m + k;
                            p = CoreMath.Circular(k - 2, n);
                            q = CoreMath.Circular(k + 2, n);
                            Point[o].x += (WorkPoint[q].y - WorkPoint[p].y) * erosion / 256;
                            Point[o].y -= (WorkPoint[q].x - WorkPoint[p].x) * erosion / 256;
                        }
                    }
                    //ノイズ
                    if(Param.NoiseA > 0) {
                        // The per-plane noise strength is the TblNoise value, or the plane focus
                        // when no table is set; zero skips the element.
                        if(Param.TblNoise.IsValid) {
                            v = Param.TblNoise.Tbl[Plane[i].Focus];
                        } else {
                            v = Plane[i].Focus;
                        }
                        if(v > 0) {
                            for(k = 0; k < n; k++) {
                                o = m + k;
                                x = Point[o].x / 16;
                                y = Point[o].y / 16;
                                // The field is sampled at the point's pixel and centred on 128,
                                // then divided by 32768. For example, noiseA 640, v 255 and a
                                // sample of 192 give 640*255*64/32768 = 318.
                                dx = noiseA * v * (NoiseX.Get(x, y) - 128) / (256 * 256 / 2);
                                dy = noiseA * v * (NoiseY.Get(x, y) - 128) / (256 * 256 / 2);
                                Point[o].x = CoreMath.MinMax(Point[o].x + dx, x_min, x_max);
                                Point[o].y = CoreMath.MinMax(Point[o].y + dy, y_min, y_max);
                            }
                        }
                    }
                    //溶解・伸縮
                    if(melt > 0 || scale != 100) {
                        bounds_old.InitBound();
                        for(k = 0; k < n; k++) {
                            bounds_old.SetBound(Point[m + k].x, Point[m + k].y);
                        }
                        bounds_old.FixBound();
                        if(scale != 100) {
                            bounds_old.Scale(scale);
                        }
                        //溶解
                        bounds_new.InitBound();
                        // Each melt pass sweeps forward and then backward, using points already
                        // moved earlier in that sweep.
                        for(d = 0; d < melt; d++) {
                            for(k = 0; k < n; k++) {
                                o = m + k;
                                if(Point[o].x < x_min || Point[o].x > x_max || Point[o].y < y_min || Point[o].y > y_max) {
                                    continue;
                                }
                                prev2 = m + CoreMath.Circular(k - 2, n);
                                next2 = m + CoreMath.Circular(k + 2, n);
                                prev1 = m + CoreMath.Circular(k - 1, n);
                                next1 = m + CoreMath.Circular(k + 1, n);
                                // In the first two passes, each in-box point moves to the midpoint
                                // of its neighbours. Later passes do that only where Angle.GetSub
                                // on points k-2, k and k+2 is at most melt_angle, and otherwise
                                // move the point MeltLock/256 of the way there.
                                if(d < 2 || Angle.GetSub(Point[prev2].x, Point[prev2].y, Point[o].x, Point[o].y, Point[next2].x, Point[next2].y) <= melt_angle) {
                                    Point[o].x = (Point[prev1].x + Point[next1].x) / 2;
                                    Point[o].y = (Point[prev1].y + Point[next1].y) / 2;
                                } else {
                                    Point[o].x += ((Point[prev1].x + Point[next1].x) / 2 - Point[o].x) * Param.MeltLock / 256;
                                    Point[o].y += ((Point[prev1].y + Point[next1].y) / 2 - Point[o].y) * Param.MeltLock / 256;
                                }
                            }
                            for(k = n - 1; k >= 0; k--) {
                                o = m + k;
                                if(Point[o].x < x_min || Point[o].x > x_max || Point[o].y < y_min || Point[o].y > y_max) {
                                    continue;
                                }
                                prev2 = m + CoreMath.Circular(k - 2, n);
                                next2 = m + CoreMath.Circular(k + 2, n);
                                prev1 = m + CoreMath.Circular(k - 1, n);
                                next1 = m + CoreMath.Circular(k + 1, n);
                                if(d < 2 || Angle.GetSub(Point[prev2].x, Point[prev2].y, Point[o].x, Point[o].y, Point[next2].x, Point[next2].y) <= melt_angle) {
                                    Point[o].x = (Point[prev1].x + Point[next1].x) / 2;
                                    Point[o].y = (Point[prev1].y + Point[next1].y) / 2;
                                } else {
                                    Point[o].x += ((Point[prev1].x + Point[next1].x) / 2 - Point[o].x) * Param.MeltLock / 256;
                                    Point[o].y += ((Point[prev1].y + Point[next1].y) / 2 - Point[o].y) * Param.MeltLock / 256;
                                }
                            }
                        }
                        for(k = 0; k < n; k++) {
                            bounds_new.SetBound(Point[m + k].x, Point[m + k].y);
                        }
                        bounds_new.FixBound();
                        for(k = 0; k < n; k++) {
                            // Long math keeps the coordinate times width product from overflowing
                            // while remapping into the old bounds.
                            Point[m + k].x = bounds_old.x1 + (int)((long)(Point[m + k].x - bounds_new.x1) * (long)bounds_old.Width() / (long)bounds_new.Width());
                            Point[m + k].y = bounds_old.y1 + (int)((long)(Point[m + k].y - bounds_new.y1) * (long)bounds_old.Height() / (long)bounds_new.Height());
                        }
                    }
                }
            }
        }

        //属性拡散(エンコードの工程で追加する)
        public unsafe void DiffuseAtr() {
            int i;
            int j, k, m, n;
            int o, p, q, a, b;
            fixed(VpPlaneAtrSt* _p = &PointAtr[0]) {
                for(j = Layer[NumberOfLayer].IndexPlane; j < Layer[NumberOfLayer].IndexPlane + Layer[NumberOfLayer].NumberOfPlane; j++) {
                    for(k = 0; k < Plane[j].NumberOfElement; k++) {
                        m = Plane[j].IndexElement + k;
                        o = Element[m];
                        n = Element[m + 1] - o;
                        // Runs Param.Atr passes per element, each sweeping forward and then
                        // backward.
                        for(i = 0; i < Param.Atr; i++) {
                            for(p = 0; p < n; p++) {
                                q = o + p;
                                a = o + CoreMath.Circular(p - 1, n);
                                b = o + CoreMath.Circular(p + 1, n);
                                // Focus and edge only rise, to at least the average of the two
                                // neighbours. For example, neighbours at 200 and 100 lift a point
                                // at 80 to 150.
                                _p[q].Focus = CoreMath.Max(_p[q].Focus, (byte)((_p[a].Focus + _p[b].Focus) / 2));
                                _p[q].Edge = CoreMath.Max(_p[q].Edge, (byte)((_p[a].Edge + _p[b].Edge) / 2));
                            }
                            for(p = n - 1; p >= 0; p--) {
                                q = o + p;
                                a = o + CoreMath.Circular(p - 1, n);
                                b = o + CoreMath.Circular(p + 1, n);
                                _p[q].Focus = CoreMath.Max(_p[q].Focus, (byte)((_p[a].Focus + _p[b].Focus) / 2));
                                _p[q].Edge = CoreMath.Max(_p[q].Edge, (byte)((_p[a].Edge + _p[b].Edge) / 2));
                            }
                        }
                    }
                }
            }
        }

        //デコード
        public unsafe void Decode(VpPlaneDecodeParam param) {

            //情報設定
            CoreBitmapLayer canvas = param.Common.Canvas;
            CorePalette palette = param.Common.Palette;

            //PolygonParamは毎回受け渡しするのではなく、グローバルで用意しておき差分を書き込む作戦
            PolygonParam.Bitmap = canvas;
            // PolygonParam is shared state, so the shadow pass and the main pass each overwrite
            // the fields they use.
            PolygonParam.IsScaled = true;
            PolygonParam.AjagScale = 16;
            PolygonParam.Bold = 0;

            //描画する
            if((param.LayerBit & 1) != 0) { //背景レイヤ
                // LayerBit bit 0 requests the background fill with the region's BackColor.
                canvas.Set(Region.BackColor.R, 2, null); //Pixel Function (R)
                canvas.Set(Region.BackColor.G, 1, null); //Pixel Function (G)
                canvas.Set(Region.BackColor.B, 0, null); //Pixel Function (B)
                if((param.WriteToCode & WRITE_CODE_INIT) != 0) {
                    canvas.Set(palette.BackCode, 6, null);//Pixel Function (Code)
                }
            }
            int m;
            int p, g, element, d, y, x;
            int dx, dy, wight;
            bool first, last;
            //影描画
            wight = param.ShadowWight;
            if(wight > 0) {
                // Shadow offset in 1/16 pixel, scaled by SizeR and applied as MoveX +dx and MoveY
                // -dy. For example, ShadowDist 3 and SizeR 4800 give 48, which is 3 pixels.
                dx = dy = 16 * param.ShadowDist * SizeR / 4800;
                // The shadow pass draws only alpha into byte 10, with RGB index -1 and no code;
                // byte 10 is cleared first.
                PolygonParam.IndexLayerRGB = -1; //RGB
                PolygonParam.IndexLayerAlpha = 10; //Alpha
                PolygonParam.Code = -1;
                PolygonParam.MoveX = dx;
                PolygonParam.MoveY = -dy;
                canvas.Set(0, 10, null); //影のレイヤ
                for(p = 0; p < NumberOfLayer; p++) {
                    // Layer p is drawn when LayerBit bit p+1 is set, since bit 0 is the
                    // background; planes outside param.MinFocus..MaxFocus are skipped.
                    if((param.LayerBit & 1 << p + 1) != 0) {
                        for(g = Layer[p].IndexPlane; g <= Layer[p].IndexPlane + Layer[p].NumberOfPlane - 1; g++) {
                            if(Plane[g].Focus >= param.MinFocus && Plane[g].Focus <= param.MaxFocus) {
                                PolygonParam.ColorA = Plane[g].A;
                                // A valid TblWightFocus scales alpha by its value for the plane
                                // focus divided by 255.
                                if(param.TblWightFocus.IsValid) {
                                    PolygonParam.ColorA = PolygonParam.ColorA * param.TblWightFocus.Tbl[Plane[g].Focus] / 255;
                                }
                                for(element = 0; element < Plane[g].NumberOfElement; element++) {
                                    // Marks the first and last element of each plane for
                                    // Polygon.Decode.
                                    if(element == 0) {
                                        first = true;
                                    } else {
                                        first = false;
                                    }
                                    if(element == Plane[g].NumberOfElement - 1) {
                                        last = true;
                                    } else {
                                        last = false;
                                    }
                                    d = Plane[g].IndexElement + element;
                                    PolygonParam.NumberOfPoint = Element[d + 1] - Element[d];
                                    PolygonParam.PolygonData = Point;
                                    PolygonParam.OffsetData = Element[d];
                                    Polygon.Decode(PolygonParam, first, last, false);
                                }
                            }
                        }
                    }
                }
                param.Common.CancelToken.ThrowIfCancellationRequested(); //Blur直前にキャンセルチェック
                if(param.ShadowDiffuse > 0) {
                    // Blur size is ShadowDiffuse scaled by SizeR/480, at least 1, with channels 10
                    // and 11 passed to Blur.
                    d = CoreMath.Max(1, param.ShadowDiffuse * SizeR / 480);
                    canvas.Blur(d, 10, 11, null);
                }
                param.Common.CancelToken.ThrowIfCancellationRequested(); //Blurの直後にキャンセルチェック
                fixed(byte* _t = &canvas.Bitmap[0]) {
                    for(y = 0; y < canvas.SizeY; y++) {
                        byte* t = _t + canvas.GetIndex(0, y, 0);
                        for(x = 0; x < canvas.SizeX; x++) {
                            // Darkens RGB by (alpha+1)/256: alpha 255 turns the pixel black, alpha
                            // 127 halves it, and alpha 0 is skipped.
                            m = t[10] + 1;
                            if(m > 1) {
                                t[2] = (byte)(t[2] - t[2] * m / 256);
                                t[1] = (byte)(t[1] - t[1] * m / 256);
                                t[0] = (byte)(t[0] - t[0] * m / 256);
                            }
                            t += canvas.SizeP;
                        }
                    }
                }
            }
            // The main pass draws colour at byte 0 with no alpha layer; when WriteToCode is
            // non-zero, 6 is passed as IndexLayerAlpha along with each plane's Code.
            PolygonParam.IndexLayerRGB = 0;
            PolygonParam.IndexLayerAlpha = -1;
            PolygonParam.Code = -1;
            PolygonParam.MoveX = 0;
            PolygonParam.MoveY = 0;
            if(param.WriteToCode != 0) {
                PolygonParam.IndexLayerAlpha = 6;
            }
            for(p = 0; p < NumberOfLayer; p++) { //レイヤ
                if((param.LayerBit & 1 << p + 1) != 0) {
                    for(g = Layer[p].IndexPlane; g <= Layer[p].IndexPlane + Layer[p].NumberOfPlane - 1; g++) {
                        if(Plane[g].Focus >= param.MinFocus && Plane[g].Focus <= param.MaxFocus) {
                            PolygonParam.ColorR = Plane[g].R;
                            PolygonParam.ColorG = Plane[g].G;
                            PolygonParam.ColorB = Plane[g].B;
                            PolygonParam.ColorA = Plane[g].A;
                            if(param.TblWightFocus.IsValid) {
                                PolygonParam.ColorA = PolygonParam.ColorA * param.TblWightFocus.Tbl[Plane[g].Focus] / 255;
                            }
                            if(param.WriteToCode != 0) {
                                PolygonParam.Code = Plane[g].Code;
                            }
                            for(element = 0; element < Plane[g].NumberOfElement; element++) { //要素
                                if(element == 0) {
                                    first = true;
                                } else {
                                    first = false;
                                }
                                if(element == Plane[g].NumberOfElement - 1) {
                                    last = true;
                                } else {
                                    last = false;
                                }
                                d = Plane[g].IndexElement + element;
                                PolygonParam.NumberOfPoint = Element[d + 1] - Element[d];
                                PolygonParam.PolygonData = Point;
                                PolygonParam.OffsetData = Element[d];
                                Polygon.Decode(PolygonParam, first, last, false);
                            }
                        }
                    }
                }
            }
        }
    }
}
