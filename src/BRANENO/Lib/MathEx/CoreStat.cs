using System;

namespace BRANENO.Lib.MathEx
{
    //=========================================================================================
    //=========================================================================================
    /// <summary> Класс для накопления статистки. </summary>
    public class CoreStat
    {
        public int Min; // Минимальное значение в серии вычислений
        public int Max; // Максимальное значение в серии вычислений
        public int Sum; // Сумма значений в серии вычислений
        public int Num; // Количество значений в серии вычислений

        //--------
        // Конструктор
        public CoreStat() { Init(); }

        //--------
        // Инициализировать необходимые значения
        public void Init() { Sum = Num = 0; Min = int.MaxValue; Max = int.MinValue; }

        // Добавление в статистику значения v
        public void Set(int v)
        {
            Sum += v; // Сумма
            Num++; // Количество
            if (v < Min) Min = v; // Минимум
            if (v > Max) Max = v; // Максимум
        }

        // Получить значения
        public int Mean() { if (Num > 0) return (Sum / Num); else return 0; } // Среднее (по сумме и количеству)
        public int Length() { if (Num > 0) return (Max - Min + 1); else return 0; } // Протяженность (по минимуму и максимуму)
    }

    //=========================================================================================
    //=========================================================================================
    /// <summary> Класс для расчёта значения функции сигмоиды. </summary>
    public class CoreSigmoid
    {
        public double Tp; // Параметр "крутизны" функции, при отрицательном значении - инвертированная кривая, при нулевом - прямая
        public double Tm; // Параметр "центра" функции
        public double Tmin, Tmax; // Минимальное и максимальное значения функции (на краях области по х)

        public double T0, T1, Tk; // Скорректирующие коэффициенты для кривых
        public bool Tinverse; // Признак инвертированности функции

        public CoreSigmoid(double p, double m, double vmin, double vmax)
        {
            // Параметры сигмоиды
            Tp = p; Tm = m; Tmin = vmin; Tmax = vmax;

            // Приведение параметра "крутизны" функции к синоническому виду (для работы в той области, где малые х дают максимальные значения у)
            if (Tp < 0) { Tinverse = true; Tp = -Tp; } else Tinverse = false;

            // Скорректирующие параметры для кривых
            double b;
            b = 1 + Math.Exp(Tp * (Tm - 1)); b = CoreMath.Max(0.00001, b);
            T1 = (Tmax - Tmin) / b;

            b = 1 + Math.Exp(Tp * Tm); b = CoreMath.Max(0.00001, b);
            T0 = (Tmax - Tmin) / b;

            b = T1 - T0; b = CoreMath.Max(0.00001, b);
            Tk = (Tmax - Tmin) / b;
            Tk = CoreMath.Max(0.00001, Tk);
        }

        // Расчитать значение сигмоиды для указанной величины (0.0 - 1.0)
        public double Get(double x)
        {
            if (Tmin == Tmax) return Tmin;

            if (Tp == 0) return Tmin + (Tmax - Tmin) * x; // Линейная функция

            // Вычислить в соответствии с типом кривой: инвертированная или нет
            if (!Tinverse) return Tmin + Tk * ((Tmax - Tmin) / (1 + Math.Exp(Tp * (Tm - x))) - T0);
            else
            {
                // Если не попадает в диапазон значений, то возвращаем верхнюю или нижнюю границу, а иначе - обратный расчёт 
                double a = ((1 / (((x - Tmin) / Tk + T0) / (Tmax - Tmin))) - 1);
                if (a <= 0) { if (x < Tm) return 0; else return 1; }
                return Tm - (Math.Log(a) / Tp);
            }
        }
    };
}
