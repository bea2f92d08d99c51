/*
 * Counts numeric values into bins of width binSize, each keyed by the value rounded down to a
 * multiple of binSize, and tracks the first and last bin and the smallest and largest bar as
 * values arrive. Add puts a value in its bin and passes the bin and its new height to
 * AdjustMetrix, which widens the tracked ranges. Print, ExportBarValues and the indexer then step
 * from leftBin to rightBin in steps of binSize, so they depend on those ranges being current.
 * Clear resets counts and ranges and restores the initialization flag given to the constructor.
 * ExpressionTriplet, Gene and Experiment are plain field holders set only by their constructors.
 */
using Qualara.Collections.Generic;
using System;
using System.Text;

namespace Qualara.Statistics
{
    /// <summary>
    /// Pairs one expression value with the experiment id and gene id it belongs to; the constructor
    /// only copies its three arguments.
    /// </summary>
    public class ExpressionTriplet
    {
        public Qualara.Db.NumId ExptId;
        public Qualara.Db.NumId GeneId;
        public double Expr;

        public ExpressionTriplet(Db.NumId exptId, Db.NumId geneId, double e)
        {
            ExptId = exptId;
            GeneId = geneId;
            Expr = e;
        }
    }

    class Gene
    {
        public Db.NumId Id;
        public double Avg;
        public double Std;
        public int Nexpts;
        public double[] S;
        public double[] Difm;
        public double[] Z;
        public double[] T;
        public System.Collections.Generic.Dictionary<Db.NumId, double> E = new System.Collections.Generic.Dictionary<Db.NumId, double>();
        public int[] Ne;
        public string Desc;

        public Gene()
        {
        }

        public Gene(Db.NumId id)
        {
            this.Id = id;
        }
    }

    class Experiment
    {
        public Db.NumId Id;
        public string Lable;
        public string Age;
        public string Tissue;
        public string Treatment;
        public string Timepoint;
        public double[] MdSpt;

        public Experiment()
        {
            // Both constructors allocate MdSpt with three slots, so callers can index 0 to 2
            // without creating the array.
            MdSpt = new double[3];
        }

        public Experiment(Db.NumId id)
        {
            Id = id;
            MdSpt = new double[3];
        }
    }

    public class Histogram
    {
        private SafeDictionary<int, double> bins;
        private int leftBin;
        private int rightBin;
        private double shortestBar;
        private double tallestBar;
        private int binSize;
        private int totalCount;
        private bool isInitialized;
        /// <summary>
        /// Keeps the constructor's flag so Clear can put isInitialized back to it.
        /// </summary>
        private bool startsInitialized;

        public int BinSize
        {
            get { return binSize; }
            set { binSize = value; }
        }

        public int BinCount 
        {
            get
            {
                // Counts bin starts from leftBin to rightBin inclusive: with leftBin -10, rightBin
                // 20 and binSize 10 this gives 30 / 10 + 1 = 4.
                return ((rightBin - leftBin) / binSize + 1);
            }
        }

        public int LeftBin 
        {
            get
            {
                return leftBin;
            }
        }

        public int RightBin 
        {
            get
            {
                return rightBin;
            }
        }

        public double ShortestBar 
        {
            get
            {
                return shortestBar;
            }
        }

        public double TallestBar 
        {
            get
            {
                return tallestBar;
            }
        }

        public int TotalCount 
        {
            get
            {
                return totalCount;
            }
        }

        public Histogram(int binSize, bool isInitialized = false)
        {
            this.isInitialized = isInitialized;
            this.startsInitialized = isInitialized;
            this.bins = new SafeDictionary<int, double>(0);
            this.binSize = binSize;
            // Clear sets isInitialized from startsInitialized, so both must be assigned before
            // this call.
            Clear();
            totalCount = 0;
        }

        public void SetBinRange(int left, int right)
        {
            this.leftBin = left;
            this.rightBin = right;
        }

        public void SetBarRange(double shortest, double tallest)
        {
            this.shortestBar = shortest;
            this.tallestBar = tallest;
        }

        public void Clear()
        {
            bins.Clear();
            totalCount = 0;
            leftBin = 0;
            rightBin = 0;
            shortestBar = 0;
            tallestBar = 0;
            // When the histogram was built uninitialized, the next Add seeds the ranges from its
            // own bin and height instead of comparing them against these zeros.
            isInitialized = startsInitialized;
        }

        public int GetBin(double v)
        {
            // Bins start at multiples of binSize. Values are rounded down, so with binSize
            // 10, 27.9 gives 20 and -3 gives -10.
            int index = (int)Math.Floor(v / binSize) * binSize;
            return index;
        }

