/*
 * Helpers for request signing: they generate random alphanumeric strings and compute HMAC-SHA256
 * tokens, returned as Base64, over either a message or concatenated key/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Qualara.Session
{
    public static class ApiSignature
    {

        private const string Charseq = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static string RandomString(Random r, int size)
        {
            // Each character is drawn uniformly from the 62-character set using the supplied
            // Random. A size of 0 gives an empty string, and a negative size fails at the array
            // allocation.
            var data = new char[size];
            for (int i = 0; i < size; ++i)
            {
                data[i] = Charseq[r.Next(Charseq.Length)];
            }
            return new string(data);
        }

        public static string CreateToken(string message, string secret)
        {
            // A null secret is used as an empty key. ASCII encoding replaces each non-ASCII
            // character with '?', so secrets or messages containing such characters hash as if
            // they held question marks.
            secret = secret ?? "";
            var encoding = new ASCIIEncoding();
            var keyBytes = encoding.GetBytes(secret);
            var messageBytes = encoding.GetBytes(message);
            using (var cryptographer = new HMACSHA256(keyBytes))
            {
                var hash = cryptographer.ComputeHash(messageBytes);
                return Convert.ToBase64String(hash);
            }
        }

        public static string CreateToken(IEnumerable<KeyValuePair<string, string>> request, string secret)
        {
            // Pairs are joined key then value, with no separator, in enumeration order, and a null
            // value is written as "==". The token therefore depends on the order of the pairs.
            var sb = new StringBuilder();
            foreach (var e in request)
            {
                sb.Append(e.Key);
                sb.Append(e.Value ?? "==");
            }
            return CreateToken(sb.ToString(), secret);
        }
	}
}
