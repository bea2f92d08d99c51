namespace NorveRel.VCF
{
    /// <summary>
    /// The kinds of problem found while reading a VCF file; VcfTestResult counts each kind.
    /// </summary>
    public enum VcfWarningCode
    {
        Error,
        LineStart,
        NotEnoughColumns,
        EmptyPosition,
        GT,
        InconsistentAlts,
        Disordered,
        ContigNameRearranged,
        Overlap
    }
}
