using System;

namespace Qualara.Common
{
	/// <summary>
	/// A spreadsheet or delimited file that can't be opened.
	/// </summary>
	public class QualaraExcelException : Exception
	{
		public QualaraExcelException(string message) : base(message)
		{
		}
	}
}
