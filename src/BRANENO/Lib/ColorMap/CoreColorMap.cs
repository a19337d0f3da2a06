/*
 * Remaps an image's lightness and chroma so its distribution matches a requested one. Both
 * distributions are kept as 17x17 histograms, with lightness in rows and chroma in columns. The
 * source histogram is filled by AddSrc and closed by FixSrc. The requested histogram is built from
 * source histograms by AddReq, or read by LoadCore, and FixReq scales it to a total near 40000.
 * Each Fix call finds the occupied bounding rectangle and calls InitMap. InitMap builds a warp
 * grid (TransL, TransC) that stretches the source rectangle onto the requested one. OptimizeMap
 * then randomly nudges grid nodes while the histogram mismatch from GetDistance falls. Trans
 * applies the grid, hue table and optional channel tables to one pixel, and Exe runs the whole
 * chain over a bitmap.
 */
using BRANENO.Lib.File;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Table;
using BRANENO.Lib.Color;

namespace BRANENO.Lib.ColorMap
{
	public class CoreColorMap
	{
		/// <summary>
		/// The grid spacing in 0..255 units; arrays have GRIDSIZE+1 nodes per side, so value 255
		/// still has a node above it.
		/// </summary>
		public const int	GRIDSIZE	= 16;
		public const int	SAMPLES		= 200;
		/// <summary>
		/// A cell counts as occupied when its count exceeds total/EXISTDEV; for a total of 40000
		/// that is more than 40.
		/// </summary>
		public const int	EXISTDEV	= 1000;
		public const int	MINCROMA	= 1;

		public int			Distance;
		public string		Title		= "";

		public CoreRect		BoundSrc	= new CoreRect();
		public CoreRect		BoundReq	= new CoreRect();

		/// <summary>
		/// A negative value makes near-gray pixels take a hue derived from their lightness; zero or
		/// above is used as the hue directly.
		/// </summary>
		public int			DefaultHue	= -32;
		public int			MinCroma	= MINCROMA;
		public int			MinReqL;
		public int			MaxReqL;
		public int			MinReqC;
		public int			MaxReqC;

		public int			TotalHistSrc;
		public int			TotalHistReq;
		public int			MaxHistSrc;
		public int			MaxHistReq;
		public int[,]		HistSrc		= new int[GRIDSIZE+1,GRIDSIZE+1];
		public int[,]		HistReq		= new int[GRIDSIZE+1,GRIDSIZE+1];
		private int[,]		HistWork	= new int[GRIDSIZE+1,GRIDSIZE+1];
		/// <summary>
		/// Warp grid: each node holds the target lightness (TransL) and chroma (TransC), in 0..256,
		/// for that source node.
		/// </summary>
		public int[,]		TransL		= new int[GRIDSIZE+1,GRIDSIZE+1];
		public int[,]		TransC		= new int[GRIDSIZE+1,GRIDSIZE+1];
		/// <summary>
		/// Hue remap table, identity by default; it is indexed by base hue and saved with the
		/// request.
		/// </summary>
		public byte[]		TransH		= new byte[256];

		private CoreColorXYZ	Color		= new CoreColorXYZ();
		private RandomMD		Random		= new RandomMD();
		private CoreTable		TblTransR	= new CoreTable();
		private CoreTable		TblTransG	= new CoreTable();
		private CoreTable		TblTransB	= new CoreTable();
		private CoreTable		TblTransS	= new CoreTable();
		private CoreTable		TblTransL	= new CoreTable();

		public CoreColorMap()
		{
			InitSrc();
			InitReq();
			for(int i = 0; i < 256; i++){
				TransH[i]	= (byte)i;
			}
		}

		public	void	InitSrc()
		{
			TotalHistSrc	= MaxHistSrc	= 0;
			for(int l = 0; l <= GRIDSIZE; l++){
				for(int s = 0; s <= GRIDSIZE; s++){
					HistSrc[l, s]	= 0;
				}
			}
		}

		public	void	AddSrc(int r, int g, int b)
		{
			Color.SetRgb(r, g, b);
			int		l	= Color.LL;
			// Chroma is saturation times the lightness headroom. For LL=200 and SS=100 it is
			// 100*56/128 = 43. That gives lightness bin 17*200/256 = 13 and chroma bin 17*43/256 =
			// 2.
			int		s	= Color.SS * (128-System.Math.Abs(Color.LL-128))/128;
			l = (GRIDSIZE+1) * l / 256;
			s = (GRIDSIZE+1) * s / 256;
			HistSrc[l, s]++;
		}

