/*
 * Converts colors between the base class's RGB/HSL model and an X,Y,Z space. X and Y place hue and
 * saturation around a centre of 128, and Z carries lightness. Each HSL channel is first bent by a
 * piecewise-linear byte table. SetupColorSpace builds the forward tables from knot arrays and the
 * reverse tables by search, and the constructor runs it before any conversion. SetRgb and SetHsl
 * fill H, S, L through the base class and then derive X, Y, Z, while SetXyz goes the other way.
 * Distance compares a candidate color with the held one and puts every field back afterwards.
 */
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Geometric;

namespace BRANENO.Lib.Color
{
	public class CoreColorXYZ : CoreColor
	{
		public int				X, Y, Z;
		/// <summary>
		/// HH, SS and LL are H, S and L after the forward tables; X, Y and Z are built from them.
		/// </summary>
		public int				HH, SS, LL;
		/// <summary>
		/// Weights the Z difference in Distance by ScaleZ/256. It is 100 after ClearColorSpace and
		/// 460 after SetupColorSpace, so lightness counts about 1.8 times as much as X or Y.
		/// </summary>
		public int				ScaleZ;
		public byte[]			TblHslToXyzH	= new byte[256];
		public byte[]			TblXyzToHslH	= new byte[256];
		public byte[]			TblHslToXyzS	= new byte[256];
		public byte[]			TblXyzToHslS	= new byte[256];
		public byte[]			TblHslToXyzL	= new byte[256];
		public byte[]			TblXyzToHslL	= new byte[256];

		public CoreAngle		Angle			= new CoreAngle();

		/// <summary>
		/// Hue knots: 13 knots give 12 segments of 21 steps, which fill table entries 0 to 251.
		/// Entries 252 to 255 stay zero.
		/// </summary>
		private int[]			HslToXyzH	= new int[]{0,30,92,115,125,135,154,177,188
														   ,210,235,250,252};
		private int[]			HslToXyzS	= new int[]{0,40,90,120,140,160,180,200,256};
		private int[]			HslToXyzL	= new int[]{40,45,85,120,145,170,190,210,240};

		public CoreColorXYZ(int mode = COLOR_SPACE_HSL)
			: base(COLOR_SPACE_HSL)
		{
			ColorSpace		= mode;
			X	= Y	= Z	= HH = SS = LL = 0;
			SetupColorSpace();
		}

		/// <summary>
		/// Makes every table the identity, so HH, SS and LL equal H, S and L. Note that it also
		/// resets ScaleZ to 100.
		/// </summary>
		public void ClearColorSpace()
		{
			ScaleZ	= 100;
			for(int i = 0; i < 256; i++){
				TblHslToXyzH[i]	= TblXyzToHslH[i] = TblHslToXyzS[i] = TblXyzToHslS[i]
								= TblHslToXyzL[i] = TblXyzToHslL[i] = (byte)i;				
			}
		}

		public void SetupColorSpace()
		{
			int		j;

			// Segment i, step j lands at index i*21+j. For i=1 and j=10 the value is 30 + 62*10/21
			// = 59.
			for(int i = 0; i < 12; i++){
				for(j = 0; j < 21; j++){
					TblHslToXyzH[i * 21 + j]	= (byte)
						(HslToXyzH[i] + (HslToXyzH[i + 1] - HslToXyzH[i]) * j / 21);				}
			}
			// Reverse hue table: each entry holds the smallest input whose forward value reaches
			// that entry, or 251 if none does. Entries 252 to 255 are left at zero.
			for(int i = 0; i < 252; i++){
				TblXyzToHslH[i] = 251;
				for(j = 0; j < 252; j++){
					if(TblHslToXyzH[j] >= i){
						TblXyzToHslH[i] = (byte)j;
						break;
					}
				}
			}

			for(int i = 0; i < 8; i++){
				for(j = 0; j < 32; j++){
					TblHslToXyzS[i * 32 + j]	= (byte)
						(HslToXyzS[i] + (HslToXyzS[i + 1] - HslToXyzS[i]) * j / 32);
				}
			}
			for(int i = 0; i < 256; i++){
				// Rescales so the first knot maps to 0 and the last to 256. With S knots of 0 and
				// 256, every value stays as it was.
				TblHslToXyzS[i] = (byte)(256 * (TblHslToXyzS[i]-HslToXyzS[0])/(HslToXyzS[8]-HslToXyzS[0]));
			}
			for(int i = 0; i < 256; i++){
				TblXyzToHslS[i] = 255;
				for(j = 0; j < 256; j++){
					if(TblHslToXyzS[j] >= i){
						TblXyzToHslS[i] = (byte)j;
						break;
					}
				}
			}
	
			ScaleZ	= 460;
			for(int i = 0; i < 8; i++){
				for(j = 0; j < 32; j++){
					TblHslToXyzL[i * 32 + j]	= (byte)
						(HslToXyzL[i] + (HslToXyzL[i + 1] - HslToXyzL[i]) * j / 32);			
				}
			}
			for(int i = 0; i < 256; i++){
				// For L this stretches 40..240 onto 0..256. Entry 128 holds knot 145 and becomes
				// 256*105/200 = 134.
				TblHslToXyzL[i] = (byte)(256 * (TblHslToXyzL[i]-HslToXyzL[0])/(HslToXyzL[8]-HslToXyzL[0]));
			}
			for(int i = 0; i < 256; i++){
				TblXyzToHslL[i] = 255;
				for(j = 0; j < 256; j++){
					if(TblHslToXyzL[j] >= i){
						TblXyzToHslL[i] = (byte)j;
						break;
					}
				}
			}
		}

