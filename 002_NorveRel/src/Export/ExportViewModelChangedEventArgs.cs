/*
 * Event arguments that hand the ExportData describing an export's changes to handlers.
 */
using System;
using JetBrains.Annotations;


namespace NorveRel.Export
{
	public class ExportViewModelChangedEventArgs : EventArgs
	{
		public ExportData Changes { get; }
		public ExportViewModelChangedEventArgs(ExportData changes)
		{
			Changes = changes;
		}
	}
}
