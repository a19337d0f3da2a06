/*
 * Groups byte vectors of up to 256 dimensions into clusters with a k-means loop, then labels new
 * vectors by their nearest centre. A run is Setup, SetFixed for each fixed centre, AddSample for
 * each vector, then Exe; the GetLabel methods read the result. Centres sit in one flat Cluster
 * array, fixed ones first and floating ones after, and only the floating ones move. AddSample
 * thins near-duplicate samples and takes the first distinct ones as seeds. Exe iterates,
 * optionally merges close centres and calls Optimize, which sets each centre's Zone and sorts
 * floating centres by sample count. Every distance is a sum of squared differences weighted by
 * ScaleDimension/256.
 */
using System;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Clustering {
    public class CoreClustering {
        /// <summary>
        /// Upper bound on the number of buckets AddSample may use for its near-duplicate check.
        /// Setup turns off both the buckets and the check when DevideOfSampleDistributer to the
        /// power of Dimension exceeds it.
        /// </summary>
        public const int CLUSTERING_MAX_SAMPLEDISTRIBUTER = 28;
        public int Dimension;
        public int NumberOfCluster;
        public int NumberOfMaxSample;
        public int NumberOfSample;
        public int NumberOfFixed;
        public int NumberOfFloat;
        /// <summary>
        /// Squared, weighted distance under which a new sample counts as a duplicate of an earlier
        /// one. Setup makes it minDistance² × dimension, so 4 and 3 give 48; 0 turns the check off.
        /// </summary>
        public int MinDistance;
        /// <summary>
        /// How many distinct samples AddSample has stored as seeds for the floating centres, at
        /// most NumberOfFloat.
        /// </summary>
        private int NumberOfDifferSample;
        private int NumberOfSampleDistributer;
        /// <summary>
        /// Each dimension is cut into DevideOfSampleDistributer ranges, each DenomSampleDistributer
        /// wide.
        /// </summary>
        private int DevideOfSampleDistributer;
        private int DenomSampleDistributer;
        /// <summary>
        /// One byte per sample, holding the index of its centre after Exe, so a centre index must
        /// fit in 0..255.
        /// </summary>
        public byte[] Label = new byte[1000];
        public byte[] Sample = new byte[3000];
        /// <summary>
        /// Centres of Dimension bytes each: fixed ones at 0..NumberOfFixed−1, floating ones after
        /// them.
        /// </summary>
        public byte[] Cluster = new byte[100];
        /// <summary>
        /// Per-centre distance within which the GetLabel searches stop early; set by Optimize.
        /// </summary>
        public uint[] Zone = new uint[10];
        /// <summary>
        /// Samples per centre, counted by Optimize.
        /// </summary>
        public uint[] Hist = new uint[10];
        public uint[] Radius = new uint[10];
        /// <summary>
        /// Weight of each dimension in 256ths. The default 256 counts a squared difference fully;
        /// 128 counts half.
        /// </summary>
        public int[] ScaleDimension = new int[256];
        /// <summary>
        /// Buckets of accepted samples for the duplicate check, one per combination of ranges,
        /// grown in steps of 100 samples.
        /// </summary>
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

        /// <summary>
        /// Must come before any sample. It clears the sample and seed counts and grows the arrays
        /// to fit, never shrinking them. At least 2 centres and 10 samples are allowed for, and
        /// dimension is held to 1..256.
        /// </summary>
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
            // Bucketing applies only with a duplicate check and more than one range per dimension.
            // Example: devideDistribute 3 and dimension 3 give 27 buckets of width ceil(256/3) =
            // 86. Dimension 4 would give 81, above the limit, so both the buckets and the check
            // are switched off.
            if ((this.MinDistance > 0) && (devideDistribute > 1)) {
                this.DevideOfSampleDistributer = devideDistribute;
                this.NumberOfSampleDistributer = (int)Math.Pow(this.DevideOfSampleDistributer, this.Dimension);
                this.DenomSampleDistributer = (int)Math.Ceiling(256.0 / this.DevideOfSampleDistributer);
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

        /// <summary>
        /// Copies data into fixed centre index; indices outside 0..NumberOfFixed−1 are ignored.
        /// Exe, Merge and Optimize never change these centres.
        /// </summary>
        public void SetFixed(int index, byte[] data) {
            if ((index >= 0) && (index < this.NumberOfFixed)) {
                for (int i = 0; i < this.Dimension; i++) {
                    this.Cluster[(index * this.Dimension) + i] = data[i];
                }
            }
        }

        /// <summary>
        /// Samples beyond NumberOfMaxSample are dropped without notice.
        /// </summary>
        public void AddSample(byte[] data) {
            if (this.NumberOfSample < this.NumberOfMaxSample) {
                int d;
                int portion;
                int i;
                int distance;
                int place;
                int ofsSample;
                if (this.MinDistance > 0) {
                    // Without buckets every stored sample is compared, so the cost grows with the
                    // sample count.
                    if (this.NumberOfSampleDistributer <= 0) {
                        i = 0;
                        while (i < this.NumberOfSample) {
                            distance = 0;
                            ofsSample = i * this.Dimension;
                            for (d = 0; d < this.Dimension; d++) {
                                distance += (data[d] - this.Sample[ofsSample + d]) * (data[d] - this.Sample[ofsSample + d]) * this.ScaleDimension[d] / 0x100;
                            }
                            if (distance < this.MinDistance) {
                                return;
                            }
                            i++;
                        }
                    }
                    else {
                        // The bucket index is built in mixed radix, first dimension lowest. With
                        // ranges of 86 and three per dimension, (10, 100, 200) goes to 0 + 1×3 +
                        // 2×9 = 21. Only samples that fell into the same bucket are compared.
                        portion = 0;
                        place = 1;
                        for (d = 0; d < this.Dimension; d++) {
                            portion += (data[d] / this.DenomSampleDistributer) * place;
                            place *= this.DevideOfSampleDistributer;
                        }
                        i = 0;
                        while (i < this.NumberOfPortionSample[portion]) {
                            distance = 0;
                            ofsSample = i * this.Dimension;
                            for (d = 0; d < this.Dimension; d++) {
                                distance += ((data[d] - this.SampleDistributer[portion][ofsSample + d]) * (data[d] - this.SampleDistributer[portion][ofsSample + d])) * this.ScaleDimension[d] / 0x100;
                            }
                            if (distance < this.MinDistance) {
                                return;
                            }
                            i++;
                        }
                        // The sample is filed into its bucket only after it has passed the check.
                        this.NumberOfPortionSample[portion]++;
                        if ((this.NumberOfPortionSample[portion] * this.Dimension) > this.SampleDistributer[portion].Length) {
                            Array.Resize<byte>(ref this.SampleDistributer[portion], (this.NumberOfPortionSample[portion] + 100) * this.Dimension);
                        }
                        Array.Copy(data, 0, this.SampleDistributer[portion], (this.NumberOfPortionSample[portion] - 1) * this.Dimension, this.Dimension);
                    }
                }
                int ofs = this.NumberOfSample * this.Dimension;
                for (d = 0; d < this.Dimension; d++) {
                    this.Sample[ofs + d] = data[d];
                }
                this.NumberOfSample++;
                // Until NumberOfFloat seeds exist, a sample that differs in any byte from every
                // seed so far becomes the next seed. It is stored straight into the floating
                // centre slots.
                if (this.NumberOfDifferSample < this.NumberOfFloat) {
                    ofs = this.NumberOfFixed * this.Dimension;
                    for (i = 0; i < this.NumberOfDifferSample; i++) {
                        bool differ = false;
                        for (d = 0; d < this.Dimension; d++) {
                            if (this.Cluster[ofs + d] != data[d]) {
                                differ = true;
                                break;
                            }
                        }
                        if (!differ) {
                            // An exact copy of an existing seed is not taken again; the sample
                            // itself is already stored above.
                            return;
                        }
                        ofs += this.Dimension;
                    }
                    ofs = (this.NumberOfFixed + this.NumberOfDifferSample) * this.Dimension;
                    for (d = 0; d < this.Dimension; d++) {
                        this.Cluster[ofs + d] = data[d];
                    }
                    this.NumberOfDifferSample++;
                }
            }
        }

        /// <summary>
        /// Runs up to nLoops rounds of assign-then-average over the floating centres, stopping
        /// early once no coordinate moves more than reso. It then merges centres closer than merge,
        /// when merge is above 0, and calls Optimize. Returns the index of the round that stopped
        /// it, or nLoops: a stop in the third round returns 2.
        /// </summary>
        public int Exe(int nLoops, int merge, int reso) {
            bool isMoved;
            int[] sum = new int[256];
            // At least one seed is assumed, so the modulo below never divides by zero.
            this.NumberOfDifferSample = CoreMath.Max(1, this.NumberOfDifferSample);
            int loop;
            int d;
            int nearest;
            int count;
            int mean;
            int ofsCluster;
            int ofsSample;
            int i;
            int j;
            for (j = 0; j < this.NumberOfFloat; j++) {
                ofsCluster = (this.NumberOfFixed + j) * this.Dimension;
                // Floating centres past the last seed reuse the seeds in turn: 5 floating centres
                // with 2 seeds get seeds 0, 1, 0, 1, 0.
                ofsSample = (this.NumberOfFixed + (j % this.NumberOfDifferSample)) * this.Dimension;
                if (ofsCluster != ofsSample) {
                    for (d = 0; d < this.Dimension; d++) {
                        this.Cluster[ofsCluster + d] = this.Cluster[ofsSample + d];
                    }
                }
            }
            for (loop = 0; loop < nLoops; loop++) {
                for (i = 0; i < this.NumberOfSample; i++) {
                    uint distance;
                    uint nearestDistance = uint.MaxValue;
                    nearest = 0;
                    // Only floating centres are candidates, so fixed centres gain no samples
                    // during the rounds; ties keep the lower index.
                    for (j = 0; j < this.NumberOfFloat; j++) {
                        ofsCluster = (this.NumberOfFixed + j) * this.Dimension;
                        ofsSample = i * this.Dimension;
                        distance = 0;
                        for (d = 0; d < this.Dimension; d++) {
                            distance += (uint)(((this.Sample[ofsSample + d] - this.Cluster[ofsCluster + d]) * (this.Sample[ofsSample + d] - this.Cluster[ofsCluster + d])) * this.ScaleDimension[d] / 0x100);
                        }
                        if (distance < nearestDistance) {
                            nearestDistance = distance;
                            nearest = j;
                        }
                    }
                    this.Label[i] = (byte)(this.NumberOfFixed + nearest);
                }
                isMoved = false;
                for (j = this.NumberOfFixed; j < this.NumberOfCluster; j++) {
                    ofsCluster = j * this.Dimension;
                    for (d = 0; d < this.Dimension; d++) {
                        sum[d] = 0;
                    }
                    count = 0;
                    for (i = 0; i < this.NumberOfSample; i++) {
                        ofsSample = i * this.Dimension;
                        if (this.Label[i] == j) {
                            count++;
                            for (d = 0; d < this.Dimension; d++) {
                                sum[d] += this.Sample[ofsSample + d];
                            }
                        }
                    }
                    // A centre with no samples stays where it is; the others move to the truncated
                    // integer mean of their samples.
                    if (count > 0) {
                        for (d = 0; d < this.Dimension; d++) {
                            mean = sum[d] / count;
                            // Any coordinate moving by more than reso keeps the loop going; reso 0
                            // requires that nothing changes.
                            if (Math.Abs(this.Cluster[ofsCluster + d] - mean) > reso) {
                                isMoved = true;
                            }
                            this.Cluster[ofsCluster + d] = (byte)mean;
                        }
                    }
                }
                if (!isMoved) {
                    break;
                }
            }
            if (merge > 0) {
                this.Merge(merge);
            }
            this.Optimize();
            return loop;
        }

        /// <summary>
        /// Folds each floating centre into an earlier centre that is closer than merge² × Dimension
        /// (merge 5 and dimension 3 give 75), then relabels samples and closes the gap in Cluster.
        /// Two floating centres are averaged; a floating centre meeting a fixed one vanishes and
        /// the fixed one stays. Stops once only two floating centres are left, and returns how many
        /// remain.
        /// </summary>
        public int Merge(int merge) {
            int k;
            int ofsJ;
            int ofsI;
            uint distance;
            uint mergeDistance = (uint)((merge * merge) * this.Dimension);
            if (this.NumberOfFloat <= 2) {
                return this.NumberOfFloat;
            }
            int j = 0;
            while (j < (this.NumberOfCluster - 1)) {
                ofsJ = j * this.Dimension;
                for (int i = j + 1; i < this.NumberOfCluster; i++) {
                    ofsI = i * this.Dimension;
                    distance = 0;
                    int index = 0;
                    while (index < this.Dimension) {
                        distance += (uint)(((this.Cluster[ofsJ + index] - this.Cluster[ofsI + index]) * (this.Cluster[ofsJ + index] - this.Cluster[ofsI + index])) * this.ScaleDimension[index] / 0x100);
                        index++;
                    }
                    if ((distance < mergeDistance) && (i >= this.NumberOfFixed)) {
                        if (j >= this.NumberOfFixed) {
                            for (index = 0; index < this.Dimension; index++) {
                                this.Cluster[ofsJ + index] = (byte)((this.Cluster[ofsJ + index] + this.Cluster[ofsI + index]) / 2);
                            }
                        }
                        // Samples of the removed centre go to j, and labels above i drop by one to
                        // follow the shift below.
                        for (k = 0; k < this.NumberOfSample; k++) {
                            if (this.Label[k] == i) {
                                this.Label[k] = (byte)j;
                            }
                            else if (this.Label[k] > i) {
                                this.Label[k]--;
                            }
                        }
                        int rest = (this.NumberOfCluster - i) - 1;
                        for (k = 0; k < (rest * this.Dimension); k++) {
                            this.Cluster[ofsI + k] = this.Cluster[(ofsI + k) + this.Dimension];
                        }
                        this.NumberOfFloat--;
                        this.NumberOfCluster--;
                        if (this.NumberOfFloat <= 2) {
                            return this.NumberOfFloat;
                        }
                        // i is checked again because the next centre has just moved into its slot.
                        i--;
                        continue;
                    }
                }
                j++;
            }
            return this.NumberOfFloat;
        }

        /// <summary>
        /// Sets each centre's Zone from the distance d to its nearest other centre and counts
        /// samples into Hist. It then bubble-sorts the floating centres by count, largest first,
        /// moving Cluster, Hist, Zone and labels together; fixed centres keep their order.
        /// </summary>
        public void Optimize() {
            int j;
            int ofsOther;
            int ofs;
            int nearest;
            bool isSwapped;
            uint nearestDistance = uint.MaxValue;
            int index = 0;
            while (index < this.NumberOfCluster) {
                ofs = index * this.Dimension;
                nearestDistance = uint.MaxValue;
                nearest = 0;
                for (j = 0; j < this.NumberOfCluster; j++) {
                    ofsOther = j * this.Dimension;
                    if (index != j) {
                        uint distance = 0;
                        int d = 0;
                        while (d < this.Dimension) {
                            distance += (uint)(((this.Cluster[ofs + d] - this.Cluster[ofsOther + d]) * (this.Cluster[ofs + d] - this.Cluster[ofsOther + d])) * this.ScaleDimension[d] / 0x100);
                            d++;
                        }
                        if (distance < nearestDistance) {
                            nearestDistance = distance;
                            nearest = j;
                        }
                    }
                }
                // A fixed centre gets d/10, a floating one whose nearest is fixed gets 9d/10, and
                // two floating neighbours get d/2. With d 1000 these are 100, 900 and 500.
                if (index < this.NumberOfFixed) {
                    this.Zone[index] = nearestDistance / 10;
                }
                else if (nearest < this.NumberOfFixed) {
                    this.Zone[index] = (nearestDistance * 9) / 10;
                }
                else {
                    this.Zone[index] = nearestDistance / 2;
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
                isSwapped = false;
                for (index = this.NumberOfFixed; index < (this.NumberOfCluster - 1); index++) {
                    if (this.Hist[index] < this.Hist[index + 1]) {
                        ofs = index * this.Dimension;
                        int ofsNext = (index + 1) * this.Dimension;
                        j = 0;
                        while (j < this.Dimension) {
                            uint tmp = this.Cluster[ofs + j];
                            this.Cluster[ofs + j] = this.Cluster[ofsNext + j];
                            this.Cluster[ofsNext + j] = (byte)tmp;
                            j++;
                        }
                        nearestDistance = this.Hist[index];
                        this.Hist[index] = this.Hist[index + 1];
                        this.Hist[index + 1] = nearestDistance;
                        nearestDistance = this.Zone[index];
                        this.Zone[index] = this.Zone[index + 1];
                        this.Zone[index + 1] = nearestDistance;
                        // The labels of the two swapped centres are exchanged, so every sample
                        // still points at its own centre.
                        for (j = 0; j < this.NumberOfSample; j++) {
                            if (this.Label[j] == index) {
                                this.Label[j] = (byte)(index + 1);
                            }
                            else if (this.Label[j] == (index + 1)) {
                                this.Label[j] = (byte)index;
                            }
                        }
                        isSwapped = true;
                    }
                }
            }
            while (isSwapped);
        }

        /// <summary>
        /// Label of a stored sample after Exe, with the index clamped into the stored range.
        /// </summary>
        public int GetLabel(int nSample) {
            return this.Label[CoreMath.MinMax(nSample, 0, this.NumberOfSample - 1)];
        }

        /// <summary>
        /// Searches all centres in order, fixed first. Returns the first centre that is nearest so
        /// far and within its own Zone, or else the nearest overall.
        /// </summary>
        public int GetLabel(byte[] data) {
            int d;
            int ofs;
            uint nearestDistance = uint.MaxValue;
            int label = 0;
            for (int i = 0; i < this.NumberOfCluster; i++) {
                ofs = i * this.Dimension;
                uint distance = 0;
                for (d = 0; d < this.Dimension; d++) {
                    distance += (uint)(((data[d] - this.Cluster[ofs + d]) * (data[d] - this.Cluster[ofs + d])) * this.ScaleDimension[d] / 0x100);
                }
                if (distance < nearestDistance) {
                    nearestDistance = distance;
                    label = i;
                    if (distance <= this.Zone[i]) {
                        break;
                    }
                }
            }
            return label;
        }

        /// <summary>
        /// Finds the nearest centre code1, then the next nearest code2 in a second pass that skips
        /// code1, both with the Zone stop. Returns where data projects on the line from code1 to
        /// code2 over the first three dimensions: 0 at code1, 1 at code2. Centres (0,0,0) and
        /// (10,0,0) with data (3,5,0) give 30/100 = 0.3; coinciding centres return 0.
        /// </summary>
        public double GetLabel(byte[] data, ref int code1, ref int code2) {
            code1 = code2 = 0;
            for (int j = 0; j < 2; j++) {
                uint nearestDistance = uint.MaxValue;
                for (int i = 0; i < this.NumberOfCluster; i++) {
                    int ofs = i * this.Dimension;
                    if ((j == 0) || (i != code1)) {
                        uint distance = 0;
                        for (int k = 0; k < this.Dimension; k++) {
                            distance += (uint)(((data[k] - this.Cluster[ofs + k]) * (data[k] - this.Cluster[ofs + k])) * this.ScaleDimension[k] / 0x100);
                        }
                        if (distance < nearestDistance) {
                            nearestDistance = distance;
                            if (j == 0) {
                                code1 = i;
                            }
                            else {
                                code2 = i;
                            }
                            if (distance <= this.Zone[i]) {
                                break;
                            }
                        }
                    }
                }
            }
            int ofsCode = code1 * this.Dimension;
            double x1 = this.Cluster[ofsCode];
            double y1 = this.Cluster[ofsCode + 1];
            double z1 = this.Cluster[ofsCode + 2];
            ofsCode = code2 * this.Dimension;
            double x2 = this.Cluster[ofsCode];
            double y2 = this.Cluster[ofsCode + 1];
            double z2 = this.Cluster[ofsCode + 2];
            double dx = x2 - x1;
            double dy = y2 - y1;
            double dz = z2 - z1;
            if (((dx != 0.0) || (dy != 0.0)) || (dz != 0.0)) {
                return -((((x1 - data[0]) * dx) + ((y1 - data[1]) * dy)) + ((z1 - data[2]) * dz)) / (((dx * dx) + (dy * dy)) + (dz * dz));
            }
            return 0.0;
        }

        /// <summary>
        /// Searches only the first NumberOfCluster × param/256 centres, at least one: 10 centres
        /// with param 128 search 5. After Optimize these are the fixed ones, then the floating ones
        /// with the most samples.
        /// </summary>
        public int GetLabelLimited(byte[] data, int param) {
            int k;
            int limit = CoreMath.MinMax((this.NumberOfCluster * param) / 0x100, 1, this.NumberOfCluster);
            uint nearestDistance = uint.MaxValue;
            int label = 0;
            for (int i = 0; i < limit; i++) {
                int ofs = i * this.Dimension;
                uint distance = 0;
                for (k = 0; k < this.Dimension; k++) {
                    distance += (uint)(((data[k] - this.Cluster[ofs + k]) * (data[k] - this.Cluster[ofs + k])) * this.ScaleDimension[k] / 0x100);
                }
                if (distance < nearestDistance) {
                    nearestDistance = distance;
                    label = i;
                    if (distance <= this.Zone[i]) {
                        break;
                    }
                }
            }
            return label;
        }

        /// <summary>
        /// Index and dim are capped at their upper ends only.
        /// </summary>
        public byte GetCluster(int index, int dim) {
            return this.Cluster[(CoreMath.Min(index, this.NumberOfCluster - 1) * this.Dimension) + CoreMath.Min(dim, this.Dimension - 1)];
        }
    }
}
