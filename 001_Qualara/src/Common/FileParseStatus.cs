/*
 * Holds the messages and optional progress of a file parse. The parameterless constructor starts
 * with an empty observable list and no progress. The ObservableList overload keeps the given list
 * instance, while the IEnumerable overload copies the sequence into a new list.
 */
using System.Collections.Generic;
using Qualara.Collections.Generic;
using Qualara.IO;
using Qualara.Threading;

namespace Qualara.Common {
    public class FileParseStatus {
        public ObservableList<FileParseMessage> Messages { get; private set; }
        public ProgressInfo Progress { get; private set; }

        public FileParseStatus() {
            Messages = new ObservableList<FileParseMessage>();
            Progress = null;
        }

        public FileParseStatus(ObservableList<FileParseMessage> messages, ProgressInfo progress) {
            Messages = messages;
            Progress = progress;
        }

        public FileParseStatus(IEnumerable<FileParseMessage> messages, ProgressInfo progress) {
            Messages = new ObservableList<FileParseMessage>(messages);
            Progress = progress;
        }
    }
}
