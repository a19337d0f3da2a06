using System;

namespace BRANENO.Lib.MathEx
{
    //=========================================================================================
    //=========================================================================================
    /// <summary> Small arithmetic helpers: limits, clamping and cyclic indexes. </summary>
    public static class CoreMath
    {
        //--------
        // Larger and smaller of two values
        public static int Max(int a, int b) { return (a > b) ? a : b; }
        public static double Max(double a, double b) { return (a > b) ? a : b; }
        public static byte Max(byte a, byte b) { return (a > b) ? a : b; }
        public static int Min(int a, int b) { return (a < b) ? a : b; }
        public static double Min(double a, double b) { return (a < b) ? a : b; }

        //--------
        // Value clamped into [min, max]
        public static int MinMax(int v, int min, int max) { return (v < min) ? min : ((v > max) ? max : v); }
        public static double MinMax(double v, double min, double max) { return (v < min) ? min : ((v > max) ? max : v); }

        //--------
        // Clamp the variable itself into [min, max]
        public static void MinMaxLimit(ref int v, int min, int max) { v = MinMax(v, min, max); }
        public static void MinMaxLimit(ref double v, double min, double max) { v = MinMax(v, min, max); }
        public static void MinMaxLimit(ref byte v, byte min, byte max) { if (v < min) v = min; else if (v > max) v = max; }

        //--------
        // The variable gets a lower bound (it becomes at least min) / an upper bound (at most max)
        public static void MinLimit(ref int v, int min) { if (v < min) v = min; }
        public static void MinLimit(ref double v, double min) { if (v < min) v = min; }
        public static void MaxLimit(ref int v, int max) { if (v > max) v = max; }
        public static void MaxLimit(ref double v, double max) { if (v > max) v = max; }

        //--------
        // Cyclic index: v wrapped into 0..n-1, negative values included
        public static int Circular(int v, int n) { int r = v % n; return (r < 0) ? r + n : r; }

        // Value limited to the range 0..n-1
        public static int Limited(int v, int n) { return MinMax(v, 0, n - 1); }

        //--------
        // Fill the first count elements of an array (made or enlarged when it is too short)
        public static void InitArray<T>(ref T[] array, T value, int count)
        {
            if (array == null || array.Length < count) array = new T[count];
            for (int i = 0; i < count; i++) array[i] = value;
        }

        //--------
        public static int Round(double v) { return (int)Math.Round(v, MidpointRounding.AwayFromZero); }
        public static void Swap<T>(ref T a, ref T b) { T t = a; a = b; b = t; }
        public static int Sign(int v) { return (v > 0) ? 1 : ((v < 0) ? -1 : 0); }
        public static int Abs(int v) { return (v < 0) ? -v : v; }
    }
}
