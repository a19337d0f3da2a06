using System;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Clustering {
    public class CoreClustering {
        public const int CLUSTERING_MAX_SAMPLEDISTRIBUTER = 28;
        public int Dimension;
        public int NumberOfCluster;
        public int NumberOfMaxSample;
        public int NumberOfSample;
        public int NumberOfFixed;
        public int NumberOfFloat;
        public int MinDistance;
        private int NumberOfDifferSample;
        private int NumberOfSampleDistributer;
        private int DevideOfSampleDistributer;
        private int DenomSampleDistributer;
        public byte[] Label = new byte[1000];
        public byte[] Sample = new byte[3000];
        public byte[] Cluster = new byte[100];
        public uint[] Zone = new uint[10];
        public uint[] Hist = new uint[10];
        public uint[] Radius = new uint[10];
        public int[] ScaleDimension = new int[256];
        private byte[][] SampleDistributer = new byte[CLUSTERING_MAX_SAMPLEDISTRIBUTER][];
        private int[] NumberOfPortionSample = new int[CLUSTERING_MAX_SAMPLEDISTRIBUTER];

        public CoreClustering() {
            this.NumberOfCluster = 0;
            this.NumberOfSampleDistributer = 0;
            this.DevideOfSampleDistributer = 1;
            for (int i = 0; i < 256; i++) {
                this.ScaleDimension[i] = 256;
            }
            for (int j = 0; j < CLUSTERING_MAX_SAMPLEDISTRIBUTER; j++) {
                this.SampleDistributer[j] = new byte[256];
                this.NumberOfPortionSample[j] = 0;
            }
        }

        public void Setup(int dimension, int numFixedCluster, int numFloatCluster, int numMaxSample, int minDistance, int devideDistribute = 1, bool radius = false) {
            this.Dimension = CoreMath.MinMax(dimension, 1, 256);
            this.NumberOfFixed = numFixedCluster;
            this.NumberOfFloat = numFloatCluster;
            this.NumberOfCluster = CoreMath.Max(2, numFixedCluster + numFloatCluster);
            this.NumberOfMaxSample = CoreMath.Max(10, numMaxSample);
            this.NumberOfSample = 0;
            this.NumberOfDifferSample = 0;
            this.MinDistance = minDistance * minDistance * dimension;
            if ((this.NumberOfMaxSample * this.Dimension) > this.Sample.Length) {
                Array.Resize<byte>(ref this.Sample, this.NumberOfMaxSample * this.Dimension);
            }
            if (this.NumberOfMaxSample > this.Label.Length) {
                Array.Resize<byte>(ref this.Label, this.NumberOfMaxSample);
            }
            if ((this.NumberOfCluster * this.Dimension) > this.Cluster.Length) {
                Array.Resize<byte>(ref this.Cluster, this.NumberOfCluster * this.Dimension);
            }
            if (this.NumberOfCluster > this.Zone.Length) {
                Array.Resize<uint>(ref this.Zone, this.NumberOfCluster);
            }
            if (this.NumberOfCluster > this.Hist.Length) {
                Array.Resize<uint>(ref this.Hist, this.NumberOfCluster);
            }
            if (this.NumberOfCluster > this.Radius.Length) {
                Array.Resize<uint>(ref this.Radius, this.NumberOfCluster);
            }
            this.NumberOfSampleDistributer = 0;
            if ((this.MinDistance > 0) && (devideDistribute > 1)) {
                this.DevideOfSampleDistributer = devideDistribute;
                this.NumberOfSampleDistributer = (int)Math.Pow(this.DevideOfSampleDistributer, this.Dimension);
                this.DenomSampleDistributer = (int)Math.Ceiling((double)(256.0 / this.DevideOfSampleDistributer));
                if (this.NumberOfSampleDistributer > CLUSTERING_MAX_SAMPLEDISTRIBUTER) {
                    this.NumberOfSampleDistributer = 0;
                    this.MinDistance = 0;
                }
                for (int i = 0; i < this.NumberOfSampleDistributer; i++) {
                    this.NumberOfPortionSample[i] = 0;
                }
            }
        }

        public void Test() {
            string str = string.Format("Cluster:{0}", this.NumberOfCluster);
            for (int i = 0; i < this.NumberOfCluster; i++) {
                str = str + string.Format("\n{0} {1} {2}", this.Cluster[i * this.Dimension], this.Cluster[(i * this.Dimension) + 1], this.Cluster[(i * this.Dimension) + 2]);
            }
        }

        public void SetFixed(int index, byte[] data) {
            if ((index >= 0) && (index < this.NumberOfFixed)) {
                for (int i = 0; i < this.Dimension; i++) {
                    this.Cluster[(index * this.Dimension) + i] = data[i];
                }
            }
        }

        public void AddSample(byte[] data) {
            if (this.NumberOfSample < this.NumberOfMaxSample) {
                int num;
                int num2;
                int num3;
                int num4;
                int num7;
                int num9;
                if (this.MinDistance > 0) {
                    if (this.NumberOfSampleDistributer <= 0) {
                        num2 = 0;
                        while (num2 < this.NumberOfSample) {
                            num4 = 0;
                            num9 = num2 * this.Dimension;
                            for (num = 0; num < this.Dimension; num++) {
                                num4 += (data[num] - this.Sample[num9 + num]) * (data[num] - this.Sample[num9 + num]) * this.ScaleDimension[num] / 0x100;
                            }
                            if (num4 < this.MinDistance) {
                                return;
                            }
                            num2++;
                        }
                    }
                    else {
                        num2 = 0;
                        num7 = 1;
                        for (num = 0; num < this.Dimension; num++) {
                            num2 += (data[num] / this.DenomSampleDistributer) * num7;
                            num7 *= this.DevideOfSampleDistributer;
                        }
                        num3 = 0;
                        while (num3 < this.NumberOfPortionSample[num2]) {
                            num4 = 0;
                            num9 = num3 * this.Dimension;
                            for (num = 0; num < this.Dimension; num++) {
                                num4 += ((data[num] - this.SampleDistributer[num2][num9 + num]) * (data[num] - this.SampleDistributer[num2][num9 + num])) * this.ScaleDimension[num] / 0x100;
                            }
                            if (num4 < this.MinDistance) {
                                return;
                            }
                            num3++;
                        }
                        this.NumberOfPortionSample[num2]++;
                        if ((this.NumberOfPortionSample[num2] * this.Dimension) > this.SampleDistributer[num2].Length) {
                            Array.Resize<byte>(ref this.SampleDistributer[num2], (this.NumberOfPortionSample[num2] + 100) * this.Dimension);
                        }
                        Array.Copy(data, 0, this.SampleDistributer[num2], (this.NumberOfPortionSample[num2] - 1) * this.Dimension, this.Dimension);
                    }
                }
                int num8 = this.NumberOfSample * this.Dimension;
                for (num = 0; num < this.Dimension; num++) {
                    this.Sample[num8 + num] = data[num];
                }
                this.NumberOfSample++;
                if (this.NumberOfDifferSample < this.NumberOfFloat) {
                    num8 = this.NumberOfFixed * this.Dimension;
                    for (num3 = 0; num3 < this.NumberOfDifferSample; num3++) {
                        bool differ = false;
                        for (num = 0; num < this.Dimension; num++) {
                            if (this.Cluster[num8 + num] != data[num]) {
                                differ = true;
                                break;
                            }
                        }
                        if (!differ) {
                            return;
                        }
                        num8 += this.Dimension;
                    }
                    num8 = (this.NumberOfFixed + this.NumberOfDifferSample) * this.Dimension;
                    for (num = 0; num < this.Dimension; num++) {
                        this.Cluster[num8 + num] = data[num];
                    }
                    this.NumberOfDifferSample++;
                }
            }
        }

        public int Exe(int nLoops, int merge, int reso) {
            bool flag;
            int[] sum = new int[256];
            this.NumberOfDifferSample = CoreMath.Max(1, this.NumberOfDifferSample);
            int num;
            int num2;
            int num3;
            int num4;
            int num5;
            int num6;
            int num7;
            int i;
            int j;
            for (j = 0; j < this.NumberOfFloat; j++) {
                num6 = (this.NumberOfFixed + j) * this.Dimension;
                num7 = (this.NumberOfFixed + (j % this.NumberOfDifferSample)) * this.Dimension;
                if (num6 != num7) {
                    for (num2 = 0; num2 < this.Dimension; num2++) {
                        this.Cluster[num6 + num2] = this.Cluster[num7 + num2];
                    }
                }
            }
            for (num = 0; num < nLoops; num++) {
                for (i = 0; i < this.NumberOfSample; i++) {
                    uint num8;
                    uint num9 = uint.MaxValue;
                    num3 = 0;
                    for (j = 0; j < this.NumberOfFloat; j++) {
                        num6 = (this.NumberOfFixed + j) * this.Dimension;
                        num7 = i * this.Dimension;
                        num8 = 0;
                        for (num2 = 0; num2 < this.Dimension; num2++) {
                            num8 += (uint)(((this.Sample[num7 + num2] - this.Cluster[num6 + num2]) * (this.Sample[num7 + num2] - this.Cluster[num6 + num2])) * this.ScaleDimension[num2] / 0x100);
                        }
                        if (num8 < num9) {
                            num9 = num8;
                            num3 = j;
                        }
                    }
                    this.Label[i] = (byte)(this.NumberOfFixed + num3);
                }
                flag = false;
                for (j = this.NumberOfFixed; j < this.NumberOfCluster; j++) {
                    num6 = j * this.Dimension;
                    for (num2 = 0; num2 < this.Dimension; num2++) {
                        sum[num2] = 0;
                    }
                    num4 = 0;
                    for (i = 0; i < this.NumberOfSample; i++) {
                        num7 = i * this.Dimension;
                        if (this.Label[i] == j) {
                            num4++;
                            for (num2 = 0; num2 < this.Dimension; num2++) {
                                sum[num2] += this.Sample[num7 + num2];
                            }
                        }
                    }
                    if (num4 > 0) {
                        for (num2 = 0; num2 < this.Dimension; num2++) {
                            num5 = sum[num2] / num4;
                            if (Math.Abs(this.Cluster[num6 + num2] - num5) > reso) {
                                flag = true;
                            }
                            this.Cluster[num6 + num2] = (byte)num5;
                        }
                    }
                }
                if (!flag) {
                    break;
                }
            }
            if (merge > 0) {
                this.Merge(merge);
            }
            this.Optimize();
            return num;
        }

        public int Merge(int merge) {
            int num2;
            int num14;
            int num15;
            uint num16;
            uint num13 = (uint)((merge * merge) * this.Dimension);
            if (this.NumberOfFloat <= 2) {
                return this.NumberOfFloat;
            }
            int num = 0;
            while (num < (this.NumberOfCluster - 1)) {
                num14 = num * this.Dimension;
                for (int i = num + 1; i < this.NumberOfCluster; i++) {
                    num15 = i * this.Dimension;
                    num16 = 0;
                    int index = 0;
                    while (index < this.Dimension) {
                        num16 += (uint)(((this.Cluster[num14 + index] - this.Cluster[num15 + index]) * (this.Cluster[num14 + index] - this.Cluster[num15 + index])) * this.ScaleDimension[index] / 0x100);
                        index++;
                    }
                    if ((num16 < num13) && (i >= this.NumberOfFixed)) {
                        if (num >= this.NumberOfFixed) {
                            for (index = 0; index < this.Dimension; index++) {
                                this.Cluster[num14 + index] = (byte)((this.Cluster[num14 + index] + this.Cluster[num15 + index]) / 2);
                            }
                        }
                        for (num2 = 0; num2 < this.NumberOfSample; num2++) {
                            if (this.Label[num2] == i) {
                                this.Label[num2] = (byte)num;
                            }
                            else if (this.Label[num2] > i) {
                                this.Label[num2]--;
                            }
                        }
                        int num17 = (this.NumberOfCluster - i) - 1;
                        for (num2 = 0; num2 < (num17 * this.Dimension); num2++) {
                            this.Cluster[num15 + num2] = this.Cluster[(num15 + num2) + this.Dimension];
                        }
                        this.NumberOfFloat--;
                        this.NumberOfCluster--;
                        if (this.NumberOfFloat <= 2) {
                            return this.NumberOfFloat;
                        }
                        i--;
                        continue;
                    }
                }
                num++;
            }
            return this.NumberOfFloat;
        }

        public void Optimize() {
            int num;
            int num8;
            int num9;
            int num15;
            bool flag;
            uint num7 = uint.MaxValue;
            int index = 0;
            while (index < this.NumberOfCluster) {
                num9 = index * this.Dimension;
                num7 = uint.MaxValue;
                num15 = 0;
                for (num = 0; num < this.NumberOfCluster; num++) {
                    num8 = num * this.Dimension;
                    if (index != num) {
                        uint num12 = 0;
                        int num6 = 0;
                        while (num6 < this.Dimension) {
                            num12 += (uint)(((this.Cluster[num9 + num6] - this.Cluster[num8 + num6]) * (this.Cluster[num9 + num6] - this.Cluster[num8 + num6])) * this.ScaleDimension[num6] / 0x100);
                            num6++;
                        }
                        if (num12 < num7) {
                            num7 = num12;
                            num15 = num;
                        }
                    }
                }
                if (index < this.NumberOfFixed) {
                    this.Zone[index] = num7 / 10;
                }
                else if (num15 < this.NumberOfFixed) {
                    this.Zone[index] = (num7 * 9) / 10;
                }
                else {
                    this.Zone[index] = num7 / 2;
                }
                index++;
            }
            for (index = 0; index < this.NumberOfCluster; index++) {
                this.Hist[index] = 0;
            }
            for (index = 0; index < this.NumberOfSample; index++) {
                this.Hist[this.Label[index]]++;
            }
            do {
                flag = false;
                for (index = this.NumberOfFixed; index < (this.NumberOfCluster - 1); index++) {
                    if (this.Hist[index] < this.Hist[index + 1]) {
                        num9 = index * this.Dimension;
                        int num4 = (index + 1) * this.Dimension;
                        num = 0;
                        while (num < this.Dimension) {
                            uint num5 = this.Cluster[num9 + num];
                            this.Cluster[num9 + num] = this.Cluster[num4 + num];
                            this.Cluster[num4 + num] = (byte)num5;
                            num++;
                        }
                        num7 = this.Hist[index];
                        this.Hist[index] = this.Hist[index + 1];
                        this.Hist[index + 1] = num7;
                        num7 = this.Zone[index];
                        this.Zone[index] = this.Zone[index + 1];
                        this.Zone[index + 1] = num7;
                        for (num = 0; num < this.NumberOfSample; num++) {
                            if (this.Label[num] == index) {
                                this.Label[num] = (byte)(index + 1);
                            }
                            else if (this.Label[num] == (index + 1)) {
                                this.Label[num] = (byte)index;
                            }
                        }
                        flag = true;
                    }
                }
            }
            while (flag);
        }

        public int GetLabel(int nSample) {
            return this.Label[CoreMath.MinMax(nSample, 0, this.NumberOfSample - 1)];
        }

        public int GetLabel(byte[] data) {
            int num2;
            int num4;
            uint num = uint.MaxValue;
            int num3 = 0;
            for (int i = 0; i < this.NumberOfCluster; i++) {
                num4 = i * this.Dimension;
                uint num5 = 0;
                for (num2 = 0; num2 < this.Dimension; num2++) {
                    num5 += (uint)(((data[num2] - this.Cluster[num4 + num2]) * (data[num2] - this.Cluster[num4 + num2])) * this.ScaleDimension[num2] / 0x100);
                }
                if (num5 < num) {
                    num = num5;
                    num3 = i;
                    if (num5 <= this.Zone[i]) {
                        break;
                    }
                }
            }
            return num3;
        }

        public double GetLabel(byte[] data, ref int code1, ref int code2) {
            code1 = code2 = 0;
            for (int j = 0; j < 2; j++) {
                uint num5 = uint.MaxValue;
                for (int i = 0; i < this.NumberOfCluster; i++) {
                    int num2 = i * this.Dimension;
                    if ((j == 0) || (i != code1)) {
                        uint num4 = 0;
                        for (int k = 0; k < this.Dimension; k++) {
                            num4 += (uint)(((data[k] - this.Cluster[num2 + k]) * (data[k] - this.Cluster[num2 + k])) * this.ScaleDimension[k] / 0x100);
                        }
                        if (num4 < num5) {
                            num5 = num4;
                            if (j == 0) {
                                code1 = i;
                            }
                            else {
                                code2 = i;
                            }
                            if (num4 <= this.Zone[i]) {
                                break;
                            }
                        }
                    }
                }
            }
            int num = code1 * this.Dimension;
            double num7 = this.Cluster[num];
            double num8 = this.Cluster[num + 1];
            double num9 = this.Cluster[num + 2];
            num = code2 * this.Dimension;
            double num10 = this.Cluster[num];
            double num11 = this.Cluster[num + 1];
            double num12 = this.Cluster[num + 2];
            double v = num10 - num7;
            double num14 = num11 - num8;
            double num15 = num12 - num9;
            if (((v != 0.0) || (num14 != 0.0)) || (num15 != 0.0)) {
                return -((((num7 - data[0]) * v) + ((num8 - data[1]) * num14)) + ((num9 - data[2]) * num15)) / (((v * v) + (num14 * num14)) + (num15 * num15));
            }
            return 0.0;
        }

        public int GetLabelLimited(byte[] data, int param) {
            int k;
            int num3 = CoreMath.MinMax((this.NumberOfCluster * param) / 0x100, 1, this.NumberOfCluster);
            uint num2 = uint.MaxValue;
            int num4 = 0;
            for (int i = 0; i < num3; i++) {
                int num6 = i * this.Dimension;
                uint num5 = 0;
                for (k = 0; k < this.Dimension; k++) {
                    num5 += (uint)(((data[k] - this.Cluster[num6 + k]) * (data[k] - this.Cluster[num6 + k])) * this.ScaleDimension[k] / 0x100);
                }
                if (num5 < num2) {
                    num2 = num5;
                    num4 = i;
                    if (num5 <= this.Zone[i]) {
                        break;
                    }
                }
            }
            return num4;
        }

        public byte GetCluster(int index, int dim) {
            int num = (CoreMath.Min(index, this.NumberOfCluster - 1) * this.Dimension) + CoreMath.Min(dim, this.Dimension - 1);
            return this.Cluster[num];
        }
    }
}
