using Qualara.Db;

namespace EvvoLia
{
    /// <summary>
    /// Values shared by the biological models.
    /// </summary>
    public static class BioConstants
    {
        /// <summary>
        /// The id of something not yet known or stored.
        /// </summary>
        public static readonly NumId UNKNOWN_ID = NumId.INVALID_ID;

        /// <summary>
        /// The kind of a stored bio sequence: its values are the bio_sequence_type_id keys of the
        /// bio_sequence_type table, whose description names them.
        /// </summary>
        public enum BioSequenceTypeId
        {
        }

        /// <summary>
        /// The substitution matrices that BLAST scores alignments with; NONE for none.
        /// </summary>
        public enum BlastMatrixName
        {
            NONE,
            BLOSUM45,
            BLOSUM50,
            BLOSUM62,
            BLOSUM80,
            BLOSUM90,
            PAM30,
            PAM70,
            PAM250
        }
    }
}
