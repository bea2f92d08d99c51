/*
 * Fetches the BLAST results-form data from the web service and rebuilds full hit results on the
 * client. LoadBlastDetails sends one request and copies the run, sequences, map list and
 * annotations through. It then indexes maps by MapId and sequence metadata by SequenceId, so that
 * each id-only hit can be linked to its map and sequence objects.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.Blast;
using NorveRel.CommonModels;
using NorveRel.Plate;
using JetBrains.Annotations;

namespace EvtaTo.Blast
{
    public class WebBlastDetailsDao : QualaraWebDao, IBlastDetailsDao
    {
        public BlastDetailsUpdate LoadBlastDetails(BlastDetailsRequest request)
        {
            var response = Send<LoadBlastDetailsResponse, LoadBlastDetails>(new LoadBlastDetails { Request = request });
            // When Send yields null, null is returned rather than an empty update.
            if (response == null)
            {
                return null;
            }

            var res = new BlastDetailsUpdate
            {
                Annots = response.Annots,
                BlastRun = response.BlastRun,
                MapList = response.MapList,
                Sequences = response.Sequences
            };

            // Hits are resolved only when some were sent. Otherwise HitResults stays unset on the
            // update.
            if (response.HitResults != null && response.HitResults.Count > 0)
            {
                var maps = new Dictionary<Qualara.Db.NumId, MapItem>();
                var seqs = new Dictionary<Qualara.Db.NumId, BlastAlignedSequence>();

                if (response.MapList?.Maps != null)
                {
                    foreach (var m in response.MapList.Maps)
                    {
                        // Because the map is filled by index assignment, a repeated MapId keeps
                        // the last map instead of throwing.
                        maps[m.MapId] = m;
                    }
                }

                if (response.Sequences != null)
                {
                    foreach (var s in response.Sequences)
                    {
                        // A sequence without an aligned sequence or without metadata is not
                        // indexed, so hits that point at it get no Seq.
                        if (s.AlignedSeq != null && s.AlignedSeq.Metadata != null)
                        {
                            seqs[s.SequenceId] = s.AlignedSeq.Metadata;
                        }
                    }
                }

                // The output keeps the order and count of the wire hits, and an id that matches
                // nothing leaves MapItem or Seq unset. For example, a hit with MapId 7 and
                // AlignedSeqId 3, where only map 7 was sent, gets that MapItem and no Seq.
                List<BlastHitResult> ress = new List<BlastHitResult>(response.HitResults.Count);
                foreach (var hr in response.HitResults)
                {
                    var hr2 = new BlastHitResult
                    {
                        Hit = hr.Hit
                    };

                    if (hr.MapId.HasValue)
                    {
                        if (maps.TryGetValue(hr.MapId.Value, out var mi))
                        {
                            hr2.MapItem = mi;
                        }
                    }

                    if (hr.AlignedSeqId.HasValue)
                    {
                        if (seqs.TryGetValue(hr.AlignedSeqId.Value, out var s))
                        {
                            hr2.Seq = s;
                        }
                    }

                    ress.Add(hr2);
                }

                res.HitResults = ress;
            }

            return res;
        }
    }
}
