/*
 * Writes each error as one console line: "Error: " and the message, then a space and the
 * exception's full message when one is given.
 */
using System.Text;
using Qualara.Common;


namespace Qualara.IO
{
	// ReSharper disable once UnusedMember.Global
	public class ConsoleErrorLogger : IErrorLogger
	{
		public void LogError(string message, System.Exception error = null)
		{
			var sb = new StringBuilder("Error: ");
			sb.Append(message);
			if (error != null)
			{
				sb.Append(' ');
				sb.Append(error.FullMessage());
			}

			System.Console.WriteLine(sb);
		}
	}
}
