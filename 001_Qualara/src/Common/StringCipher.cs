/*
 * Turns a string into the letters A to J and back: each character becomes its three-digit decimal
 * code, and each digit is shifted by the next entry of a repeating numeric key, modulo 10.
 * Decoding reverses the shift, regroups the digits in threes and rebuilds the characters;
 * IsCodeValid and SafeDecode let callers test for this form or pass other text through.
 */
using System;
using JetBrains.Annotations;

namespace Qualara.Common
{
	[PublicAPI]
	public class StringCipher
	{
		const string validChars = "ABCDEFGHIJ";

		public static string Encode (string str)
		{
			if (str == null)
			{
				throw new ArgumentNullException ("str");
			}

			var temp0 = "";
			var sbOut = "";
			int j;
			foreach (var ch in str)
			{
				int temp = ch;
				// Round-tripping needs every character code to be at most 999, since "D3" only
				// pads to three digits and Decode splits by three; 'A' gives "065".
				temp0 += temp.ToString ("D3");
			}
			j = 0;
			foreach (var ch in temp0)
			{
				int temp = ch - 48;
				if (j == secretNumber.Length)
				{
					j = 0;
				}
				int temp1 = secretNumber[j];
				temp1 %= 10;
				j++;
				temp += temp1;
				temp %= 10;
				// Adding 65 maps digit 0 to 'A' and digit 9 to 'J'.
				sbOut += Convert.ToString ((char) (temp + 65));
			}
			return sbOut;
		}

		public static string Decode (string str)
		{
			string result;
			Exception error;
			if (!TryDecode (str, out result, out error))
			{
				throw error;
			}
			return result;
		}

		public static bool TryDecode (string str, out string result, out Exception error)
		{
			error = null;
			result = null;

			if (str == null)
			{
				error = new ArgumentNullException ("str");
				return false;
			}

			var str2 = "";
			var sbOut = "";
			if (!IsCodeValid (str))
			{
				error = new ArgumentException (
				                                "Encoded string was not in the correct format",
				                                "str");
				return false;
			}
			var j = 0;
			foreach (var ch in str)
			{
				int tempint = ch - 65;
				if (j == secretNumber.Length)
				{
					j = 0;
				}
				int tempint2 = secretNumber[j];
				tempint2 %= 10;
				j++;
				tempint -= tempint2;
				// Adding 10 undoes the modulo taken in Encode, keeping the digit between 0 and 9.
				if (tempint < 0)
				{
					tempint += 10;
				}
				str2 += Convert.ToString ((char) (tempint + 48));
			}
			for (var i = 0; i < str2.Length; i += 3)
			{
				var charCode = Convert.ToInt16 (str2.Substring (i, 3));
				sbOut += Convert.ToString ((char) charCode);
			}
			result = sbOut;
			return true;
		}

		public static bool IsCodeValid (string str)
		{
			if (str == null)
			{
				throw new ArgumentNullException ("str");
			}
			if (str.Length % 3 != 0)
			{
				return false;
			}
			foreach (var chr in str)
			{
				if (validChars.IndexOf (chr) == -1)
				{
					return false;
				}
			}

			return true;
		}

		public static string SafeDecode (string str)
		{
			// Null, empty or non-matching text comes back unchanged.
			if (!string.IsNullOrEmpty (str) && IsCodeValid (str))
			{
				return Decode (str);
			}
			return str;
		}

		private static readonly int[] secretNumber = new[] { 0, 0, 0, 0, 0 };
	}
}
