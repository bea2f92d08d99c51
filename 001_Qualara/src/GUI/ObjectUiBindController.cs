/*
 * Binds Windows Forms controls both ways to properties of an object, reached by dotted paths
 * through reflection. Bind picks the first registered binder whose control type fits, attaches a
 * change handler and shows the current value. The handler converts the control's value and writes
 * it back unless the controller is ReadOnly, has no data source or is itself filling controls.
 * Setting DataSource or calling UpdateControls refills every bound control. Binders are small
 * per-control strategies, reached through BasePropertyBinder, which casts the control to its type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Reads and writes a control's value for binding.
    /// </summary>
    public interface IControlPropertyBinder
    {
        /// <summary>
        /// Returns the control's raw value; the controller converts it to the property's type when
        /// writing.
        /// </summary>
        object GetValue(Control control);

        /// <summary>
        /// Shows the value, converted for the control; valueType is the type of the bound property.
        /// </summary>
        void SetValue(Control control, object value, Type valueType);

        /// <summary>
        /// Calls the handler when the user changes the value, on each change or once it is complete.
        /// </summary>
        void AttachValueChanged(Control control, EventHandler handler, ObjectUiBindController.PropertyUpdateTriggerType trigger);

        void DetachValueChanged(Control control, EventHandler handler);
    }

    /// <summary>
    /// Fills controls from the properties of a data source and writes the user's changes back.
    /// The binder of a control is the first registered one whose control type the control is.
    /// </summary>
    public class ObjectUiBindController
    {
        public enum PropertyUpdateTriggerType
        {
            /// <summary>The property is written once the control's value is complete (the control is validated).</summary>
            UiValueChanged,

            /// <summary>The property is written on every change of the control's value.</summary>
            UiValueChanging
        }

        /// <summary>
        /// Lookup follows registration order and the first fitting type wins, so the Control entry
        /// from RegisterDefaultBinders catches every control not matched before it.
        /// </summary>
        private readonly List<KeyValuePair<Type, IControlPropertyBinder>> binders = new List<KeyValuePair<Type, IControlPropertyBinder>>();
        /// <summary>
        /// One binding per control; binding a control again replaces its entry.
        /// </summary>
        private readonly Dictionary<Control, Binding> bindings = new Dictionary<Control, Binding>();
        private object dataSource;
        private PropertyUpdateTriggerType trigger = PropertyUpdateTriggerType.UiValueChanged;
        /// <summary>
        /// True while the controller writes into controls, so the change events this raises are not
        /// written back to the data source.
        /// </summary>
        private bool updatingControls;

        private class Binding
        {
            public string PropertyPath;
            public IControlPropertyBinder Binder;
            /// <summary>
            /// The exact delegate attached to the control, kept so the same one can be detached.
            /// </summary>
            public EventHandler Handler;
        }

        public ObjectUiBindController()
        {
            // A virtual call from the constructor: an override runs before a derived class's
            // constructor body, so it cannot rely on fields that body sets.
            RegisterDefaultBinders();
        }

        public void RegisterBinder(Type controlType, IControlPropertyBinder binder)
        {
            binders.Add(new KeyValuePair<Type, IControlPropertyBinder>(controlType, binder));
        }

        /// <summary>
        /// Registers the binders for the Windows Forms controls.
        /// </summary>
        protected virtual void RegisterDefaultBinders()
        {
            RegisterBinder(typeof(CheckBox), new CheckBoxPropertyBinder());
            RegisterBinder(typeof(NumericUpDown), new NumericUpDownPropertyBinder());
            RegisterBinder(typeof(Control), new TextPropertyBinder());
        }

        public IControlPropertyBinder FindBinder(Type controlType)
        {
            // Returns null when nothing fits, which is the Value of the default pair.
            return binders.FirstOrDefault(b => b.Key.IsAssignableFrom(controlType)).Value;
        }

        public PropertyUpdateTriggerType PropertyUpdateTrigger
        {
            get => trigger;
            set
            {
                if (trigger == value)
                    return;
                trigger = value;
                // Every existing binding is detached and attached again so its binder listens to
                // the events of the new trigger.
                foreach (var pair in bindings)
                {
                    pair.Value.Binder.DetachValueChanged(pair.Key, pair.Value.Handler);
                    pair.Value.Binder.AttachValueChanged(pair.Key, pair.Value.Handler, trigger);
                }
            }
        }

        /// <summary>
        /// When set, control edits are not written to the data source.
        /// </summary>
        public bool ReadOnly { get; set; }

        public object DataSource
        {
            get => dataSource;
            set
            {
                // A null source is allowed: every path then reads as null, so the controls show
                // their empty state.
                dataSource = value;
                UpdateControls();
            }
        }

        public void Bind(Control control, string propertyPath)
        {
            // Unbinding first keeps a control from carrying two handlers after it is bound again.
            Unbind(control);
            var binder = FindBinder(control.GetType());
            // A control with no fitting binder stays unbound; with the default binders, every
            // control fits.
            if (binder == null)
                return;
            var binding = new Binding {PropertyPath = propertyPath, Binder = binder};
            // The handler is stored in the binding so the same delegate can later be detached.
            binding.Handler = (sender, args) => UpdateProperty(control, binding);
            binder.AttachValueChanged(control, binding.Handler, trigger);
            bindings[control] = binding;
            UpdateControl(control, binding);
        }

        public void Unbind(Control control)
        {
            if (bindings.TryGetValue(control, out var binding))
            {
                binding.Binder.DetachValueChanged(control, binding.Handler);
                bindings.Remove(control);
            }
        }

        public void UnbindAll()
        {
            // The keys are copied first because Unbind removes entries while the loop runs.
            foreach (var control in bindings.Keys.ToList())
                Unbind(control);
        }

        /// <summary>
        /// Shows the data source's current values in the bound controls.
        /// </summary>
        public void UpdateControls()
        {
            foreach (var pair in bindings)
                UpdateControl(pair.Key, pair.Value);
        }

        private void UpdateControl(Control control, Binding binding)
        {
            updatingControls = true;
            try
            {
                var value = GetPropertyValue(dataSource, binding.PropertyPath, out var valueType);
                binding.Binder.SetValue(control, value, valueType);
            }
            finally
            {
                // Cleared in finally so a failing binder cannot leave write-back switched off.
                updatingControls = false;
            }
        }

        /// <summary>
        /// Raised after a control's value was written to the data source.
        /// </summary>
        public event EventHandler PropertiesUpdated;

        private void UpdateProperty(Control control, Binding binding)
        {
            // Edits made while the controller fills controls, with no source, or with ReadOnly set
            // are dropped.
            if (ReadOnly || updatingControls || dataSource == null)
                return;
            // PropertiesUpdated is raised only when the write succeeded.
            if (SetPropertyValue(dataSource, binding.PropertyPath, binding.Binder.GetValue(control)))
                PropertiesUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The value at the dotted path, or null when a step is null or missing; valueType is the
        /// declared type of the last property when it was found.
        /// </summary>
        public static object GetPropertyValue(object source, string path, out Type valueType)
        {
            valueType = null;
            object current = source;
            // For "Settings.Width" the Settings value is read from source, then its Width. If an
            // earlier step yields null, the result is null while valueType keeps the type of that
            // earlier property.
            foreach (var name in path.Split('.'))
            {
                if (current == null)
                    return null;
                var property = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanRead)
                    return null;
                valueType = property.PropertyType;
                current = property.GetValue(current, null);
            }
            return current;
        }

        /// <summary>
        /// Writes the value, converted to the property's type, at the dotted path; false when a step
        /// is missing or null, the property is read-only or the value does not convert.
        /// </summary>
        public static bool SetPropertyValue(object source, string path, object value)
        {
            var names = path.Split('.');
            object owner = source;
            // All names but the last lead to the owner; a missing property or a null value on the
            // way leaves owner null, and the method returns false.
            for (int i = 0; i < names.Length - 1 && owner != null; i++)
                owner = owner.GetType().GetProperty(names[i], BindingFlags.Public | BindingFlags.Instance)?.GetValue(owner, null);
            var property = owner?.GetType().GetProperty(names[names.Length - 1], BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                return false;
            if (!TryConvert(value, property.PropertyType, out var converted))
                return false;
            property.SetValue(owner, converted, null);
            return true;
        }

        public static bool TryConvert(object value, Type type, out object converted)
        {
            converted = null;
            var underlying = Nullable.GetUnderlyingType(type);
            // Null, or an empty string for a non-string type, becomes null and succeeds only where
            // null fits: "" for int fails and for int? gives null, while for string it passes on
            // and is kept as "".
            if (value == null || value is string s && s.Length == 0 && type != typeof(string))
                return !type.IsValueType || underlying != null;
            if (type.IsInstanceOfType(value))
            {
                converted = value;
                return true;
            }
            try
            {
                // Nullable types convert through their underlying type, so "5" into int? uses the
                // int converter with the current culture. When the converter cannot take the
                // source type, Convert.ChangeType is tried, which is how the decimal from a
                // NumericUpDown reaches an int property.
                var converter = TypeDescriptor.GetConverter(underlying ?? type);
                if (converter.CanConvertFrom(value.GetType()))
                {
                    converted = converter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value);
                    return true;
                }
                converted = Convert.ChangeType(value, underlying ?? type, System.Globalization.CultureInfo.CurrentCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A binder for controls of type T.
    /// </summary>
    public abstract class BasePropertyBinder<T> : IControlPropertyBinder where T : Control
    {
        protected abstract object GetValue(T control);

        protected abstract void SetValue(T control, object value, Type valueType);

        protected abstract void AttachValueChanged(T control, EventHandler handler, ObjectUiBindController.PropertyUpdateTriggerType trigger);

        protected abstract void DetachValueChanged(T control, EventHandler handler);

        /// <summary>
        /// The cast throws for a control that is not a T, so a binder must be registered under T or
        /// a type derived from it.
        /// </summary>
        object IControlPropertyBinder.GetValue(Control control) => GetValue((T) control);

        void IControlPropertyBinder.SetValue(Control control, object value, Type valueType) => SetValue((T) control, value, valueType);

        void IControlPropertyBinder.AttachValueChanged(Control control, EventHandler handler, ObjectUiBindController.PropertyUpdateTriggerType trigger) =>
            AttachValueChanged((T) control, handler, trigger);

        void IControlPropertyBinder.DetachValueChanged(Control control, EventHandler handler) => DetachValueChanged((T) control, handler);
    }

    /// <summary>
    /// Binds a check box to a bool, a bool? (null shows as indeterminate) or a CheckState property.
    /// </summary>
    public abstract class BaseCheckBoxPropertyBinder<T> : BasePropertyBinder<T> where T : Control
    {
        /// <summary>
        /// The property type from the last SetValue of each control, so GetValue can answer in the
        /// same kind.
        /// </summary>
        private readonly Dictionary<Control, Type> valueTypes = new Dictionary<Control, Type>();

        protected abstract void SetCheckState(T control, CheckState state);

        protected abstract CheckState GetCheckState(T control);

        protected abstract void AttachCheckStateChanged(T control, EventHandler handler);

        protected abstract void DetachCheckStateChanged(T control, EventHandler handler);

        protected override object GetValue(T control)
        {
            // An indeterminate box bound to bool gives false, bound to bool? gives null, and bound
            // to CheckState gives the state itself; a control never filled has no type and answers
            // as bool? does.
            var state = GetCheckState(control);
            valueTypes.TryGetValue(control, out var type);
            if (type == typeof(CheckState))
                return state;
            if (state == CheckState.Indeterminate)
                return type == typeof(bool) ? false : null;
            return state == CheckState.Checked;
        }

        protected override void SetValue(T control, object value, Type valueType)
        {
            valueTypes[control] = valueType;
            if (value is CheckState state)
                SetCheckState(control, state);
            else if (value is bool b)
                SetCheckState(control, b ? CheckState.Checked : CheckState.Unchecked);
            else
                SetCheckState(control, value == null && valueType == typeof(bool?) ? CheckState.Indeterminate : CheckState.Unchecked);
        }

        protected override void AttachValueChanged(T control, EventHandler handler, ObjectUiBindController.PropertyUpdateTriggerType trigger)
        {
            // The trigger is ignored: a check box writes on every change of its state.
            AttachCheckStateChanged(control, handler);
        }

        protected override void DetachValueChanged(T control, EventHandler handler)
        {
            DetachCheckStateChanged(control, handler);
        }
    }

    public class CheckBoxPropertyBinder : BaseCheckBoxPropertyBinder<CheckBox>
    {
        protected override void SetCheckState(CheckBox control, CheckState state) => control.CheckState = state;

        protected override CheckState GetCheckState(CheckBox control) => control.CheckState;

        protected override void AttachCheckStateChanged(CheckBox control, EventHandler handler) => control.CheckStateChanged += handler;

        protected override void DetachCheckStateChanged(CheckBox control, EventHandler handler) => control.CheckStateChanged -= handler;
    }

    public class NumericUpDownPropertyBinder : BasePropertyBinder<NumericUpDown>
    {
        /// <summary>
        /// Returns a decimal, which SetPropertyValue converts to the property's type.
        /// </summary>
        protected override object GetValue(NumericUpDown control) => control.Value;

        protected override void SetValue(NumericUpDown control, object value, Type valueType)
        {
            // Null shows as 0, and the value is clamped into the control's range because the Value
            // setter throws outside it; a value that does not convert leaves the display
            // unchanged.
            if (ObjectUiBindController.TryConvert(value ?? 0m, typeof(decimal), out var d))
                control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, (decimal) d));
        }

        /// <summary>
        /// Writes on every change, whatever the trigger.
        /// </summary>
        protected override void AttachValueChanged(NumericUpDown control, EventHandler handler, ObjectUiBindController.PropertyUpdateTriggerType trigger) =>
            control.ValueChanged += handler;

        protected override void DetachValueChanged(NumericUpDown control, EventHandler handler) => control.ValueChanged -= handler;
    }

    /// <summary>
    /// Binds any control through its Text; a null value shows as empty text.
    /// </summary>
    public class TextPropertyBinder : BasePropertyBinder<Control>
    {
        protected override object GetValue(Control control) => control.Text;

        protected override void SetValue(Control control, object value, Type valueType) => control.Text = value?.ToString() ?? string.Empty;

        protected override void AttachValueChanged(Control control, EventHandler handler, ObjectUiBindController.PropertyUpdateTriggerType trigger)
        {
            // UiValueChanging writes on each text change, such as each keystroke; otherwise the
            // property is written only after the control passes validation when the focus leaves
            // it.
            if (trigger == ObjectUiBindController.PropertyUpdateTriggerType.UiValueChanging)
                control.TextChanged += handler;
            else
                control.Validated += handler;
        }

        protected override void DetachValueChanged(Control control, EventHandler handler)
        {
            // Both handlers are removed because the trigger used when attaching is not known here;
            // removing a handler that was never attached does nothing.
            control.TextChanged -= handler;
            control.Validated -= handler;
        }
    }
}
