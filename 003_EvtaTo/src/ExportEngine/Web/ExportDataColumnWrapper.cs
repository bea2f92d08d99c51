using System;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;

namespace EvtaTo.ExportEngine.Web
{
    /// <summary>
    ///     Wrapper around <see cref="IExportDataColumn" />.
    /// </summary>
    public class ExportDataColumnWrapper : IExportDataColumn, IEquatable<IExportDataColumn>, ICloneable
    {
        #region Contructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        public ExportDataColumnWrapper()
        {
            // A parameterless wrapper starts as a mapping column with distinct testing on; the
            // copying constructor leaves both false unless a source column is given.
            Name = string.Empty;
            TestDistinct = true;
            IsMappingColumn = true;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        /// <param name="column">The column.</param>
        public ExportDataColumnWrapper(IExportDataColumn column)
        {
            // Name is never null after construction, even when the source column is null.
            Name = string.Empty;
            if (column != null)
            {
                UpdateState(column);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets a value indicating whether the supports parameters.
        /// </summary>
        /// <value>
        ///     The supports parameters.
        /// </value>
        public bool SupportsParameters { get; set; }

        /// <summary>
        ///     Gets or sets the column name identifier.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the display name.
        /// </summary>
        /// <value>
        ///     The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        ///     Gets or sets the type of the column value.
        /// </summary>
        /// <value>
        ///     The type of the value.
        /// </value>
        public Type ValueType { get; set; }

        /// <summary>
        ///     Gets or sets the category.
        /// </summary>
        /// <value>
        ///     The category.
        /// </value>
        public ExportDataColumnCategory Category { get; set; }

        /// <summary>
        ///     Gets or sets the parameters.
        /// </summary>
        /// <value>
        ///     The parameters.
        /// </value>
        public object Parameters
        {
            get { return GetParameters(); }
            set { SetParameters(value); }
        }

        /// <summary>
        ///     Gets or sets the column compression method.
        /// </summary>
        /// <value>
        ///     The compression method.
        /// </value>
        public ColumnCompressionMethod CompressionMethod { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether to test distinct.
        /// </summary>
        /// <value>
        ///     <c>true</c> if used distinct test otherwise, <c>false</c>.
        /// </value>
        public bool TestDistinct { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is mapping column.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is mapping; otherwise, <c>false</c>, <c>true</c>, if this column is specific to mapping data, such as position, match score, or sampling
        ///     IDs, and not just about online DS data like the definition line or raw sequence data. Only mapping columns may be exported in a mapping as opposed to a online DS file,
        ///     or may be used as query columns. E.g. this property could be <c>false</c> for a column containing the definition line or raw sequence data. If it is <c>false</c> then
        ///     it cannot be used as a query column and cannot be exported in the context of a mapping.
        /// </value>
        public bool IsMappingColumn { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies every field except DisplayName, which keeps its current value. A null column
        /// leaves the wrapper unchanged.
        /// </summary>
        public void UpdateState(IExportDataColumn column)
        {
            if (column == null)
            {
                return;
            }

            SupportsParameters = column.SupportsParameters;
            Name = column.Name;
            ValueType = column.ValueType;
            Category = column.Category;
            // Dispatches to the subclass override; the base class drops the value, so only the
            // typed subclasses keep parameters.
            SetParameters(column.Parameters);
            CompressionMethod = column.CompressionMethod;
            TestDistinct = column.TestDistinct;
            IsMappingColumn = column.IsMappingColumn;
        }

        /// <summary>
        /// Base wrappers hold no parameters; subclasses override this pair to store one typed value
        /// that protobuf can serialize.
        /// </summary>
        protected virtual void SetParameters(object parameters)
        {
        }

        protected virtual object GetParameters()
        {
            return null;
        }

        /// <summary>
        ///     Creates an <see cref="ExportDataColumnWrapper" /> instance based on the
        ///     specific type of wrapped object.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The created wrapper object.</returns>
        public static ExportDataColumnWrapper CreateColumnWrapper(IExportDataColumn column)
        {
            // handle cases when wrapped column doesn't have parameters
            if (!column.SupportsParameters || column.Parameters == null)
            {
                // Columns without parameters get the base wrapper, so Parameters reads back as
                // null after wrapping.
                return new ExportDataColumnWrapper(column);
            }

            // if the parameter type is a string value the create a string wrapper
            if (column.Parameters is string)
            {
                // The order of these type checks decides the wrapper; a value matches at most one
                // of these types, so the order only matters if a new type overlaps an existing
                // one.
                return new ExportDataColumnWrapperString(column);
            }

            // if the column is a parameter type of NumId then create NumId wrapper
            if (column.Parameters is NumId)
            {
                return new ExportDataColumnWrapperNumId(column);
            }

            // if the column is a parameter type of integer create an integer wrapper
            if (column.Parameters is int)
            {
                return new ExportDataColumnWrapperInt(column);
            }

            // if the column is a parameter type of double create a double wrapper
            if (column.Parameters is double)
            {
                return new ExportDataColumnWrapperDouble(column);
            }

            // if the column is a parameter type of boolean then create a boolean wrapper
            if (column.Parameters is bool)
            {
                return new ExportDataColumnWrapperBool(column);
            }

            // wrap an unsupported type
            throw new ArgumentException("The column named '" + column.Name +
                                        "' contains a parameters object of type " + column.Parameters.GetType().Name +
                                        " that is not supported.");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Equality and hashing are delegated to ExportDataColumn so a wrapper compares equal to
        /// the column it wraps and to other implementations of the interface.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            return obj is IExportDataColumn && Equals((IExportDataColumn)obj);
        }

        public override int GetHashCode()
        {
            return ExportDataColumn.GetHashCode(this);
        }

        public bool Equals(IExportDataColumn other)
        {
            if (other == null)
            {
                return false;
            }

            // Reference equality short-circuits before the field-by-field comparison.
            return other == this || ExportDataColumn.Equals(this, other);
        }

        /// <summary>
        ///     Returns a copy of this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A shallow copy keeps the runtime type, so typed parameters and DisplayName are kept.
            return MemberwiseClone();
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Example: a column named "score" in category Mapping prints as "{score, Mapping}";
            // doubled braces are literal braces in String.Format.
            return String.Format("{{{0}, {1}}}", Name, Category);
        }
        #endregion
    }

    /// <summary>
    ///     <see cref="ExportDataColumnWrapper" /> specifically wrapping "NumId" type columns, e.g. for
    ///     removing duplicate data.
    /// </summary>
    public class ExportDataColumnWrapperNumId : ExportDataColumnWrapper
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        public ExportDataColumnWrapperNumId()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        /// <param name="column">The column.</param>
        public ExportDataColumnWrapperNumId(IExportDataColumn column)
            : base(column)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the NumId parameters.
        /// </summary>
        /// <value>
        ///     The NumId parameters.
        /// </value>
        public NumId NumIdParameters { get; set; }

        #endregion

        protected override object GetParameters()
        {
            return NumIdParameters;
        }

        /// <summary>
        /// A null value keeps the previous NumIdParameters; any non-null non-NumId value throws
        /// InvalidCastException.
        /// </summary>
        protected override void SetParameters(object parameters)
        {
            if (parameters == null)
            {
                return;
            }

            NumIdParameters = (NumId)parameters;
        }
    }

    /// <summary>
    ///     <see cref="ExportDataColumnWrapper" /> specifically wrapping "int" parameter type columns.
    /// </summary>
    public class ExportDataColumnWrapperInt : ExportDataColumnWrapper
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        public ExportDataColumnWrapperInt()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        /// <param name="column">The column.</param>
        public ExportDataColumnWrapperInt(IExportDataColumn column)
            : base(column)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the integer parameters.
        /// </summary>
        /// <value>
        ///     The integer parameters.
        /// </value>
        public int IntParameters { get; set; }

        #endregion

        /// <summary>
        /// The int is boxed, so Parameters never returns null for this wrapper, even if no value
        /// was ever set.
        /// </summary>
        protected override object GetParameters()
        {
            return IntParameters;
        }

        /// <summary>
        /// Null leaves IntParameters at its current value (0 by default); a value of another boxed
        /// type throws InvalidCastException.
        /// </summary>
        protected override void SetParameters(object parameters)
        {
            if (parameters == null)
            {
                return;
            }
            IntParameters = (int)parameters;
        }
    }

    /// <summary>
    ///     Wrapper around a bool type.
    /// </summary>
    public class ExportDataColumnWrapperBool : ExportDataColumnWrapper
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        public ExportDataColumnWrapperBool()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        /// <param name="column">The column.</param>
        public ExportDataColumnWrapperBool(IExportDataColumn column)
            : base(column)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the boolean parameters.
        /// </summary>
        /// <value>
        ///     The boolean parameters.
        /// </value>
        public bool BoolParameters { get; set; }

        #endregion

        protected override object GetParameters()
        {
            // Always returns a boxed bool, defaulting to false when nothing was set.
            return BoolParameters;
        }

        protected override void SetParameters(object parameters)
        {
            // Null keeps the previous value; a non-bool value throws InvalidCastException.
            if (parameters == null)
            {
                return;
            }

            BoolParameters = (bool)parameters;
        }
    }

    /// <summary>
    ///     Wrapper that specifically handles double parameter columns.
    /// </summary>
    public class ExportDataColumnWrapperDouble : ExportDataColumnWrapper
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        public ExportDataColumnWrapperDouble()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        /// <param name="column">The column.</param>
        public ExportDataColumnWrapperDouble(IExportDataColumn column)
            : base(column)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the double parameters.
        /// </summary>
        /// <value>
        ///     The double parameters.
        /// </value>
        public double DoubleParameters { get; set; }

        #endregion

        protected override void SetParameters(object parameters)
        {
            if (parameters == null)
            {
                return;
            }
            // Unboxing requires an exact double; a boxed int or float throws InvalidCastException.
            DoubleParameters = (double)parameters;
        }

        protected override object GetParameters()
        {
            return DoubleParameters;
        }
    }

    /// <summary>
    ///     Wrapper that handles string parameter columns.
    /// </summary>
    public class ExportDataColumnWrapperString : ExportDataColumnWrapper
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        public ExportDataColumnWrapperString()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportDataColumnWrapper" /> class.
        /// </summary>
        /// <param name="column">The column.</param>
        public ExportDataColumnWrapperString(IExportDataColumn column)
            : base(column)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the string parameters.
        /// </summary>
        /// <value>
        ///     The string parameters.
        /// </value>
        public string StringParameters { get; set; }

        #endregion

        protected override object GetParameters()
        {
            return StringParameters;
        }

        /// <summary>
        /// Unlike the other typed wrappers, null and non-string values both clear StringParameters
        /// rather than keep the old value.
        /// </summary>
        protected override void SetParameters(object parameters)
        {
            StringParameters = parameters as string;
        }
    }
}
