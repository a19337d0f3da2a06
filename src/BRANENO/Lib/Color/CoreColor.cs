/*
 * Holds one colour both as R, G, B and as hue, saturation or chroma, and lightness, all as
 * integers, and converts between the two. ColorSpace, set by the constructor, picks HSL, where S
 * is saturation scaled to 0..255, or HCL, where S is the chroma max − min. SetRgb fills H, S and L
 * from R, G, B, and SetHsl does the reverse. Both leave MaxV and MinV as the largest and smallest
 * of R, G, B. Hue runs over 252 steps in six sectors of 42: red 0, yellow 42, green 84, blue 168.
 */
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Color {
    public class CoreColor {
        public const int COLOR_SPACE_HSL = 1;
        public const int COLOR_SPACE_HCL = 2;
        public const int COLOR_HUE_RANGE = 252;

        public int ColorSpace;
        public int R;
        public int G;
        public int B;
        public int H;
        public int S;
        public int L;
        public int MaxV;
        public int MinV;

        public CoreColor(int mode = COLOR_SPACE_HSL) {
            this.ColorSpace = mode;
            this.R = this.G = this.B = this.H = this.S = this.L = this.MinV = this.MaxV = 0;
        }

        /// <summary>
        /// Takes R, G, B in 0..255. In HSL, (255, 0, 0) gives L (255 + 0 + 1)/2 = 128, S 255 ×
        /// 255/255 = 255 and H 0. (255, 255, 0) has G as its largest channel, so H = 84 + 42 × (0 −
        /// 255)/255 = 42.
        /// </summary>
        public void SetRgb(int r, int g, int b) {
            this.R = r;
            this.G = g;
            this.B = b;
            if (this.R > this.G) {
                if (this.B > this.R) {
                    this.MaxV = this.B;
                }
                else {
                    this.MaxV = this.R;
                }
                if (this.B < this.G) {
                    this.MinV = this.B;
                }
                else {
                    this.MinV = this.G;
                }
            }
            else {
                if (this.B > this.G) {
                    this.MaxV = this.B;
                }
                else {
                    this.MaxV = this.G;
                }
                if (this.B < this.R) {
                    this.MinV = this.B;
                }
                else {
                    this.MinV = this.R;
                }
            }
            if (this.ColorSpace == COLOR_SPACE_HSL) {
                int diff = (this.MaxV - this.MinV);
                int sum = this.MaxV + this.MinV;
                this.L = (sum + 1) / 2;

                if (diff == 0) {
                    // A grey has no hue, so H is derived from lightness instead, as 168 + 126 ×
                    // L/256 passed through CoreMath.Circular; L 128 gives 168 + 63.
                    this.H = BRANENO.Lib.MathEx.CoreMath.Circular(168 + (126 * this.L / 0x100), COLOR_HUE_RANGE);
                    this.S = 0;
                    return;
                }
                // The spread is divided by max + min in the dark half and by 510 − (max + min) in
                // the light half. A colour with min 0 or with max 255 therefore reaches S 255.
                if (this.L <= 0x80) {
                    this.S = 0xff * diff / sum;
                }
                else {
                    this.S = (0xff * diff) / ((510 - sum));
                }
                // When channels tie for the maximum, B wins over G and G over R.
                if (this.B == this.MaxV) {
                    this.H = BRANENO.Lib.MathEx.CoreMath.Circular(168 + ((0x2a * (this.R - this.G)) / diff), COLOR_HUE_RANGE);
                    return;
                }
                if (this.G == this.MaxV) {
                    this.H = BRANENO.Lib.MathEx.CoreMath.Circular(84 + ((0x2a * (this.B - this.R)) / diff), COLOR_HUE_RANGE);
                    return;
                }
                this.H = BRANENO.Lib.MathEx.CoreMath.Circular((0x2a * (this.G - this.B)) / diff, COLOR_HUE_RANGE);
            }
            else {
                // In HCL, S is the chroma and is not scaled by lightness: (255, 0, 0) gets 255 and
                // (128, 0, 0) gets 128.
                this.S = this.MaxV - this.MinV;
                this.L = (this.MaxV + this.MinV + 1) / 2;
                if (this.S == 0) {
                    this.H = BRANENO.Lib.MathEx.CoreMath.Circular(168 + (126 * this.L / 0x100), COLOR_HUE_RANGE);
                    return;
                }
                if (this.B == this.MaxV) {
                    this.H = BRANENO.Lib.MathEx.CoreMath.Circular(168 + ((0x2a * (this.R - this.G)) / this.S), COLOR_HUE_RANGE);
                    return;
                }
                if (this.G == this.MaxV) {
                    this.H = BRANENO.Lib.MathEx.CoreMath.Circular(84 + ((0x2a * (this.B - this.R)) / this.S), COLOR_HUE_RANGE);
                    return;
                }
                this.H = BRANENO.Lib.MathEx.CoreMath.Circular((0x2a * (this.G - this.B)) / this.S, COLOR_HUE_RANGE);
            }
        }

        /// <summary>
        /// Takes H in 0..251 and S, L in 0..255 and rebuilds R, G, B. L and S give the largest and
        /// smallest channel; H/42 picks the sector, which says which channel is which and where the
        /// middle one lies between them. H/42 above 5 matches no case, and R, G, B keep their
        /// earlier values.
        /// </summary>
        public void SetHsl(int h, int s, int l) {
            this.H = h;
            this.S = s;
            this.L = l;
            if (this.ColorSpace == COLOR_SPACE_HSL) {
                if (this.S == 0) {
                    this.R = this.G = this.B = this.MinV = this.MaxV = this.L;
                }
                else {
                    int min;
                    int max;
                    if (this.L < 0x80) {
                        // Example: H 42, S 255, L 128 gives max 128 + 255 − 128 = 255 and min 2 ×
                        // 128 − 255 = 1. Sector 1 then sets R 1 + 254 × 42/42 = 255, G 255 and B
                        // 1, a yellow.
                        max = (this.L * (0xff + this.S)) / 0xff;
                    }
                    else {
                        max = (this.L + this.S) - ((this.L * this.S) / 0xff);
                    }
                    min = (2 * l) - max;
                    switch (this.H / 0x2a) {
                        case 0:
                            this.R = max;
                            this.G = min + (((max - min) * h) / 0x2a);
                            this.B = min;
                            break;

                        case 1:
                            this.R = min + (((max - min) * (0x54 - h)) / 0x2a);
                            this.G = max;
                            this.B = min;
                            break;

                        case 2:
                            this.R = min;
                            this.G = max;
                            this.B = min + (((max - min) * (h - 0x54)) / 0x2a);
                            break;

                        case 3:
                            this.R = min;
                            this.G = min + (((max - min) * (0xa8 - h)) / 0x2a);
                            this.B = max;
                            break;

                        case 4:
                            this.R = min + (((max - min) * (h - 0xa8)) / 0x2a);
                            this.G = min;
                            this.B = max;
                            break;

                        case 5:
                            this.R = max;
                            this.G = min;
                            this.B = min + (((max - min) * (COLOR_HUE_RANGE - h)) / 0x2a);
                            break;
                    }
                }
            }
            else {
                if (this.S == 0) {
                    this.R = this.G = this.B = this.MinV = this.MaxV = this.L;
                }
                else {
                    int maxC;
                    // Chroma is capped by how far L sits from black or white. L 200 allows 2 × 55
                    // = 110, so S 200 is stored as 110, giving max 255 and min 145.
                    if (this.L >= 0x80) {
                        maxC = (0xff - this.L) * 2;
                    }
                    else {
                        maxC = this.L * 2;
                    }
                    if (this.S > maxC) {
                        this.S = maxC;
                    }
                    int max = this.L + (this.S / 2);
                    int min = (2 * this.L) - max;
                    switch (this.H / 0x2a) {
                        case 0:
                            this.R = max;
                            this.G = min + (((max - min) * h) / 0x2a);
                            this.B = min;
                            break;

                        case 1:
                            this.R = min + (((max - min) * (0x54 - h)) / 0x2a);
                            this.G = max;
                            this.B = min;
                            break;

                        case 2:
                            this.R = min;
                            this.G = max;
                            this.B = min + (((max - min) * (h - 0x54)) / 0x2a);
                            break;

                        case 3:
                            this.R = min;
                            this.G = min + (((max - min) * (0xa8 - h)) / 0x2a);
                            this.B = max;
                            break;

                        case 4:
                            this.R = min + (((max - min) * (h - 0xa8)) / 0x2a);
                            this.G = min;
                            this.B = max;
                            break;

                        case 5:
                            this.R = max;
                            this.G = min;
                            this.B = min + (((max - min) * (COLOR_HUE_RANGE - h)) / 0x2a);
                            break;
                    }
                }
            }
            // MaxV and MinV are recomputed from the new R, G, B in the same way SetRgb does.
            if (this.R > this.G) {
                if (this.B > this.R) {
                    this.MaxV = this.B;
                }
                else {
                    this.MaxV = this.R;
                }
                if (this.B < this.G) {
                    this.MinV = this.B;
                }
                else {
                    this.MinV = this.G;
                }
            }
            else {
                if (this.B > this.G) {
                    this.MaxV = this.B;
                }
                else {
                    this.MaxV = this.G;
                }
                if (this.B < this.R) {
                    this.MinV = this.B;
                }
                else {
                    this.MinV = this.R;
                }
            }
        }

        /// <summary>
        /// HCL only. Sets S to the chroma c; when L can't hold that much, it moves L toward 128 by
        /// half the excess, never past 128, and sets S to the limit of the old L. Example: L 220
        /// and c 150 give a limit of 70, so L becomes 180 and S 70. R, G, B are not recomputed
        /// here.
        /// </summary>
        public void SetCorrectiveCroma(int c) {
            if (this.ColorSpace == COLOR_SPACE_HCL) {
                if (this.L >= 0x80) {
                    int maxC = (0xff - this.L) * 2;
                    if (c > maxC) {
                        this.L = CoreMath.Max(0x80, this.L - ((c - maxC) / 2));
                        this.S = maxC;
                    }
                    else {
                        this.S = c;
                    }
                }
                else {
                    int maxC = this.L * 2;
                    if (c > maxC) {
                        this.L = CoreMath.Min(0x80, this.L + ((c - maxC) / 2));
                        this.S = maxC;
                    }
                    else {
                        this.S = c;
                    }
                }
            }
        }

        /// <summary>
        /// Squared Euclidean distance in RGB, without the square root: (255, 0, 0) against (0, 0,
        /// 0) gives 65025.
        /// </summary>
        public int Distance(int r, int g, int b) {
            return ((((((this.R - r) * (this.R - r)) + ((this.G - g) * (this.G - g))) + ((this.B - b) * (this.B - b)))));
        }
    }
}
