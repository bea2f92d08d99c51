/*
 * Writes qualifier name/value pairs to a styled HTML file as one or two tables. Qualifiers whose
 * names hold a "{row/column}" pattern are laid out in a grid. All others go into a two-column
 * Qualifier/Value table, where each value can be turned into links. Each value is HTML-encoded
 * first. A link template then either puts the value in place of "%s", or, in the form
 * "template|regex", wraps each regex match in an anchor. Every member is static and keeps no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Qualara;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Common;
using NorveRel.CommonModels;

namespace NorveRel.Qualifier
{
    public static class QualifierFormattingUtil
    {
        /// <summary>
        /// Puts every qualifier into the two-column table, 2D names included, so no grid is built
        /// on this path.
        /// </summary>
        public static void CreateTemporaryHtmlFile(string fileName, IList<QualifierContent> qualifiers, IList<OrganismConfigRow> qualifierLinks)
        {
            CreateTemporaryHtmlFile(fileName, FormatDefaultTable(qualifiers, qualifierLinks));
        }

        /// <summary>
        /// Generates an html file from the qualifiers.
        /// </summary>
        /// <param name="fileName">The output file path for the generated qualifiers html.</param>
        /// <param name="qualifiers">The qualifiers to format.</param>
        /// <param name="qualifierLinks">information about qualifier links</param>
        /// <param name="qualifier2DColumns">information about qualifiers that contain 2D data</param>
        public static void CreateTemporaryHtmlFile(string fileName, IList<QualifierContent> qualifiers, IList<OrganismConfigRow> qualifierLinks, IDictionary<string, QualifierInfo> qualifier2DColumns)
        {
            // When qualifiers is null, the page still gets written, but its body is empty.
            var bodyContent = string.Empty;
            if (qualifiers != null)
            {
                var qualifiers2D = new List<QualifierContent>();
                var qualifiersNot2D = new List<QualifierContent>();
                foreach (var q in qualifiers)
                {
                    // The name pattern is not anchored, so a name counts as 2D if "{row/column}"
                    // appears anywhere inside it.
                    if (q.Is2D())
                    {
                        qualifiers2D.Add(q);
                    }
                    else
                    {
                        qualifiersNot2D.Add(q);
                    }
                }

                // An empty group adds no table. When both groups have content, the plain table
                // comes before the grid.
                var defaultTable = qualifiersNot2D.Any() ? FormatDefaultTable(qualifiersNot2D, qualifierLinks) : string.Empty;
                var table2D = qualifiers2D.Any() ? Format2DTable(qualifiers2D, qualifierLinks, qualifier2DColumns) : string.Empty;
                bodyContent = defaultTable + table2D;
            }
            CreateTemporaryHtmlFile(fileName, bodyContent);
        }

        /// <summary>
        /// The body content is written as given, without encoding, so callers must pass HTML that
        /// is already escaped.
        /// </summary>
        public static void CreateTemporaryHtmlFile(string fileName, string bodyContent)
        {
            // The second argument false is passed to QualaraOutFile. Disposing the file closes it even
            // when a write throws.
            using (var outputFile = new QualaraOutFile(fileName, false))
            {
                outputFile.WriteLine("<html>");
                outputFile.WriteLine("<head>");
                outputFile.WriteLine(@"<STYLE TYPE=""text/css"">");
                outputFile.WriteLine("th {font-weight: bold; background: #9c9;}");
                outputFile.WriteLine("td, th { font-family: Arial; font-size: 9pt; border: 1px #ccc solid; padding: .3em; word-wrap:break-word}");
                outputFile.WriteLine("table { margin: 0.1em; border-collapse: collapse;width:100%;table-layout:fixed }");
                outputFile.WriteLine("tr td { background-color: #EFFBEF; }");
                outputFile.WriteLine("tr.odd  td { background-color: #fff; }");
                outputFile.WriteLine("ul { margin: 2px; }");
                outputFile.WriteLine("ul li { margin: 0px 0px 0px 15px; }");
                outputFile.WriteLine("</STYLE>");
                outputFile.WriteLine("</head>");
                outputFile.WriteLine("<body>");
                outputFile.WriteLine(bodyContent);
                outputFile.WriteLine("</body>");
                outputFile.WriteLine("</html>");
            }
        }


        /// <summary>
        /// Formats data into an html table
        /// </summary>
        /// <param name="titles">The titles of the columns in the table</param>
        /// <param name="columnWidths">The width of the columns</param>
        /// <param name="cellValues">The data to display in the table</param>
        /// <returns>A formatted html table</returns>
        private static string FormatHtmlTable(string[] titles, int[] columnWidths, string[,] cellValues)
        {
            var rowCount = cellValues.GetLength(0);
            var columnCount = titles.Length;

            // Every row of cellValues must have exactly one cell per title and per width. For
            // example, 3 titles with 2 widths throws ArgumentException before anything is built.
            if (columnWidths.Length != columnCount || cellValues.GetLength(1) != columnCount)
            {
                throw new ArgumentException(
                   string.Format("Number of columns is inconsistent among the provided parameters (column widths: {0}, titles: {1}, cells: {2}",
                      columnWidths.Length, titles.Length, cellValues.GetLength(1)));
            }
            var sBuilder = new StringBuilder();
            sBuilder.AppendLine("<table>");
            for (var col = 0; col < columnCount; col++)
            {
                sBuilder.AppendLine(string.Format("<th width=\"{0}\">{1}</th>", columnWidths[col], titles[col]));
            }
            for (var row = 0; row < rowCount; row++)
            {
                // Rows 0, 2, 4 and so on get class "odd", which the stylesheet paints white. The
                // other rows keep the green cell background.
                sBuilder.AppendLine(row % 2 == 0 ? "<tr class=\"odd\">" : "<tr>");
                for (var col = 0; col < columnCount; col++)
                {
                    sBuilder.AppendLine("<td>" + cellValues[row, col] + "</td>");
                }
                sBuilder.AppendLine("</tr>");
            }
            sBuilder.AppendLine("</table>");
            return sBuilder.ToString();
        }

        /// <summary>
        /// Formats the default tooltip.
        /// </summary>
        /// <param name="qualifiers">The qualifiers to format.</param>
        /// <param name="qualifierLinks">information about qualifier links</param>
        /// <returns>The default tooltip for qualifiers.</returns>
        private static string FormatDefaultTable(IList<QualifierContent> qualifiers, IList<OrganismConfigRow> qualifierLinks)
        {
            // The parsed entries are matched to qualifiers by comparing ConfigKey with the
            // qualifier Name. When several entries share a key, the first one wins.
            var qualifierLinksParsed = OrganismConfigUtils.BuildQualifierLinks(qualifierLinks);
            // Sized for one row per link batch, and one row for a qualifier without link batches.
            var rowCount = qualifiers.Sum(q => qualifierLinksParsed?.FirstOrDefault(ql => Equals(ql.ConfigKey, q.Name))?.LinkBatches?.Count() ?? 1);
            // The row count has to match the loop below exactly. A qualifier with no parsed entry,
            // or null LinkBatches, gets the single placeholder batch and so one row. A qualifier
            // whose LinkBatches list is empty gets zero rows.
            var cellValues = new string[rowCount, 2];
            var row = 0;
            foreach (var q in qualifiers)
            {
                var qualifierLink = qualifierLinksParsed?.FirstOrDefault(ql => Equals(ql.ConfigKey, q.Name));
                var qualifierLinkInfos = qualifierLink?.LinkBatches;
                if (qualifierLinkInfos == null)
                {
                    // The placeholder batch has no label and no links, so the row shows the
                    // encoded DisplayText next to the plain encoded value.
                    qualifierLinkInfos = new List<QualifierLinkBatch> { new QualifierLinkBatch(null, null) };
                }
                foreach (var linkInfo in qualifierLinkInfos)
                {
                    // A batch label replaces the display text and is put in the cell without HTML
                    // encoding.
                    cellValues[row, 0] = string.IsNullOrEmpty(linkInfo.KeyLabel) ? WebUtility.HtmlEncode(q.DisplayText) : linkInfo.KeyLabel;
                    cellValues[row, 1] = FormatQualifierHtmlValue(q, linkInfo);
                    row++;
                }
            }
            return FormatHtmlTable(new[] { "Qualifier", "Value" }, new[] { 100, 300 }, cellValues);
        }

        /// <summary>
        /// Formats the 2d tooltip.
        /// </summary>
        /// <param name="qualifiers">The qualifiers to format.</param>
        /// <param name="qualifierLinks">information about qualifier links</param>
        /// <param name="qualifier2DColumns">information about qualifiers that contain 2D data</param>
        /// <returns>The 2D tooltip for qualifiers</returns>
        private static string Format2DTable(IList<QualifierContent> qualifiers, IList<OrganismConfigRow> qualifierLinks, IDictionary<string, QualifierInfo> qualifier2DColumns)
        {
            var qualifier2DTable = SortQualifier2DIntoTable(qualifiers, out var columnNames);
            var colCount = qualifier2DTable.GetLength(1);
            var formattedColumnNames = new string[colCount];
            var columnWidths = new int[colCount];
            for (var i = 0; i < colCount; ++i)
            {
                string columnName = null;
                // A column with no entry in qualifier2DColumns, or with a null label, gets an
                // empty header.
                if (qualifier2DColumns != null && qualifier2DColumns.TryGetValue(columnNames[i], out var columnInfo))
                {
                    columnName = columnInfo.Label;
                }
                formattedColumnNames[i] = columnName ?? string.Empty;
                // Integer division spreads 800 across the columns, so 3 columns get 266 each.
                // There is always at least one column here, because each qualifier passed Is2D and
                // TryGet2DRowAndColumnNames uses the same pattern.
                columnWidths[i] = 800 / colCount;
            }
            return FormatHtmlTable(formattedColumnNames, columnWidths, qualifier2DTable);
        }

        private static string FormatQualifierHtmlValue(QualifierContent q, QualifierLinkBatch linkInfo)
        {
            // Without links the value is shown as it is
            var value = WebUtility.HtmlEncode(q.Value);
            // Null or missing links leave the encoded value as plain text.
            var links = linkInfo.Links;
            if (links == null || links.Count == 0)
            {
                return value;
            }
            // A single unlabelled link turns the whole value into one link whose text is the value
            // itself.
            if (links.Count == 1 && string.IsNullOrEmpty(links.First().LinkLabel))
            {
                return FormatHtmlLink(links.First().LinkTemplate, value, value);
            }

            // Go through and add the value to the "extra" template links
            var extraLinkConfigs = links
                // Keep labelled links and the plain links that don't have the replace syntax in them
                .Where(l => !string.IsNullOrEmpty(l.LinkLabel) || !l.LinkTemplate.Contains('|'))
                .ToList();
            // Links left over are unlabelled "template|regex" links. Except compares them by
            // template and label, so repeated links show up only once.
            var normalLinks = links.Except(extraLinkConfigs).ToList();
            // When only regex links exist, they are applied one after another, each rewriting the
            // previous output.
            if (!extraLinkConfigs.Any() && normalLinks.Any())
            {
                var transformedValue = "";
                foreach (var link in normalLinks)
                {
                    // The running result is set back to the encoded value whenever it is empty.
                    // This happens at the start, and after any step whose ReplaceRegex returned an
                    // empty string.
                    if (string.IsNullOrEmpty(transformedValue))
                        transformedValue = value;
                    ReplaceRegex(link.LinkTemplate, transformedValue, out var replaced);
                    transformedValue = replaced;
                }

                return transformedValue;
            }
            // In the mixed case, the plain value is followed by a bullet list of the labelled and
            // non-regex links. Unlabelled regex links are not shown in this branch.
            var sb = new StringBuilder();
            sb.Append(value);
            sb.Append("<ul>");
            foreach (var extraLinkConfig in extraLinkConfigs)
            {
                var title = string.IsNullOrEmpty(extraLinkConfig.LinkLabel) ? value : extraLinkConfig.LinkLabel;
                sb.Append("<li>");
                sb.Append(FormatHtmlLink(extraLinkConfig.LinkTemplate, value, title));
                sb.Append("</li>");
            }
            sb.Append("</ul>");
            return sb.ToString();
        }

        private static string FormatHtmlLink(string template, string value, string title)
        {
            // When the template has a usable "|" separator, the regex result is returned and the
            // title argument is not used.
            if (ReplaceRegex(template, value, out var result))
            {
                return result;
            }
            // Every "%s" in the template becomes the encoded value. A template without "%s" links
            // to a fixed address.
            var url = template.Replace("%s", value);
            return $"<a href=\"{url}\" title=\"{url}\" target=\"_blank\" onclick=\"window.event.returnValue = false;\">{title}</a>";
        }

        private static bool ReplaceRegex(string template, string value, out string replaced)
        {
            int indexOfSep = template.IndexOf('|');
            // The separator must have text on both sides: "|x" or "x|" does not count, and false
            // comes back with an empty result.
            if (indexOfSep > 0 && indexOfSep < template.Length - 1)
            {
                var regexPattern = template.Substring(indexOfSep + 1).Trim();
                var uriTemplate = template.Substring(0, indexOfSep).Trim();
                // "%s" becomes "$1", so each link address uses the first capture group of the
                // match, while "$&" uses the whole match as the link text. For example, template
                // "U%s|(\d+)" with value "a12b" gives "a", an anchor to "U12" with text "12", then
                // "b".
                uriTemplate = uriTemplate.Replace("%s", "$1");
                var reg = new Regex(regexPattern);
                var htmlTemplate = $"<a href=\"{uriTemplate}\" title=\"{uriTemplate}\" target=\"_blank\" onclick=\"window.event.returnValue = false;\">{"$&"}</a>";
                // When the regex finds no match, the value comes back unchanged, and the method
                // still returns true.
                replaced = reg.Replace(value, htmlTemplate);
                return true;
            }
            replaced = "";
            return false;
        }


        /// <summary>
        /// Sorts 2d qualifiers into a 2d string array
        /// </summary>
        /// <param name="qualifiers2D">List of 2d qualifiers.</param>
        /// <param name="columnNames">List of column names generated from the names of 2d qualifiers.</param>
        /// <returns>2d string array with sorted qualifiers</returns>
        private static string[,] SortQualifier2DIntoTable(IList<QualifierContent> qualifiers2D, out string[] columnNames)
        {
            var columnNamesList = new List<string>();
            // OrderedDictionary keeps rows in first-seen order and also allows access by position,
            // which the copy loop below relies on.
            var rowDict = new OrderedDictionary();

            foreach (var qualifier in qualifiers2D)
            {
                // Columns are numbered in the order their names first appear, whatever row they
                // come from. For example, "{A/x}"=1, "{B/y}"=2 and "{A/y}"=3 give columns x and y.
                // Row A gets 1 and 3, and row B gets an empty cell and then 2.
                if (qualifier.TryGet2DRowAndColumnNames(out var rowName, out var columnName))
                {
                    var columnIndex = columnNamesList.IndexOf(columnName);
                    if (columnIndex == -1)
                    {
                        columnIndex = columnNamesList.Count;
                        columnNamesList.Add(columnName);
                    }

                    if (!rowDict.Contains(rowName))
                    {
                        rowDict.Add(rowName, new Dictionary<int, string>());
                    }
                    var row = (IDictionary<int, string>)rowDict[rowName];
                    // When a row/column pair appears more than once, the value seen last
                    // overwrites the earlier one.
                    row[columnIndex] = WebUtility.HtmlEncode(qualifier.Value);
                }
            }

            var rowCount = rowDict.Count;
            var colCount = columnNamesList.Count;
            var table = new string[rowCount, colCount];
            for (var i = 0; i < rowCount; ++i)
            {
                var row = rowDict[i] as IDictionary<int, string>;
                for (var j = 0; j < colCount; j++)
                {
                    // Cells with no qualifier for that row/column pair become empty strings rather
                    // than null.
                    if (!row.TryGetValue(j, out var value))
                    {
                        value = string.Empty;
                    }
                    table[i, j] = value;
                }
            }
            columnNames = columnNamesList.ToArray();
            return table;
        }
    }
}
