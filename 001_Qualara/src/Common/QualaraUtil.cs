using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Qualara.Collections.Generic;

namespace Qualara.Common
{
    /// <summary>
    /// Shared helpers: collection casts and copies, string joins and natural order, number parsing,
    /// stream compression and program paths.
    /// </summary>
    public static class QualaraUtil
    {
        #region Collections

        public static void AddRange<T>(ICollection<T> to, IEnumerable<T> from)
        {
            var list = to as List<T>;
            if (list != null)
            {
                list.AddRange(from);
                return;
            }
            foreach (var item in from)
                to.Add(item);
        }

        public static void AddRange<T>(ICollection<T> to, IEnumerable from)
        {
            foreach (var item in from)
                to.Add((T) item);
        }

        public static void RemoveRange<T>(ICollection<T> from, IEnumerable<T> items)
        {
            foreach (var item in items)
                from.Remove(item);
        }

        public static void RemoveRange<T>(ICollection<T> from, IEnumerable items)
        {
            foreach (var item in items)
                from.Remove((T) item);
        }

        /// <summary>
        /// Walks a list backwards by index; any other sequence is copied and reversed.
        /// </summary>
        public static IEnumerable<T> FastReverse<T>(IEnumerable<T> e)
        {
            var list = e as IList<T> ?? e.ToList();
            for (var i = list.Count - 1; i >= 0; i--)
                yield return list[i];
        }

        /// <summary>
        /// The same list when it already is one, else a new list of the items cast to T; null stays null.
        /// </summary>
        public static IList<T> CastList<T>(this IEnumerable items)
        {
            if (items == null)
                return null;
            return items as IList<T> ?? items.Cast<T>().ToList();
        }

        /// <summary>
        /// The same list when it already is one, else a new list of the items; null stays null.
        /// </summary>
        public static IList<T> CastList<T>(this IEnumerable<T> items)
        {
            if (items == null)
                return null;
            return items as IList<T> ?? items.ToList();
        }

        /// <summary>
        /// A read-only view of the items; a collection that is not a list is copied first.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<T> MakeReadOnly<T>(this ICollection<T> items)
        {
            return items == null ? null : new System.Collections.ObjectModel.ReadOnlyCollection<T>(items as IList<T> ?? items.ToList());
        }

        public static ISet<T> CastSet<T>(this IEnumerable items)
        {
            if (items == null)
                return null;
            return items as ISet<T> ?? new HashSet<T>(items.Cast<T>());
        }

        public static LinkedSet<T> CastLinkedSet<T>(IEnumerable<T> items)
        {
            if (items == null)
                return null;
            return items as LinkedSet<T> ?? new LinkedSet<T>(items);
        }

        public static ICollection<TTo> CastCollection<TFrom, TTo>(IEnumerable<TFrom> items) where TFrom : TTo
        {
            if (items == null)
                return null;
            return items as ICollection<TTo> ?? items.Cast<TTo>().ToList();
        }

        public static IEnumerable<T> CastEnumerable<T>(IEnumerable items)
        {
            return items as IEnumerable<T> ?? items?.Cast<T>();
        }

        public static bool ContainsSameElements<T>(ICollection<T> a, ICollection<T> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            return a.ContainsSameElements(b);
        }

        public static bool SetsEqual<T>(ISet<T> a, ISet<T> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            return a.SetEquals(b);
        }

        public static bool DisctionariesEqual<TK, TV>(this IDictionary<TK, TV> a, IDictionary<TK, TV> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Count != b.Count) return false;
            foreach (var kv in a)
            {
                TV other;
                if (!b.TryGetValue(kv.Key, out other) || !Equals(kv.Value, other))
                    return false;
            }
            return true;
        }

        #endregion

        #region Strings

        public static string JoinString(this IEnumerable items, string separator)
        {
            if (items == null)
                return "";
            return string.Join(separator, items.Cast<object>());
        }

        public static string JoinString<T>(IEnumerable<T> items, string separator, Func<T, string> toString)
        {
            if (items == null)
                return "";
            return string.Join(separator, items.Select(toString));
        }

        public static string JoinLines(IEnumerable<string> lines)
        {
            return string.Join(Environment.NewLine, lines);
        }

