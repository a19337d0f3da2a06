using System;

using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Geometric
{
    //================================================================================
    //================================================================================
    /// <summary> Прямоугольник в целочисленной системе координат. </summary>
    public class CoreRect
    {
        public int x1, y1, x2, y2; // Координаты верхней левой и нижней правой угловых точек

        //-------
        public CoreRect() { x1 = y1 = x2 = y2 = 0; }
        public CoreRect(CoreRectSt rect) { Set(rect); }
        public CoreRect(CoreRect rect) { Set(rect); }
        public CoreRect(int sx1, int sy1, int sx2, int sy2) { Set(sx1, sy1, sx2, sy2); }

        //--------
        // Установка координат по исходным координатам
        public void Set(int sx1, int sy1, int sx2, int sy2) { x1 = sx1; y1 = sy1; x2 = sx2; y2 = sy2; }
        // Установка координат по исходному прямоугольнику
        public void Set(CoreRectSt rect) { x1 = rect.x1; y1 = rect.y1; x2 = rect.x2; y2 = rect.y2; }
        // Установка координат по исходному прямоугольнику
        public void Set(CoreRect rect) { x1 = rect.x1; y1 = rect.y1; x2 = rect.x2; y2 = rect.y2; }

        // Масштабирование границ прямоугольника относительно центра в процентах
        public void Scale(int percent)
        {
            int cx = (x1 + x2) / 2;
            int cy = (y1 + y2) / 2;
            x1 = cx + (x1 - cx) * percent / 100;
            x2 = cx + (x2 - cx) * percent / 100;
            y1 = cy + (y1 - cy) * percent / 100;
            y2 = cy + (y2 - cy) * percent / 100;
        }

        //--------
        // Ширина
        public int Width() { return x2 - x1; }
        // Высота
        public int Height() { return y2 - y1; }
        // X центра
        public int CenterX() { return (x1 + x2) / 2; }
        // Y центра
        public int CenterY() { return (y1 + y2) / 2; }

        //--------
        // Равны ли границы исходного и текущего прямоугольника
        public bool Equal(CoreRect other) { return (other.x1 == x1 && other.y1 == y1 && other.x2 == x2 && other.y2 == y2); }
        // Есть ли одинаковый размер исходного и текущего прямоугольника
        public bool EqualSize(CoreRect other) { return (other.Width() == Width() && other.Height() == Height()); }
        // Находится ли точка внутри прямоугольника
        public bool In(int x, int y) { return (x >= x1 && y >= y1 && x < x2 && y < y2); }
        // Находится ли точка внутри прямоугольника
        public bool In(CorePointSt point) { return (point.x >= x1 && point.y >= y1 && point.x < x2 && point.y < y2); }

        //--------
        // Типы поведения при корректировании пропорции
        public enum ProportionType
        {
            Normal,  // Обычный тип
            Small,   // Тип для уменьшения размера
            Enlarge, // Тип для увеличения размера
        };
        // Скорректировать границы прямоугольника в соответствии с заданными пропорциями
        public static void CorrectProportion(ref int px1, ref int py1, ref int px2, ref int py2, int kx, int ky, ProportionType type = ProportionType.Normal)
        {
            int sx = px2 - px1; int sy = py2 - py1;
            if (sx > 0 && sy > 0 && kx > 0 && ky > 0)
            {
                int xs, ys;
                if (type == ProportionType.Small && kx <= sx && ky <= sy) { xs = kx; ys = ky; }
                else if (type == ProportionType.Enlarge)
                {
                    if (kx * sy >= ky * sx) { xs = sy * kx / ky; ys = sy; }
                    else { xs = sx; ys = sx * ky / kx; }
                }
                else
                {
                    if (kx * sy >= ky * sx) { xs = sx; ys = Math.Max(1, sx * ky / kx); }
                    else { xs = Math.Max(1, sy * kx / ky); ys = sy; }
                }

                px1 = px1 + (sx - xs) / 2; py1 = py1 + (sy - ys) / 2;
                px2 = px1 + xs; py2 = py1 + ys;
            }
        }
        public void CorrectProportion(int kx, int ky, ProportionType type = ProportionType.Normal)
        { CorrectProportion(ref x1, ref y1, ref x2, ref y2, kx, ky, type); }

        //-------
        // Начать вычисления для охватывающего прямоугольника 
        public void InitBound() { x1 = int.MaxValue; y1 = int.MaxValue; x2 = int.MinValue; y2 = int.MinValue; }
        // Расширить прямоугольник на заданную точку
        public void SetBound(int x, int y) { if (x1 > x) x1 = x; if (y1 > y) y1 = y; if (x2 < x) x2 = x; if (y2 < y) y2 = y; }
        // Завершить вычисления для охватывающего прямоугольника
        public void FixBound() { x2++; y2++; }

        //--------
        // Отсечь меняемый прямоугольник по исходному, скорректировав соответствующим образом его границы
        public bool Clipping(ref int px1, ref int py1, ref int px2, ref int py2)
        {
            if (x2 - x1 <= 0 || y2 - y1 <= 0) return false;

            while (true)
            {
                int code1 = 0, code2 = 0;

                // Определяем коды точек ( в какой части границ прямоугольника они находятся)
                if (px1 < x1) code1 |= 1;
                if (px1 > x2) code1 |= 2;
                if (py1 < y1) code1 |= 4;
                if (py1 > y2) code1 |= 8;

                if (px2 < x1) code2 |= 1;
                if (px2 > x2) code2 |= 2;
                if (py2 < y1) code2 |= 4;
                if (py2 > y2) code2 |= 8;

                if ((code1 | code2) == 0) return true; // полностью внутри, эта линия нам не отсекается
                if ((code1 & code2) != 0) return false; // полностью снаружи, линия нам не покажется


                if (code1 != 0) // обрезаем первую точку
                {
                    if ((code1 & 1) != 0) // слева, подвинув до границы прямоугольника
                    {
                        if (px1 != px2) py1 = py1 + (py2 - py1) * (x1 - px1) / (px2 - px1);
                        px1 = x1;
                    }
                    else if ((code1 & 2) != 0) // справа, подвинув до границы прямоугольника
                    {
                        if (px1 != px2) py1 = py1 + (py2 - py1) * (x2 - px1) / (px2 - px1);
                        px1 = x2;
                    }
                    else if ((code1 & 4) != 0) // сверху, опустив на границу прямоугольника
                    {
                        if (py1 != py2) px1 = px1 + (px2 - px1) * (y1 - py1) / (py2 - py1);
                        py1 = y1;
                    }
                    else if ((code1 & 8) != 0) // снизу, подняв на границу прямоугольника
                    {
                        if (py1 != py2) px1 = px1 + (px2 - px1) * (y2 - py1) / (py2 - py1);
                        py1 = y2;
                    }
                }
                else // обрезаем вторую точку
                {
                    if ((code2 & 1) != 0) // слева, подвинув до границы прямоугольника
                    {
                        if (px1 != px2) py2 = py1 + (py2 - py1) * (x1 - px1) / (px2 - px1);
                        px2 = x1;
                    }
                    else if ((code2 & 2) != 0) // справа, подвинув до границы прямоугольника
                    {
                        if (px1 != px2) py2 = py1 + (py2 - py1) * (x2 - px1) / (px2 - px1);
                        px2 = x2;
                    }
                    else if ((code2 & 4) != 0) // сверху, опустив на границу прямоугольника
                    {
                        if (py1 != py2) px2 = px1 + (px2 - px1) * (y1 - py1) / (py2 - py1);
                        py2 = y1;
                    }
                    else if ((code2 & 8) != 0) // снизу, подняв на границу прямоугольника
                    {
                        if (py1 != py2) px2 = px1 + (px2 - px1) * (y2 - py1) / (py2 - py1);
                        py2 = y2;
                    }
                }
            }
        }
    };

    //================================================================================
    //================================================================================
    /// <summary> Функции, задействующие углы (0 - 255). </summary> Угловые характеристики заполняются при создании объекта класса.
    public class CoreAngle
    {
        private double AccumulateX, AccumulateY;
        public double[] Sin = new double[256]; // 256 значений синуса
        public double[] Cos = new double[256]; // 256 значений косинуса
        private int[] Tan = new int[32]; // Тангенсы 32 первых углов

        //--------
        public CoreAngle()
        {
            // Заполнение таблиц значений тангенса
            for (int i = 0; i < 32; i++) Tan[i] = (int)(10000 * Math.Tan((i + 1) * 3.1415 / 128));
            // Заполнение таблиц значений синуса и косинуса
            for (int i = 0; i < 256; i++) { Cos[i] = Math.Cos(i * 6.283 / 256); Sin[i] = Math.Sin(i * 6.283 / 256); }
            // Обеспечение точных значений для целочисленных значений синуса и косинуса
            Cos[0] = 1; Sin[0] = 0;
            Cos[64] = 0; Sin[64] = 1;
            Cos[128] = -1; Sin[128] = 0;
            Cos[192] = 0; Sin[192] = -1;

            AccumulateX = AccumulateY = 0;
        }

        // Получить угол по искомому направлению
        public int GetAngle(int dx, int dy)
        {
            bool isNegX = false; bool isNegY = false; bool isSwapped = false;

            if (dy < 0) { isNegY = true; dy = -dy; } if (dx < 0) { isNegX = true; dx = -dx; };
            if (dy > dx) { isSwapped = true; int tmp = dx; dx = dy; dy = tmp; }

            int angle = 0;
            if (dx > 0)
            {
                int tan = 10000 * dy / dx;
                for (angle = 0; angle < 32; angle++) if (tan <= Tan[angle]) break;
            }

            if (isSwapped) angle = 64 - angle;
            if (isNegX) angle = 128 - angle;
            if (isNegY) angle = 256 - angle;

            return (angle & 0xFF);
        }

        // Вычисление координаты X
        public int SinX(int a, int x) { return (int)(Sin[CoreMath.Circular(a, 256)] * x); }
        public int CosX(int a, int x) { return (int)(Cos[CoreMath.Circular(a, 256)] * x); }

        // Поворот точки на заданный угол вокруг центра
        public void Rotate(int a, ref int x, ref int y, int cx, int cy)
        {
            int b = CoreMath.Circular(a, 256);
            double dx = (double)x - cx;
            double dy = (double)y - cy;

            x = cx + (int)(Cos[b] * dx - Sin[b] * dy);
            y = cy + (int)(Sin[b] * dx + Cos[b] * dy);
        }

        // Добавить к накоплению слагаемое "среднего" угла
        public void AddMean(int angle, bool isFirst)
        {
            if (angle < 0 || angle > 255) return;

            if (isFirst) { AccumulateX = Cos[angle]; AccumulateY = Sin[angle]; }
            else { AccumulateX += Cos[angle]; AccumulateY += Sin[angle]; }
        }
        // Получить "средний" угол из серии накопленных углов
        public int GetMean()
        {
            if (AccumulateX == 0 && AccumulateY == 0) return 0;

            return GetAngle((int)(AccumulateX * 1000), (int)(AccumulateY * 1000));
        }

        // Получить промежуточное значение углов с указанной пропорцией
        public int GetInter(int a1, int a2, int num, int denom)
        {
            if (Math.Abs(a2 - a1) <= 128) return a1 + (a2 - a1) * num / denom;
            else if (a2 > a1) return CoreMath.Circular(a1 - (256 - (a2 - a1)) * num / denom, 256);
            else return CoreMath.Circular(a1 + (256 - (a1 - a2)) * num / denom, 256);
        }
        public int GetInter(int a1, int a2, double k)
        {
            if (Math.Abs(a2 - a1) <= 128) return a1 + CoreMath.Round((a2 - a1) * k);
            else if (a2 > a1) return CoreMath.Circular(a1 - CoreMath.Round((256 - (a2 - a1)) * k), 256);
            else return CoreMath.Circular(a1 + CoreMath.Round((256 - (a1 - a2)) * k), 256);
        }

        // Вычислить смещение углов
        public int GetSub(int a1, int a2)
        {
            int shift = Math.Abs(a1 - a2);
            if (shift > 128) shift = 256 - shift;
            return shift;
        }
        // Вычислить смещение углов по трём точкам
        public int GetSub(int x1, int y1, int x2, int y2, int x3, int y3)
        {
            int angle1 = GetAngle(x2 - x1, y2 - y1);
            int angle2 = GetAngle(x3 - x2, y3 - y2);
            return GetSub(angle1, angle2);
        }
    };
}
