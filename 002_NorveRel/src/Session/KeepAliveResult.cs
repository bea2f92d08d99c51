/*
 * Immutable keep-alive outcome holding a license status plus optional error text and stack trace;
 * the exception overload fills both from the exception's full message and stack trace.
 */
using System;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Session
{
	public struct KeepAliveResult
	{
		public readonly LicenseStatus LicenseStatus;
		public readonly string ErrorMessage;
		public readonly string ErrorStackTrace;

		public KeepAliveResult(LicenseStatus status, string errorMessage = null, string errorStackTrace = null)
		{
			LicenseStatus = status;
			ErrorMessage = errorMessage;
			ErrorStackTrace = errorStackTrace;
		}

		public KeepAliveResult(LicenseStatus status, Exception exception) : this(status, exception.FullMessage(), exception.FullStackTrace())
		{}
	}
}
