using Qualara.Common;
using Qualara.Exceptions;
using System;

namespace NorveRel.Sequence
{
	/// <summary>
	/// Exception raised when accessing sequences stored in files
	/// </summary>
	public class FileSequenceException : QualaraException
	{
		#region "Constructors"

		/// <summary>
		/// Message and inner exception are passed on unchanged to QualaraException.
		/// </summary>
		public FileSequenceException()
		{
		}

		public FileSequenceException(string message) : base(message)
		{
		}

		public FileSequenceException(string message, Exception innerException) : base(message, innerException)
		{
		}

		#endregion
	}
}
