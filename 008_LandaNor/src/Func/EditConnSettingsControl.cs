using System.Windows.Forms;

namespace Crs.Func
{
    /// <summary>
    /// Edits the database connection of a <see cref="Task"/>: each edit is written back to it.
    /// </summary>
    public class EditConnSettingsControl : UserControl
    {
        private readonly TextBox textConnection;

        public EditConnSettingsControl()
        {
            textConnection = new TextBox { Dock = DockStyle.Top };
            textConnection.TextChanged += (s, e) => {
                if (Task != null)
                    Task.ConnectionString = textConnection.Text;
            };
            Controls.Add(textConnection);
        }

        public Task Task { get; private set; }

        public void Init(Task task)
        {
            Task = null;
            textConnection.Text = task?.ConnectionString ?? string.Empty;
            Task = task;
        }
    }
}
