/*
 * Base for score tracks that share one recursive reader-writer lock: IsLoaded and Scale are read
 * and written under it, and GetScoresInRegion narrows the sorted score list to a region and copies
 * out the pairs. Subclasses supply only BuildName.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.QuantModels;

namespace NorveRel.SnpModels
{
    public abstract class InterpolatedScoreModel: IInterpolatedScoreModel
    {
        public readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private NormScale scale;
        private bool isLoaded;

        protected InterpolatedScoreModel()
        {
            // BuildName runs before Scores and the scale are assigned here and before any derived
            // constructor body, so an override sees neither set.
            BuildName();
            Scores = new SparseSortedList<float>();
            scale = new NormScale(0f, 1f);
            isLoaded = false;
        }
        
        public abstract string BuildName();

        public bool IsLoaded
        {
            get
            {
                using (rwLock.AcquireRead("InterpolatedScoreModel.IsLoaded"))
                    return isLoaded;
            }
            set
            {
                using (rwLock.AcquireWrite("InterpolatedScoreModel.IsLoaded"))
                    isLoaded = value;
            }
        }
        
        public virtual SparseSortedList<float> Scores { get; set; }
        
        public virtual NormScale Scale
        {
            get
            {
                using (rwLock.AcquireRead("InterpolatedScoreModel.Scale"))
                    return scale == null ? null : new NormScale(scale.Min, scale.Max);
            }
            set
            {
                using (rwLock.AcquireWrite("InterpolatedScoreModel.Scale"))
                    scale = value;
            }
        }

        public IEnumerable<KeyValuePair<int, float>> GetScoresInRegion(Interval region)
        {
            using (rwLock.AcquireWrite("InterpolatedScoreModel.GetScoresInRegion"))
            {
                if (Scores == null)
                {
                    return null;
                }

                // Setting the viewport changes the shared list's state, so the write lock is
                // held.
                Scores.SetViewport(region.Left, region.Right);
                // ToList copies the pairs while the lock is held, so the caller enumerates a
                // snapshot rather than the live viewport that a later call may move.
                return Scores.GetPairsInViewport().ToList();
            }
        }

        public virtual void Clear()
        {
            Scores.Clear();
        }
    }
}
