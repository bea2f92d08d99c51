/*
 * Bundles the core intervals of a connector set's two sides with an inversion flag. IsValid
 * requires both intervals to be non-null and valid, and it ignores Inverted.
 */
using Qualara.Common;

namespace NorveRel.MultiMap
{
public struct CorePair
{
    public readonly IntervalD FromCore;
    public readonly IntervalD ToCore;
    public readonly bool Inverted;

    public CorePair(IntervalD fromCore, IntervalD toCore, bool inverted)
    {
        FromCore = fromCore;
        ToCore = toCore;
        Inverted = inverted;
    }

    public bool IsValid
    {
        get { 
            return FromCore != null 
                && FromCore.IsValid 
                && ToCore != null && ToCore.IsValid; }
    }
}
}
