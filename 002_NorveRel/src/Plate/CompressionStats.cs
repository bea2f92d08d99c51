namespace NorveRel.Plate {

    /// <summary>
    /// Describes the results of the markers compression process (when lines contain a large number of markers, this allows them to be collapsed
    /// </summary>
    public struct CompressionStats {
        //not including orth markers (only real markers)
        public int FullRecordCount;
        /// <summary>
        /// The count of records of the short kind, separate from FullRecordCount.
        /// </summary>
        public int ShortRecordCount;
        /// <summary>
        /// Counters of records that failed each check during compression.
        /// </summary>
        public int IdFaults;
        public int CoordFaults;
        public int ExonCountFaults;
        public int ExonFaults;
        public int LocusFaults;
    }

}
