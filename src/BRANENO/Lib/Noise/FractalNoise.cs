/*
 * Builds a 257 by 257 table of fractal noise by midpoint displacement and reads it back scaled to
 * a caller's area. Setup must run first: it sets MaxV and the per-level random ranges in Variance.
 * New then reads those while filling Tbl from the four corners inward, halving the cell size each
 * level. Smooth or SmoothTorus may average Tbl in place afterwards. Get and SmoothGet map a point
 * of the LenX by LenY area chosen in New onto Tbl: Get adds jitter of range Var, and SmoothGet
 * interpolates bilinearly.
 */
namespace BRANENO.Lib.Noise
{
    // フラクタルノイズ発生ルーチン

    public class FractalNoise
    {
        // フラクタルの深さ

        public const int FRACTAL_DEPTH = 8;

        // フラクタルノイズ配列の大きさ

        public const int FRACTAL_LENGTH = (1 << FRACTAL_DEPTH);

        // 補間用計算テーブルサイズ

        public const int INTER_LENGTH = 256;

        // 補間用計算テーブルシフト数

        public const int INTER_SHIFT = 8;

        // ノイズの最大値

        public int MaxV;

        // Ｇｅｔ実行時のＸ対象サイズ

        public int LenX;

        // Ｇｅｔ実行時のＹ対象サイズ

        public int LenY;

        // Ｇｅｔの結果に加える乱数幅

        public int Var;

        // フラクタルの分布

        private int[] Variance = new int[FRACTAL_DEPTH + 1];

        //内部で使用する作業用変数

        private int[,] Tbl = new int[FRACTAL_LENGTH + 1, FRACTAL_LENGTH + 1];
        /// <summary>
        /// Four cubic-convolution weight tables, scaled by 256 and indexed by the fraction t of a
        /// cell in 256 steps; Tbl1 to Tbl4 weigh the samples at distances 1+t, t, 1-t and 2-t.
        /// </summary>
        private int[] Tbl1 = new int[INTER_LENGTH];
        private int[] Tbl2 = new int[INTER_LENGTH];
        private int[] Tbl3 = new int[INTER_LENGTH];
        private int[] Tbl4 = new int[INTER_LENGTH];

        //使用する乱数

        private RandomMD Rand = new RandomMD();

        //
        // Ｐｕｂｌｉｃ関数
        //

        //*****************************************************************
        // コンストラクタ
        //*****************************************************************

        public FractalNoise()
        {
            for (int i = 0; i < INTER_LENGTH; i++)
            {
                double t0;
                double t = (double)i / INTER_LENGTH;
                t0 = 1.0 + t;
                Tbl1[i] = (int)(256.0 * (4.0 - 8.0 * t0 + 5.0 * t0 * t0 - t0 * t0 * t0));
                t0 = t;
                Tbl2[i] = (int)(256.0 * (1.0 - 2.0 * t0 * t0 + t0 * t0 * t0));
                t0 = 1.0 - t;
                Tbl3[i] = (int)(256.0 * (1.0 - 2.0 * t0 * t0 + t0 * t0 * t0));
                t0 = 2.0 - t;
                Tbl4[i] = (int)(256.0 * (4.0 - 8.0 * t0 + 5.0 * t0 * t0 - t0 * t0 * t0));
                // Tbl2 is replaced by what is left of 256 after the other three, so the four
                // weights of every index sum to exactly 256 despite truncation; at i = 0 the other
                // three are 0, so Tbl2 becomes 256.
                Tbl2[i] = INTER_LENGTH - (Tbl1[i] + Tbl3[i] + Tbl4[i]);
            }
        }

        //*****************************************************************
        // フラクタルノイズのセットアップ
        //
        // 与えられたフラクタル変数から、フラクタルノイズの分布を作成する
        //*****************************************************************

        public void Setup(double frac, int maxV = 255)
        {
            //フラクタルノイズの最大変化幅

            MaxV = maxV;

            //フラクタルの分布を決める
            for (int i = 0; i <= FRACTAL_DEPTH; i++)
            {
                // Level i gets a random range of MaxV·e^(-i·frac), so a larger frac makes fine
                // levels quieter; with frac 0.5 and MaxV 255, level 0 gets 255, level 1 gets 154
                // and level 8, used by Get, gets 4. A frac of 0 gives every level the full MaxV.
                Variance[i] = (int)(System.Math.Exp(-i * frac) * MaxV);
            }
        }

