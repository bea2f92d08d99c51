/*
 * Shows a task's connection string in a read-only text box docked at the top; Init stores the task
 * and fills the box, which stays empty when the task or its string is null.
 */
using System.Windows.Forms;

namespace Crs.Func
{
    /// <summary>
    /// Shows the database connection of a <see cref="Task"/>.
    /// </summary>
    public class DbConnControl : UserControl
    {
        private readonly TextBox textConnection;

        public DbConnControl()
        {
            textConnection = new TextBox { Dock = DockStyle.Top, ReadOnly = true };
            Controls.Add(textConnection);
        }

        public Task Task { get; private set; }

        public void Init(Task task)
        {
            Task = task;
            textConnection.Text = task?.ConnectionString ?? string.Empty;
        }
    }
}
