using System;
using System.Text;

namespace EvvoLia
{
    /// <summary>
    /// Global pairwise alignment of two sequences (Needleman-Wunsch: match +2, mismatch -1, gap -2,
    /// letters compared without case). After Align, TopAlign and BottomAlign hold the two
    /// sequences with '-' where the other one has letters that they lack; both have one length.
    /// On equal scores the trace back from the ends takes a letter pair first, then a gap in the
    /// bottom, then a gap in the top.
    /// </summary>
    public class Aligner
    {
        public const char GAP = '-';
        private const int MATCH = 2;
        private const int MISMATCH = -1;
        private const int GAP_SCORE = -2;

        public string TopAlign { get; private set; } = "";
        public string BottomAlign { get; private set; } = "";
        public int Score { get; private set; }

        public void Align(string top, string bottom)
        {
            top = top ?? "";
            bottom = bottom ?? "";
            int n = top.Length, m = bottom.Length;
            var score = new int[n + 1, m + 1];
            for (var i = 1; i <= n; i++) score[i, 0] = i * GAP_SCORE;
            for (var j = 1; j <= m; j++) score[0, j] = j * GAP_SCORE;
            for (var i = 1; i <= n; i++)
            {
                for (var j = 1; j <= m; j++)
                {
                    var diag = score[i - 1, j - 1] + (Same(top[i - 1], bottom[j - 1]) ? MATCH : MISMATCH);
                    var up = score[i - 1, j] + GAP_SCORE;
                    var left = score[i, j - 1] + GAP_SCORE;
                    score[i, j] = Math.Max(diag, Math.Max(up, left));
                }
            }
            Score = score[n, m];

            var topOut = new StringBuilder(n + m);
            var bottomOut = new StringBuilder(n + m);
            int a = n, b = m;
            while (a > 0 || b > 0)
            {
                if (a > 0 && b > 0 && score[a, b] == score[a - 1, b - 1] + (Same(top[a - 1], bottom[b - 1]) ? MATCH : MISMATCH))
                {
                    topOut.Append(top[--a]);
                    bottomOut.Append(bottom[--b]);
                }
                else if (a > 0 && (b == 0 || score[a, b] == score[a - 1, b] + GAP_SCORE))
                {
                    topOut.Append(top[--a]);
                    bottomOut.Append(GAP);
                }
                else
                {
                    topOut.Append(GAP);
                    bottomOut.Append(bottom[--b]);
                }
            }
            TopAlign = Reverse(topOut);
            BottomAlign = Reverse(bottomOut);
        }

        private static bool Same(char x, char y)
        {
            return char.ToUpperInvariant(x) == char.ToUpperInvariant(y);
        }

        private static string Reverse(StringBuilder sb)
        {
            var chars = sb.ToString().ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