        //*****************************************************************
        // フラクタルノイズ配列を新規作成する
        //*****************************************************************

        public void New(int xlen, int ylen, bool torus = false, uint seed = 0)
        {
            // Sizes below 1 become 1, so Get and SmoothGet never divide by zero.
            LenX = System.Math.Max(1, xlen);
            LenY = System.Math.Max(1, ylen);
            // The finest range, Variance[FRACTAL_DEPTH], becomes the jitter Get adds; the eight
            // levels below use Variance[0] to Variance[7].
            Var = Variance[FRACTAL_DEPTH];

            //乱数にシードを与える

            if (seed != 0)
            {
                // With seed 0 the generator is not reseeded and continues from its current state,
                // so successive calls give different tables.
                Rand.Randomize(seed);
            }

            //四すみに値を与える
            Tbl[0, 0] = MaxV * Rand.RandomShift(24) / 256;
            Tbl[FRACTAL_LENGTH, 0] = MaxV * Rand.RandomShift(24) / 256;
            Tbl[0, FRACTAL_LENGTH] = MaxV * Rand.RandomShift(24) / 256;
            Tbl[FRACTAL_LENGTH, FRACTAL_LENGTH] = MaxV * Rand.RandomShift(24) / 256;

            int pos, posy;

            //ｚ軸までループ

            int depth = 0;
            // Cell size lenz runs 256, 128, ..., 2, eight levels in all, so depth reaches 7; each
            // level fills the edge midpoints and centre of every lenz cell, leaving cells of size
            // lenz/2 for the next.
            for (int lenz = FRACTAL_LENGTH; lenz >= 2; lenz /= 2)
            {
                //トーラスが指定されている場合
                if (torus)
                {
                    //境界部のデータをそろえる

                    for (int i = 0; i <= FRACTAL_LENGTH; i++)
                    {
                        // Column and row FRACTAL_LENGTH copy column and row 0, so the far edge
                        // repeats the near one. On the first level this also sets all four corners
                        // to Tbl[0,0]: i = 0 copies it to [256,0] and [0,256], and i = 256 copies
                        // [0,256] into [256,256].
                        Tbl[FRACTAL_LENGTH, i] = Tbl[0, i];
                        Tbl[i, FRACTAL_LENGTH] = Tbl[i, 0];
                    }
                }

                int len = lenz / 2;
                int var = Variance[depth];

                //y軸に対する走査

                for (posy = 0; posy < FRACTAL_LENGTH; posy += lenz)
                {
                    //ｘ軸に対する走査

                    for (pos = 0; pos < FRACTAL_LENGTH; pos += lenz)
                    {
                        //４点の平均値

                        int t0 = (Tbl[pos, posy] + Tbl[pos + lenz, posy]) / 2;
                        // t0 and t1 are the midpoints of the top and bottom edges, t2 and t3 of
                        // the left and right ones; each starts as the mean of that edge's two
                        // corners.
                        int t1 = (Tbl[pos, posy + lenz] + Tbl[pos + lenz, posy + lenz]) / 2;
                        int t2 = (Tbl[pos, posy] + Tbl[pos, posy + lenz]) / 2;
                        int t3 = (Tbl[pos + lenz, posy] + Tbl[pos + lenz, posy + lenz]) / 2;

                        //乱数を足して値を決める

                        t0 = System.Math.Max(0, System.Math.Min(MaxV, t0 + Rand.RandomPlusMinus(var)));
                        t1 = System.Math.Max(0, System.Math.Min(MaxV, t1 + Rand.RandomPlusMinus(var)));
                        t2 = System.Math.Max(0, System.Math.Min(MaxV, t2 + Rand.RandomPlusMinus(var)));
                        t3 = System.Math.Max(0, System.Math.Min(MaxV, t3 + Rand.RandomPlusMinus(var)));
                        // The centre averages the four new edge values, not the corners, and gets
                        // its own random offset before the same 0..MaxV clamp.
                        int t4 = System.Math.Max(0, System.Math.Min(MaxV, (t0 + t1 + t2 + t3) / 4 + Rand.RandomPlusMinus(var)));

                        // Neighbouring cells share edges, so a point is written twice and the
                        // later cell wins: the right edge t3 of the cell at pos is overwritten by
                        // the left edge t2 of the cell at pos + lenz, and a bottom edge t1 by the
                        // top edge t0 of the next row.
                        Tbl[pos + len, posy] = t0;
                        Tbl[pos + len, posy + lenz] = t1;
                        Tbl[pos, posy + len] = t2;
                        Tbl[pos + lenz, posy + len] = t3;
                        Tbl[pos + len, posy + len] = t4;
                    }
                }
                //次のフラクタルへ
                depth++;
            }
            //トーラスが指定されている場合、最後の段の境界部もそろえる
            if (torus)
            {
                // The last level wrote new midpoints on the far edges, so these are copied from
                // the near edges once more.
                for (int i = 0; i <= FRACTAL_LENGTH; i++)
                {
                    Tbl[FRACTAL_LENGTH, i] = Tbl[0, i];
                    Tbl[i, FRACTAL_LENGTH] = Tbl[i, 0];
                }
            }
        }

