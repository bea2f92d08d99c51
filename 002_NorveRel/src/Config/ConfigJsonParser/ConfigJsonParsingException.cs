/*
 * Wraps a collection of file parse messages in one exception whose message lists each entry's
 * severity and text under a common heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Qualara.IO;
using Qualara.Common;

namespace NorveRel.Config.ConfigJsonParser
{
	public class ConfigJsonParsingException : Exception
	{
		public IList<FileParseMessage> Messages { get; }

		public ConfigJsonParsingException(ICollection<FileParseMessage> messages) : base(CreateMessage(messages))
		{
			// The messages are copied into a new list, so later changes to the passed collection
			// do not show in Messages.
			Messages = messages.ToList();
		}

		private static string CreateMessage(IEnumerable<FileParseMessage> messages)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("Error(s) parsing JSON File:");
			foreach(FileParseMessage message in messages)
			{
				builder.AppendLine(String.Format("\t- {0}: {1}", message.Severity, message.Message));
			}
			return builder.ToString();
		}
    }
}