        public static bool IsStringEmpty(string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        /// <summary>
        /// The character that each escape letter stands for after a backslash.
        /// </summary>
        public static readonly IDictionary<char, char> SPECIAL_CHARS = new Dictionary<char, char>
        {
            {'n', '\n'}, {'r', '\r'}, {'t', '\t'}, {'0', '\0'}, {'a', '\a'}, {'b', '\b'}, {'f', '\f'}, {'v', '\v'},
            {'\\', '\\'}, {'\'', '\''}, {'"', '"'}
        };

        /// <summary>
        /// One word of text: group 1 holds the line breaks before it, group 2 the word.
        /// </summary>
        public static readonly Regex RX_WORD = new Regex(@"([\r\n]*)[ \t]*(\S+)", RegexOptions.Compiled);

        public static string WordWrap(string text, int width, int indent, bool indentFirstLine)
        {
            return text.WordWrap(width, indent, indentFirstLine);
        }

        public static readonly IComparer<string> NATURAL_STRING_COMPARER = new NaturalStringComparer();

        private class NaturalStringComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return NaturalCompare(x, y);
            }
        }

        /// <summary>
        /// Orders strings so that runs of digits compare by their value: "chr2" comes before "chr10".
        /// </summary>
        public static int NaturalCompare(this string a, string b, bool ignoreCase = false)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;

            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (si < a.Length && a[si] == '0') si++;
                    while (sj < b.Length && b[sj] == '0') sj++;
                    int ei = si, ej = sj;
                    while (ei < a.Length && char.IsDigit(a[ei])) ei++;
                    while (ej < b.Length && char.IsDigit(b[ej])) ej++;
                    // More significant digits is the larger number; equal lengths compare digit by digit.
                    if (ei - si != ej - sj)
                        return (ei - si).CompareTo(ej - sj);
                    var c = string.CompareOrdinal(a, si, b, sj, ei - si);
                    if (c != 0)
                        return c;
                    i = ei;
                    j = ej;
                }
                else
                {
                    var c = string.Compare(a, i, b, j, 1, comparison);
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }

        /// <summary>
        /// The string without leading and trailing white space; null stays null.
        /// </summary>
        public static string SafeTrim(this string s)
        {
            return s?.Trim();
        }

        /// <summary>
        /// The string, or an empty string for null.
        /// </summary>
        public static string SafeString(this string s)
        {
            return s ?? string.Empty;
        }

        /// <summary>
        /// The smaller of two values, where NaN stands for no value: it yields the other one.
        /// </summary>
        public static double SafeMin(double a, double b)
        {
            if (double.IsNaN(a)) return b;
            if (double.IsNaN(b)) return a;
            return Math.Min(a, b);
        }

        /// <summary>
        /// The larger of two values, where NaN stands for no value: it yields the other one.
        /// </summary>
        public static double SafeMax(double a, double b)
        {
            if (double.IsNaN(a)) return b;
            if (double.IsNaN(b)) return a;
            return Math.Max(a, b);
        }

        /// <summary>
        /// Whether two doubles are equal within a relative tolerance of 1e-9 (NaN equals NaN).
        /// </summary>
        public static bool DoublesEqual(double a, double b)
        {
            if (a.Equals(b)) return true;
            return Math.Abs(a - b) <= 1e-9 * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        /// <summary>
        /// Whether two floats are equal within a relative tolerance of 1e-6 (NaN equals NaN).
        /// </summary>
        public static bool FloatsEqual(float a, float b)
        {
            if (a.Equals(b)) return true;
            return Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        /// <summary>
        /// The factor that, applied the given number of times, takes a value from start to end:
        /// (end / start) to the power 1 / steps. For example 1 to 8 in 3 steps gives 2.
        /// </summary>
        public static double CalculateMultiplyFactor(double start, double end, int steps)
        {
            return Math.Pow(end / start, 1.0 / steps);
        }

        /// <summary>
        /// An ASCII letter byte in lower case; other bytes stay as they are.
        /// </summary>
        public static byte ToLowerByte(this byte b)
        {
            return b >= (byte)'A' && b <= (byte)'Z' ? (byte)(b + ('a' - 'A')) : b;
        }

        /// <summary>
        /// A hash of the value that null, strings and collections share with their equality: null is 0, a
        /// sequence hashes its items in order.
        /// </summary>
        public static int GetHashCode(object o)
        {
            if (o == null) return 0;
            if (o is string || !(o is IEnumerable items)) return o.GetHashCode();
            unchecked
            {
                int hash = 17;
                foreach (var item in items)
                    hash = hash * 397 ^ GetHashCode(item);
                return hash;
            }
        }

        /// <summary>
        /// Whether both sequences hold equal items in the same order; two nulls are equal, null and a
        /// sequence are not.
        /// </summary>
        public static bool SequencesEqual<T>(this IEnumerable<T> a, IEnumerable<T> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// The string with oldPrefix, where it starts with it, put back as newPrefix: "ctg12" with new
        /// prefix "chr" and old prefix "ctg" gives "chr12". A null or empty prefix is none.
        /// </summary>
        public static string ReplacePrefix(this string s, string newPrefix, string oldPrefix)
        {
            if (s == null) return null;
            if (!string.IsNullOrEmpty(oldPrefix) && s.StartsWith(oldPrefix))
                s = s.Substring(oldPrefix.Length);
            return (newPrefix ?? string.Empty) + s;
        }

        public static string SecondsToString(double seconds)
        {
            var span = TimeSpan.FromSeconds(seconds);
            if (span.TotalHours >= 1)
                return $"{(int) span.TotalHours}h {span.Minutes:00}m {span.Seconds:00}s";
            if (span.TotalMinutes >= 1)
                return $"{span.Minutes}m {span.Seconds:00}s";
            return $"{span.Seconds}s";
        }

        #endregion

        #region Parsing

        public static bool ParseBoolean(this string s)
        {
            s = s?.Trim();
            if (string.IsNullOrEmpty(s))
                return false;
            switch (s.ToLowerInvariant())
            {
                case "true":
                case "t":
                case "yes":
                case "y":
                case "1":
                case "on":
                    return true;
                case "false":
                case "f":
                case "no":
                case "n":
                case "0":
                case "off":
                    return false;
            }
            throw new FormatException("Not a boolean: \"" + s + "\"");
        }

        /// <summary>
        /// Parses in the invariant culture; with trim, surrounding white space is ignored.
        /// </summary>
        public static double ParseDouble(string s, bool trim = false)
        {
            return double.Parse(trim ? s.Trim() : s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static int ParseInt(string s, bool trim = false)
        {
            return int.Parse(trim ? s.Trim() : s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With hexSupport, a value written as "0x..." is read as hexadecimal.
        /// </summary>
        public static bool TryParseInt(string s, out int value, bool trim = false, bool hexSupport = false)
        {
            s = trim ? s?.Trim() : s;
            if (hexSupport && s != null && s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(s.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Lists and dictionaries compared as sets of their items (a dictionary's key/value pairs):
        /// order and repeats do not count.
        /// </summary>
        public static bool SetsEqual<T>(ICollection<T> a, ICollection<T> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null) return false;
            return new HashSet<T>(a).SetEquals(b);
        }

        /// <summary>
        /// True for an optional leading minus followed by decimal digits only: no blanks, plus sign,
        /// separators or decimals.
        /// </summary>
        public static bool IsIntegerStrict(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            int start = s[0] == '-' ? 1 : 0;
            if (start == s.Length)
                return false;
            for (int i = start; i < s.Length; i++)
                if (s[i] < '0' || s[i] > '9')
                    return false;
            return true;
        }

        private static readonly char[] SHORT_NAME_SEPARATORS = { '_', '.', '|', ' ', '-', ':' };

        /// <summary>
        /// Shortens the names in place by dropping the prefix that all of them share, up to and
        /// including its last separator ("Glycine_max_chr01" gives "chr01"). Returns false and
        /// leaves the list alone when there are fewer than two names or no such prefix.
        /// </summary>
        public static bool SetShortName(IList<string> names)
        {
            if (names == null || names.Count < 2 || names.Any(string.IsNullOrEmpty))
                return false;
            int common = names[0].Length;
            foreach (var name in names)
            {
                int i = 0;
                while (i < common && i < name.Length && name[i] == names[0][i])
                    i++;
                common = i;
            }
            int cut = names[0].LastIndexOfAny(SHORT_NAME_SEPARATORS, Math.Max(common - 1, 0), common) + 1;
            if (common == 0 || cut <= 0 || names.Any(n => n.Length <= cut))
                return false;
            for (int i = 0; i < names.Count; i++)
                names[i] = names[i].Substring(cut);
            return true;
        }

        public static bool TryParseDouble(string s, ref double value, bool trim = false)
        {
            double d;
            if (!double.TryParse(trim ? s?.Trim() : s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return false;
            value = d;
            return true;
        }

        public static bool TryParseDouble(string s, char decimalSeparator, ref double value)
        {
            var format = new NumberFormatInfo { NumberDecimalSeparator = decimalSeparator.ToString() };
            double d;
            if (!double.TryParse(s?.Trim(), NumberStyles.Float, format, out d))
                return false;
            value = d;
            return true;
        }

        /// <summary>
        /// Reads an E-value as BLAST prints it, where "e-100" stands for "1e-100".
        /// </summary>
        public static double ParseEValue(string s)
        {
            s = s.Trim().TrimEnd(',');
            if (s.StartsWith("e", StringComparison.OrdinalIgnoreCase))
                s = "1" + s;
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static bool IsNumeric(Type type)
        {
            if (type == null)
                return false;
            type = Nullable.GetUnderlyingType(type) ?? type;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
            }
            return false;
        }

        public static bool IsNumeric(string s, bool allowDecimals = false)
        {
            if (string.IsNullOrWhiteSpace(s))
                return false;
            if (allowDecimals)
            {
                double d;
                return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            }
            long l;
            return long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
        }

        /// <summary>
        /// ',' when the values read as numbers with a decimal comma and not with a decimal point,
        /// else '.'.
        /// </summary>
        public static char GuessDecimalSeparator(IEnumerable<string> values)
        {
            int points = 0, commas = 0;
            foreach (var s in values)
            {
                double d;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    points++;
                else if (double.TryParse(s, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "," }, out d))
                    commas++;
            }
            return commas > points ? ',' : '.';
        }

        #endregion

        /// <summary>
        /// The prefix that all the names share, for matching maps by what follows it: the digits
        /// that end the shared part are left to the names ("chr10", "chr12" give "chr"). No names give "".
        /// </summary>
        public static string GetCommonPrefixMapMatching(IList<string> names)
        {
            if (names == null || names.Count == 0)
                return "";
            var prefix = names[0] ?? "";
            foreach (var name in names)
            {
                var n = name ?? "";
                int i = 0;
                while (i < prefix.Length && i < n.Length && prefix[i] == n[i])
                    i++;
                prefix = prefix.Substring(0, i);
            }
            return prefix.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
        }

        #region Streams and compression

        /// <summary>
        /// Copies what is left of <paramref name="from"/> into <paramref name="to"/>: the destination comes first.
        /// </summary>
        public static void CopyStream(Stream to, Stream from)
        {
            from.CopyTo(to);
        }

        /// <summary>
        /// Copies what is left of <paramref name="from"/> into <paramref name="to"/> through the given buffer.
        /// </summary>
        public static void CopyStream(Stream to, Stream from, byte[] buffer)
        {
            int count;
            while ((count = from.Read(buffer, 0, buffer.Length)) > 0)
                to.Write(buffer, 0, count);
        }

        /// <summary>
        /// The whole text of a file.
        /// </summary>
        public static string ReadWholeFile(FileInfo file)
        {
            return File.ReadAllText(file.FullName);
        }

        /// <summary>
        /// What is left of the stream, as bytes; the stream stays open.
        /// </summary>
        public static byte[] ReadWholeStream(Stream from)
        {
            using (var to = new MemoryStream())
            {
                from.CopyTo(to);
                return to.ToArray();
            }
        }

        /// <summary>
        /// A stream that gzip-compresses what is written to it into the given stream.
        /// </summary>
        public static Stream CompressBinaryStream(this Stream output)
        {
            return new GZipStream(output, CompressionMode.Compress, true);
        }

        /// <summary>
        /// A stream that reads the gzip-compressed data of the given stream uncompressed.
        /// </summary>
        public static Stream DecompressBinaryStream(this Stream input)
        {
            return new GZipStream(input, CompressionMode.Decompress);
        }

        public static byte[] Compress(string text)
        {
            var buffer = new MemoryStream();
            using (var zip = CompressBinaryStream(buffer))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
            return buffer.ToArray();
        }

        public static byte[] Compress(byte[] data)
        {
            var buffer = new MemoryStream();
            using (var zip = CompressBinaryStream(buffer))
                zip.Write(data, 0, data.Length);
            return buffer.ToArray();
        }

        public static byte[] Decompress(byte[] data)
        {
            if (data == null)
                return null;
            var buffer = new MemoryStream();
            using (var zip = DecompressBinaryStream(new MemoryStream(data)))
                zip.CopyTo(buffer);
            return buffer.ToArray();
        }

        public static string DecompressText(this byte[] data)
        {
            return data == null ? null : DecompressStream(new MemoryStream(data));
        }

        /// <summary>
        /// Reads a gzip-compressed BLOB, given as bytes or as a stream, back into its text.
        /// </summary>
        public static string DecompressStream(object data)
        {
            var bytes = data as byte[];
            var stream = bytes != null ? new MemoryStream(bytes) : (Stream) data;
            using (var reader = new StreamReader(DecompressBinaryStream(stream), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Writes the text gzip-compressed to the stream, which stays open; DecompressStream reads
        /// it back.
        /// </summary>
        public static void CompressToAsciiStream(Stream output, string text)
        {
            using (var zip = CompressBinaryStream(output))
            {
                var bytes = Encoding.ASCII.GetBytes(text);
                zip.Write(bytes, 0, bytes.Length);
            }
        }

        #endregion

        #region Program

        /// <summary>
        /// The path with the placeholder, such as "{TEMP}", standing for the user's temporary
        /// folder.
        /// </summary>
        public static string ExpandTempFileName(string path, string placeholder)
        {
            return path?.Replace(placeholder, Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>
        /// The file name with its "{TEMP}" token and %VARIABLE% environment tokens expanded; null
        /// stays null.
        /// </summary>
        public static string ExpandTokensInFileName(string fileName)
        {
            if (fileName == null)
                return null;
            return Environment.ExpandEnvironmentVariables(ExpandTempFileName(fileName, "{TEMP}"));
        }

        /// <summary>
        /// The byte count of a short size string such as "512", "100K", "20MB" or "1.5G"; the
        /// suffixes count in powers of 1024.
        /// </summary>
        public static long BytesFromShortNumberString(string value)
        {
            var text = value.Trim().ToUpperInvariant();
            if (text.EndsWith("B"))
                text = text.Substring(0, text.Length - 1);
            long multiplier = 1;
            if (text.Length > 0)
            {
                var index = "KMGT".IndexOf(text[text.Length - 1]);
                if (index >= 0)
                {
                    multiplier = 1L << (10 * (index + 1));
                    text = text.Substring(0, text.Length - 1);
                }
            }
            return (long)(double.Parse(text.Trim(), System.Globalization.CultureInfo.InvariantCulture) * multiplier);
        }

        public static bool IsUnderMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        /// <summary>
        /// Runs the command line with /bin/sh and returns what it printed, trimmed.
        /// </summary>
        public static string ExecuteLinuxCommand(string command)
        {
            var startInfo = new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>
        /// A folder name for a file: its name without extension, with characters other than
        /// letters, digits, '-' and '_' as '_', then '_' and eight hex digits of the path's
        /// MD5, so files of the same name in different folders get different names.
        /// </summary>
        public static string ShortUniqueFileName(string path)
        {
            var name = Regex.Replace(Path.GetFileNameWithoutExtension(path) ?? "", @"[^A-Za-z0-9_\-]", "_");
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(path));
                return name + "_" + BitConverter.ToString(hash, 0, 4).Replace("-", "");
            }
        }

        public static string GetExePath()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
        }

        public static string GetExeName()
        {
            return Path.GetFileName(GetExePath());
        }

        public static string GetExeDirectory()
        {
            return Path.GetDirectoryName(GetExePath());
        }

        /// <summary>
        /// The program's name as a user types it: the file name of the running executable.
        /// </summary>
        public static string GetProgramName()
        {
            return GetExeName();
        }

        /// <summary>
        /// The user's home folder, which a "~" in a path stands for.
        /// </summary>
        public static string GetHomeDir()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        /// <summary>
        /// The version of the program that runs, from its entry assembly.
        /// </summary>
        public static Version GetAppVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
        }

        public static void PrintProgramHeader(string greeting, string subTitle, Type parametersType)
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            Console.WriteLine("{0} {1}", Path.GetFileNameWithoutExtension(GetExePath()), assembly.GetName().Version);
            if (!string.IsNullOrEmpty(greeting))
                Console.WriteLine(greeting);
            if (!string.IsNullOrEmpty(subTitle))
                Console.WriteLine(subTitle);
        }

        public static void PrintError(string message)
        {
            Console.Error.Write(message);
        }

        public static TextWriter CreateLogFile(FileInfo file)
        {
            if (file.Directory != null && !file.Directory.Exists)
                file.Directory.Create();
            return new StreamWriter(file.FullName, true) { AutoFlush = true };
        }

        /// <summary>
        /// Moves the items that the source holds from the source to the destination, in the order
        /// given; items that the source does not hold are left alone.
        /// </summary>
        public static void MoveRange<T>(this ICollection<T> destination, ICollection<T> source, IEnumerable items)
        {
            foreach (var item in items.Cast<T>().ToList())
            {
                if (source.Remove(item))
                    destination.Add(item);
            }
        }

        /// <summary>
        /// The names of a control and its named parents, outermost first, joined with dots. An
        /// unnamed control (a split container's panel) is left out: GuiState finds each name among
        /// all the controls under the one before it.
        /// </summary>
        public static string FullyQualifiedControlName(Control control)
        {
            var names = new List<string>();
            for (var c = control; c != null; c = c.Parent)
                if (!string.IsNullOrEmpty(c.Name))
                    names.Add(c.Name);
            names.Reverse();
            return string.Join(".", names);
        }

        #endregion
    }
}
