/*
 * Stores a stream of integer values in a layered bitmap as solid square blocks, one byte per block
 * channel. The cursor moves through channels 0 to 2 of a block, then to the next block, wrapping
 * after NumBlockX blocks. Writing takes two passes: SetBlock with isCulc only advances the cursor,
 * SetBlockFinish sizes Layer, then SetBlock from an isReset call onward writes. GetBlock reads in
 * the same order and undoes the RandomMD XOR when RvsSeed is non-zero.
 */
using System;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Noise;

namespace BRANENO.Lib.Score
{
    public class CoreScore
    {
        public CoreBitmapLayer Layer;
        int NumBlockX;
        int SizeBlock;
        int NumLayer;
        int IndexLayer;
        int PosX;
        int PosY;
        int IndexBlockX;
        int IndexBlockY;
        /// <summary>
        /// Channel within the current block, 0 to 2.
        /// </summary>
        int IndexBlockC;
        /// <summary>
        /// Zero turns the XOR noise off; otherwise it reseeds RvsColorNoise on every reset.
        /// </summary>
        int RvsSeed;
        RandomMD RvsColorNoise;

        public CoreScore()
        {
            RvsColorNoise = new RandomMD();
        }
        /// <summary>
        /// Sets the layout only; the cursor and the generator are set by the first call with
        /// isReset.
        /// </summary>
        public void SetupBlock(int numBlockX, int sizeBlock = 8, int rvsSeed = 0, int numLayer = 3, int indexLayer = 0, int posX = 0, int posY = 0)
        {
            NumBlockX = numBlockX;
            SizeBlock = sizeBlock;
            RvsSeed = rvsSeed;
            NumLayer = numLayer;
            IndexLayer = indexLayer;
            PosX = posX;
            PosY = posY;
        }
        /// <summary>
        /// Writes byteValue bytes of value (1, 2 or 4) at the cursor, one block channel per byte,
        /// in the platform's memory order for short and int; other sizes write zeros. With isCulc
        /// only the cursor advances and no noise is drawn.
        /// </summary>
        unsafe public void SetBlock(int value, int byteValue, bool isCulc, bool isReset = false)
        {
            try
            {
                if (isReset)
                {
                    IndexBlockX = IndexBlockY = IndexBlockC = 0;
                    RvsColorNoise.Randomize((uint)RvsSeed);
                }

                int rno, i, j, k;
                byte vb = (byte)value;
                short vs = (short)value;
                int vl = (int)value;

                for (k = 0; k < byteValue; k++)
                {
                    if (!isCulc)
                    {
                        switch (byteValue)
                        {
                            case 1: vb = (byte)(value & 0xFF); break;
                            case 2: vb = (((byte*)&vs)[k]); break;
                            case 4: vb = (((byte*)&vl)[k]); break;
                            default: vb = 0; break;
                        }
                        // Noise is drawn once per byte, so writer and reader stay in step only
                        // when they use the same seed and the same sequence of sizes.
                        if (RvsSeed != 0)
                        {
                            rno = (byte)RvsColorNoise.RandomShift(24);
                            vb ^= (byte)rno;
                        }

                        fixed (byte* pos0 = &Layer.Bitmap[0])
                        {
                            byte* pos;
                            // Fills the whole SizeBlock × SizeBlock square in channel IndexLayer +
                            // IndexBlockC, stepping SizeP bytes per column.
                            for (j = IndexBlockY * SizeBlock; j < (IndexBlockY + 1) * SizeBlock; j++)
                            {
                                pos = pos0 + Layer.GetIndex(IndexBlockX * SizeBlock, j, IndexLayer + IndexBlockC);
                                for (i = IndexBlockX * SizeBlock; i < (IndexBlockX + 1) * SizeBlock; i++)
                                {
                                    *pos = vb;
                                    pos += Layer.SizeP;
                                }
                            }
                        }
                    }
                    // With NumBlockX 2, bytes 0–2 go to block (0,0), bytes 3–5 to (1,0) and byte 6
                    // to (0,1).
                    IndexBlockC += 1;
                    if (IndexBlockC >= 3)
                    {
                        IndexBlockC = 0;
                        IndexBlockX += 1;
                        if (IndexBlockX >= NumBlockX)
                        {
                            IndexBlockX = 0;
                            IndexBlockY += 1;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The message goes to the console and the exception is rethrown unchanged.
                Console.WriteLine(string.Format("exception CoreScore::SetBlock:{0}", ex.Message));
                throw;
            }
        }
        /// <summary>
        /// Sizes Layer to the blocks the cursor reached: full width once a second row has started,
        /// otherwise only the blocks used in row 0. With NumBlockX 4, SizeBlock 8 and 5 bytes, the
        /// cursor stops at block 1, giving 16×8.
        /// </summary>
        public void SetBlockFinish(bool isCulc)
        {
            if (isCulc)
            {
                if (Layer == null)
                {
                    Layer = new CoreBitmapLayer(8);          //8-bit BitmapMask
                }
                int sx, sy;
                if (IndexBlockY > 0)
                {
                    sx = NumBlockX * SizeBlock;
                }
                else
                {
                    sx = (IndexBlockX + 1) * SizeBlock;
                }
                sy = (IndexBlockY + 1) * SizeBlock;
                Layer.Setup(sx, sy, NumLayer, false);
            }
        }
        /// <summary>
        /// Reads the top-left pixel of successive blocks, offset by PosX and PosY, from channel
        /// IndexBlockC, XORs the noise back out and assembles the bytes in memory order. Two bytes
        /// come back sign-extended through short, so 0xFF, 0xFF give -1; other sizes return 0.
        /// </summary>
        unsafe public int GetBlock(CoreBitmapLayer layer, int byteValue, bool isReset = false)
        {
            if (isReset)
            {
                IndexBlockX = IndexBlockY = IndexBlockC = 0;
                RvsColorNoise.Randomize((uint)RvsSeed);
            }

            int j, rno;
            byte vb = 0x00;
            short vs = 0x0000;
            int vl = 0x00000000;
            int v = 0;

            for (int i = 0; i < byteValue; i++)
            {
                fixed (byte* pos0 = &layer.Bitmap[0])
                {
                    byte *pos = pos0 + layer.GetIndex(PosX + IndexBlockX * SizeBlock, PosY + IndexBlockY * SizeBlock, IndexBlockC);
                    j = *pos;
                    if (RvsSeed != 0)
                    {
                        rno = (byte)RvsColorNoise.RandomShift(24);
                        j = (byte)(j ^ rno);
                    }
                    switch (byteValue)
                    {
                        case 1: vb = (byte)j; break;
                        case 2: (((byte*)&vs)[i]) = (byte)j; break;
                        case 4: (((byte*)&vl)[i]) = (byte)j; break;
                    }
                }
                IndexBlockC += 1;
                if (IndexBlockC >= 3)
                {
                    IndexBlockC = 0;
                    IndexBlockX += 1;
                    if (IndexBlockX >= NumBlockX)
                    {
                        IndexBlockX = 0;
                        IndexBlockY += 1;
                    }
                }
            }
            switch (byteValue)
            {
                case 1: v = vb; break;
                case 2: v = vs; break;
                case 4: v = vl; break;
                default: v = 0; break;
            }

            return v;
        }
    }
}
