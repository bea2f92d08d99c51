using System;
using System.Threading;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// A map (contig) read from an outside file: its name, its range and the tolerances that
    /// matching it against a database map allows at each end. Subclasses add the records that
    /// the file held for it.
    /// </summary>
    public class ExternalMapInfo : ICloneable
    {
        /// <summary>Guards the data that subclasses update while others read it.</summary>
        protected readonly ReaderWriterLockSlim RwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public NumId MapId { get; set; }
        public string MapName { get; set; }
        public double StartPos { get; set; }
        public double EndPos { get; set; }
        public double StartPosTolerance { get; set; }
        public double EndPosTolerance { get; set; }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>Orders maps by name, ordinally; null names first.</summary>
        public static int CompareByName(ExternalMapInfo x, ExternalMapInfo y)
        {
            return string.CompareOrdinal(x?.MapName, y?.MapName);
        }
    }
}