        //*****************************************************************
        // フラクタルノイズ配列のスムーシング
        //*****************************************************************
        public void Smooth(int loops)
        {
            // t1 and t2 hold the x and y offsets of the eight neighbours, going round from the
            // right; the point itself is left out of its own average.
            int[] t1 = new int[] { 1, 1, 0, -1, -1, -1, 0, 1 };
            int[] t2 = new int[] { 0, -1, -1, -1, 0, 1, 1, 1 };
            for (int j = 0; j < loops; j++)
            {
                // Tbl is updated in place, so later points average values already smoothed in this
                // pass, and each further loop smooths again.
                for (int i2 = 0; i2 <= FRACTAL_LENGTH; i2++)
                {
                    for (int i1 = 0; i1 <= FRACTAL_LENGTH; i1++)
                    {
                        int sum = 0;
                        int div = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            int x = i1 + t1[i];
                            int y = i2 + t2[i];
                            // Points on the border average only the neighbours inside the table: a
                            // corner averages 3, an edge point 5.
                            if (x >= 0 && x <= FRACTAL_LENGTH && y >= 0 && y <= FRACTAL_LENGTH)
                            {
                                sum += Tbl[x, y];
                                div++;
                            }
                        }
                        if (div > 0)
                        {
                            Tbl[i1, i2] = sum / div;
                        }
                        else
                        {
                            Tbl[i1, i2] = 0;
                        }
                    }
                }
            }
        }
        //*****************************************************************
        // フラクタルノイズ配列のスムーシング(トーラス)
        //*****************************************************************
        public void SmoothTorus(int loops)
        {
            int[] t1 = new int[] { 1, 1, 0, -1, -1, -1, 0, 1 };
            int[] t2 = new int[] { 0, -1, -1, -1, 0, 1, 1, 1 };
            for (int j = 0; j < loops; j++)
            {
                for (int i2 = 0; i2 <= FRACTAL_LENGTH; i2++)
                {
                    for (int i1 = 0; i1 <= FRACTAL_LENGTH; i1++)
                    {
                        int sum = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            int x1 = i1 + t1[i];
                            int y1 = i2 + t2[i];
                            // Offsets outside 0..FRACTAL_LENGTH wrap modulo FRACTAL_LENGTH + 1 =
                            // 257: x = -1 becomes 257 - 1 = 256 and x = 257 becomes 0, so every
                            // point averages all eight neighbours.
                            x1 = (x1 >= 0 ? x1 : FRACTAL_LENGTH + 1 - (-x1 % (FRACTAL_LENGTH + 1)));
                            x1 = (x1 <= FRACTAL_LENGTH ? x1 : (x1 % (FRACTAL_LENGTH + 1)));

                            y1 = (y1 >= 0 ? y1 : FRACTAL_LENGTH + 1 - (-y1 % (FRACTAL_LENGTH + 1)));
                            y1 = (y1 <= FRACTAL_LENGTH ? y1 : (y1 % (FRACTAL_LENGTH + 1)));

                            sum += Tbl[x1, y1];
                        }
                        Tbl[i1, i2] = sum / 8;
                    }
                }
            }
        }
        //*****************************************************************
        // フラクタルノイズ参照ルーチン
        //
        // 参照位置は与えられた値を、ＬＥＮ（ＦＲＡＣＴＡＬ＿ＬＥＮＧＴＨ）
        // で除算した値を参照位置とし、そこにランダムな乱数を足して返す。
        //*****************************************************************

        public int Get(int x, int y)
        {
            // The caller's coordinate is scaled onto the table and held within 0..FRACTAL_LENGTH -
            // 1: with LenX 512, x = 300 reads column 300·256/512 = 150. The far row and column 256
            // are never read here.
            x = BRANENO.Lib.MathEx.CoreMath.MinMax(x * FRACTAL_LENGTH / LenX, 0, FRACTAL_LENGTH - 1);
            y = BRANENO.Lib.MathEx.CoreMath.MinMax(y * FRACTAL_LENGTH / LenY, 0, FRACTAL_LENGTH - 1);
            // Each call draws a fresh offset of range Var, so the same point can return different
            // values; the result is held within 0..MaxV.
            return (System.Math.Min(MaxV, System.Math.Max(0, Tbl[x, y] + Rand.RandomPlusMinus(Var))));
        }

        //*****************************************************************
        // フラクタルノイズ参照ルーチン(補間)
        //
        // 参照位置は与えられた値を、ＬＥＮ（ＦＲＡＣＴＡＬ＿ＬＥＮＧＴＨ）
        // で除算した値を参照位置とし、値を補間して返す。
        //*****************************************************************
        //
        //  Tjk---Tj1k
        //  |       |
        // Tjk1---Tj1k1
        //

        public int SmoothGet(int x, int y)
        {
            // x and y are held within 0..LenX and 0..LenY, so the cell index below stays within
            // 0..FRACTAL_LENGTH.
            BRANENO.Lib.MathEx.CoreMath.MinMaxLimit(ref x, 0, LenX);
            BRANENO.Lib.MathEx.CoreMath.MinMaxLimit(ref y, 0, LenY);
            // Position in 256ths of a cell: with LenX 512, x = 301 gives 65536·301/512 = 38528,
            // whose low byte 128 is the fraction and 38528 / 256 = 150 the cell, so the result
            // lies halfway between columns 150 and 151.
            int x256 = (FRACTAL_LENGTH * INTER_LENGTH) * x / LenX;
            int y256 = (FRACTAL_LENGTH * INTER_LENGTH) * y / LenY;
            int x1, y1;
            int dx256 = x256 & 0xff;
            int dy256 = y256 & 0xff;
            x256 /= INTER_LENGTH;
            y256 /= INTER_LENGTH;

            // At x = LenX the cell is 256, the last column, which has no right neighbour, so both
            // points are that column and the fraction becomes a full cell.
            if (x256 < FRACTAL_LENGTH)
                x1 = (x256 + 1);
            else
            {
                x1 = x256;
                dx256 = INTER_LENGTH;
            }
            if (y256 < FRACTAL_LENGTH)
                y1 = (y256 + 1);
            else
            {
                y1 = y256;
                dy256 = INTER_LENGTH;
            }
            int iTjk = Tbl[x256, y256];
            int iTj1k = Tbl[x1, y256];
            int iTjk1 = Tbl[x256, y1];
            int iTj1k1 = Tbl[x1, y1];
            // Rows y256 and y1 are first interpolated along x, then those two results along y.
            iTjk = iTjk + ((iTj1k - iTjk) * dx256 / INTER_LENGTH);
            iTjk1 = iTjk1 + ((iTj1k1 - iTjk1) * dx256 / INTER_LENGTH);
            iTjk = iTjk + ((iTjk1 - iTjk) * dy256 / INTER_LENGTH);
            return (iTjk);
        }
    }
}
