/*
 * Formats byte counts as short text with a B, kB, MB or GB suffix whenever the format specifier
 * starts with "fs". GetFormat returns this object as the ICustomFormatter, so string.Format sends
 * every placeholder through Format. For any other specifier, or for a value that is a string or
 * can't become a decimal, Format falls back to the argument's own formatting.
 */
using System;

namespace Qualara.Common
{
	/// <summary>
	/// This class var for formatting string:
	/// <example>
	/// string str = string.Format("File size: {0:fs}", new FileInfo("file.txt").Length);
	/// or
	/// string str = $"File size: {(new FileInfo("file.txt")).Length:fs}";
	/// </example>
	/// </summary>
	public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
	{
		const decimal OneKiloByte = 1024M;
		const decimal OneMegaByte = OneKiloByte * 1024M;
		const decimal OneGigaByte = OneMegaByte * 1024M;
		const string fileSizeFormat = "fs";

		public object GetFormat(Type formatType)
		{
			// Only a request for ICustomFormatter gets this instance. Returning null for other
			// types leaves number and date formatting to the runtime's defaults.
			if (formatType == typeof(ICustomFormatter)) return this;
			return null;
		}

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			if (format == null || !format.StartsWith(fileSizeFormat))
			{
				return defaultFormat(format, arg, formatProvider);
			}

			// Strings are sent to the fallback before conversion, because Convert.ToDecimal would
			// parse numeric text such as "2048" instead of rejecting it.
			if (arg is string)
			{
				return defaultFormat(format, arg, formatProvider);
			}

			decimal size;

			try
			{
				size = Convert.ToDecimal(arg);
			}
			catch (InvalidCastException)
			{
				return defaultFormat(format, arg, formatProvider);
			}

			string suffix;
			// The comparisons are strict, so exactly 1024 stays in bytes. Example: 1536 is only
			// above the kilobyte limit, so it becomes 1.5 with the kB suffix and prints as 1.50kB
			// at the default precision.
			if (size > OneGigaByte)
			{
				size /= OneGigaByte;
				suffix = "GB";
			}
			else if (size > OneMegaByte)
			{
				size /= OneMegaByte;
				suffix = "MB";
			}
			else if (size > OneKiloByte)
			{
				size /= OneKiloByte;
				suffix = "kB";
			}
			else
			{
				suffix = " B";
			}

			// Whatever follows the two-letter prefix becomes the N precision: "fs0" gives N0, and
			// a bare "fs" falls back to two decimals.
			string precision = format.Substring(2);
			if (String.IsNullOrEmpty(precision)) precision = "2";
			return String.Format("{0:N" + precision + "}{1}", size, suffix);
		}

		private static string defaultFormat(string format, object arg, IFormatProvider formatProvider)
		{
			// The fallback passes the original format and provider on to IFormattable values, so
			// numbers and dates still honour their own specifiers.
			IFormattable formattableArg = arg as IFormattable;
			if (formattableArg != null)
			{
				return formattableArg.ToString(format, formatProvider);
			}
			return arg.ToString();
		}
	} // endclass FileSizeFormatProvider
} // end namespace
