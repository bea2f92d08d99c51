using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI
{
    /// <summary>
    /// Keeps at most one open form per key: showing a key whose form is open brings that form to the
    /// front and initializes it again instead of creating another. A closed form is forgotten.
    /// </summary>
    public class SingletonFormController<T> : IDisposable where T : Form
    {
        /// <summary>
        /// Called with the form to show and whether it was just created.
        /// </summary>
        public delegate void FormInitHandler(T form, bool isNew);

        /// <summary>
        /// The key for controllers that keep a single form.
        /// </summary>
        protected static readonly object SINGLETON_KEY = new object();

        private readonly Func<T> customCreate;
        private readonly FormInitHandler customInitForm;
        private readonly Dictionary<object, T> forms = new Dictionary<object, T>();

        /// <summary>
        /// Owner of the forms shown without an owner of their own; may be null.
        /// </summary>
        protected Control parent;

        public SingletonFormController(Func<T> customCreate = null, Control parent = null, FormInitHandler customInitForm = null)
        {
            this.customCreate = customCreate;
            this.parent = parent;
            this.customInitForm = customInitForm;
        }

        /// <summary>
        /// The open forms.
        /// </summary>
        public IEnumerable<T> Forms => forms.Values;

        /// <summary>
        /// The single form (the one shown without a key) while it is open; otherwise null.
        /// </summary>
        public T Form => forms.TryGetValue(SINGLETON_KEY, out var form) && !form.IsDisposed ? form : null;

        /// <summary>
        /// Closes the single form when it is open.
        /// </summary>
        public void Close()
        {
            Form?.Close();
        }

        /// <summary>
        /// Shows the single form, made by the constructor's factory (or T's parameterless constructor)
        /// and initialized by InitForm, owned by formParent (else by this controller's parent).
        /// </summary>
        public T Show(Control formParent = null)
        {
            return Show(SINGLETON_KEY, null, null, formParent);
        }

        /// <summary>
        /// Shows the form of the key. A new form is made by create (else by the constructor's factory,
        /// else by T's parameterless constructor), with its window. The form is initialized by InitForm,
        /// then by init (else by the constructor's handler), moved to location when given, and shown
        /// owned by formParent (else by this controller's parent).
        /// </summary>
        public T Show(object key, Func<T> create, FormInitHandler init, Control formParent = null, Point? location = null)
        {
            key = key ?? SINGLETON_KEY;
            bool isNew = false;
            if (!forms.TryGetValue(key, out var form) || form.IsDisposed)
            {
                form = (create ?? customCreate)?.Invoke() ?? Activator.CreateInstance<T>();
                forms[key] = form;
                form.FormClosed += (sender, args) =>
                {
                    if (forms.TryGetValue(key, out var f) && ReferenceEquals(f, sender))
                        forms.Remove(key);
                };
                isNew = true;
                // The window is made before the form is initialized: a load the init starts reports
                // back through the form (UIThread), and a form without a window would take that report
                // on the loading thread.
                _ = form.Handle;
            }

            InitForm(form, isNew);
            (init ?? customInitForm)?.Invoke(form, isNew);

            if (isNew)
                MoveForm(form, location);

            if (!form.Visible)
            {
                var owner = (formParent ?? parent)?.FindFormOrSelf();
                if (owner != null && owner != form && !owner.IsDisposed)
                    form.Show(owner);
                else
                    form.Show();
            }
            if (form.WindowState == FormWindowState.Minimized)
                form.WindowState = FormWindowState.Normal;
            form.BringToFront();
            form.Activate();
            return form;
        }

        /// <summary>
        /// Initializes a form before it is shown; isNew tells whether it was just created.
        /// </summary>
        protected virtual void InitForm(T form, bool isNew)
        {
        }

        /// <summary>
        /// Closes the open forms.
        /// </summary>
        public void Dispose()
        {
            foreach (var form in new List<T>(forms.Values))
            {
                if (!form.IsDisposed)
                    form.Close();
            }
            forms.Clear();
        }

        /// <summary>
        /// Places the form's top-left corner at the location; with no location the form keeps its
        /// own start position.
        /// </summary>
        public static void MoveForm(Form form, Point? location)
        {
            if (form == null || location == null)
                return;
            form.StartPosition = FormStartPosition.Manual;
            form.Location = location.Value;
        }
    }

    internal static class SingletonFormControllerExtensions
    {
        public static Form FindFormOrSelf(this Control control)
        {
            return control as Form ?? control.FindForm();
        }
    }
}
