// Stand-in for the DevExpress WinForms suite (DevExpress.XtraSplashScreen): the manager shows the
// splash form it is given, passes commands to it and closes it.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace DevExpress.XtraSplashScreen
{
    /// <summary>A splash form: it takes the commands that the manager sends.</summary>
    public class SplashScreen : XtraForm
    {
        public SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }

        public virtual void ProcessCommand(Enum cmd, object arg) { }
    }

    public class SplashScreenManager : IDisposable
    {
        private readonly Form form;

        private SplashScreenManager(Form form) { this.form = form; }

        /// <summary>The manager of the splash form shown now, or null.</summary>
        public static SplashScreenManager Default { get; private set; }
        public static bool ActivateParentOnSplashFormClosing { get; set; }

        public bool IsSplashFormVisible => form != null && !form.IsDisposed && form.Visible;

        /// <summary>Makes and shows a form of the given type, and lets it paint.</summary>
        public static void ShowForm(Type formType) => ShowForm(null, formType);

        public static void ShowForm(Form parentForm, Type formType)
        {
            CloseForm();
            var form = (Form)Activator.CreateInstance(formType);
            Default = new SplashScreenManager(form);
            form.Show(parentForm);
            form.Refresh();
            Application.DoEvents();
        }

        public static void CloseForm() => CloseForm(false);

        public static void CloseForm(bool throwExceptionIfAlreadyClosed)
        {
            var current = Default;
            Default = null;
            if (current == null || current.form.IsDisposed)
            {
                if (throwExceptionIfAlreadyClosed) throw new InvalidOperationException("Splash screen form was closed or not opened.");
                return;
            }
            var owner = current.form.Owner;
            current.form.Close();
            current.form.Dispose();
            if (ActivateParentOnSplashFormClosing) (owner ?? Form.ActiveForm)?.Activate();
        }

        /// <summary>Hands a command to the splash form, on its thread.</summary>
        public void SendCommand(Enum cmd, object arg)
        {
            if (!(form is SplashScreen splash) || splash.IsDisposed) return;
            if (splash.InvokeRequired) splash.Invoke(new Action(() => splash.ProcessCommand(cmd, arg)));
            else splash.ProcessCommand(cmd, arg);
            splash.Refresh();
        }

        public void Dispose() { if (Default == this) CloseForm(); }
    }
}
