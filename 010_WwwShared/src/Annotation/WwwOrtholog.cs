using NorveRel.CommonModels;
using Qualara.Common;
using Qualara.Db;

namespace WwwShared.Annotation
{
    /// <summary>
    /// An ortholog of an annotation as the web side lists it: the ortholog's track, gene name and
    /// function besides what the desktop ortholog holds.
    /// </summary>
    public class WwwOrtholog : Ortholog
    {
        public NumId TrackId { get; set; }
        public string GeneFunction { get; set; }

        /// <summary>
        /// Copies the members of the given ortholog, when there is one.
        /// </summary>
        public WwwOrtholog(Ortholog ortholog)
        {
            if (ortholog != null)
            {
                ReflectionUtils.MemberwiseCopy(this, ortholog);
            }
        }
    }
}
