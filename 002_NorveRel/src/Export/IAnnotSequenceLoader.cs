namespace NorveRel.Export
{
    /// <summary>
    /// Defines a class that can load annotation sequence
    /// </summary>
    public interface IAnnotSequenceLoader
    {
        /// <summary>
        /// Load annotation sequence
        /// </summary>
        /// <param name="info">Load annotation sequence info</param>
        /// <returns>Loaded sequence</returns>
        string LoadAnnotSequence(LoadAnnotSequenceInfo info);
    }

    /// <summary>
    /// Defines a class that can create annotation sequence loaders.
    /// </summary>
    public interface IAnnotSequenceLoaderFactory
    {
        /// <summary>
        /// Creates new annotation sequence loader.
        /// </summary>
        /// <returns>Annotation sequence loader instance.</returns>
        IAnnotSequenceLoader CreateAnnotSequenceLoader();
    }
}