		public	void	FixSrc()
		{
			TotalHistSrc	= MaxHistSrc	= 0;
			for(int l = 0; l <= GRIDSIZE; l++){
				for(int s = 0; s <= GRIDSIZE; s++){
					MaxHistSrc	= CoreMath.Max(MaxHistSrc, HistSrc[l, s]);
					TotalHistSrc += HistSrc[l, s];
				}
			}
			BoundSrc.InitBound();
			int		tt		= TotalHistSrc / EXISTDEV;
			for(int l = 0; l <= GRIDSIZE; l++){
				for(int s = 0; s <= GRIDSIZE; s++){
					if(HistSrc[l, s] > tt){
						// SetBound takes the chroma column first, so x spans chroma and y spans
						// lightness.
						BoundSrc.SetBound(s, l);
					}
				}
			}
			InitMap();
		}

		/// <summary>
		/// Smooths interior cells with weight 4/8 on the cell and 1/8 on each neighbour. Cells are
		/// updated in place, so later cells in a pass already see smoothed values. Border cells are
		/// not changed.
		/// </summary>
		public	void	DiffuseSrc(int loops=5)
		{
			for(int t = 0; t < loops; t++){
				for(int l = 1; l < GRIDSIZE; l++){
					for(int s = 1; s < GRIDSIZE; s++){
						HistSrc[l, s] = (4 * HistSrc[l, s] + HistSrc[l+1, s] + HistSrc[l-1, s] 
										+ HistSrc[l, s+1] + HistSrc[l, s-1]) / 8;
					}
				}
			}
			FixSrc();
		}

		/// <summary>
		/// Bilinear lookup between nodes 16 apart. l and c must stay below 256 so that the +1
		/// indices stay within 16. For example, l=40 reads rows 2 and 3 at 8/16 of the way.
		/// </summary>
		public	int		GetSrc(int l, int c)
		{
			int		h0, h1, rl, rc;
			int		hl	= l / GRIDSIZE;
			rl	= l % GRIDSIZE;
			int		hc	= c / GRIDSIZE;
			rc	= c % GRIDSIZE;
			h0	= HistSrc[hl, hc] + (HistSrc[hl, hc+1] - HistSrc[hl, hc]) * rc / GRIDSIZE;
			h1	= HistSrc[hl+1, hc] + (HistSrc[hl+1, hc+1] - HistSrc[hl+1, hc]) * rc / GRIDSIZE;
			h0	= h0 + (h1 - h0) * rl / GRIDSIZE;
			return h0;
		}

		public	void	InitReq()
		{
			TotalHistReq	= MaxHistReq	= 0;
			for(int l = 0; l <= GRIDSIZE; l++){
				for(int s = 0; s <= GRIDSIZE; s++){
					HistReq[l, s]	= 0;
				}
			}
		}

		/// <summary>
		/// Adds the current source histogram into the request, so several images can be pooled into
		/// one target before it is normalized.
		/// </summary>
		public	void	AddReq()
		{
			for(int l = 0; l <= GRIDSIZE; l++){
				for(int s = 0; s <= GRIDSIZE; s++){
					HistReq[l, s] += HistSrc[l, s];
				}
			}
			FixReq();
		}

		public	void	FixReq()
		{
			TotalHistReq	= MaxHistReq	= 0;
			for(int l = 0; l <= GRIDSIZE; l++){
				for(int s = 0; s <= GRIDSIZE; s++){
					MaxHistReq	= CoreMath.Max(MaxHistReq, HistReq[l, s]);
					TotalHistReq += HistReq[l, s];
				}
			}
			// Rescales to a total near 40000 so requests from differently sized images compare
			// alike. The long product avoids overflow: a cell of 500 in a total of 2000 becomes
			// 10000.
			long	total	= TotalHistReq;
			if(total > 0){
				TotalHistReq	= MaxHistReq	= 0;
				for(int l = 0; l <= GRIDSIZE; l++){
					for(int s = 0; s <= GRIDSIZE; s++){
						HistReq[l, s] = (int) ((long)HistReq[l, s] * 40000 / total);
						MaxHistReq	= CoreMath.Max(MaxHistReq, HistReq[l, s]);
						TotalHistReq += HistReq[l, s];
					}
				}
			}
			BoundReq.InitBound();
			int		tt		= TotalHistReq / EXISTDEV;
			for(int l = 0; l <= GRIDSIZE; l++){
				for(int s = 0; s <= GRIDSIZE; s++){
					if(HistReq[l, s] > tt){
						BoundReq.SetBound(s, l);
					}
				}
			}
			InitMap();
		}

