/*
 * Defines the shared contract for turning a parsed BLAST result into HSP set name replacements.
 * Subclasses hold a map set id and the BLAST data and may expose a control. They report their
 * outcome by calling OnExternalBlastProcessed, which raises the completion event. The result pairs
 * a name replacement table with an error value; a default error value, with null code and message,
 * is what the nucleotide processor sends on success.
 */
using System.Windows.Forms;
using Qualara.Blast;
using Qualara.Db;

namespace Garvanor.Blast
{
    public abstract class ExternalBlastProcessor
    {
        public delegate void ExternalBlastProcessed(ExternalBlastProcessingResults processingResults);
        public event ExternalBlastProcessed ExternalBlastProcessingCompleteHandler;

        public abstract NumId MapSetId { get; set; }
        public abstract Qualara.Blast.Blast ExternalBlast { get; set; }

        /// <summary>
        /// The argument is not stored here, because each subclass keeps its own copy.
        /// </summary>
        protected ExternalBlastProcessor(Qualara.Blast.Blast externalBlast)
        {
        }

        protected void OnExternalBlastProcessed(ExternalBlastProcessingResults processingResults)
        {
            // With no subscribers, the result is dropped without notice.
            if (ExternalBlastProcessingCompleteHandler != null)
            {
                ExternalBlastProcessingCompleteHandler(processingResults);
            }
        }

        public abstract Control ShowUserInterface();
    }

    public struct ExternalBlastProcessingResults
    {
        /// <summary>
        /// This maps each HSP set name to its replacement text, and it may be null when processing
        /// failed before any names were resolved.
        /// </summary>
        public readonly System.Collections.Generic.IDictionary<string, string> HspSetNameReplacements;
        public readonly ExternalBlastProcessingError ExternalBlastProcessingError;

        public ExternalBlastProcessingResults(System.Collections.Generic.IDictionary<string, string> hspSetNameReplacements, ExternalBlastProcessingError externalBlastProcessingError)
        {
            HspSetNameReplacements = hspSetNameReplacements;
            ExternalBlastProcessingError = externalBlastProcessingError;
        }
    }

    public struct ExternalBlastProcessingError
    {
        public readonly string ErrorCode;
        public readonly string ErrorMessage;
    
        public ExternalBlastProcessingError(string errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }
}
