/*
 * Reports free system memory through the Memory / Available KBytes performance counter, and
 * managed heap size through the garbage collector, optionally forcing a collection first.
 */
using System;
using System.Diagnostics;

namespace BRANENO.Lib.Debug
{
    //! メモリの状況を計測する
    public class CoreDebugMemory
    {
        private PerformanceCounter PerCnts;

        //! 初期化
        public CoreDebugMemory()
        {
            PerCnts = new PerformanceCounter();
            PerCnts.CategoryName = "Memory";
            PerCnts.CounterName = "Available KBytes";
            // Priming read whose value is discarded, so later calls to GetMemory read from an
            // initialised counter.
            PerCnts.NextValue();
        }

        //! メモリの計測
        public long GetMemory()
        {
            return (long)PerCnts.NextValue();
        }

        //! 開放可能なメモリを評価
        public long GetGCMemory(int collectionGeneration)
        {
            //	世代Nが残存しているリソースを破棄
            if (collectionGeneration >= 0)
            {
                // A negative argument skips the collection entirely, and larger values are clamped
                // to generation 2, the highest one.
                collectionGeneration = Math.Min(2, collectionGeneration);
                GC.Collect(collectionGeneration);
            }
            //	残存メモリ量を表示
            return GC.GetTotalMemory(false);
        }

    }
}
