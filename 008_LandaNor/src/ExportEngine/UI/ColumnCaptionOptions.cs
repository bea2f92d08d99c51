namespace LandaNor.ExportEngine.UI
{
    using System.Text;
    using NorveRel.Export;

    /// <summary>
    /// <para>Represents the options for caption generations on the <see cref="ExportCoordinator"/> UI element.</para>
    /// <para>Use instances of this class to provide captions for columns on the UI.</para>
    /// </summary>
    public class ColumnCaptionOptions
    {
        /// <summary>
        /// The main caption of the column.
        /// </summary>
        public readonly string MainCaption;

        /// <summary>
        /// Specifies whether to include parameters in the caption of a column.
        /// </summary>
        public readonly bool IncludeParameters;

        /// <summary>
        /// The format string to use when formatting the parameters of an <see cref="IExportDataColumn"/>.
        /// </summary>
        public readonly string ParametersFormat;

        /// <summary>
        /// The text to display just before the formatted parameters of the <see cref="IExportDataColumn"/>.
        /// </summary>
        public readonly string ParametersPrefix;

        /// <summary>
        /// The text to display just after the formatted parameters of the <see cref="IExportDataColumn"/>.
        /// </summary>
        public readonly string ParametersSuffix;

        /// <summary>
        /// Instantiates an instance of <see cref="ColumnCaptionOptions"/>.
        /// </summary>
        /// <param name="mainCaption">The main caption of the column.</param>
        public ColumnCaptionOptions(string mainCaption)
        {
            // IncludeParameters is false here, so the parameter format, prefix and suffix stay
            // null and are never used.
            this.MainCaption = mainCaption;
            this.IncludeParameters = false;
        }

        /// <summary>
        /// Instantiates an instance of <see cref="ColumnCaptionOptions"/>.
        /// </summary>
        /// <param name="mainCaption">The main caption of the column.</param>
        /// <param name="parametersFormat">The format string to use when formatting the parameters of an <see cref="IExportDataColumn"/>.</param>
        /// <param name="parametersPrefix">The text to display just before the formatted parameters of the 
        /// <see cref="IExportDataColumn"/>.</param>
        /// <param name="parametersSuffix">The text to display just after the formatted parameters of the
        /// <see cref="IExportDataColumn"/>.</param>
        public ColumnCaptionOptions(string mainCaption, string parametersFormat, string parametersPrefix, string parametersSuffix)
        {
            this.MainCaption = mainCaption;
            this.IncludeParameters = true;
            this.ParametersFormat = parametersFormat;
            this.ParametersPrefix = parametersPrefix;
            this.ParametersSuffix = parametersSuffix;
        }

        /// <summary>
        /// Generates a caption for a column based on the provided data.
        /// </summary>
        /// <param name="column">The column to generate a caption for.</param>
        /// <returns>The generated caption based on the data provided.</returns>
        public string GenerateCaption(IExportDataColumn column)
        {
            // Falls back to the main caption when parameters are not wanted, not supported or not
            // set.
            if (!IncludeParameters || !column.SupportsParameters || column.Parameters == null)
            {
                return this.MainCaption;
            }

            var sb = new StringBuilder(this.MainCaption);

            if (!string.IsNullOrEmpty(this.ParametersPrefix))
            {
                sb.Append(ParametersPrefix);
            }

            if (!string.IsNullOrEmpty(this.ParametersFormat))
            {
                // Wraps the format into a composite item, so "F2" becomes "{0:F2}". A format
                // containing braces makes AppendFormat throw FormatException.
                var format = "{0:" + ParametersFormat + "}";
                sb.AppendFormat(format, column.Parameters);
            }
            else
            {
                // Appends the parameters' ToString() text as it is.
                sb.Append(column.Parameters);
            }

            // Prefix and suffix are added independently; either may be missing. Worked example:
            // main "Depth", prefix " (", format "F1", suffix ")" and parameters 3.25 give "Depth
            // (3.2)" or "Depth (3.3)" depending on rounding and culture.
            if (!string.IsNullOrEmpty(this.ParametersSuffix))
            {
                sb.Append(ParametersSuffix);
            }

            return sb.ToString();
        }
    }
}
