/*
 * Collects styled text runs as RTF fragments, then wraps them in a document with a one-entry
 * Courier font table, a color table and a 9-point size (\fs18, in half-points). Each color passed
 * to Append gets a slot in _colorList the first time it appears. Fragments refer to that slot plus
 * one, because the emitted \colortbl starts with an empty default entry. Call ToString after all
 * Append calls; each call rebuilds the whole document from the accumulated state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Qualara.GUI.HugeTextBox
{
    public class RtfBuilder
    {
        private struct RtfRecord
        {
            public string data;
            public int TextColor;
            public int BgColor;

            public FontStyle Style;
        }

        /// <summary>
        /// List order defines the color table order, and entries are only ever added.
        /// </summary>
        private List<Color> _colorList = new List<Color>();
        private StringBuilder _recordsSB = new StringBuilder();

        /// <summary>
        /// Returns -1 for a null or empty color, otherwise the color's existing index, adding it if
        /// new. For example, red, blue, red yields 0, 1, 0.
        /// </summary>
        private int GetColorNumber(Color? color)
        {
            int Result = -1;
            if (!color.HasValue) return Result;
            if (color.Value.IsEmpty) return Result;

            Result = _colorList.IndexOf(color.Value);
            if (Result == -1)
            {
                Result = _colorList.Count;
                _colorList.Add(color.Value);
            }

            return Result;
        }

        public void Append(string data, Color? textColor, Color? bgColor, FontStyle style)
        {
            int TextColorNum = GetColorNumber(textColor);
            int BgColorNum = GetColorNumber(bgColor);

            // Plain regular text with no colors is written bare, without a brace group.
            bool IsSimpleText = BgColorNum < 0 && TextColorNum < 0 && style == FontStyle.Regular;

            if (!IsSimpleText) _recordsSB.Append("{");
            // The +1 skips the empty first \colortbl entry, so the first color added becomes \cf1.
            if (TextColorNum >= 0)  _recordsSB.Append("\\cf" + (TextColorNum + 1).ToString());
            if (BgColorNum >= 0) _recordsSB.Append("\\highlight" + (BgColorNum + 1).ToString());

            if ((style & FontStyle.Bold) != 0) _recordsSB.Append("\\b");
            if ((style & FontStyle.Italic) != 0) _recordsSB.Append("\\i");
            if ((style & FontStyle.Underline) != 0) _recordsSB.Append("\\ul");

            // The space ends the last control word so the text that follows is not read as part of
            // it.
            if (!IsSimpleText) _recordsSB.Append(" ");
            
            _recordsSB.Append(data);
            
            if (!IsSimpleText) _recordsSB.Append("}");
        }

        public void AppendNewLine()
        {
            // Goes through the plain-text path, so \line is written without braces, followed by a
            // platform newline.
            Append("\\line" + Environment.NewLine,  null, null, FontStyle.Regular);
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append(@"{\rtf1\ansi\deff0 {\fonttbl {\f0 Courier;}}" + Environment.NewLine);
            // The color table is written only when some run used a color.
            if (_colorList.Count > 0)
            {
                result.Append("{\\colortbl;");
                foreach (Color c in _colorList)
                {
                    result.Append(@"\red" + c.R.ToString() + @"\green" + c.G.ToString() + @"\blue" + c.B.ToString() + ";");
                }
                result.Append("}" + Environment.NewLine);
            }
            result.Append("{\\fs18" + Environment.NewLine);
            result.Append(_recordsSB.ToString());
            // The first brace closes the \fs18 group and the second closes the \rtf1 document.
            result.Append("}");
            result.Append("}" + Environment.NewLine);

            return result.ToString();

        }
    }
}
