/*
 * Groups scan settings as plain public fields with no logic, pairing integers with four CoreTable
 * references and a VpCommonParam.
 */
using BRANENO.Vp.Base;
using BRANENO.Lib.Table;

namespace BRANENO.Vp.Stroke
{
    public class VpStrokeScanParam
    {

        public VpCommonParam Common;
        public int Direction;
        public int Probably;
        public int StepX;
        public int StepY;
        public int RandX;
        public int RandY;
        /// <summary>
        /// Nothing here checks these two against each other or against any range.
        /// </summary>
        public int MinSkipProb;
        public int MaxSkipProb;
        public int NoiseF;
        public int DitherDivide;
        public int SkipVector;
        public CoreTable TblMaxVariance;
        public CoreTable TblMinVariance;
        public CoreTable TblSkipProb;
        public CoreTable TblPeripheralProb;
    }
}
