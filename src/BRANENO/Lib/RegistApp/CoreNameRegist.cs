/*
 * Generates and checks registration keys from a user name. The trimmed name is hashed, the hash
 * seeds RandomMD, and the generator picks Digit characters from Words. A key can be saved with its
 * name in a two-line file and checked again on load.
 */
using System;
using System.Text;
using BRANENO.Lib.Noise;
using BRANENO.Lib.MathEx;
using System.IO;

namespace BRANENO.Lib.RegistApp
{
    using File = System.IO.File;
    /// <summary>
    /// User registration by login name
    /// </summary>
    public class CoreNameRegist
    {
        const string Words = "1528304679";

        int Digit;
        int Decimal = Words.Length;
        int MagicA;
        int MagicB;
        RandomMD Random;
        /// <summary>
        /// For non-negative magicB, MagicB is 5 to 14: the number of generator values discarded
        /// before each character.
        /// </summary>
        public CoreNameRegist(int digit, int magicA, int magicB)
        {
            Digit = digit;
            MagicA = magicA + 1;
            MagicB = magicB % 10 + 5;
            Random = new RandomMD();
        }
        /// <summary>
        /// The generator is reseeded first, so the same name, flag and constructor arguments give
        /// the same key. MakeHashCode depends only on the name's ASCII bytes and MagicA, while
        /// string.GetHashCode can differ between runtimes and, on .NET Core, between processes.
        /// </summary>
        public string MakeKey(string name, bool isBoth32)
        {
            int key;

            if (isBoth32)
            {
                key = MakeHashCode(name.Trim());
            }
            else
            {
                key = name.Trim().GetHashCode();
            }

            Random.Randomize((uint)(key + MagicA));

            string rand = "";

            for (int i = 0; i < Digit; i++)
            {
                for (int m = 0; m < MagicB; m++)
                {
                    Random.RandomUlong();
                }
                int p = Random.RandomInt(Decimal);
                rand += Words.Substring(p, 1);
            }
            return rand;
        }
        /// <summary>
        /// The key is accepted if it matches either hash variant; the name and the key are both
        /// trimmed.
        /// </summary>
        public bool CheckValid(string name, string key)
        {
            if (string.Compare(MakeKey(name.Trim(), true), key.Trim()) == 0)
            {
                return true;
            }
            if (string.Compare(MakeKey(name.Trim(), false), key.Trim()) == 0)
            {
                return true;
            }
            return false;
        }
        public void Save(string path, string name, string key)
        {
            StreamWriter sw = new StreamWriter(path);

            try
            {
                sw.Write(name.Trim());
                sw.Write("\r\n");
                sw.Write(key.Trim());
            }
            finally
            {
                sw.Close();
            }
        }
        /// <summary>
        /// Returns false when the file is missing or has fewer than two lines; line one is the name
        /// and line two the key.
        /// </summary>
        public bool CheckLoad(string path)
        {
            bool valid = false;

            if (File.Exists(path))
            {
                string[] names = new string[2];

                StreamReader sr = new StreamReader(path);
                try
                {
                    for (int i = 0; i < 2; i++)
                    {
                        if (!sr.EndOfStream)
                        {
                            names[i] = sr.ReadLine();
                        }
                    }

                    valid = names[1] != null && CheckValid(names[0], names[1]);
                }
                finally
                {
                    sr.Close();
                }
            }

            return valid;
        }
        /// <summary>
        /// Each ASCII byte reseeds the shared generator and XORs its first value into the hash, so
        /// each term depends on one byte alone and order does not matter: "ab" and "ba" hash alike.
        /// Non-ASCII characters encode as '?', and the call changes Random's state.
        /// </summary>
        public int MakeHashCode(string text)
        {
            int hash;
            byte[] ascii = Encoding.ASCII.GetBytes(text.Trim());

            hash = MagicA;
            for (int i = 0; i < ascii.Length; i++)
            {
                Random.Randomize((uint)(ascii[i] + MagicA));
                hash ^= (int)Random.RandomUlong();
            }

            return hash;
        }
    }
}
