using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Qualara.Common
{
    public static class FileNameExtension
    {
        /// <summary>
        /// A file name for the text: its first maxPrefixLength characters, each one a file name
        /// cannot hold replaced by '_', then '_' and the MD5 of the whole text in hex, so that two
        /// texts that differ anywhere give two names, and one text always the same name.
        /// </summary>
        public static string ToUniqueFileName(this string text, int maxPrefixLength)
        {
            text = text ?? string.Empty;
            var invalid = Path.GetInvalidFileNameChars();
            var prefix = new string(text.Take(maxPrefixLength).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return prefix + "_" + string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
