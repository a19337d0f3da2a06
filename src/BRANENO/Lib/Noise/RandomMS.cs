using System;

namespace BRANENO.Lib.Noise
{
    //=================================================================================
    //=================================================================================
    /// <summary> Генератор случайных чисел (первый тип). </summary>
    public class RandomMS
    {
        private int Index; // Индекс текущей ячейки
        private UInt32[] X = new UInt32[521]; // Установочные значения

        //-----
        public RandomMS() { Randomize((UInt32)DateTime.Now.GetHashCode()); }

        // Генерация случайных чисел
        private void Rand521()
        {
            for (int i = 0; i < 32; i++) X[i] = X[i] ^ X[i + 489];
            for (int i = 32; i < 521; i++) X[i] = X[i] ^ X[i - 32];
        }

        // Выбор начального значения для инициализации генератора
        public void Randomize(UInt32 seed)
        {
            Int32 i, j; UInt32 Temp = 0;

            // создание псевдонабора случайных чисел
            for (i = 0; i <= 16; i++)
            {
                for (j = 0; j < 32; j++)
                {
                    seed = seed * 1566083941 + 1;
                    Temp = (Temp >> 1) | (seed & 0x80000000u);
                }
                X[i] = Temp;
            }
            // Корректируем бит х16 генератора
            X[16] = (X[16] << 23) ^ (X[0] >> 9) ^ X[15];
            // Расширяем псевдонабор
            for (i = 17; i <= 520; i++) X[i] = (X[i - 17] << 23) ^ (X[i - 16] >> 9) ^ X[i - 1];
            // Гонем зиро
            Rand521();
            Rand521();
            Rand521();
            Index = 520;
        }

        // Методы для получения очередного случайного числа разного типа
        public uint RandomUlong() { if (++Index >= 521) { Rand521(); Index = 0; } return X[Index]; }
        public int RandomInt(int value) { return value * RandomShift(16) / (1 << 16); } // Вернуть значения в диапазоне от 0 до value с целочисленным значением
        public double RandomDouble(double value) { return value * RandomShift(16) / 65535; } // Вернуть значения в диапазоне от 0.0 до value с плавающей точкой
        public Int32 RandomShift(Int32 shift) { return (Int32)(RandomUlong() >> shift); } // Возвращает значение с требуемым сдвигом битов

        // Сгенерировать число в диапазоне ( - value ... + value ) целочисленное
        public Int32 RandomPlusMinus(Int32 value)
        {
            Int32 r = (Int32)(RandomUlong() >> 17);
            return ((r - (1 << 14)) * value / (1 << 14));
        }
    }
}
