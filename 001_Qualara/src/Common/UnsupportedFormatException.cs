using System;

namespace Qualara.Common
{
	/// <summary>
	/// Data in a format that no reader here handles.
	/// </summary>
	public class UnsupportedFormatException : Exception
	{
		public UnsupportedFormatException(string message) : base(message)
		{
		}
	}
}