		public	void	DiffuseReq(int loops=5)
		{
			for(int t = 0; t < loops; t++){
				for(int l = 1; l < GRIDSIZE; l++){
					for(int s = 1; s < GRIDSIZE; s++){
						HistReq[l, s] = (4 * HistReq[l, s] + HistReq[l+1, s] + HistReq[l-1, s] 
										+ HistReq[l, s+1] + HistReq[l, s-1]) / 8;
					}
				}
			}
			FixReq();
		}

		public	int		GetReq(int l, int c)
		{
			int		h0, h1, rl, rc;
			int		hl	= l / GRIDSIZE;
			rl	= l % GRIDSIZE;
			int		hc	= c / GRIDSIZE;
			rc	= c % GRIDSIZE;
			h0	= HistReq[hl, hc] + (HistReq[hl, hc+1] - HistReq[hl, hc]) * rc / GRIDSIZE;
			h1	= HistReq[hl+1, hc] + (HistReq[hl+1, hc+1] - HistReq[hl+1, hc]) * rc / GRIDSIZE;
			h0	= h0 + (h1 - h0) * rl / GRIDSIZE;
			return h0;
		}

		/// <summary>
		/// Starts from the identity grid. When both histograms have counts, it maps the source
		/// rectangle linearly onto the requested one. For a source y1=2 with height 8 (sy=32,
		/// sh=128) and a request y1=4 with height 4 (ry=64, rh=64), node value 160 becomes 64 +
		/// 64*128/128 = 128. MinReqL..MaxReqC are refreshed only in that case. The result's
		/// distance becomes the baseline OptimizeMap must beat.
		/// </summary>
		public	void	InitMap()
		{
			int		l, s;
			for(l = 0; l <= GRIDSIZE; l++){
				for(s = 0; s <= GRIDSIZE; s++){
					TransL[l, s]	= 256 * l / GRIDSIZE;
					TransC[l, s]	= 256 * s / GRIDSIZE;
				}
			}
			Distance	= 0;
			if(MaxHistSrc > 0 && MaxHistReq > 0){
				MinReqL	=  255 * BoundReq.y1 / GRIDSIZE;
				MaxReqL	=  255 * BoundReq.y2 / GRIDSIZE;
				MinReqC	=  255 * BoundReq.x1 / GRIDSIZE;
				MaxReqC	=  255 * BoundReq.x2 / GRIDSIZE;
				int		sy = 256 * BoundSrc.y1 / GRIDSIZE;
				int		sh = 256 * BoundSrc.Height() / GRIDSIZE;
				int		sx = 256 * BoundSrc.x1 / GRIDSIZE;
				int		sw = 256 * BoundSrc.Width() / GRIDSIZE;
				int		ry = 256 * BoundReq.y1 / GRIDSIZE;
				int		rh = 256 * BoundReq.Height() / GRIDSIZE;
				int		rx = 256 * BoundReq.x1 / GRIDSIZE;
				int		rw = 256 * BoundReq.Width() / GRIDSIZE;
				if(sh > 0 && sw > 0){
					for(l = 0; l <= GRIDSIZE; l++){
						for(s = 0; s <= GRIDSIZE; s++){
							TransL[l, s]	= ry + rh * (TransL[l, s] - sy) / sh;
							TransL[l, s]	= CoreMath.MinMax(TransL[l, s], 0, 256);
							TransC[l, s]	= rx + rw * (TransC[l, s] - sx) / sw;
							TransC[l, s]	= CoreMath.MinMax(TransC[l, s], 0, 256);
						}
					}
				}
				Distance	= GetDistance();
			}
		}

