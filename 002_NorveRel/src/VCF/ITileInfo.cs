namespace NorveRel.VCF
{
    /// <summary>
    /// A tile of one sample's VCF data, ready to be saved under that sample.
    /// </summary>
    public interface ITileInfo
    {
        int GetSampleOrderNo();
    }
}
