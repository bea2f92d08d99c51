/*
 * Parses one line of gene prediction output into a record holding gene number, strand, feature
 * number, feature kind, start and end. Lines that are null, empty or not twelve tokens long yield
 * null instead of a record.
 */
using System;
using Qualara.Common;
using Qualara.Db;

namespace Qualara.GenBank
{
    /// <summary>
    /// Single feature line of a gene prediction result.
    /// </summary>
    internal class AraGeneFeature
    {
        public const string CDSf = "CDSf";
        public const string CDSi = "CDSi";
        public const string CDSl = "CDSl";
        public const string CDSo = "CDSo";

        public static AraGeneFeature ParseLine(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }

            var tokens = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Only twelve-token lines count as features, so header and other lines come back as
            // null. A twelve-token line whose number tokens are not numeric makes Convert throw
            // FormatException.
            if (tokens.Length != 12)
            {
                return null;
            }

            var feature = new AraGeneFeature
            {
                GeneNumber = new NumId(Convert.ToInt64(tokens[0])),
                FeatureNumber = Convert.ToInt32(tokens[2]),
                Feature = tokens[3],
                Start = Convert.ToInt32(tokens[4]),
                End = Convert.ToInt32(tokens[6])
            };

            // Token 1 is the strand sign: '+' maps to ORI.DIR, '-' to ORI.OPP, and anything else
            // to ORI.NO.
            switch (tokens[1])
            {
                case "+":
                    feature.Strand = ORI.DIR;
                    break;
                case "-":
                    feature.Strand = ORI.OPP;
                    break;
                default:
                    feature.Strand = ORI.NO;
                    break;
            }

            return feature;
        }

        public NumId GeneNumber { get; private set; }

        public ORI Strand { get; private set; }

        public int FeatureNumber { get; private set; }

        public string Feature { get; private set; }

        public int Start { get; private set; }

        public int End { get; private set; }
    }
}
