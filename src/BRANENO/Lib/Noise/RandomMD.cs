using System;

namespace BRANENO.Lib.Noise
{
    //=================================================================================
    //=================================================================================
    /// <summary> Генератор случайных чисел (второй тип). </summary>
    public class RandomMD
    {
        public uint Seed; // Последнее случайное число

        //-------
        public RandomMD() { Seed = (uint)((DateTime.Now.ToBinary() & 0xFFFFFFFF) | 0x1); }

        // Выбор начального значения для инициализации генератора
        public void Randomize(uint seed) { this.Seed = seed; }

        // Методы для получения очередного случайного числа
        public uint RandomUlong() { Seed = Seed * 1566083941 + 1; return Seed; } // uint
        public int RandomShift(int shift) { Seed = Seed * 1566083941 + 1; return (int)(Seed >> shift); } // сдвиг

        // Сгенерировать число в диапазоне ( - value ... + value ) целочисленное
        public int RandomPlusMinus(int value)
        {
            Seed = Seed * 1566083941 + 1;

            // Знак результата выбирается по первому числу, величина - по второму
            if (Seed < 0x7FFFFFFF)
            {
                Seed = Seed * 1566083941 + 1;
                return value * (int)(Seed >> 16) / 0x10000;
            }
            else
            {
                Seed = Seed * 1566083941 + 1;
                return -value * (int)(Seed >> 16) / 0x10000;
            }
        }
        // Сгенерировать число в диапазоне ( 0 ... value ) целочисленное
        public int RandomInt(int value)
        {
            Seed = Seed * 1566083941 + 1;
            return value * (int)(Seed >> 16) / 0x10000;
        }

        // Сгенерировать число в диапазоне ( 0 ... value ) с плавающей точкой
        public double RandomDouble(double value)
        {
            Seed = Seed * 1566083941 + 1;
            return (double)(value * Seed) / UInt32.MaxValue;
        }
    }
}
