/*
 * Progress and cancellation helper for long jobs: Step is called once per unit of work, reports
 * Count as a percentage of NumberOfCalls and returns false once CancelToken is cancelled.
 */
using System;
using System.Linq;
using BRANENO.Lib.MathEx;
using System.Threading;

namespace BRANENO.Lib.ProgBase
{
    public class CoreProgBase
    {
        public CancellationToken CancelToken;
        public IProgress<int> ProgressObj;
        public int NumberOfCalls;
        public int Count;

        public CoreProgBase()
        {
            NumberOfCalls = 1;
            Count = 0;
        }
        public bool Step()
        {
            try
            {
                CancelToken.ThrowIfCancellationRequested();
                Count++;
                // With NumberOfCalls 4 the third step reports 75; a zero count is treated as 1.
                ProgressObj?.Report(100 * Count  / CoreMath.Max(1,NumberOfCalls));
                return true;
            }
            catch (OperationCanceledException)
            {

            }
            return false;
        }
    }
}
