using System;

using BRANENO.Lib.Geometric;

namespace BRANENO.Lib.Geometric
{
    //================================================================================
    //================================================================================
    /// <summary> Класс для вычислений всех пикселей, входящих в линию. </summary> 
    public class CoreDDA
    {
        public int X, Y; // Текущий пиксель
        private int L, L1, L2; // Текущий и всего линий
        private int Sx, Sy; // Текущие смещения для координат
        private int Bx, By; // Накопительные смещения для координат
        int S; // Точность
        bool IsIncludeLast; // Необходимость захвата конечной точки

        //------
        // Установить линию и получить точку первого пикселя
        public int Setup(int x1, int y1, int x2, int y2, bool isIncludeLast = false)
        {
            IsIncludeLast = isIncludeLast;

            int dx = Math.Abs(x2 - x1); int dy = Math.Abs(y2 - y1);
            int mx = (x1 == x2) ? 0 : ((x2 > x1) ? 1 : -1);
            int my = (y1 == y2) ? 0 : ((y2 > y1) ? 1 : -1);

            if (dx > dy) { L1 = dx; L2 = dy; Sx = mx; Sy = 0; Bx = 0; By = my; }
            else { L1 = dy; L2 = dx; Sx = 0; Sy = my; Bx = mx; By = 0; }

            X = x1; Y = y1;
            L = 0; S = L1 / 2;

            return L1;
        }
        // Получить очередной пиксель ( если пикселей больше нет, то false)
        public bool Next()
        {
            X += Sx; Y += Sy;
            S -= L2;
            if (S < 0) { S += L1; X += Bx; Y += By; }

            L++;
            if (L > L1 || (L == L1 && !IsIncludeLast)) return false;

            return true;
        }
    };

    //================================================================================
    //================================================================================
    /// <summary> Функции, выполняющие геометрические вычисления. </summary>
    public class CoreGeometric
    {
        // Расстояние от точки до прямой, заданой двумя точками
        public static double DistancePointToLimitedLine(double x, double y, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;

            // Если первая и вторая точки разные, то расстояние будет до ближайшей точки прямой
            if (x1 != x2 || y1 != y2)
            {
                // Расчёт ближайшей точки
                double mx, my;
                double f = -((x1 - x) * dx + (y1 - y) * dy) / (dx * dx + dy * dy);
                if (f < 0) f = 0; else if (f > 1) f = 1;
                mx = x1 + f * dx; my = y1 + f * dy;

                return Math.Sqrt((mx - x) * (mx - x) + (my - y) * (my - y));
            }
            return Math.Sqrt((x1 - x) * (x1 - x) + (y1 - y) * (y1 - y));
        }
        // Расстояние от точки до прямой, заданой двумя точками
        public static int DistancePointToLine(int x, int y, int x1, int y1, int x2, int y2)
        {
            int dx = (x2 - x1), dy = (y2 - y1);
            int dx2 = (dx * dx), dy2 = (dy * dy);
            int dist;
            if (dx2 + dy2 > 0)
            {
                int pp = dx * dy;
                int dm1 = x - x1, dm2 = y - y1;
                long sx = (long)dy2 * dm1 - (long)pp * dm2, sy = (long)dx2 * dm2 - (long)pp * dm1;
                long dis2 = (sx * sx + sy * sy) / ((long)(dx2 + dy2) * (dx2 + dy2));
                dist = (int)Math.Sqrt(dis2);
            }
            else dist = -1;

            return dist;
        }

        // Установка точки на прямой, ближайшей к заданной, в виде параметра, определённового положением точки по прямой
        public static double ParameterPointToLine(double x, double y, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1, dy = y2 - y1;

            if (x1 != x2 || y1 != y2)
                return -((x1 - x) * dx + (y1 - y) * dy) / (dx * dx + dy * dy);
            return 0;
        }

        // Поиск точки пересечения двух лифнй (широкий вариант)
        public static bool CrossPointLine(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, ref double cx, ref double cy)
        {
            double dx1 = x2 - x1, dy1 = y2 - y1;
            double dx2 = x4 - x3, dy2 = y4 - y3;

            double a1 = dx1 * dy2, a2 = dx2 * dy1, a3 = a2 - a1;
            if (a3 == 0) return false;

            double t1 = (dx2 * (y3 - y1) - dy2 * (x3 - x1)) / a3;
            cx = x1 + dx1 * t1; cy = y1 + dy1 * t1;
            return true;
        }
        // Поиск точки пересечения двух лифнй с дополнительным расчётом параметров точки пересечения
        public static bool CrossPointLine(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, ref double cx, ref double cy, ref double ct1, ref double ct2)
        {
            double dx1 = x2 - x1, dy1 = y2 - y1;
            double dx2 = x4 - x3, dy2 = y4 - y3;

            double a1 = dx1 * dy2, a2 = dx2 * dy1, a3 = a2 - a1;
            if (a3 == 0) return false;

            ct1 = (dx2 * (y3 - y1) - dy2 * (x3 - x1)) / a3;
            ct2 = (dx1 * (y1 - y3) - dy1 * (x1 - x3)) / -a3;
            cx = x1 + dx1 * ct1; cy = y1 + dy1 * ct1;
            return true;
        }

        // Расчёт косинуса угла с помощью внутреннего произведения
        public static double AngleInnerProduct(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            double dx1 = x2 - x1, dy1 = y2 - y1;
            double dx2 = x2 - x3, dy2 = y2 - y3;

            double r1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1), r2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
            double r = r1 * r2;

            double f;
            if (r > 0) f = (dx1 * dx2 + dy1 * dy2) / r;
            else f = -1;

            return MathEx.CoreMath.MinMax(f, -1, 1);
        }
        // Расчёт косинуса угла с помощью внутреннего произведения
        public static double AngleInnerProduct(int x1, int y1, int x2, int y2, int x3, int y3)
        {
            int dx1 = x2 - x1, dy1 = y2 - y1;
            int dx2 = x2 - x3, dy2 = y2 - y3;

            double r1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1), r2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
            double r = r1 * r2;

            double f;
            if (r > 0) f = (dx1 * dx2 + dy1 * dy2) / r;
            else f = -1;

            return MathEx.CoreMath.MinMax(f, -1, 1);
        }
    };
}
