/*
 * Extension helpers that turn exception chains into text and classify them. FullMessage and
 * FullStackTrace follow InnerException links, and FullStackTrace also appends the lines held by
 * the shared static LineBuffer. GetInnermostException is the basis of GetShortExceptionName and
 * IsNetworkError. FilterStackTrace shortens a trace by folding runs of frames from ignored
 * namespace prefixes into "..." lines. GetStackTraceCaller uses it to keep one frame after
 * skipping the first line.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Qualara.Exceptions;

namespace Qualara.Common {
    public static class ExceptionExtension {
        /// <summary>
        /// Shared by every caller, and whatever lines it returns are appended to each
        /// FullStackTrace result.
        /// </summary>
        public static LineBuffer LineBuffer = new LineBuffer(10);

        public static string FullMessage(this Exception exception) {
            if(exception == null) {
                return null;
            }
            string msg = exception.Message;
            if(exception is System.IO.FileNotFoundException) {
                msg += $" ({((System.IO.FileNotFoundException) exception).FileName}).";
            }
            if(exception is ParseException) {
                msg = $"LineNo {((ParseException) exception).LineNo:N0}: {msg}";
            }
            if(exception.InnerException != null) {
                string inner = exception.InnerException.FullMessage();
                // Recursion yields a chain such as "A InnerException: B InnerException: C". When
                // the inner chain's text equals this level's message it is dropped, so a wrapper
                // that copies its inner message is not printed twice.
                if(inner != msg) {
                    return $"{msg} InnerException: {inner}";
                }
            }
            return msg;
        }

        private static readonly char[] NEWLINE = new[] { '\r', '\n' };
        public static readonly string[] DEFAULT_PACKAGES = new[] { "System", "Qualara.Db", "System.Windows.Forms", "DevExpress", "Microsoft.VisualStudio", "ServiceStack.Host" };
        
        public static string FullStackTrace(this Exception exception) {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            while(exception != null) {
                if(first) {
                    first = false;
                } else {
                    sb.AppendLine();
                    sb.Append("Caused by: ");
                }
                sb.Append(exception.GetType().FullName).Append(": ");
                sb.Append(exception.Message);
                sb.AppendLine();
                sb.AppendLine(exception.StackTrace);
                exception = exception.InnerException;
            }
            foreach(string line in LineBuffer.GetLines()) {
                sb.AppendLine(line);
            }
            return sb.ToString();
        }
        
        public static Exception GetInnermostException(this Exception exception, bool traverseAggregateExceptions = false) {
            Exception retval = exception;
            while(exception != null) {
                retval = exception;
                exception = exception.InnerException;
                // Runs only once the plain InnerException chain ends. An AggregateException with
                // exactly one inner exception is followed into it, while one holding several stays
                // the result.
                if(traverseAggregateExceptions && exception == null) {
                    AggregateException aggrEx = retval as AggregateException;
                    if(aggrEx != null && aggrEx.InnerExceptions != null && aggrEx.InnerExceptions.Count == 1) {
                        exception = aggrEx.InnerExceptions[0];
                    }
                }
            }
            return retval;
        }

        public static string GetShortExceptionName(this Exception exception) {
            // Gives the innermost type name with every "Exception" removed, e.g.
            // ArgumentNullException gives "ArgumentNull"; a null exception gives null.
            return exception?.GetInnermostException().GetType().Name.Replace("Exception", string.Empty);
        }

        public static bool AnyInnerException<T>(this Exception exception) where T : Exception {
            while(exception != null) {
                if(exception is T) {
                    return true;
                }
                exception = exception.InnerException;
            }
            return false;
        }

        public static bool IsNetworkError(this Exception ex, bool strict = true) {
            if(ex == null) {
                return false;
            }
            ex = ex.GetInnermostException();
            // && binds tighter than ||, so an IOException counts only when strict is false.
            if(ex is SocketException || ex is TimeoutException || !strict && ex is System.IO.IOException) {
                return true;
            }
            if(ex is System.Net.WebException) {
                if(ex.Message.ToLowerInvariant().Contains("Unable to connect to the remote server".ToLowerInvariant())
                || ex.Message.ToLowerInvariant().Contains("The remote name could not be resolved".ToLowerInvariant())) {
                    return true;
                }
            }
            return false;
        }

        //Useful to display a shorter stack trace
        public static string FilterStackTrace(this string stackTrace, string[] packagesToIgnore = null, bool skipFirstLine = false, int maxLineCount = int.MaxValue, string[] customPrefixToIgnore = null) {
            if(string.IsNullOrEmpty(stackTrace)) {
                return stackTrace;
            }
            packagesToIgnore = packagesToIgnore ?? DEFAULT_PACKAGES;
            StringBuilder result = new StringBuilder();
            // Splitting on both CR and LF and removing empty entries keeps CRLF endings from
            // producing blank lines.
            var enumerator = stackTrace.Split(NEWLINE, StringSplitOptions.RemoveEmptyEntries).GetEnumerator();
            bool first = true;
            bool lastOmitted = false;
            int lineCount = 0;
            while(enumerator.MoveNext()) {
                string line = (string) enumerator.Current;
                if(line == null) {
                    continue;
                }
                if(skipFirstLine) {
                    skipFirstLine = false;
                    continue;
                }
                string trimmed = line.Trim();
                if(trimmed.StartsWith("at ")) {
                    if(trimmed.Length < 4) {
                        continue;
                    }
                    // The "at " prefix is dropped only for matching, so "at System.Linq..." is
                    // tested as "System.Linq...", but the untrimmed line is what gets written.
                    trimmed = trimmed.Substring(3);
                }
                // Prefixes match by plain StartsWith, so "System" also matches any namespace
                // starting with those letters.
                if(packagesToIgnore.Any(trimmed.StartsWith) || customPrefixToIgnore != null && customPrefixToIgnore.Any(trimmed.StartsWith)) {
                    // Each run of ignored frames writes one "...", and a run at the very start
                    // writes none. For kept A, ignored S1 and S2, then kept B, the output is A,
                    // ..., B.
                    if(!lastOmitted) {
                        lastOmitted = true;
                        if(!first) {
                            result.AppendLine("...");
                        }
                    }
                } else {
                    lastOmitted = false;
                    result.AppendLine(line);
                    // Only kept frames count toward maxLineCount; "..." lines do not.
                    if(++lineCount >= maxLineCount) {
                        break;
                    }
                }
                first = false;
            }
            return result.ToString();
        }

        public static string GetStackTraceCaller(string stackTrace) {
            // Skips the first line and returns the first frame outside DEFAULT_PACKAGES, or empty
            // text when every frame is ignored.
            return FilterStackTrace(stackTrace, null, true, 1);
        }
    }
}
