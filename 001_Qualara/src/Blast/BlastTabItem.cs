/*
 * Holds one parsed row of BLAST tabular output and pairs forward and reverse primer hits into
 * candidate PCR products. GetAllPairs takes hits grouped by query name and expects keys formed
 * from the marker name plus "-F" and "-R".
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Exceptions;

namespace Qualara.Blast
{
    public class BlastTabItem
    {
        public string QueryName;
        public string Subj;
        public float PercentIdentity;
        public int AlignLength;
        public int QStart;
        public int QEnd;
        public int SStart;
        public int SEnd;
        public double EValue;
        public float BitScore;
        public string Line;
        public string QSeq;
        public string SSeq;

        public override string ToString()
        {
            return QueryName + "\t" + Subj;
        }

        /// <summary>
        /// Returns every forward/reverse pair on the same subject whose orientations differ and
        /// whose centers are strictly between 0 and betweenPrimers apart, with the direct hit
        /// having the smaller center. Example: a direct forward hit with Center 110 and a
        /// non-direct reverse hit with Center 590 differ by 480, which lies inside (0, 10000), so
        /// they pair. A difference of 0 or of exactly 10000 does not pair.
        /// </summary>
        public static List<BlastItemPair> GetAllPairs(QualaraDictionary<string, List<BlastTabItem>> hits, string markerName,int betweenPrimers = 10000)
        {
            var res = new List<BlastItemPair>();
            
            foreach (var f in hits[markerName + "-F"])
            {
                foreach (var r in hits[markerName + "-R"])
                {
                    
                    // PCR products must came from the same genome
                    if(f.Subj != r.Subj) continue;

                    var ff = new Interval(f.SStart, f.SEnd);
                    var rr = new Interval(r.SStart, r.SEnd);
                    // Orientation comes from Interval.IsDir on the subject coordinates; two hits
                    // with the same orientation are never paired.
                    if (ff.IsDir)
                    {
                        if (rr.IsDir)
                            continue;
                        if (rr.Center - ff.Center < betweenPrimers && rr.Center - ff.Center > 0)
                        {
                            res.Add(new BlastItemPair
                                        {
                                            Hit1 = f, 
                                            Hit2 = r
                                        });
                        }
                    }
                    else
                    {
                        // Mirror case: the forward hit is not direct, so the reverse hit must be
                        // direct and must have the smaller center.
                        if (!rr.IsDir)
                            continue;
                        if (ff.Center - rr.Center < betweenPrimers && ff.Center - rr.Center > 0)
                        {
                            res.Add(new BlastItemPair
                                        {
                                            Hit1 = f,
                                            Hit2 = r
                                        });
                        }
                    }
                }
            }
            return res;
        }
    }
}
