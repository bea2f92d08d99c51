/*
 * Builds a short text form of any IRunBlast request for logs.
 */
using NorveRel.Tree;
using Qualara.Common;

namespace EvtaTo.Blast
{
    public static class RunBlastExtensions
    {
        public static string FormatString(this IRunBlast req)
        {
            // Without request items a fixed placeholder is returned. Otherwise the sequence, with
            // null taken as empty, is trimmed to 50 characters and followed by the items joined
            // with "|".
            if (req.RequestItems == null || req.RequestItems.Count == 0)
            {
                return "[Empty BLAST request]";
            }

            return "[" + (req.Sequence ?? string.Empty).TrimWithEllipsis(50) + " vs. " + QualaraUtil.JoinString(req.RequestItems, "|") + "]";
        }
    }
}
