namespace LandaNor.ExportEngine.UI
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// An export parameters UI element for a particular <see cref="IExportColumnParameterUi"/>.
    /// </summary>
    /// <remarks>This object is compile-type type-safe for configuring the members of <see cref="IExportColumnParameterUi"/>.</remarks>
    /// <typeparam name="TControl">The type of the control to create.</typeparam>
    /// <typeparam name="TValue">The type of the data to get from or set on the control instance provided in the delegates.</typeparam>
    public class ExportColumnParameterUi<TControl, TValue> : IExportColumnParameterUi
        where TControl : Control
    {
        /// <summary>
        /// The typed delegates are kept alongside the untyped wrappers below.
        /// </summary>
        private readonly Func<TControl> createControl;
        private readonly Action<TControl, TValue> setControlValue;
        private readonly Func<TControl, TValue> getControlValue;

        /// <summary>
        /// Returns the typed factory directly; delegate covariance lets Func&lt;TControl&gt; act as
        /// Func&lt;Control&gt;.
        /// </summary>
        public Func<Control> CreateControl { get; private set; }

        public Action<Control, object> SetValue { get; private set; }

        public Func<Control, object> GetValue { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportColumnParameterUi{TControl,TValue}"/> instance.
        /// </summary>
        /// <param name="createControl">A method that creates a new control of the type indicated by TControl.</param>
        /// <param name="setControlValue">Sets the value of a particular control of the type indicated by TControl to the given value of type TValue.</param>
        /// <param name="getControlValue">Gets the value of a particular control of type TControl to a value of type TValue from the given instance of TControl.</param>
        public ExportColumnParameterUi(Func<TControl> createControl, Action<TControl, TValue> setControlValue, Func<TControl, TValue> getControlValue)
        {
            this.createControl = createControl;
            this.setControlValue = setControlValue;
            this.getControlValue = getControlValue;

            CreateControl = createControl;
            // The casts throw InvalidCastException if given a control not of type TControl or a
            // value not of type TValue; a null value becomes default only for reference or
            // nullable TValue.
            SetValue = (c, v) => setControlValue((TControl)c, (TValue)v);
            // The result is boxed when TValue is a value type.
            GetValue = c => getControlValue((TControl)c);
        }
    }
}
