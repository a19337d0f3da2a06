/*
 * Rasterizes round-ended thick polylines into a bitmap with anti-aliasing by counting covered
 * sub-pixels. Points are collected with AddPoint. Decode scales them to the sub-pixel grid and has
 * PreProcess compute each segment's two outer tangent lines and, per horizontal band, the runs of
 * segments that may cross it. Decode then sweeps every sub-pixel row and marks the span each
 * segment covers. When a pixel row's sub-rows are done, the counts become a coverage value that
 * blends the color into the RGB layers and sets the alpha layer. A point with negative radius ends
 * a stroke, so no segment starts from it.
 */
using System;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Draw {
	/// <summary>
	/// 太さを持つ折れ線（丸端付き）をアンチエイリアス付きで描画します。
	/// </summary>
	public class CoreDraw {
		/// <summary>
		/// Stroke points in order; only the first NumberOfPoint entries are live, and AddPoint
		/// grows the array by 1000 when it is full. A point with r &gt;= 0 forms a segment with the
		/// next point, and its cx/cy fields hold that segment's tangent endpoints after PreProcess.
		/// </summary>
		public CoreDrawPointSt[] Point = new CoreDrawPointSt[10000];
		public const int CORE_DRAW_BAND = 64;

		/// <summary>
		/// Per sub-pixel column, the number of covered sub-rows in the pixel row being built,
		/// capped at AjagScale; Decode passes it with AjagSizeX to CoreMath.InitArray before
		/// scanning.
		/// </summary>
		byte[] Ajag = new byte[100];
		/// <summary>
		/// Each entry is a run of consecutive segments overlapping one band: Offset is the first
		/// segment index and NumberOfData the run length.
		/// </summary>
		CoreDrawBandSt[] Band = new CoreDrawBandSt[100];

		/// <summary>
		/// NumberOfBand[b] counts band b's runs and OffsetBand[b] gives the index of its first run
		/// in Band.
		/// </summary>
		int[] NumberOfBand = new int[CORE_DRAW_BAND];
		int[] OffsetBand = new int[CORE_DRAW_BAND];
		/// <summary>
		/// Half-width table: the entries for radius r start at CircleScanIndex[r-1], one per row
		/// offset 0..r-1.
		/// </summary>
		int[] CircleScan = new int[100];
		int[] CircleScanIndex = new int[100];

		/// <summary>
		/// Decodeで渡された描画パラメーターです。
		/// </summary>
		private CoreDrawParam Param;
		/// <summary>
		///  描画が行われるキャンバスの横ピクセル数
		/// </summary>
		private int SizeX;
		/// <summary>
		///  描画が行われるキャンバスの縦ピクセル数
		/// </summary>
		private int SizeY;
		/// <summary>
		///  1ピクセルを縦横に分割する小画素の数
		/// </summary>
		private int AjagScale;
		/// <summary>
		/// 小画素の位置からピクセルの境界を判定するための値（ピクセル内で最後の小画素の位置）
		/// </summary>
		private int AjagMask;
		/// <summary>
		/// 1ピクセルあたりの小画素の総数
		/// </summary>
		private int AjagTotal;
		/// <summary>
		/// 小ピクセルでの横ピクセル数
		/// </summary>
		private int AjagSizeX;
		/// <summary>
		/// 小ピクセルでの縦ピクセル数
		/// </summary>
		private int AjagSizeY;
		/// <summary>
		/// 登録された描画点の数です
		/// </summary>
		public int NumberOfPoint;

		/// <summary>
		/// ビットマップの縦方向を64分割したバンドに登録された区間の総数です。
		/// </summary>
		private int NumberOfTotalBand;
		/// <summary>
		/// Largest radius the CircleScan table covers; it is zero until SetupCircleScan first runs.
		/// </summary>
		private int MaxCircleScanRadius;

		/// <summary>
		/// 描画点情報をクリアにして、２度目の描画に備えます。以前の描画情報は全部消えるので注意です
		/// </summary>
		public void ClearPoint() {
			// Only the count is reset; later AddPoint calls overwrite the old entries.
			this.NumberOfPoint = 0;
		}

		/// <summary>
		/// 描画点を追加します。
		/// </summary>
		/// <returns>点の数が上限を超えた場合はfalse</returns>
		/// <param name="data">Data.</param>
		/// <param name="resolution">Resolution.</param>
		public bool AddPoint(CoreDrawPointSt data, int resolution = -1) {
			if (this.NumberOfPoint >= this.Point.Length) {
				System.Array.Resize(ref this.Point, this.NumberOfPoint + 1000);
			}

			if (this.NumberOfPoint > 0) {
				// Consecutive break points collapse into one.
				if (data.r < 0 && this.Point[this.NumberOfPoint - 1].r < 0) {return true;}
				// A point at the same position replaces the previous one, which updates its radius
				// and break flag without making a zero-length segment.
				if (data.x == this.Point[this.NumberOfPoint - 1].x && data.y == this.Point[this.NumberOfPoint - 1].y) {
					this.Point[this.NumberOfPoint - 1] = data;
					return true;
				}
			}

			// 解像度を無視する場合、または前の点から解像度より離れている場合に追加する
			if (resolution < 0 || this.NumberOfPoint <= 0 || data.r < 0 || Math.Abs(data.x - this.Point[this.NumberOfPoint - 1].x) > resolution ||
				Math.Abs(data.y - this.Point[this.NumberOfPoint - 1].y) > resolution || this.Point[this.NumberOfPoint - 1].r < 0) {

				// Example with resolution 2 and previous point (10,10): (11,12) is skipped because
				// neither offset exceeds 2, while (13,10) is stored. Break points, and the point
				// after a break, are stored regardless of distance.
				this.Point[this.NumberOfPoint]= data;
				this.NumberOfPoint++;
				// The point is already stored when false is returned; false only signals that the
				// count passed 1,000,000.
				if (this.NumberOfPoint > 1000 * 1000) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// デコードの事前処理。以下の処理タスクを行っています。
		/// ①描画点の座標と半径に小ピクセルサイズの倍率を適用する
		/// ②各線分について、両端の円に接する2本の接線上の端点を求めておく
		/// ③ビットマップを縦に分割したバンドごとに、交差しうる線分の範囲を格納する
		/// </summary>
		public void PreProcess() {
			int i,j,r1,h,x1,y1,x2,y2,bandy,f;

			int maxR = 1;
			i = Param.IndexPointS;
			for (; i <= Param.IndexPointE; i++) {
				// 扱いやすく面倒なので、座標は拡大してしまう
				if (!Param.IsScaled) {
					// Points are scaled in place, so afterwards they are in sub-pixel units. Radii
					// keep their sign and become at least 1 in magnitude, so r = 0 becomes 1 and
					// the break flag survives.
					Point[i].x = AjagScale * Point[i].x;
					Point[i].y = AjagScale * Point[i].y;
					if (Point[i].r >= 0) {
						Point[i].r = CoreMath.Max(1, AjagScale * Point[i].r);
					}
					else {
						Point[i].r = CoreMath.Min(-1, AjagScale * Point[i].r);
					}
				}
				maxR = CoreMath.Max(maxR, Math.Abs(Point[i].r));
			}
			// 使用する最大半径まで円のスキャン幅を用意しておく
			this.SetupCircleScan(maxR);
			i = Param.IndexPointS;
			for (; i < Param.IndexPointE; i++) {
				x1 = Point[i].x;
				y1 = Point[i].y;
				r1 = Point[i].r;
				if (r1 >= 0) {
					x2 = Point[i + 1].x;
					y2 = Point[i + 1].y;
					h = Math.Abs(Point[i + 1].r);
					double a0,a1,a2,a3,a4,a5,a6,a,b,nx,ny,e,ox,oy,dx,dy,t1,t2;
					int cx1,cx2,cy1,cy2;
					// 接線
					a3 = y2 - y1;
					a2 = x2 - x1;
					a4 = a2 * a2;
					a5 = a3 * a3;
					// All four coordinates of a pair set to -1 mark a missing tangent, which
					// Decode tests for.
					Point[i].cx1 = Point[i].cy1 = -1;
					Point[i].cx2 = Point[i].cy2 = -1;
					Point[i].cx3 = Point[i].cy3 = -1;
					Point[i].cx4 = Point[i].cy4 = -1;
					for (j = 0; j < 2; j++) { // 接線は両側に2本出来るので２周する
						if (j == 0) {
							a0 = r1;
							a1 = h;
						}
						else {
							a0 = -r1;
							a1 = -h;
						}
						// The line n·p + e = 0 with unit normal n puts center 1 at signed distance
						// -a0 and center 2 at -a1, which requires n·(a2,a3) = -a. Pass 0 uses (r1,
						// h) and pass 1 uses (-r1, -h), giving the outer tangents on either side.
						a = a1 - a0;
						a6 = a4 + a5;
						b = a6 - a * a;
						// A solution needs the squared center distance to exceed a². Coincident
						// centers, or one circle inside the other, leave the pair at -1.
						if (b > 0 && a6 > 0) {
							// 判別式から両端の円に共通する接線の法線を求める
							b = Math.Sqrt(b);
							nx = (-a * a2 - a3 * b) / a6;
							ny = (-a * a3 + a2 * b) / a6;
							e = -(a0 + nx * x1 + ny * y1);
							// (ox, oy) = -e·n is the foot of the perpendicular from the origin,
							// used as the line's base point.
							ox = -nx * e;
							oy = -ny * e;

							// 両端の中心を接線上へ射影して端点とする
							dx = ny;
							dy = -nx;
							// Because n has unit length, a6 is 1 up to rounding. Example: radius-2
							// circles at (0,0) and (10,0) give n = (0,1), e = -2 and endpoints
							// (0,2) and (10,2); pass 1 gives (0,-2) and (10,-2).
							a6 = dx * dx + dy * dy;
							t1 = (dx * (x1 - ox) + dy * (y1 - oy)) / a6;
							t2 = (dx * (x2 - ox) + dy * (y2 - oy)) / a6;
							cx1 = (int)(ox + dx * t1);
							cy1 = (int)(oy + dy * t1);
							cx2 = (int)(ox + dx * t2);
							cy2 = (int)(oy + dy * t2);

							// 端点が両端の円の範囲内にある場合だけ採用する
							if (Math.Abs(cx1-x1) <= r1 && Math.Abs( cy1-y1) <= r1 && Math.Abs(cx2-x2) <= h && Math.Abs(cy2-y2) <= h) {
								if (j == 0) {
									Point[i].cx1 = cx1;
									Point[i].cy1 = cy1;
									Point[i].cx2 = cx2;
									Point[i].cy2 = cy2;
								}
								else {
									Point[i].cx3 = cx1;
									Point[i].cy3 = cy1;
									Point[i].cx4 = cx2;
									Point[i].cy4 = cy2;
								}
							}
						}
					}
				}
				else {
					// A break point starts no segment, so it gets no tangents.
					Point[i].cx1 = Point[i].cy1 = -1;
					Point[i].cx2 = Point[i].cy2 = -1;
					Point[i].cx3 = Point[i].cy3 = -1;
					Point[i].cx4 = Point[i].cy4 = -1;
				}
			}

			// 範囲指定
			NumberOfTotalBand = 0;
			// Example: SizeY 100 and AjagScale 4 give 400 sub-rows, and band 1 covers rows 6 to
			// 12. The bounds are inclusive, so neighbouring bands share a row.
			for (bandy = 0; bandy < CoreDraw.CORE_DRAW_BAND; bandy++) {
				this.NumberOfBand[bandy] = 0;
				this.OffsetBand[bandy] = NumberOfTotalBand;

				// 今の64個に分割した領域におけるy座標
				int sy = AjagScale * SizeY * bandy / CORE_DRAW_BAND;
				int ey = AjagScale * SizeY * (bandy + 1) / CORE_DRAW_BAND;
				f = 0; // 0:continue, 1:start
				i = Param.IndexPointS;
				for (; i < Param.IndexPointE; i++) {
					y1 = Point[i].y;
					h = Point[i].r;
					int sy2, ey2;
					// A segment's vertical extent spans both end circles, while a break point
					// covers only its own circle.
					if (h >= 0) {
						y2 = Point[i + 1].y;
						int r2 = Math.Abs(Point[i + 1].r);
						sy2 = CoreMath.Min(y1-h, y2-r2);
						ey2 = CoreMath.Max(y1+h, y2+r2);
					}
					else {
						h = Math.Abs(h);
						sy2 = y1-h;
						ey2 = y1+h;
					}

					// Consecutive overlapping segments form one run, so each stretch of the path
					// crossing the band is stored as an offset and a count.
					if (f == 0) {
						if (ey2 >= sy && sy2 <= ey) {
							// total count start
							this.NumberOfBand[bandy]++;
							Band[NumberOfTotalBand].Offset = i;
							Band[NumberOfTotalBand].NumberOfData = 0;
							f = 1;
						}
					}
					if (f != 0) {
						if (ey2 >= sy && sy2 <= ey) {
							Band[NumberOfTotalBand].NumberOfData++;
						}
						// 最後の線分は数えてから閉じる
						if (ey2 < sy || sy2 > ey || i == Param.IndexPointE-1) {
							// total count end
							NumberOfTotalBand++;
							// Band grows ahead of need, so the next run's slot is writable.
							if (NumberOfTotalBand >= Band.Length) {
								System.Array.Resize(ref Band, NumberOfTotalBand + 100);
							}
							f = 0;
						}
					}
				}
			}
		}

		/// <summary>
		///渡されたパラメータに基づいてデコード処理を行います。
		///以下のタスクを行っています。
		///① 小画素の倍率とマスク値を計算し、事前処理を行う
		///② 小画素の行ごとに線分と交差する範囲をスキャンしていく
		///③ 小画素の数から通常ピクセルの濃淡へ変換してビットマップへ合成する
		/// </summary>
		/// <param name="param">Parameter.</param>
		public unsafe void Decode(CoreDrawParam param) {
			this.Param = param;
			this.SizeX = this.Param.Bitmap.SizeX;
			this.SizeY = this.Param.Bitmap.SizeY;

			int a,i,j,k,h,x,y,x1,y1,x2,y2,r2,x3,x4,y3,y4,bx,offset;

			// 描画色と書き込み先のレイヤー位置
			int colR = this.Param.ColorR;
			int colG = this.Param.ColorG;
			int colB = this.Param.ColorB;
			// ColorA 0..255 becomes a multiplier of 1..256.
			int colA = Math.Min(256, this.Param.ColorA+1);
			// Channels are stored B, G, R upward from IndexLayerRGB; a negative layer index turns
			// that write off.
			int layerR = this.Param.IndexLayerRGB+2;
			int layerG = this.Param.IndexLayerRGB+1;
			int layerB = this.Param.IndexLayerRGB;
			int layerA = this.Param.IndexLayerAlpha;
			int layerF = this.Param.IndexLayerFocus;
			if (Param.TblWightFocus == null || !Param.TblWightFocus.IsValid) {
				layerF = -1;
			}
			Param.IndexPointS = CoreMath.MinMax(Param.IndexPointS, 0, this.NumberOfPoint-1);
			Param.IndexPointE = CoreMath.MinMax(Param.IndexPointE, 0, this.NumberOfPoint-1);
			// The range needs at least two points, that is, one segment.
			if (Param.IndexPointE - Param.IndexPointS <= 0) {
				return;
			}

			// AjagScale is bounded to 1..16 by CoreMath.MinMax. With 4, a pixel has 16 sub-pixels,
			// and AjagMask 3 marks the last sub-row or column of a pixel.
			AjagScale = CoreMath.MinMax(this.Param.AjagScale, 1, 16);
			AjagMask = AjagScale - 1;
			AjagTotal = AjagScale * AjagScale;
			AjagSizeX = AjagScale * SizeX;
			AjagSizeY = AjagScale * SizeY;

			CoreMath.InitArray(ref Ajag, (byte)0, AjagSizeX);

			// PreProcess must run after these settings, since it scales by AjagScale and lays out
			// bands from SizeY.
			PreProcess();

			// mi and ma track the touched columns of the current pixel row, so only that range is
			// flushed.
			int mi = AjagSizeX;
			int ma = 0;
			fixed (byte* ptr = &Param.Bitmap.Bitmap[0]) {

				// 小ピクセルサイズ ~ ビットマップ縦方向全域の数ループ。
				// 横切り処理なので、ビットマップのy座標を選び、交点を求める。
				int band;
				for (y = 0; y < AjagSizeY; y++) {

					// 縦方向に64分割しているので、とりあえずその分割のどのブロックなのか特定し…
					band = CORE_DRAW_BAND * y / AjagSizeY;

					// そのブロック内で交差しうる線分だけを見てループする。全点数で見てるわけじゃないから
					// 計算の回数は減って、負担が減っている。
					for (i = 0; i < NumberOfBand[band]; i++) {
						offset = Band[OffsetBand[band] + i].Offset;
						for (k = offset + Band[OffsetBand[band] + i].NumberOfData, j = offset; j < k; j++) {
							x1 = Point[j].x; // 描画点
							y1 = Point[j].y;
							h = Point[j].r;

							// 半径が正なら次の点との間を線分として扱う
							if (h >= 0) {
								x2 = Point[j+1].x;
								y2 = Point[j+1].y;
								r2 = Math.Abs(Point[j+1].r);

								// 以下に該当する線分は対象外。。。どの円とも交差しない判定
								if (!(y1-h > y && y2-r2 > y) && !(y1+h < y && y2+r2 < y)) {
									int f = AjagSizeX;
									int t = 0;

									// まずは丸端の領域の交点。横切りする
									if (y1-h <= y && y1+h >= y ) {
										bx = GetCircleScan(h, y1 - y);
										f = CoreMath.Min(f, x1 - bx);
										t = CoreMath.Max(t, x1 + bx);
									}

									// 線分の終端側の点も同様に丸端の領域の交点。横切りする
									if (y2-r2 <= y && y2+r2 >= y ) {
										bx = GetCircleScan(r2, y2 - y);
										f = CoreMath.Min(f, x2 - bx);
										t = CoreMath.Max(t, x2 + bx);
									}

									// A round-ended segment is convex, so its cross-section on a
									// row is one interval: the minimum and maximum over both cap
									// spans and both tangent crossings.
									for (a = 0; a < 2; a++) {
										if (a == 0) {
											x3 = Point[j].cx1;
											y3 = Point[j].cy1;
											x4 = Point[j].cx2;
											y4 = Point[j].cy2;
										}
										else {
											x3 = Point[j].cx3;
											y3 = Point[j].cy3;
											x4 = Point[j].cx4;
											y4 = Point[j].cy4;
										}

										if (x3 != -1 || y3 != -1 || x4 != -1 || y4 != -1) { // 接線が無ければ端点は全部-1 (左端・上端では有効な端点も負になる)
											// 接線の端点の間にある行なら、接線との交点を範囲に加える
											if (y > y3 && y < y4 || y > y4 && y < y3) {
												// A horizontal tangent is skipped; the caps cover
												// that row.
												if (y3 != y4) {
													// x lies on the line through (x3,y3) and (x4,y4),
													// and y = y3 gives x3. The products are computed in
													// long before dividing.
													if (x3 != x4) {
														// 斜めの接線
														x = (int)(((long)y * (x4-x3) + (long)x3*y4 - (long)x4*y3) / (y4-y3));
													}
													else {
														// 垂直の接線
														x = x3;
													}
													f = CoreMath.Min(f, x);
													t = CoreMath.Max(t, x);
												}
											}
										}
									}

									if (f <= t) {
										f = CoreMath.Max(0, f);
										t = CoreMath.Min(AjagSizeX - 1, t);
										for (x = f; x <= t; x++) {
											// The cap keeps a pixel's total at AjagTotal or less,
											// even where segments overlap in one sub-row.
											if (Ajag[x] < this.AjagScale) {
												Ajag[x]++;
											}
										}
										mi = CoreMath.Min(f, mi);
										ma = CoreMath.Max(t, ma);
									}
								}
							}
						}
					}

					// 1ピクセル分の小画素行をスキャンし終えたら、濃淡としてビットマップへ合成する
					if ((y % AjagScale) == AjagMask || y == AjagSizeY-1) {
						h = y / AjagScale;
						byte* d = ptr + Param.Bitmap.GetIndex(mi / AjagScale, h, 0);
						i = 0;
						for (x = mi; x <= ma; x++) {
							i += Ajag[x];
							// At a pixel's last column, or at ma, the sum i (0..AjagTotal) is
							// turned into coverage, so a pixel only partly inside mi..ma is
							// flushed with the part that was counted.
							if ((x % AjagScale) == AjagMask || x == ma) {
								// Example with AjagScale 4: a fully covered pixel has i = 16.
								// ColorA 127 gives colA 128 and i = 8, so the color moves halfway
								// from the old value and alpha becomes 128·8/16 = 64.
								i = i * colA / 256;
								if (i > 0) {
									if (layerF >= 0) {
										// The focus table, indexed by the pixel's focus byte,
										// scales coverage by (1+value)/256.
										i = i * (1 + Param.TblWightFocus.Tbl[d[layerF]])/256;
									}
									if (layerA >= 0) {
										// The alpha layer is overwritten rather than blended.
										d[layerA] = (byte)Math.Min(255, colA * i / AjagTotal);
									}
									if (layerB >= 0) {
										d[layerB] = (byte)(d[layerB] + (colB - d[layerB]) * i / AjagTotal);
										d[layerG] = (byte)(d[layerG] + (colG - d[layerG]) * i / AjagTotal);
										d[layerR] = (byte)(d[layerR] + (colR - d[layerR]) * i / AjagTotal);
									}
									i = 0;
								}
								d += this.Param.Bitmap.SizeP;
							}
							// Columns are cleared as they are read, which leaves Ajag ready for
							// the next pixel row.
							Ajag[x] = 0;
						}
						mi = AjagSizeX;
						ma = 0;
					}
				}
			}
		}

	    /// <summary>
	    /// 丸端の領域を小画素単位で横切りするため、半径ごとに円の各行における
	    /// 横方向の半幅を予め計算してキャッシュしておきます。
	    /// </summary>
	    /// <param name="maxR">Max r.</param>
		public void SetupCircleScan(int maxR) {
			int j,k,r;

			// The table is rebuilt from radius 1 only when a larger radius is requested; smaller
			// requests reuse it.
			if (maxR > MaxCircleScanRadius) {
				MaxCircleScanRadius = maxR;
				if (maxR > CircleScanIndex.Length)
					System.Array.Resize(ref this.CircleScanIndex, maxR);
				k = 0;
				for (r = 1; r <= maxR; r++) {
					// Radius r starts at offset 1+2+...+(r-1). Example: radius 3 starts at offset
					// 3 and stores floor(sqrt(9-j²)) for j = 0, 1, 2, that is 3, 2 and 2.
					this.CircleScanIndex[r-1] = k;
					if (k + r > this.CircleScan.Length)
						System.Array.Resize(ref this.CircleScan, k + r);
					for (j = 0; j < r; j++) {
						this.CircleScan[k+j] = (int)Math.Sqrt(r*r - j*j);
					}
					k += r;
				}
			}
		}

		/// <summary>
		/// Reads a circle's half-width at vertical offset y from the table. Radii below 1 and
		/// offsets of r or more give 0, and radii above the prepared maximum are read as that
		/// maximum.
		/// </summary>
		public int GetCircleScan(int r, int y) {
			if (r < 1) {
				return 0;
			}
			r = CoreMath.Min(MaxCircleScanRadius, r);
			y = Math.Abs(y);
			if (y >= r) {
				return 0;
			}
			y = CoreMath.Max(0, y);
			return this.CircleScan[this.CircleScanIndex[r-1]+y];
		}
	}
}
