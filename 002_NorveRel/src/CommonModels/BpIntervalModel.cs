/*
 * An Interval built from start and end positions, adding no members.
 */
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class BpIntervalModel : Interval
    {
        public BpIntervalModel(int start, int end)
            : base(start, end)
        {
        }

    }
}
