namespace Garvanor
{
    /// <summary>
    /// How one column of an aligned sequence is drawn. The alignment builders name columns by how
    /// the two rows compare (match, mismatch, a gap in either row); the renderer reads the same
    /// values by how they draw: a match, a mismatch, an insertion that takes no column (a gap in the
    /// top row), or a jump that leaves its column empty (a gap in the drawn row).
    /// </summary>
    public enum AlignType
    {
        Match,
        Mismatch,
        Ins,
        Jump,
        match = Match,
        mismatch = Mismatch,
        gap_B = Ins,
        gap_T = Jump
    }
}
