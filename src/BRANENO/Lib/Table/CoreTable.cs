/*
 * Builds and holds a 256-entry byte lookup table that maps input levels 0–255 to output levels.
 * Init sets the identity and refreshes the IsEffective and IsFlat flags through Update. Sigmoid,
 * TwinSigmoid, Connect, Gauss and FlatHistgram overwrite Tbl but do not call Update, so the caller
 * must call it afterwards if it relies on the flags. TwinSigmoid and FlatHistgram call Sigmoid
 * internally and then overwrite Tbl again.
 */
using System;

using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Table
{
    public class CoreTable
    {
        private const int MAXVAL = 255;
        private const int SIZE = MAXVAL + 1;

        public bool IsValid;
        /// <summary>
        /// True when any entry differs from its index, meaning the table changes some input.
        /// </summary>
        public bool IsEffective;    // Not Single
        /// <summary>
        /// True when every entry equals its neighbour, meaning the table outputs a single constant.
        /// </summary>
        public bool IsFlat;         // 補正ない状態

        public byte[] Tbl = new byte[SIZE];
        /// <summary>
        /// Scratch space for TwinSigmoid, which calls Sigmoid twice and so cannot build its result
        /// in Tbl.
        /// </summary>
        private byte[] Work = new byte[SIZE];

        public CoreTable()
        {
            IsValid = false;
            Init();
        }

        /* -------------------------
            ** 状態初期化 **
        --------------------------- */
        public void Init()
        {
            for (int i=0; i<SIZE; ++i)
            {
                Tbl[i] = (byte)i;
            }

            // テーブル状態解析
            Update();
        }

        /* -------------------------
            ** テーブル状態解析 **
        --------------------------- */
        public void Update()
        {
            // Both flags are derived only from Tbl; the identity gives false and false.
            IsEffective = false;
            IsFlat = true;
            for (int i = 0; i < SIZE; ++i)
            {
                if (i != Tbl[i])
                {
                    IsEffective = true;
                }
                if (i > 0 && Tbl[i] != Tbl[i - 1])
                {
                    IsFlat = false;
                }
            }
        }

        /* -------------------------
            ** コピー **
        --------------------------- */
        public void Copy(CoreTable other)
        {
            this.IsValid = other.IsValid;
            this.IsEffective = other.IsEffective;
            this.IsFlat = other.IsFlat;
            for (int i = 0; i < SIZE; ++i)
            {
                this.Tbl[i] = other.Tbl[i];
            }
        }

        /// <summary>
        /// The caller's array must hold at least 256 entries.
        /// </summary>
        public void Out(byte[] tbl)
        {
            for (int i = 0; i < SIZE; ++i)
            {
                tbl[i] = this.Tbl[i];
            }
        }

        /* -------------------------
            ** シグモイド関数作成 **
        --------------------------- */
        public void Sigmoid(double p, double m, double vmin, double vmax)
        {
            //結果を255倍
            vmin *= MAXVAL;
            vmax *= MAXVAL;

            bool isInverse;
            int i;
            int x;
            // When the range collapses, the table becomes the constant output, clamped to 0–255.
            if (vmin == vmax)
            {
                x = CoreMath.MinMax((int)vmin, 0, MAXVAL);
                for (i = 0; i <= MAXVAL; i++)
                {
                    Tbl[i] = (byte)x;
                }
                return;
            }

            // A near-zero slope gives a straight ramp from vmin to vmax: vmin 0 and vmax 1
            // reproduce the identity.
            if (Math.Abs(p) < 0.001)
            {
                for (i = 0; i <= MAXVAL; i++)
                {
                    x = (int)(vmin + (vmax - vmin) * i / MAXVAL);
                    Tbl[i] = (byte)CoreMath.MinMax(x, 0, MAXVAL);
                }
                return;
            }
            // A negative slope selects the inverse curve, which swaps the roles of input and
            // output.
            if (p < 0) { isInverse = true; p = -p; } else { isInverse = false; }

            //入力を255倍する
            m *= MAXVAL;

            double xd, d0;
            // dx is the raw curve value at input 255 and d0 is the value at input 0. xd rescales
            // so that input 0 maps exactly to vmin and input 255 maps exactly to vmax.
            double dx = (vmax - vmin) / (1 + Math.Exp(p * (m - MAXVAL)));
            d0 = (vmax - vmin) / (1 + Math.Exp(p * m));
            xd = (vmax - vmin) / (dx - d0);		
            for (i = 0; i <= MAXVAL; i++)
            {
                if (!isInverse)
                {
                    dx = vmin + xd *
                        ((vmax - vmin) / (1 + Math.Exp(p * (m - i))) - d0);
                }
                else
                {
                    // Solves the forward formula for the input. Where the log argument is not
                    // positive, the output is pinned to 0 below the midpoint and to 255 above it.
                    dx = 1 / (((i - vmin) / xd + d0) / (vmax - vmin)) - 1;
                    if (dx <= 0)
                    {
                        if (i < m) { dx = 0; } else { dx = MAXVAL; }
                    }
                    else
                    {
                        dx = m - Math.Log(dx) / p;
 		            }
                }
                // Rounds half up before clamping into a byte.
                if (dx - Math.Floor(dx) >= 0.5) { dx = Math.Ceiling(dx); }
                else { dx = Math.Floor(dx); }
                Tbl[i] = (byte)CoreMath.MinMax((int)dx, 0, MAXVAL);
            }
        }

        /* -------------------------
            ** 二重シグモイド関数作成 **
        --------------------------- */
        public void TwinSigmoid(double p, double m, double vmin, double vmax)
        {
            // The split point m is clamped to 0–1. The vmin and vmax arguments are passed to
            // Sigmoid as the midpoints of the two halves.
            CoreMath.MinMaxLimit(ref m, 0.0, 1.0);
	        int i;
	        int mx = (int)(MAXVAL * m);

	        // 暗部
	        Sigmoid(p, vmin, 0, 1);
	        for (i = 0; i < mx; i++)
            {
                // Resamples the full dark curve into inputs 0..mx-1 and scales its outputs by
                // mx/255. With m 0.5, mx is 127.
                Work[i] = (byte)((mx * Tbl[SIZE * i / mx]) / MAXVAL);
	        }
	        // 明部
	        Sigmoid(p, vmax, 0, 1);
	        for(i=0; i < MAXVAL - mx; i++)
            {
                // Squeezes the second curve into inputs and outputs from mx to 255, so the halves
                // meet at level mx.
                Work[mx + i] = (byte)(mx + ((MAXVAL - mx) * Tbl[SIZE * i / (MAXVAL - mx)] / MAXVAL));
	        }
            // The top entry is forced to 255 because the loops stop just short of it.
            Work[MAXVAL] = MAXVAL;

            // 転送
            for (i = 0; i < SIZE; i++)
            {
                Tbl[i] = Work[i];
            }
        }

        /* -------------------------
            ** テーブルの接合 **
            0〜MAXXが1で MAXX〜 が2のテーブル
        --------------------------- */
        public void Connect(byte[] tbl1, byte[] tbl2, byte mx, byte my)
        {
	        // Inputs below mx use tbl1 rescaled to outputs below my; the rest use tbl2 rescaled to
	        // my..256. With mx 0, only tbl2 is used.
	        for(int i=0; i < SIZE; i++)
            {
		        if( i < mx ){
			        Tbl[i] = (byte)((my*tbl1[SIZE*i/mx])/SIZE);
		        }
                else {
		            Tbl[i] = (byte)(my + (SIZE - my)*tbl2[SIZE*(i - mx)/(SIZE - mx)]/SIZE);
    	        }
            }
        }

        /* -------------------------
            ** ガウス関数 **
            q : 広狭パラメータ
            m : ピーク位置
        --------------------------- */
        public void Gauss(double q, double m, double vmin, double vmax)
        {	
	        m *= MAXVAL;
	        vmin *= MAXVAL;
	        vmax *= MAXVAL;

            int n;
	        // A width of q ≤ 0 leaves the table unchanged. Otherwise the output peaks at vmax at
	        // input m·255 and falls toward vmin.
	        if( q > 0 ){
		        double q2 = 2*q*q;
		        for(n=0; n <= MAXVAL; n++){
                    Tbl[n] = (byte)(vmin + (vmax - vmin) * Math.Exp(-((n - m) * (n - m)) / q2));
		        }
	        }
        }

        /* -------------------------
            ** ヒストグラムの平滑化
        --------------------------- */
        public void FlatHistgram(int[] hist, int smooth, double limitPower)
        {
            int n;

            int[] ihist = new int[SIZE];    // 積分ヒストグラム
            byte[] limitU = new byte[SIZE];    // 上限
            byte[] limitL = new byte[SIZE];    // 下限

            // A non-zero limitPower builds two sigmoid bounds, with midpoint 0 for the upper bound
            // and midpoint 1 for the lower one, so the equalised curve is kept between them.
            if( limitPower != 0 )
            {
                Sigmoid(limitPower,0,0,1);
                for(n=0; n<SIZE; ++n){
                    limitU[n] = Tbl[n];
                }
                Sigmoid(limitPower,1,0,1);
                for(n=0; n<SIZE; ++n){
			        limitL[n] = Tbl[n];
                }
            }

	        // 積分ヒストグラム
	        ihist[0] = hist[0];
	        // Each cumulative count includes its own level; hist must have at least 256 entries.
	        for(n=1; n<SIZE; ++n){
		        ihist[n] = ihist[n-1] + hist[n];
	        }
	        // The count at level 0 is excluded, so level 0 maps to 0 and the last level maps to
	        // 255.
	        var listmax = ihist[MAXVAL] - ihist[0];
	        if(listmax > 0){
		        for(n=0; n<SIZE; ++n){
			        // The 255L makes the product long, so large pixel counts cannot overflow int
			        // before the division.
			        Tbl[n] = (byte)((255L*(ihist[n]-ihist[0]))/listmax);
			        if( limitPower != 0 ){
				        CoreMath.MinMaxLimit(ref Tbl[n], limitL[n], limitU[n]);
			        }
		        }
	        }
            else
            {
                // If every pixel is at level 0 or the histogram is empty, the identity is used.
                for (n = 0; n < SIZE; ++n)
                {
                    Tbl[n] = (byte)n;
                }
            }

	        // スムーシング
	        if( smooth > 0){
		        // Pins the ends so smoothing cannot move black or white.
		        Tbl[0] = 0;
		        Tbl[MAXVAL] = MAXVAL;
		        for(int i=0; i<smooth; ++i){
			        for(n=1; n<MAXVAL; ++n){
				        // A forward pass of a 1-2-1 weighted average done in place, so each entry
				        // sees its already smoothed left neighbour.
				        Tbl[n] = (byte)((Tbl[n-1] + Tbl[n] + Tbl[n] + Tbl[n+1])/4);
			        }
			        // The backward pass balances the forward pass's bias, and each smooth count
			        // runs one pair of passes.
			        for(n=254; n>0; --n){
					    Tbl[n] = (byte)((Tbl[n-1] + Tbl[n] + Tbl[n] + Tbl[n+1])/4);
			        }
		        }
	        }
        }
    }
}