		/// <summary>
		/// Bilinear interpolation of the warp grid at (l,c), clamped to the requested ranges.
		/// Inputs must be below 256 for the +1 node lookups.
		/// </summary>
		public	void	TransLC(ref int l, ref int c)
		{
			int		hl	= l / GRIDSIZE;
			int		rl	= l % GRIDSIZE;
			int		hc	= c / GRIDSIZE;
			int		rc	= c % GRIDSIZE;
			int		h0	= TransL[hl, hc] + (TransL[hl, hc+1] - TransL[hl, hc]) * rc / GRIDSIZE;
			int		h1	= TransL[hl+1, hc] + (TransL[hl+1, hc+1] - TransL[hl+1, hc]) * rc / GRIDSIZE;
			l	= h0 + (h1 - h0) * rl / GRIDSIZE;
			l	= CoreMath.MinMax(l,MinReqL,MaxReqL);
			h0	= TransC[hl, hc] + (TransC[hl, hc+1] - TransC[hl, hc]) * rc / GRIDSIZE;
			h1	= TransC[hl+1, hc] + (TransC[hl+1, hc+1] - TransC[hl+1, hc]) * rc / GRIDSIZE;
			c	= h0 + (h1 - h0) * rl / GRIDSIZE;
			c	= CoreMath.MinMax(c,MinReqC,MaxReqC);
		}

		/// <summary>
		/// Pushes each source cell's count to the cell its warped node falls in and sums the
		/// squared gaps to the request. Each gap is divided by 100 as an integer, so gaps under 10
		/// add nothing. The result is 0 when either histogram is empty.
		/// </summary>
		public	int		GetDistance()
		{
			int		d	= 0;
			if(MaxHistSrc > 0 && MaxHistReq > 0){
				int		l, s, h;
				for(l = 0; l <= GRIDSIZE; l++){
					for(s = 0; s <= GRIDSIZE; s++){
						HistWork[l, s]	= 0;
					}
				}
				for(l = 0; l <= GRIDSIZE; l++){
					for(s = 0; s <= GRIDSIZE; s++){
						int		hl	= GRIDSIZE * TransL[l, s] / 256;
						int		hs	= GRIDSIZE * TransC[l, s] / 256;				
						// A warped value of 256 gives bin 16, the last row or column.
						HistWork[hl, hs]	+= HistSrc[l, s];
					}
				}
				for(l = 0; l <= GRIDSIZE; l++){
					for(s = 0; s <= GRIDSIZE; s++){
						h	= HistReq[l, s] - HistWork[l, s];
						d	+=  h * h / 100;
					}
				}
			}
			return d;
		}

		/// <summary>
		/// Random hill climbing: a node inside the requested rectangle gets a new value between its
		/// neighbours' values. The new value is kept only if GetDistance drops strictly below
		/// Distance; otherwise it is restored. A nonzero seed reseeds for repeatable results. Each
		/// try rebuilds the full distance, so cost grows with loops times the grid size.
		/// </summary>
		public	void	OptimizeMap(int loops,uint randomSeed=0)
		{
			if(MaxHistSrc>0 && MaxHistReq>0){
				if(randomSeed != 0){
					Random.Randomize(randomSeed);
				}
				int		d;
				int		y0	= 256 * BoundReq.y1 / GRIDSIZE;
				int		y1	= 256 * BoundReq.y2 / GRIDSIZE;
				int		x0	= 256 * BoundReq.x1 / GRIDSIZE;
				int		x1	= 256 * BoundReq.x2 / GRIDSIZE;
				// These are the request bounds in grid units; the multiply and divide by GRIDSIZE
				// cancel.
				int		Y0	= GRIDSIZE * BoundReq.y1 / GRIDSIZE;
				int		Y1	= GRIDSIZE * BoundReq.y2 / GRIDSIZE;
				int		X0	= GRIDSIZE * BoundReq.x1 / GRIDSIZE;
				int		X1	= GRIDSIZE * BoundReq.x2 / GRIDSIZE;
				for(int t = 0; t < loops; t++){
					int		l	= Random.RandomInt(GRIDSIZE);
					if(l < Y0 || l > Y1)
						continue;
					int		s	= Random.RandomInt(GRIDSIZE);
					if(s < X0 || s > X1)
						continue;
					int		highL, lowL, highC, lowC;
					// Nodes on the grid edge use the request bound itself as the missing
					// neighbour.
					if(l > 0){
						lowL	= TransL[l-1, s];
					}
					else{
						lowL	= y0;
					}
					if(l < GRIDSIZE){
						highL	= TransL[l+1, s];
					}
					else{
						highL	= y1;
					}
					if(s > 0){
						lowC	= TransC[l, s-1];
					}
					else{
						lowC	= x0;
					}
					if(s < GRIDSIZE){
						highC	= TransC[l, s+1];
					}
					else{
						highC	= x1;
					}
					int		sl	= TransL[l, s];
					int		ss	= TransC[l, s];
					TransL[l, s]	= lowL + Random.RandomInt(highL - lowL);
					TransC[l, s]	= lowC + Random.RandomInt(highC - lowC);
					d	= GetDistance();
					if(d < Distance){
						Distance	= d;
					}
					else{
						TransL[l, s]	= sl;
						TransC[l, s]	= ss;
					}
				}
			}
		}

