/*
 * Makes and checks serial numbers of the form number-code, where the four-digit code comes from
 * RandomMD seeded with the number plus a magic value.
 */
using System;
using BRANENO.Lib.Noise;

namespace BRANENO.Lib.RegistApp
{
    public class CoreSerialRegist
    {
        int MagicA;
        int MagicB;
        int Code;
        RandomMD Random;

        public CoreSerialRegist(int magicA, int magicB)
        {
            MagicA = magicA + 1;
            MagicB = magicB % 10 + 5;
            Random = new RandomMD();
        }
        /// <summary>
        /// Digits are built least significant first, each after discarding MagicB values, so the
        /// code is 0 to 9999.
        /// </summary>
        public int MakeCode(int x)
        {
            Random.Randomize((uint)(x + MagicA));
            Code = 0;

            int i, digit, p;
            digit = 1;
            for (i = 0; i < 4; i++)
            {
                for (p = 0; p < MagicB; p++)
                {
                    Random.RandomUlong();
                }
                Code += Random.RandomInt(10) * digit;
                digit *= 10;
            }
            return Code;
        }
        public string MakeCodeText(int x)
        {
            return string.Format("{0}-{1:0000}", x, MakeCode(x));
        }
        /// <summary>
        /// A negative number such as "-5-0123" splits into three parts and is rejected; "0123"
        /// parses to 123 before the comparison with MakeCode.
        /// </summary>
        public bool CheckValid(string serial)
        {
            string[] st = serial.Split('-');
            if (st.Length == 2)
            {
                int x;
                int code;
                if (int.TryParse(st[0], out x) && int.TryParse(st[1], out code))
                {
                    if (code == MakeCode(x))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
