/*
 * String extensions that wrap text in ANSI escape sequences for underline, bold or reverse video,
 * each closed by a reset, plus a marker-based Highlight. The static constructor runs once before
 * first use and turns on virtual terminal processing for the Windows console's standard output, so
 * the sequences render as formatting instead of appearing as raw characters.
 */
using System;
using System.Runtime.InteropServices;

namespace Qualara.Common
{
	public static class StringDecoration
	{
		private const int    STD_OUTPUT_HANDLE                   = -11;
		private const uint   ENABLE_VIRTUAL_TERMINAL_PROCESSING = 0x0004;
		private const string UNDERLINE                          = "\u001B[4m";
		private const string BOLD                               = "\u001B[1m";
		private const string RESET                              = "\u001B[0m";
		private const string REVERSE                            = "\u001B[7m";


		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr GetStdHandle(int nStdHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);

		/// <summary>
		/// When the Mono runtime type is present, the kernel32 console calls are skipped.
		/// </summary>
		private static bool IsRunningOnMono => Type.GetType("Mono.Runtime") != null;

		static StringDecoration()
		{
			if (IsRunningOnMono)
				return;
			var handle = GetStdHandle(STD_OUTPUT_HANDLE);
			// The existing mode is read first, so OR-ing in the flag keeps the console's other
			// settings.
			GetConsoleMode(handle, out var mode);
			mode |= ENABLE_VIRTUAL_TERMINAL_PROCESSING;
			SetConsoleMode(handle, mode);
		}

		public static string Underlined(this string str) => UNDERLINE + str + RESET;
		public static string Inverted(this string   str) => REVERSE + str + RESET;
		public static string Bold(this string       str) => BOLD + str + RESET;

		/// <summary>
		/// With apply false the input comes back unchanged, so callers can highlight conditionally
		/// without branching.
		/// </summary>
		public static string Highlight(this string str, bool apply = true)
		{
			if (!apply)
				return str;

			return "\u2666" + str + "\u2666";
		}
	}
}
