/*
 * Keeps recent errors in a LineBuffer whose size comes from the constructor, so they can be read
 * back through GetRecentErrors. Each entry joins the message with the exception's full message
 * and, on the next line, its filtered stack trace.
 */
using System;
using System.Text;
using Qualara.Common;
using Qualara.Exceptions;


namespace Qualara.IO
{
	public class MemoryBufferErrorLogger : IErrorLogger
	{
		private readonly LineBuffer buffer;

		public MemoryBufferErrorLogger(int maxBufferCount = 1000)
		{
			buffer = new LineBuffer(maxBufferCount);
		}

		public void LogError(string message, Exception error = null)
		{
			var sb = new StringBuilder();
			var addBlankSpace = false;
			// An empty message adds no space before the exception text.
			if (!string.IsNullOrEmpty(message))
			{
				sb.Append(message);
				addBlankSpace = true;
			}

			if (error != null)
			{
				if (addBlankSpace)
					sb.Append(' ');
				sb.Append(error.FullMessage());
				sb.AppendLine();
				sb.Append(error.FullStackTrace().FilterStackTrace());
			}

			buffer.AppendLine(sb.ToString());
		}

		public string[] GetRecentErrors(int count = 1)
		{
			return buffer.ReplayLines(count);
		}
	}
}
