/*
 * Holds the state of one connection as of its last poll (type code, type, name, latency, online
 * and enabled flags, error and warning) and renders it as one line of text.
 */
using System;
using System.Text;

namespace NorveRel.Config
{
	public struct ConnectionStatus
	{
		public readonly string TypeCode;
		public readonly Type ConnectionType;		
		public readonly string Name;
		public readonly long? LatencyMillis;
		public readonly bool IsOnline;
		public readonly bool Enabled;
		public readonly Exception Error;
		public readonly string Warning;

		public ConnectionStatus(string typeCode, Type connectionType, string name, long? latencyMillis, 
			bool isOnline, bool enabled, Exception error, string warning) {
			TypeCode = typeCode;
			ConnectionType = connectionType;
			Name = name;
			LatencyMillis = latencyMillis;
			IsOnline = isOnline;
			Enabled = enabled;
			Error = error;
			Warning = warning;
		}

		public string ToUserReadableString() {
			var sb = new StringBuilder();
			if (!string.IsNullOrEmpty(TypeCode))
				sb.Append(TypeCode).Append(": ");
			if (!string.IsNullOrEmpty(Name))
				sb.Append(Name).Append(" ");
			// Offline takes precedence over latency, and a null or negative latency prints
			// unknown. Otherwise, with TypeCode Db, Name main and latency 1234, the text is "Db:
			// main 1,234 ms" under a culture that groups digits with commas.
			if (!IsOnline)
				sb.Append(" offline");
			else if (LatencyMillis == null || LatencyMillis.Value < 0)
				sb.Append(" unknown");
			else
				sb.AppendFormat("{0:N0} ms", LatencyMillis.Value);
			if (Warning != null) {
				sb.Append(" ! ").Append(Warning);
			}
			return sb.ToString();
		}

		public override string ToString() {
			return ToUserReadableString();
		}
	}
}