		public	void	SetRgb(int r,int g, int b)			// 0-255 * 3　値
		{
			base.SetRgb(r, g, b);
			HH = TblHslToXyzH[H];
			SS = TblHslToXyzS[S];
			LL = TblHslToXyzL[L];
			int		angle = 256 * HH / COLOR_HUE_RANGE;
			// The radius shrinks toward both lightness ends. At LL=128 and SS=255 it is
			// 255*128/256 = 127; at LL=0 it is 0.
			int		scale = SS * (128-System.Math.Abs(LL-128))/256;
			X		= 128 + Angle.CosX(angle,scale);
			Y		= 128 + Angle.SinX(angle,scale);
			Z		= LL;
		}

		public	void	SetHsl(int h,int s, int l)			// 0-255 * 3　値
		{
			base.SetHsl(h, s, l);
			HH = TblHslToXyzH[H];
			SS = TblHslToXyzS[S];
			LL = TblHslToXyzL[L];
			int		angle = 256 * HH / COLOR_HUE_RANGE;
			int		scale = SS * (128-System.Math.Abs(LL-128))/256;
			X		= 128 + Angle.CosX(angle,scale);
			Y		= 128 + Angle.SinX(angle,scale);
			Z		= LL;
		}

		public	void	SetXyz(int x, int y, int z)			// X,Y,Z　値
		{
			X	= x;
			Y	= y;
			Z	= z;
			// The hue comes from the angle of the offset from centre 128, scaled back to the hue
			// range. It is then turned back into base hue through the reverse table.
			HH	= COLOR_HUE_RANGE * Angle.GetAngle(x-128,y-128) / 256;
			int		h = TblXyzToHslH[HH];
			LL	= Z;
			int		l = TblXyzToHslL[LL];
			// d is the largest radius this lightness allows. It is held at 1 or more, so LL of 0
			// cannot divide by zero. The radius is truncated to an integer before scaling, and SS
			// is capped at 255.
			int		d = System.Math.Max(1,128-System.Math.Abs(LL-128));
			SS	= System.Math.Min(255,255 * (int)System.Math.Sqrt((x-128)*(x-128)+(y-128)*(y-128))/d);
			int		s = TblXyzToHslS[SS];
			// X, Y and Z keep the given values; only H, S, L and what the base class derives from
			// them are rebuilt.
			base.SetHsl(h,s,l);
		}

		/// <summary>
		/// Returns the squared X,Y,Z distance between the held color and r,g,b, with Z scaled by
		/// ScaleZ/256. Offsets of 3, 4 and a Z offset of 10 with ScaleZ 460 give 9 + 16 + 17*17 =
		/// 314. SetRgb overwrites every field, so all fields are saved first and restored after.
		/// </summary>
		public int 	Distance(int r, int g, int b)
		{
			int		r0 = R;
			int		g0 = G;
			int		b0 = B;
			int		h0 = H;
			int		s0 = S;
			int		l0 = L;
			int		x0 = X;
			int		y0 = Y;
			int		z0 = Z;
			int		hh0 = HH;
			int		ss0 = SS;
			int		ll0 = LL;
			int		mi0 = MinV;
			int		mx0 = MaxV;
			SetRgb(r,g,b);
			int		distance;
			int		xx	= X - x0;
			int		yy	= Y - y0;
			int		zz	= ScaleZ * (Z - z0) / 256;
			distance	= xx * xx + yy * yy + zz * zz;
			R	= r0;
			G	= g0;
			B	= b0;
			H	= h0;
			S	= s0;
			L	= l0;
			X	= x0;
			Y	= y0;
			Z	= z0;
			HH	= hh0;
			SS	= ss0;
			LL	= ll0;
			MinV	= mi0;
			MaxV	= mx0;
			return distance;
		}

		/// <summary>
		/// Works like the other overload, but also returns the candidate's base H, S, L and its X,
		/// Y, Z before the held color is restored.
		/// </summary>
		public int 	Distance(int r, int g, int b, out int h, out int s, out int l, out int x, out int y, out int z)
		{
			int		r0 = R;
			int		g0 = G;
			int		b0 = B;
			int		h0 = H;
			int		s0 = S;
			int		l0 = L;
			int		x0 = X;
			int		y0 = Y;
			int		z0 = Z;
			int		hh0 = HH;
			int		ss0 = SS;
			int		ll0 = LL;
			int		mi0 = MinV;
			int		mx0 = MaxV;
			SetRgb(r,g,b);
			int		distance;
			int		xx	= X - x0;
			int		yy	= Y - y0;
			int		zz	= ScaleZ * (Z - z0) / 256;
			distance	= xx * xx + yy * yy + zz * zz;
			h			= H;
			s			= S;
			l			= L;
			x			= X;
			y			= Y;
			z			= Z;
			R	= r0;
			G	= g0;
			B	= b0;
			H	= h0;
			S	= s0;
			L	= l0;
			X	= x0;
			Y	= y0;
			Z	= z0;
			HH	= hh0;
			SS	= ss0;
			LL	= ll0;
			MinV	= mi0;
			MaxV	= mx0;
			return distance;
		}

	}
}
