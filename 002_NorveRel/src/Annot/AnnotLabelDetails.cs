/*
 * Builds a one-line text label for an annotation from its id, gene name and gene function.
 */
using System.Text;
using Qualara.Db;

namespace NorveRel.Annot
{
    public class AnnotLabelDetails
    {
        public const string FUNCTION = "function";

        public NumId AnnotId { get; set; }

        public string GeneName { get; set; }

        public string GeneFunction { get; set; }

        /// <summary>
        /// The gene name replaces the id when it is present, and the function is appended only when
        /// set. For example, name "abc" and function "kinase" give "Gene Name: abc; kinase. ".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(GeneName))
            {
                sb.Append("Annot ID: ").Append(AnnotId.ToString());
            }
            else
            {
                sb.Append("Gene Name: ").Append(GeneName);
            }

            if (!string.IsNullOrEmpty(GeneFunction))
            {
                sb.Append("; ").Append(GeneFunction).Append(". ");
            }

            return sb.ToString();
        }
    }
}
