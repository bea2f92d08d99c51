using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;

namespace Qualara.Statistics
{
    /// <summary>
    /// Matrix methods over expression values.
    /// </summary>
    public static class Matrix
    {
        private const int MAX_ITERATIONS = 1000;
        private const double TOLERANCE = 1e-10;

        /// <summary>
        /// Classical multidimensional scaling of the experiments: each gene whose standard
        /// deviation over the experiments is at least minSigma is turned into z-scores (a value
        /// that an experiment lacks counts as the gene's mean), the experiments' Euclidean
        /// distances over those z-scores are double-centred, and the leading eigenvectors, scaled
        /// by the square roots of their eigenvalues, give each experiment its coordinates. Yields
        /// one point of the given number of dimensions per experiment, in the order the
        /// experiments first appear.
        /// </summary>
        public static IEnumerable<KeyValuePair<NumId, double[]>> MdsCoord(IEnumerable<ExpressionTriplet> triplets, int dimensions, double minSigma)
        {
            var genes = new Dictionary<NumId, Gene>();
            var experiments = new List<Experiment>();
            var experimentIndex = new Dictionary<NumId, int>();
            foreach (var t in triplets)
            {
                if (!experimentIndex.ContainsKey(t.ExptId))
                {
                    experimentIndex.Add(t.ExptId, experiments.Count);
                    experiments.Add(new Experiment(t.ExptId) { MdSpt = new double[dimensions] });
                }
                if (!genes.TryGetValue(t.GeneId, out var gene))
                {
                    gene = new Gene(t.GeneId);
                    genes.Add(t.GeneId, gene);
                }
                gene.E[t.ExptId] = t.Expr;
            }

            int n = experiments.Count;
            var dist2 = new double[n, n];
            foreach (var gene in genes.Values)
            {
                gene.Nexpts = gene.E.Count;
                gene.Avg = gene.E.Values.Average();
                // Experiments without a value sit at the mean and add nothing to the spread.
                gene.Std = Math.Sqrt(gene.E.Values.Sum(e => (e - gene.Avg) * (e - gene.Avg)) / n);
                if (gene.Std < minSigma || gene.Std <= 0)
                    continue;
                gene.Z = new double[n];
                foreach (var kvp in gene.E)
                    gene.Z[experimentIndex[kvp.Key]] = (kvp.Value - gene.Avg) / gene.Std;
                for (int i = 0; i < n; i++)
                    for (int j = i + 1; j < n; j++)
                    {
                        var d = gene.Z[i] - gene.Z[j];
                        dist2[i, j] += d * d;
                        dist2[j, i] = dist2[i, j];
                    }
            }

            // B = -1/2 J D² J, with J the centring matrix.
            var b = new double[n, n];
            var rowMean = new double[n];
            double allMean = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                    rowMean[i] += dist2[i, j];
                allMean += rowMean[i];
                rowMean[i] /= n;
            }
            allMean /= (double) n * n;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    b[i, j] = -0.5 * (dist2[i, j] - rowMean[i] - rowMean[j] + allMean);

            for (int dim = 0; dim < dimensions && n > 0; dim++)
            {
                var v = LeadingEigenvector(b, n, dim, out var lambda);
                var scale = lambda > 0 ? Math.Sqrt(lambda) : 0;
                for (int i = 0; i < n; i++)
                    experiments[i].MdSpt[dim] = v[i] * scale;
                // Deflation: the next round finds the next eigenvector.
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        b[i, j] -= lambda * v[i] * v[j];
            }

            foreach (var e in experiments)
                yield return new KeyValuePair<NumId, double[]>(e.Id, e.MdSpt);
        }

        /// <summary>
        /// Power iteration for the eigenvector of the largest eigenvalue of the symmetric matrix m.
        /// </summary>
        private static double[] LeadingEigenvector(double[,] m, int n, int seed, out double lambda)
        {
            var v = new double[n];
            for (int i = 0; i < n; i++)
                v[i] = 1.0 + ((i + seed) % n) / (double) n;
            Normalize(v);
            lambda = 0;
            for (int iter = 0; iter < MAX_ITERATIONS; iter++)
            {
                var w = new double[n];
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        w[i] += m[i, j] * v[j];
                var norm = Normalize(w);
                if (norm < TOLERANCE)
                {
                    lambda = 0;
                    return w;
                }
                double diff = 0;
                for (int i = 0; i < n; i++)
                    diff += Math.Abs(w[i] - v[i]);
                v = w;
                lambda = norm;
                if (diff < TOLERANCE)
                    break;
            }
            // The Rayleigh quotient gives the eigenvalue with its sign.
            double q = 0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    q += v[i] * m[i, j] * v[j];
            lambda = q;
            return v;
        }

        private static double Normalize(double[] v)
        {
            var norm = Math.Sqrt(v.Sum(x => x * x));
            if (norm > 0)
                for (int i = 0; i < v.Length; i++)
                    v[i] /= norm;
            return norm;
        }
    }
}