        /// <summary>
        /// Keeps leftBin/rightBin and shortestBar/tallestBar up to date after each add; shortestBar
        /// is the smallest post-add height seen, not a scan over all bars.
        /// </summary>
        private void AdjustMetrix(int bin, double newValue)
        {
            if (isInitialized)
            {
                if (newValue > tallestBar)
                {
                    tallestBar = newValue;
                }
                if (newValue < shortestBar)
                {
                    shortestBar = newValue;
                }
                if (bin < leftBin)
                {
                    leftBin = bin;
                }
                if (bin > rightBin)
                {
                    rightBin = bin;
                }
            }
            else
            {
                // The first value seeds every range from its own bin and height; with binSize 10,
                // a first Add(27) sets leftBin and rightBin to 20 and both bars to 1.
                isInitialized = true;
                tallestBar = newValue;
                shortestBar = newValue;
                leftBin = bin;
                rightBin = bin;
            }
        }

        public void Add(double v)
        {
            int bin = GetBin(v);
            // The pre-increment stores the new count in the bin and passes that same new height on
            // to AdjustMetrix.
            double newValue = ++bins[bin];
            ++totalCount;
            AdjustMetrix(bin, newValue);
        }

        public void Add(double v, int count)
        {
            int bin = GetBin(v);
            // Adds count in one step, so Add(5, 3) with binSize 10 raises bin 0 by 3 and
            // totalCount by 3.
            bins[bin] = bins[bin] + count;
            var newValue = bins[bin];
            totalCount+=count;
            AdjustMetrix(bin, newValue);
        }

        public double GetBarHeight(int v)
        {
            
            // The argument is rounded down to its bin start first, so with binSize 10
            // GetBarHeight(27) reads bin 20.
            return bins[GetBin(v)];
        }

        public double GetBarHeightNormalized(int v)
        {
            // Returns 0 before dividing while no bar has height yet.
            if (tallestBar == 0)
            {
                return 0;
            }
            return bins[GetBin(v)] / tallestBar;
        }

        public void ScaleBars(double factor)
        {
            // Builds a new dictionary instead of changing bins while enumerating it, then scales
            // the tracked bar range by the same factor so it stays consistent with the new
            // heights.
            SafeDictionary<int, double> newBins = new SafeDictionary<int, double>(0);
            foreach (var kvp in bins)
            {
                newBins[kvp.Key] = kvp.Value * factor;
            }
            SetBarRange(shortestBar * factor, tallestBar * factor);
            bins = newBins;
        }

        public void Normalize()
        {
            SafeDictionary<int, double> newBins = new SafeDictionary<int, double>(0);
            foreach (var kvp in bins)
            {
                // Every height is divided by the tallest bar, so that bar becomes 1 and the range
                // is set to 0 to 1 afterward.
                newBins[kvp.Key] = kvp.Value / tallestBar;
            }
            SetBarRange(0, 1);
            bins = newBins;
        }

        public System.Collections.Generic.IEnumerable<int> Bins { get { return bins.Keys; } }

        public double this[int i]
        {
            get
            {
                // Maps a position to a bin start counted from leftBin: with leftBin -10 and
                // binSize 10, index 2 reads bin 10.
                int bin = i * binSize + leftBin;
                return this.bins[bin];
            }
        }

        public string Print(int screenWidth, int numberScale, string numberSuffix)
        {
            StringBuilder builder = new StringBuilder();
            int digitsTop = 0, digitsBottom = 0;
            // Counts the decimal digits of the largest scaled bin label, e.g. rightBin 250 with
            // numberScale 1 gives 3 and the pattern "{0,3}", so labels are right-aligned to that
            // width.
            int i = rightBin / numberScale; 
            while (i > 0)
            {
                i /= 10;
                digitsTop++;
            }
            // Counts the digits of the tallest scaled bar in the same way, so room is kept for the
            // count printed after each bar.
            int j = (int)(tallestBar / numberScale);
            while (j > 0)
            {
                j /= 10;
                digitsBottom++;
            }
            string pattern = "{0," + digitsTop.ToString() + "}";
            digitsTop += numberSuffix.Length;
            digitsBottom += numberSuffix.Length;
            // Math.Max keeps this at least 1 before subtracting 1, so barWidth is never negative.
            int barWidth = Math.Max(screenWidth - digitsTop - digitsBottom, 1) - 1;
            // delta is the span of bin starts plus one, not the number of bins, and the star count
            // per row is height * barWidth / delta.
            int delta = rightBin - leftBin + 1;
            i = leftBin;
            while (i <= rightBin)
            {
                builder.AppendFormat(pattern, i / numberScale);
                builder.Append(numberSuffix);
                double height = GetBarHeight(i);
                for (j = 0; j < height * barWidth / delta; j++)
                {
                    builder.Append("*");
                }
                builder.Append(" ");
                builder.Append(((int)(height / numberScale)).ToString());
                builder.AppendLine(numberSuffix);
                // Steps one bin at a time, so each printed row is one bin start from leftBin
                // through rightBin.
                i += binSize;
            }
            return builder.ToString();
        }

        public string ExportBarValues()
        {
            StringBuilder builder = new StringBuilder();
            // Writes one line per bin from leftBin to rightBin with the bin start and its height
            // separated by a tab.
            for (int i = leftBin; i <= rightBin; i+= binSize)
            {
                builder.AppendFormat("{0}\t{1}", i, GetBarHeight(i));
                builder.AppendLine();
            }
            return builder.ToString();
        }

    }
}
