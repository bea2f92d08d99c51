/*
 * Holds the UI-facing state of one external file record: its importer, parse status, messages,
 * progress, parse result and the control that shows it. The display properties derive their text
 * from the record and the status. The handlers drop the control reference once the UI goes away.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Files;
using JetBrains.Annotations;

namespace Garvanor.Files
{
	public class FileRecordInfo : ICloneable
	{
		public IExternalFileRecord Record { get; internal set; }

		public string Label { get; private set; }

		public FileStatus Status { get; internal set; }

		public string StatusText
		{
			get
			{
				// A message on the record overrides the status. Otherwise, any status other than
				// NEW shows its enum name lowercased and then title-cased, and NEW shows "Ready".
				if (!string.IsNullOrEmpty( Record.Message ))
					return Record.Message;
				if (Status != FileStatus.NEW)
					return Status.ToString().ToLowerInvariant().ToTitleCase();
				return "Ready";
			}
		}

		public IExternalFileImporter Importer { get; private set; }

		public Exception Exception { get; internal set; }

		public IEnumerable<FileParseMessage> Messages { get; internal set; }

		public ProgressInfo Progress { get; internal set; }

		[UsedImplicitly]
		public int? ProgressValue => Progress != null && ParseResult?.IsComplete != true ? Progress.Progress : null;

		[UsedImplicitly]
		public string TimeStampText
		{
			get
			{
				try
				{
					var dateStr = Record.TimeStamp == default ? "" : $"{Record.TimeStamp:d}";
					// A record stamped today shows only its time, and other dates show the short
					// date. A default timestamp gives an empty string, which never matches today.
					if (dateStr == $"{DateTime.Now:d}")
						return $"{Record.TimeStamp:h:mm:ss tt}";
					return dateStr;
				}
				catch
				{
					return "";
				}
			}
		}

		public ParsedMapFileResult ParseResult { get; internal set; }

		public Control Control { get; internal set; }

		internal bool IsTemporary { get; set; }

		internal FileRecordInfo(IExternalFileRecord record, IExternalFileImporter importer)
		{
			Record = record;
			Importer = importer;
			Label = importer == null ? "" : importer.ExternalFileLabel;
			Status = FileStatus.NEW;
			Exception = null;
			Messages = new List<FileParseMessage>();
			Progress = null;
		}


		public static int CompareByFile(FileRecordInfo r1, FileRecordInfo r2)
		{
			var res = QualaraUtil.NaturalCompare(r1.Record.FileName, r2.Record.FileName);
			if (res != 0)
				return res;
			return QualaraUtil.NaturalCompare(r1.Label, r2.Label);
		}

		public object Clone()
		{
			// This is a shallow copy, so the clone shares Record, Messages, ParseResult and
			// Control with the original.
			return MemberwiseClone();
		}

		internal void HandleFormClosing(object sender, FormClosingEventArgs e)
		{
			Control = null;
		}

		public void HandleControlDisposed(object sender, EventArgs e)
		{
			Control = null;
		}

		public string GetKey() => Record.FilePath;
	}
}