		/// <summary>
		/// Copies the tables; a table whose IsValid is false is skipped later by Trans.
		/// </summary>
		public	void	SetTransTable(CoreTable tblR, CoreTable tblG, CoreTable tblB, CoreTable tblS, CoreTable tblL)
		{
			TblTransR.Copy(tblR);
			TblTransG.Copy(tblG);
			TblTransB.Copy(tblB);
			TblTransS.Copy(tblS);
			TblTransL.Copy(tblL);
		}

		public void Trans(ref int r, ref int g, ref int b, int wight)
		{
			Color.SetRgb(r, g, b);
			int		hh;
			// Pixels whose channel spread is under MinCroma count as gray, because their hue is
			// not stable.
			if(Color.MaxV - Color.MinV >= MinCroma){
				hh	= Color.HH;
			}
			else{
				hh	= DefaultHue;
				if(hh < 0){
					// Lightness picks the gray hue: LL=0 gives 168 and LL=255 gives 168 - 125 =
					// 43.
					hh	= 168 - 126 * Color.LL / 256;
				}
			}
			// HH is in table space, so it goes back to base hue before TransH remaps it.
			hh	= Color.TblXyzToHslH[hh];				
			hh	= TransH[hh];
			int		l	= Color.LL;
			int		s,c;
			int		mx	= 128-System.Math.Abs(l-128);
			c	= Color.SS * mx / 128;
			TransLC(ref l, ref c);
			// Saturation is recovered from warped chroma and lightness. At l=200 with c=43, mx=112
			// and s = 256*43/112 = 98. Where mx is 0 there is no room for saturation, so s is 0.
			mx	= 2*(128-System.Math.Abs(l-128));
			if(mx > 0){
				s	= CoreMath.Min(255, 256 * c / mx);
			}
			else{
				s	= 0;
			}
			// The optional S and L tables act in table space, before the reverse tables return
			// base saturation and lightness.
			if(TblTransS.IsValid){
				s	= Color.TblXyzToHslS[TblTransS.Tbl[s]];
			}
			else{
				s	= Color.TblXyzToHslS[s];
			}
			if(TblTransL.IsValid){
				l	= Color.TblXyzToHslL[TblTransL.Tbl[l]];
			}
			else{
				l	= Color.TblXyzToHslL[l];
			}
			Color.SetHsl(hh, s, l);
			if(TblTransR.IsValid){
				Color.R	= TblTransR.Tbl[Color.R];
			}
			if(TblTransG.IsValid){
				Color.G	= TblTransG.Tbl[Color.G];
			}
			if(TblTransB.IsValid){
				Color.B	= TblTransB.Tbl[Color.B];
			}
			// A wight of 256 replaces the pixel. Smaller values blend: with wight 128, r=100 and a
			// new value of 200, the result is 150.
			if(wight == 256){
				r	= Color.R;
				g	= Color.G;
				b	= Color.B;
			}
			else{
				r	= r + (Color.R - r)	* wight / 256;
				g	= g + (Color.G - g)	* wight / 256;
				b	= b + (Color.B - b)	* wight / 256;
			}
		}

		/// <summary>
		/// Same steps as the int overload, for byte channels read straight from a bitmap.
		/// </summary>
		public void Trans(ref byte r, ref byte g, ref byte b, int wight)
		{
			Color.SetRgb(r, g, b);
			int		hh;
			if(Color.MaxV - Color.MinV >= MinCroma){
				hh	= Color.HH;
			}
			else{
				hh	= DefaultHue;
				if(hh < 0){
					hh	= 168 - 126 * Color.LL / 256;
				}
			}
			hh	= Color.TblXyzToHslH[hh];				
			hh	= TransH[hh];
			int		l	= Color.LL;
			int		s,c;
			int		mx	= 128-System.Math.Abs(l-128);
			c	= Color.SS * mx / 128;
			TransLC(ref l, ref c);
			mx	= 2*(128-System.Math.Abs(l-128));
			if(mx > 0){
				s	= CoreMath.Min(255, 256 * c / mx);
			}
			else{
				s	= 0;
			}
			if(TblTransS.IsValid){
				s	= Color.TblXyzToHslS[TblTransS.Tbl[s]];
			}
			else{
				s	= Color.TblXyzToHslS[s];
			}
			if(TblTransL.IsValid){
				l	= Color.TblXyzToHslL[TblTransL.Tbl[l]];
			}
			else{
				l	= Color.TblXyzToHslL[l];
			}
			Color.SetHsl(hh, s, l);
			if(TblTransR.IsValid){
				Color.R	= TblTransR.Tbl[Color.R];
			}
			if(TblTransG.IsValid){
				Color.G	= TblTransG.Tbl[Color.G];
			}
			if(TblTransB.IsValid){
				Color.B	= TblTransB.Tbl[Color.B];
			}
			if(wight == 256){
				r	= (byte)Color.R;
				g	= (byte)Color.G;
				b	= (byte)Color.B;
			}
			else{
				r	= (byte)((int)r + (Color.R - r)	* wight / 256);
				g	= (byte)((int)g + (Color.G - g)	* wight / 256);
				b	= (byte)((int)b + (Color.B - b)	* wight / 256);
			}
		}

