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
                    this.H = BRANENO.Lib.MathEx.CoreMath.Circular(168 + (126 * this.L / 0x100), COLOR_HUE_RANGE);
                    this.S = 0;
                    return;
                }
                if (this.L <= 0x80) {
                    this.S = 0xff * diff / sum;
                }
                else {
                    this.S = (0xff * diff) / ((510 - sum));
                }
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

        public void SetHsl(int h, int s, int l) {
            this.H = h;
            this.S = s;
            this.L = l;
            if (this.ColorSpace == COLOR_SPACE_HSL) {
                if (this.S == 0) {
                    this.R = this.G = this.B = this.MinV = this.MaxV = this.L;
                }
                else {
                    int num2;
                    int num3;
                    if (this.L < 0x80) {
                        num3 = (this.L * (0xff + this.S)) / 0xff;
                    }
                    else {
                        num3 = (this.L + this.S) - ((this.L * this.S) / 0xff);
                    }
                    num2 = (2 * l) - num3;
                    switch (this.H / 0x2a) {
                        case 0:
                            this.R = num3;
                            this.G = num2 + (((num3 - num2) * h) / 0x2a);
                            this.B = num2;
                            break;

                        case 1:
                            this.R = num2 + (((num3 - num2) * (0x54 - h)) / 0x2a);
                            this.G = num3;
                            this.B = num2;
                            break;

                        case 2:
                            this.R = num2;
                            this.G = num3;
                            this.B = num2 + (((num3 - num2) * (h - 0x54)) / 0x2a);
                            break;

                        case 3:
                            this.R = num2;
                            this.G = num2 + (((num3 - num2) * (0xa8 - h)) / 0x2a);
                            this.B = num3;
                            break;

                        case 4:
                            this.R = num2 + (((num3 - num2) * (h - 0xa8)) / 0x2a);
                            this.G = num2;
                            this.B = num3;
                            break;

                        case 5:
                            this.R = num3;
                            this.G = num2;
                            this.B = num2 + (((num3 - num2) * (COLOR_HUE_RANGE - h)) / 0x2a);
                            break;
                    }
                }
            }
            else {
                if (this.S == 0) {
                    this.R = this.G = this.B = this.MinV = this.MaxV = this.L;
                }
                else {
                    int num4;
                    if (this.L >= 0x80) {
                        num4 = (0xff - this.L) * 2;
                    }
                    else {
                        num4 = this.L * 2;
                    }
                    if (this.S > num4) {
                        this.S = num4;
                    }
                    int num5 = this.L + (this.S / 2);
                    int num6 = (2 * this.L) - num5;
                    switch (this.H / 0x2a) {
                        case 0:
                            this.R = num5;
                            this.G = num6 + (((num5 - num6) * h) / 0x2a);
                            this.B = num6;
                            break;

                        case 1:
                            this.R = num6 + (((num5 - num6) * (0x54 - h)) / 0x2a);
                            this.G = num5;
                            this.B = num6;
                            break;

                        case 2:
                            this.R = num6;
                            this.G = num5;
                            this.B = num6 + (((num5 - num6) * (h - 0x54)) / 0x2a);
                            break;

                        case 3:
                            this.R = num6;
                            this.G = num6 + (((num5 - num6) * (0xa8 - h)) / 0x2a);
                            this.B = num5;
                            break;

                        case 4:
                            this.R = num6 + (((num5 - num6) * (h - 0xa8)) / 0x2a);
                            this.G = num6;
                            this.B = num5;
                            break;

                        case 5:
                            this.R = num5;
                            this.G = num6;
                            this.B = num6 + (((num5 - num6) * (COLOR_HUE_RANGE - h)) / 0x2a);
                            break;
                    }
                }
            }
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

        public void SetCorrectiveCroma(int c) {
            if (this.ColorSpace == COLOR_SPACE_HCL) {
                if (this.L >= 0x80) {
                    int num = (0xff - this.L) * 2;
                    if (c > num) {
                        this.L = CoreMath.Max(0x80, this.L - ((c - num) / 2));
                        this.S = num;
                    }
                    else {
                        this.S = c;
                    }
                }
                else {
                    int num2 = this.L * 2;
                    if (c > num2) {
                        this.L = CoreMath.Min(0x80, this.L + ((c - num2) / 2));
                        this.S = num2;
                    }
                    else {
                        this.S = c;
                    }
                }
            }
        }

        public int Distance(int r, int g, int b) {
            return ((((((this.R - r) * (this.R - r)) + ((this.G - g) * (this.G - g))) + ((this.B - b) * (this.B - b)))));
        }
    }
}
