using System;
using Qualara.IO;

namespace EvtaTo.IO {
	/// <summary>
	/// The store of a file source refused the credentials it was given.
	/// </summary>
	public class FileSourceAuthenticationFailedException : FileSourceException {
		public FileSourceAuthenticationFailedException(string message, Exception innerException)
			: base(message, innerException) {
		}
	}
}