		/// <summary>
		/// Does nothing until a request histogram exists. It rebuilds the source histogram from a
		/// 200x200 sample grid, optimizes with the fixed seed 777 so the same image gives the same
		/// map, and then transforms every pixel in place.
		/// </summary>
		public unsafe void	Exe(CoreBitmapLayer bitmap,int wight)
		{
			if(MaxHistReq <= 0){
				return;
			}
			fixed(byte* bitptr = &bitmap.Bitmap[0]){
				InitSrc();
				int		i,j;
				for(i = 0; i < SAMPLES;i++){
					for(j = 0; j < SAMPLES;j++){
						byte*	p	= bitptr + bitmap.GetIndex(bitmap.SizeX * j / SAMPLES, bitmap.SizeY * i / SAMPLES, 0);
						// Pixel bytes are in blue, green, red order, so red sits at offset 2.
						AddSrc(*(p+2),*(p+1),*p);
					}
				}
				FixSrc();
				OptimizeMap(10000,777);
				for(i = 0; i < bitmap.SizeY;i++){
					byte*	p	= bitptr + bitmap.GetIndex(0, i, 0);
					for(j = 0; j < bitmap.SizeX;j++){
						byte	r	= *(p + 2);
						byte	g	= *(p + 1);
						byte	b	= *(p + 0);
						Trans(ref r, ref g, ref b, wight);
						*(p+2)	= r;
						*(p+1)	= g;
						*(p+0)	= b;
						// SizeP is the byte step from one pixel to the next.
						p	+= bitmap.SizeP;
					}
				}
			}
		}

		public	bool	LoadCore(CoreFileData file)
		{
			if(!file.CheckID("CoreColorMap", 0)){
				return false;
			}
			// Data starts after the 16-byte name field, in the order SaveCore writes it.
			file.InitPointer(16);
			TotalHistReq		= file.GetInt32();
			MaxHistReq			= file.GetInt32();
			BoundReq.x1			= file.GetInt32();
			BoundReq.y1			= file.GetInt32();
			BoundReq.x2			= file.GetInt32();
			BoundReq.y2			= file.GetInt32();
			DefaultHue			= file.GetInt32();
			MinCroma			= file.GetInt32();
			file.GetByteArray(TransH,256 , 0);
			for(int i = 0; i <= GRIDSIZE; i++){
				for(int j = 0; j <= GRIDSIZE; j++){
					HistReq[i, j]	= file.GetInt32();
				}
			}
			// Rebuilds the warp grid from the loaded request and the current source histogram.
			InitMap();
			return true;
		}

		/// <summary>
		/// Only the request side, hue table and gray settings are written. The source histogram,
		/// warp grid and channel tables are not. The request histogram is written as 289 ints in
		/// row order.
		/// </summary>
		public	void	SaveCore(CoreFileData file)
		{
			file.InitPointer(0);
			file.SetName("CoreColorMap",16);
			file.SetInt32(TotalHistReq);
			file.SetInt32(MaxHistReq);
			file.SetInt32(BoundReq.x1);
			file.SetInt32(BoundReq.y1);
			file.SetInt32(BoundReq.x2);
			file.SetInt32(BoundReq.y2);
			file.SetInt32(DefaultHue);
			file.SetInt32(MinCroma);
			file.SetByteArray(TransH,256 , 0);
			for(int i = 0; i <= GRIDSIZE; i++){
				for(int j = 0; j <= GRIDSIZE; j++){
					file.SetInt32(HistReq[i, j]);
				}
			}
		}
	}
}
