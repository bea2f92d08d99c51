using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Binds the properties of a data source object to controls. Each control gets a property path
    /// ("Parent.Hit.Id") through the DataPropertyName it provides; a control without one is not bound.
    /// </summary>
    [Description("Binds arbitrary objects to UI controls.")]
    [ProvideProperty("DataPropertyName", typeof(Control))]
    public class ObjectUiBinder : Component, IExtenderProvider
    {
        private readonly Dictionary<Control, string> propertyNames = new Dictionary<Control, string>();
        private ObjectUiBindController controller;

        public ObjectUiBinder()
        {
        }

        public ObjectUiBinder(IContainer container) : this()
        {
            container?.Add(this);
        }

        /// <summary>
        /// The controller that does the binding, made on first use by CreateController.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ObjectUiBindController Controller => controller ?? (controller = CreateController());

        /// <summary>
        /// Raised after a bound control's value was written to the data source.
        /// </summary>
        public event EventHandler PropertiesUpdated
        {
            add => Controller.PropertiesUpdated += value;
            remove => Controller.PropertiesUpdated -= value;
        }

        protected virtual ObjectUiBindController CreateController()
        {
            return new ObjectUiBindController();
        }

        /// <summary>
        /// The object whose properties the bound controls show; setting it fills the controls.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object DataSource
        {
            get => Controller.DataSource;
            set => Controller.DataSource = value;
        }

        [DefaultValue(ObjectUiBindController.PropertyUpdateTriggerType.UiValueChanged)]
        public ObjectUiBindController.PropertyUpdateTriggerType PropertyUpdateTrigger
        {
            get => Controller.PropertyUpdateTrigger;
            set => Controller.PropertyUpdateTrigger = value;
        }

        /// <summary>
        /// When set, edits in the bound controls are not written back to the data source.
        /// </summary>
        [DefaultValue(false)]
        public bool ReadOnly
        {
            get => Controller.ReadOnly;
            set => Controller.ReadOnly = value;
        }

        /// <summary>
        /// The data source's value at the dotted property path, or null when a step is missing.
        /// </summary>
        public object GetPropertyValue(string propertyPath)
        {
            return ObjectUiBindController.GetPropertyValue(DataSource, propertyPath, out _);
        }

        public bool CanExtend(object extendee)
        {
            return extendee is Control;
        }

        [DefaultValue(null)]
        [Description("The path of the data source's property shown by this control.")]
        public string GetDataPropertyName(Control control)
        {
            return control != null && propertyNames.TryGetValue(control, out var name) ? name : null;
        }

        public void SetDataPropertyName(Control control, string propertyName)
        {
            if (control == null)
                return;
            if (string.IsNullOrEmpty(propertyName))
            {
                propertyNames.Remove(control);
                Controller.Unbind(control);
            }
            else
            {
                propertyNames[control] = propertyName;
                Controller.Bind(control, propertyName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                controller?.UnbindAll();
            base.Dispose(disposing);
        }
    }
}
