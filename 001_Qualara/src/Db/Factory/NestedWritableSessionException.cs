/*
 * Declares an exception type derived from QualaraException that carries a message, optionally with
 * the exception that caused it.
 */
namespace Qualara.Db.Factory
{
	using Qualara.Exceptions;
	using System;

	/// <summary>
	/// Handlers catching QualaraException also catch this.
	/// </summary>
	public class NestedWritableSessionException : QualaraException
	{
		public NestedWritableSessionException( string message ) : base( message )
		{
		}

		/// <summary>
		/// Hands the causing exception to the base constructor along with the message.
		/// </summary>
		public NestedWritableSessionException( string message, Exception innerException ) : base( message, innerException )
		{
		}
	}
}
