/*
 * Event arguments whose Events field holds bit flags naming the kinds of file record change,
 * combinable with bitwise OR.
 */
using System;

namespace Garvanor.Files
{
	public class FileRecordEventArgs : EventArgs
	{
		[Flags]
		public enum EventType : byte
		{
			None = 0x00,
			ProgressChanged = 0x01,
			RecordChanged   = 0x02,
			RecordRemoved   = 0x04,
			ParseMessagesChanged = 0x08,
			Complete        = 0x10,
			Error           = 0x20,
			Stopped         = 0x30,
			All             = 0xFF,
		}

		public readonly EventType Events;

		public FileRecordEventArgs(EventType events)
		{
			Events = events;
		}
	}
}
