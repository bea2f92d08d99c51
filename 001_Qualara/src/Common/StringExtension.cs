/*
 * Static extension helpers for everyday text work: normalising line breaks, splitting command
 * lines and other text by a per-character predicate, shortening text with or without ellipses,
 * word wrapping, cutting a search snippet around a match, listing file extensions, MD5 hashing and
 * laying out rows as a column-aligned table. The methods keep no state between calls. The only
 * static fields are a marker constant and a shared comparer. Some helpers build on others:
 * SplitCommandLine runs Split and TrimMatchingQuotes, TrimVarcharExt calls Truncate,
 * TrimSearchResult relies on SafeSubstring, and FormatTable uses CountChars and ReadLines. Several
 * read QualaraUtil for a lookup table, a word regex and joining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Qualara;
using log4net;
using LumenWorks.Framework.IO.Csv;
using ICSharpCode.SharpZipLib.Zip;

using JetBrains.Annotations;

namespace Qualara.Common
{
public static class StringExtension
{
  #region Text files handling

  /// <summary>
  ///   Конвертировать строку в Dos-совместимый формат
  /// </summary>
  /// <param name = "str">исходная строка</param>
  /// <returns>Dos-совместимая строка</returns>
  public static string ConvertToDos(this string str)
  {
    var sb = new StringBuilder();
    // A CR sets this flag and the next LF clears it. That LF is then copied unchanged, so an
    // existing CRLF pair stays one line break instead of gaining a second CR.
    var LastIsN = false;
    foreach (var ch in str)
    {
      if (ch == '\n') // LF
      {
        if (LastIsN)
          LastIsN = false;
        else
        {
          // 'а нада CRLF щаз исделаим:
          sb.Append(Environment.NewLine);
          // A bare LF has already been written as Environment.NewLine, so skipping the append
          // below keeps it from being written twice.
          continue;
        }
      }
      if (ch == '\r') // CR
        LastIsN = true;

      sb.Append(ch);

    }
    return sb.ToString();
  }

  /// <summary>
  /// ReadLine strips each line's CR/LF, so the result holds no line breaks at all and every line
  /// ends in exactly one "&lt;br&gt;". For example, "a\nb&lt;br&gt;" gives
  /// "a&lt;br&gt;b&lt;br&gt;", and an empty line becomes just "&lt;br&gt;".
  /// </summary>
  public static string AddExplicitHtmlLineEnds(this string str)
  {
    var sb = new StringBuilder();

    using (var reader = new StringReader(str))
    {
      string line;
      while ((line = reader.ReadLine()) != null)
      {
        if (!line.EndsWith("<br>"))
          sb.Append(line + "<br>");
        else
          // не добавлять перенос после просто переноса строки
          sb.Append(line);
      }
    }
    return sb.ToString();
  }
  #endregion


  /// <summary>
  /// The quote state lives in the closure, so a space splits only after an even number of quotes
  /// has been seen. For example, a "b c" d yields a, b c and d: the outer quotes are removed and
  /// the empty pieces left by repeated spaces are dropped.
  /// </summary>
  public static IEnumerable<string> SplitCommandLine(string commandLine)
  {
    bool inQuotes = false;
    return Split(commandLine, c =>
    {
      if (c == '\"')
        inQuotes = !inQuotes;
      return !inQuotes && c == ' ';
    })
      .Select(arg => arg.Trim().TrimMatchingQuotes('\"'))
      .Where(arg => !string.IsNullOrEmpty(arg));
  }

  /// <summary>
  /// Lazily yields the text between separator characters and drops the separators themselves. The
  /// controller is called once per character, in order, which lets SplitCommandLine keep state in
  /// it. Separators always give one more piece than their count, including empty pieces for
  /// adjacent separators or one at either end, and an empty string gives a single empty piece.
  /// </summary>
  public static IEnumerable<string> Split(this string str, Func<char, bool> controller)
  {
    int nextPiece = 0;

    for (int c = 0; c < str.Length; c++)
    {
      if (controller(str[c]))
      {
        yield return str.Substring(nextPiece, c - nextPiece);
        nextPiece = c + 1;
      }
    }

    yield return str.Substring(nextPiece);
  }

  /// <summary>
  /// Only one pair, sitting at both ends, is removed. A lone quote character is returned unchanged
  /// because the length check stops it counting as both ends.
  /// </summary>
  public static string TrimMatchingQuotes(this string input, char quote)
  {
    if (input.Length >= 2 &&
      input[0] == quote && input[input.Length - 1] == quote)
      return input.Substring(1, input.Length - 2);

    return input;
  }

  /// <summary>
  /// Null, empty, or strings no longer than maxLength come back unchanged. Longer ones are cut so
  /// the result, appendText included, is exactly maxLength long; for example, "abcdef" with 5 and
  /// ".." gives "abc..".
  /// </summary>
  public static string Truncate(this string value, int maxLength, string appendText = "")
  {
    if (string.IsNullOrEmpty(value)) return value;
    return value.Length <= maxLength ? value : value.Substring(0, maxLength - appendText.Length) + appendText;
  }

  /// <summary>
  /// The text trimmed and cut to fit a database VARCHAR column, 4000 characters by default (the
  /// most that Oracle's VARCHAR2 holds). A null text throws, as Trim does.
  /// </summary>
  public static string TrimVarcharExt(this string value, int maxLength = 4000)
  {
    // Trimming first means leading and trailing whitespace never use up part of the allowed
    // length.
    return value.Trim().Truncate(maxLength);
  }

  public static string ToOrdinalString(this int number)
  {
    // Zero and negative values are returned as plain digits with no suffix.
    if (number <= 0) return number.ToString(CultureInfo.InvariantCulture);

    // 11, 12 and 13, and likewise 111 or 212, take "th" even though their last digit would
    // otherwise pick st, nd or rd.
    switch (number % 100)
    {
      case 11:
      case 12:
      case 13:
        return string.Format("{0}th", number);
    }
    // Otherwise only the last digit decides: 21 gives "21st", 102 gives "102nd", 40 gives "40th".
    switch (number % 10)
    {
      case 1:
        return string.Format("{0}st", number);
      case 2:
        return string.Format("{0}nd", number);
      case 3:
        return string.Format("{0}rd", number);
      default:
        return string.Format("{0}th", number);
    }
  }

  public static int ParseInt(this string str)
  {
    // int.Parse uses the current culture and throws FormatException or OverflowException on text
    // that is not a valid int.
    return int.Parse(str);
  }

  public static string GetFirstWord(this string str)
  {
    return GetFirstWord(str, "");
  }

  /// <summary>
  /// extraSymbols is pasted verbatim inside a regex character class, so characters such as ] or \
  /// keep their class meaning. A trailing "-" is literal, so with "-" the text "  foo-bar baz"
  /// gives "foo-bar". Returns string.Empty when no class character appears, and the Regex is
  /// rebuilt on every call.
  /// </summary>
  public static string GetFirstWord(this string str, string extraSymbols)
  {
    var allowableChars = @"a-zA-Z_0-9" + extraSymbols;
    var rx = new Regex("(?<word>[" + allowableChars + @"]+)");

    var m = rx.Match(str);
    if (m.Success)
      return m.Groups["word"].Value;

    return string.Empty;
  }

  /// <summary>
  /// Returns the text from startIndex up to, but not including, the first character found in
  /// separators, or up to the end if none occurs. For example, "key=value;x" with "=;" gives "key",
  /// and with startIndex 4 gives "value". A startIndex equal to the length gives an empty string.
  /// </summary>
  public static string GetWordToSeparator(this string str, [NotNull] string separators, int startIndex = 0)
  {
    // A single separator takes the IndexOf path; with several, each position is checked against
    // every separator. An empty separators string matches nothing, so the rest of the string is
    // returned.
    if (separators.Length == 1)
    {
      var end = str.IndexOf(separators[0], startIndex);
      if (end >= startIndex)
        return str.Substring(startIndex, end - startIndex);

      return str.Substring(startIndex);
    }

    char[] sept = separators.ToCharArray();
    var lastIndex = str.Length - 1;
    for (var i = startIndex; i <= lastIndex; i++)
    {
      foreach (var separator in sept)
      {
        if (str[i] == separator)
          return str.Substring(startIndex, i - startIndex);
      }
    }
    return str.Substring(startIndex);
  }

  public static string CapitalizeFirst(this string str)
  {
    if (str.Length == 0)
      return string.Empty;

    // Only the first UTF-16 character is upper-cased, using the current culture; the rest is kept
    // as it is.
    return str.Substring(0, 1).ToUpper() + str.Substring(1);
  }

  public static string Unescape(this string str)
  {
    // Only two-character strings are translated. The first character is not examined: the second,
    // lowercased, is looked up in QualaraUtil.SPECIAL_CHARS, and a hit returns the mapped
    // character alone.
    if (str.Length != 2)
      return str;

    char res;
    if (QualaraUtil.SPECIAL_CHARS.TryGetValue(char.ToLower(str[1]), out res))
      return new string(res, 1);

    return str;
  }

  public static string WordWrap(this string text, int width, int indent, bool indentFirstLine)
  {

    var sb = new StringBuilder();
    var len = 0;

    if (indentFirstLine)
      for (var i = 0; i < indent; ++i)
        sb.Append(" ");

    // Each match of QualaraUtil.RX_WORD supplies a word (group 2) and optional formatting text
    // (group 1). len counts only word characters, not the space appended after each word. For
    // example, width 10 with alpha, beta, gamma gives len 5, 9, then 14, so gamma starts a new
    // line. The output always ends with a space.
    for (var m = QualaraUtil.RX_WORD.Match(text); m.Success; m = m.NextMatch())
    {
      var word = m.Groups[2].Value;
      var format = m.Groups[1].Value;

      len += word.Length;
      // Non-empty formatting text takes the place of the line break and also restarts the count,
      // so a word carrying it begins a fresh indented segment.
      if (len >= width || format.Length > 0)
      {
        len = 0;

        if (format.Length > 0)
          sb.Append(format);
        else
          sb.AppendLine();

        if (len == 0)
          for (var i = 0; i < indent; ++i)
            sb.Append(" ");

        // The word that caused the break opens the new line, so its length seeds the count.
        len = word.Length;
      }

      sb.Append(word);
      sb.Append(" ");
    }

    return sb.ToString();
  }

  public static string WordWrap(this string text, int width, int indent)
  {
    return text.WordWrap(width, indent, true);
  }

  public static string WordWrap(this string text, int width)
  {
    // With indent 0 the first-line flag has no effect.
    return text.WordWrap(width, 0, true);
  }

  public static string ToTitleCase(this string text)
  {
    // Uses the current thread's culture; TextInfo.ToTitleCase leaves words that are entirely upper
    // case unchanged.
    return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(text);
  }

  // appends ... in the end
  public static string TrimWithEllipsis([NotNull] this string text, int length)
  {
    if (text == null)
      throw new ArgumentNullException("text");

    // Only text strictly shorter than length is returned unchanged. Text of exactly length is
    // shortened too, so "abcde" with 5 gives "ab...", and a shortened result is always length
    // characters.
    if (text.Length < length)
      return text;

    return text.Substring(0, length - 3) + "...";
  }

  public static string TrimWithEllipsisInTheMiddle([NotNull] this string self, int finalLength)
  {
    // A shortened result is exactly finalLength characters: finalLength / 2 - 1 from the start,
    // "..", and the remaining finalLength - halfLength - 2 from the end. For example, the 12
    // letters a to l cut to 9 give "abc..ijkl". Lengths below 4 return an empty string.
    if (self.Length <= finalLength) return self;

    if (finalLength < 4) return "";

    const string ellipsis = @"..";
    var halfLength = finalLength / 2 - 1;

    return self.Substring(0, halfLength) + ellipsis + self.Substring(self.Length - (finalLength - halfLength - 2));
  }

  public static string SafeSubstring(this string text, int start, int length)
  {
    // Null or empty text is returned as is. A negative start is raised to 0 and the length is
    // clamped to what remains after start, so a negative or overlong length is harmless. A start
    // beyond the text's length still makes Substring throw.
    if (string.IsNullOrEmpty(text))
      return text;

    start = Math.Max(0, start);
    return text.Substring(start, Math.Max(0, Math.Min(length, text.Length - start)));
  }

  public static string TrimSearchResult(string text, string query, int length, string ellipsis = "...", bool caseSensitive = false)
  {
    // Returns a window of about length characters centred on the first match of query, with
    // ellipsis marking cut-off ends. Matching is culture-aware and case-sensitive when asked;
    // otherwise it is invariant and ignores case.
    if (string.IsNullOrEmpty(text) || text.Length < length)
      return text;

    // найти вхождение запроса в строке
    int pos = -1;
    if (!string.IsNullOrEmpty(query))
      pos = text.IndexOf(query, caseSensitive ? StringComparison.CurrentCulture : StringComparison.InvariantCultureIgnoreCase);

    // если одно слово запроса не найдено
    if (pos < 0)
    {
      // если длина строки больше длины макс
      if (text.Length > length)
      {
        // если длина многоточия таки больше длинны макс, то зачем
        if (ellipsis.Length > length)
        {
          return ellipsis.SafeSubstring(0, length); // это редкий случай, когда надо обрезать многоточие
        }
        // иначе отрезать всю строку чтобы хватило многоточия
        return text.Substring(0, length - ellipsis.Length) + ellipsis;
      }
      // если же длина строки меньше максимальной - вернуть всю строку
      return text;
    }

    #region ИДЕЯ:
    /*
     * сначала часть строки выбирается без учета многоточий
     * потом обрезаются многоточия
     */
    #endregion

    var sb = new StringBuilder();

    // midWord is the centre of the match; qmin is where a window of length centred there would
    // start, and qrest is how many characters it takes from midWord on. For example, length 10, a
    // 30-character text and a 4-character match at 14 give midWord 16, qmin 11 and qrest 5.
    int midWord = pos + query.Length / 2;

    int halfWidth = length / 2;
    int qmin = midWord - halfWidth;
    int qrest = length - halfWidth;

    // у нас есть число символов qmin, если оно положительное, нам можно их отбрасывать, иначе - надо  добавлять
    if (qmin <= 0)
    {
      // The window would start before the text, so it starts at 0 and the shortfall moves to the
      // right side. For example, a 2-character match at 0 with length 10 gives midWord 1, qmin -4
      // and qrest 9, and text 0 to 1 is copied.
      midWord++;
      sb.Append(text.SafeSubstring(0, midWord));
      qrest += -qmin;
    }
    else
    {
      // A leading ellipsis is written and the start moves right by its length, but never past
      // midWord. In the 30-character example qmin goes from 11 to 14, midWord becomes 17, and text
      // 14 to 16 follows the "...".
      sb.Append(ellipsis.SafeSubstring(0, length));
      qmin = Math.Min(qmin + ellipsis.Length, midWord);

      if (sb.Length < length)
      {
        midWord++;
        sb.Append(text.SafeSubstring(qmin, midWord - qmin));
      }
    }


    if (midWord + qrest >= text.Length) // остаток строки целиком влезает в отведенное место
    {
      sb.Append(text.SafeSubstring(midWord, text.Length));
      return sb.ToString();
    }

    // если часть строки остается
    int ptoff = Math.Max(midWord + qrest - ellipsis.Length, midWord);
    // Text is copied from midWord up to one before ptoff, then a closing ellipsis. In the
    // 30-character example ptoff is max(22 - 3, 17) = 19, so the result is 3 + 3 + 1 + 3 = 10
    // characters. In the match-at-0 example ptoff is 8, giving 2 + 5 + 3 = 10.
    sb.Append(text.SafeSubstring(midWord, ptoff - midWord - 1));
    sb.Append(ellipsis.SafeSubstring(0, length - ellipsis.Length));

    return sb.ToString();
  }

  public static string[] Split(this string s, char ch, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
  {
    // Null input gives null rather than throwing; empty entries are dropped unless options says
    // otherwise.
    return s == null ? null : s.Split(new[] { ch }, options);
  }

  public static IEnumerable<string> MultiLine(this string seq, int linesize)
  {
    // Yields consecutive chunks of linesize characters, the last one holding the remainder:
    // "abcdefg" with 3 yields "abc", "def", "g". An empty string yields nothing.
    var leftOver = seq.Length;
    for (var i = 0; i < seq.Length; i += linesize)
    {
      var next = seq.Substring(i, Math.Min(linesize, leftOver));
      leftOver -= linesize;
      yield return next;
    }
  }

  public static string ToFileSize(this long l)
  {
    // Formatting goes through FileSizeFormatProvider with its custom "fs" specifier.
    return String.Format(new FileSizeFormatProvider(), "{0:fs}", l);
  }

  /// <summary>
  /// Разделить текст на строки.
  /// </summary>
  /// <param name="text"></param>
  /// <returns></returns>
  public static IEnumerable<string> ReadLines(this string text)
  {
    // Null text is read as empty and yields no lines. ReadLine splits on CR, LF and CRLF, and a
    // trailing line break adds no empty final line.
    var reader = new StringReader(text ?? "");
    string line;
    while ((line = reader.ReadLine()) != null)
      yield return line;
  }

  public static void AppendCollection<T>(this StringBuilder buf, string what, ICollection<T> ids)
  {
    // Writes "what: [a, b]" with items joined by QualaraUtil.JoinString, or nothing for a null or
    // empty collection. No separator or line break is added around it.
    if (ids != null && ids.Count > 0)
      buf.AppendFormat("{0}: [{1}]", what, QualaraUtil.JoinString(ids, ", "));
  }
  public static void AppendCollection(this StringBuilder buf, string what, object item)
  {
    // A single non-null item goes through the collection overload as a one-element array, giving
    // for example "Id: [5]".
    if (item != null)
      buf.AppendCollection(what, new[] { item });
  }

  /// <summary>
  /// Each run of CR and LF characters becomes one replacement, and with trim set, runs at the very
  /// start and end give nothing. For example, "\r\na\r\n\r\nb\n" with "|" gives "|a|b|", or "a|b"
  /// when trimmed. A null replacement just removes the breaks.
  /// </summary>
  public static string ReplaceNewLines(this string str, string replacement, bool trim = false)
  {
    if (str == null)
      return null;

    var result = new StringBuilder();
    // nonEolStart marks where the current run of ordinary characters began, or -1 when none is
    // open. Each run is copied in one Append once a break or the end is reached.
    int nonEolStart = -1;
    bool eol = false;
    bool first = true;
    for (int i = 0; i < str.Length; i++)
    {
      char ch = str[i];
      if (ch == '\r' || ch == '\n')
      {
        if (nonEolStart >= 0)
        {
          result.Append(str, nonEolStart, i - nonEolStart);
          nonEolStart = -1;
        }
        eol = true;
      }
      else
      {
        if (eol)
        {
          // first stays true until the first ordinary character, so with trim only the leading run
          // is skipped here.
          if (replacement != null && !(trim && first))
            result.Append(replacement);
          eol = false;
          nonEolStart = i;
        }
        else if (nonEolStart == -1)
        {
          nonEolStart = i;
        }
        first = false;
      }
    }
    if (nonEolStart >= 0 && !eol)
    {
      result.Append(str, nonEolStart, str.Length - nonEolStart);
    }
    // A break run at the very end leaves eol set; it is written out only when not trimming.
    if (eol && replacement != null && !trim)
    {
      result.Append(replacement);
    }
    return result.ToString();
  }

  /// <summary>
  /// Определить, содержит ли строка только символы ASCII.
  /// </summary>
  /// <param name="str">Строка для проверки</param>
  /// <returns>true - если строка состоит только из ASCII-символов, false - в ином случае</returns>
  public static bool IsAscii(this string str)
  {
    // Every char from U+0080 upward takes two or more UTF-8 bytes, so the byte count equals the
    // length only when all chars are ASCII. A null string throws.
    var size = Encoding.UTF8.GetByteCount(str);
    return size == str.Length;
  }

  /// <summary>
  /// Получить хеш набора объектов, записанных в строку
  /// </summary>
  /// <param name="objects">объекты для хеширования</param>
  /// <returns></returns>
  public static string GetMD5(this IEnumerable objects)
  {
    // Objects are appended with no separator, and a null appends nothing, so ["ab", "c"] and ["a",
    // "bc"] hash alike.
    var strBuilder = new StringBuilder();

    foreach (var obj in objects)
    {
      strBuilder.Append(obj);
    }

    return strBuilder.ToString().GetMD5();
  }

  public static string GetMD5(this string str)
  {
    using (var md5 = new MD5CryptoServiceProvider())
    {
      // The MD5 of the UTF-8 bytes is written as upper-case hex, two digits per byte, giving 32
      // characters.
      var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));

      var stringBuilder = new StringBuilder();
      for (var i = 0; i < hash.Length; ++i)
      {
        stringBuilder.Append(hash[i].ToString("X2"));
      }

      return stringBuilder.ToString();
    }
  }

  #region LongestCommon
  // longest common substring length
  public static int LongestCommonStartingSubstring(this string str, string other)
  {
    // Counts leading characters the two strings share, compared ordinally, up to the shorter
    // length: "abcd" and "abxy" give 2. A null or empty other gives 0.
    if (string.IsNullOrEmpty(other) || str.Length == 0)
      return 0;

    var len = Math.Min(str.Length, other.Length);

    for (var i = 0; i < len; i++)
    {
      if (str[i] != other[i])
        return i;
    }

    return len;
  }
  #endregion

  public static string Reverse(this string str)
  {
    // Reverses UTF-16 code units, so surrogate pairs and combining marks end up split or out of
    // order.
    var charArray = str.ToCharArray();
    Array.Reverse(charArray);
    return new string(charArray);
  }

  /// <summary>
  /// Lazily yields compound extensions from the right, each including those after it: "a.tar.gz"
  /// gives ".gz", then ".tar.gz". After the first step only the file name counts, since
  /// GetFileNameWithoutExtension drops the directory. The loop stops at the first part with no
  /// extension.
  /// </summary>
  [NotNull]
  public static IEnumerable<string> GetExtensions([NotNull] this string path)
  {
    var withoutExt = path;
    var fullExt = "";

    do
    {
      var ext = Path.GetExtension(withoutExt);

      if (String.IsNullOrEmpty(ext))
        yield break;

      fullExt = ext + fullExt;
      yield return fullExt;

      withoutExt = Path.GetFileNameWithoutExtension(withoutExt);
    } while (!String.IsNullOrEmpty(withoutExt));
  }

  [NotNull]
  public static IEnumerable<string> GetExtensionsWithoutLeadingDot([NotNull] this string path)
  {
    // Same sequence with the leading dot removed, such as "gz", then "tar.gz".
    foreach (var ext in GetExtensions(path))
      yield return ext.Substring(1);
  }

  #region GetNextFiles, GetShortExtensions, GetShortExtensionsWithoutLeadingDot
  /// <summary>
  /// Просмотреть все расширения у файлов.
  /// В отличие от GetExtensions, возвращает только простые расширения.
  /// Если у файла два расширения, то для имени test.mp3.txt
  /// GetExtensions: ".mp3.txt"
  /// GetShortExtensions: ".txt", ".mp3".
  /// </summary>
  /// <param name="path"></param>
  /// <returns></returns>
  public static IEnumerable<string> GetShortExtensions(this string path)
  {
    // Each step yields only the single extension just peeled off, without joining it to earlier
    // ones.
    string withoutExt = path;
    do
    {
      string ext = Path.GetExtension(withoutExt);

      if (string.IsNullOrEmpty(ext))
        yield break;

      yield return ext;

      withoutExt = Path.GetFileNameWithoutExtension(withoutExt);
    } while (!string.IsNullOrEmpty(withoutExt));
  }

  public static IEnumerable<string> GetShortExtensionsWithoutLeadingDot(this string path)
  {
    foreach (var shortExt in GetShortExtensions(path))
      yield return shortExt.Substring(1);
  }
  #endregion


  #region FormatTable

  /// <summary>
  /// Richtextbox converts ' ' symbols to \t in Rtf text. We replace spaces with this character then and then remove it. 012,489$ will be displayed.
  /// </summary>
  private const char ESP_SYMBOL = '♦';

  /// <summary>Выводит таблицу, выровненную по ширине столбцов.</summary>
  /// <param name="rowsEnumerable"></param>
  /// <param name="header"></param>
  /// <param name="showLineNumbers"></param>
  /// <param name="betweenColumns"></param>
  /// <returns></returns>
  public static string[] FormatTable(IEnumerable<IEnumerable<string>> rowsEnumerable, [CanBeNull] string[] header, bool showLineNumbers = false, int betweenColumns = 2)
  {
    // Rows are materialised once, but each row is turned into an array again for every column and
    // once more for output.
    var rows = rowsEnumerable.ToArray();
    if (!rows.Any())
      return new string[0];

    var sb = new StringBuilder();

    // calculate how many columns we have
    // get a row with most columns
    var columns = rows.Max(r => r.Count());

    // The column count comes from the widest row only. A shown line-number column is added in
    // front, so data column i sits in slot i + 1.
    if (showLineNumbers)
      columns++; // it will be # of line coulmn

    // calculate max length for each column
    var maxLengths = new int[columns];
    for (var i = 0; i < columns; ++i)
    {
      if (showLineNumbers && i == 0) // = 0 for [##]
      {
        maxLengths[0] = "[##]".Length;
        continue;
      }

      // headerI maps a slot back to its index in header and in each row.
      var headerI = showLineNumbers ? i - 1 : i;

      // in header name
      if (header != null && headerI < header.Length)
        maxLengths[i] = header[headerI].Length;

      // in all other rows
      foreach (var row in rows)
      {
        // if row has an element of that length
        var items = row.ToArray();
        if (headerI >= items.Length || string.IsNullOrEmpty(items[headerI]))
          continue;
        var text = items[headerI];

        // Calculate length of current item, ignoring escape symbols
        var length = text.Length - CountChars(text, ESP_SYMBOL);
        // ESP_SYMBOL markers are not displayed, so they are left out of the width: a 6-character
        // cell with two markers counts as 4.
        if (length > maxLengths[i])
          maxLengths[i] = length;
      }
    }

    // lastly padding is for a space between columns
    var space = new string(' ', betweenColumns);

    // Append titles
    if (header != null)
    {
      var index = 0;

      if (showLineNumbers)
      {
        sb.Append("[##]".PadRight(maxLengths[0]) + space);
        index++;
      }

      for (var i = 0; i < header.Length; ++i)
      {
        sb.Append(header[i].PadRight(maxLengths[index++]) + space);
      }

      sb.AppendLine();
      // The rule spans every column plus its gap: widths 2 and 5 with a gap of 2 give 2 + 5 + 2 ×
      // 2 = 11 dashes.
      sb.AppendLine(new string('-', maxLengths.Sum() + maxLengths.Length * betweenColumns));
    }

    // Output
    var lineNo = 0;
    foreach (var row in rows)
    {
      var items = row.ToArray();

      var columnNo = 0;
      if (showLineNumbers)
      {
        // The number is wrapped in two markers, so padding to width + 2 keeps the visible "[n]"
        // inside the 4-character column.
        sb.Append(String.Format("{1}[{0}]{1}", lineNo++, ESP_SYMBOL).PadRight(maxLengths[0] + 2) + space);
        columnNo++;
      }

      for (var i = 0; i < items.Length; ++i)
      {
        if (String.IsNullOrEmpty(items[i]))
        {
          // An empty or null cell is written as padding only, keeping later cells aligned.
          sb.Append(" ".PadRight(maxLengths[columnNo]) + space);
        }
        else
        {
          var count = CountChars(items[i], ESP_SYMBOL);
          // Padding grows by the cell's marker count so the visible text still fills the column
          // width.
          sb.Append(items[i].PadRight(maxLengths[columnNo] + count) + space);
        }

        columnNo++;
      }

      sb.AppendLine();
    }

    sb.AppendLine();

    // The text is split back into lines; the final blank AppendLine makes the last element an
    // empty string.
    return sb.ToString().ReadLines().ToArray();
  }

  #endregion

  public static int CountChars(this string str, char ch)
  {
    // Counts exact char matches; a null string throws.
    var result = 0;
    foreach (var c in str)
    {
      if (c == ch)
        result++;
    }
    return result;
  }

  /// <summary>
  /// One shared StringLengthComparer instance, exposed through IComparer&lt;string&gt;.
  /// </summary>
  public static readonly System.Collections.Generic.IComparer<string> StringLengthComparer = new StringLengthComparer();
}

}
