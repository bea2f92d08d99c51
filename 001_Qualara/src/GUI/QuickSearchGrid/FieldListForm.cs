using System.Collections.Generic;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid
{
    /// <summary>
    /// A small dialog for choosing the columns of a grid: a field chooser filling the form, which
    /// closes when it loses focus or on Escape.
    /// </summary>
    public class FieldListForm : Form
    {
        private readonly FieldChooser chooser = new FieldChooser { Dock = DockStyle.Fill, CheckOnClick = true, BorderStyle = BorderStyle.None };

        public FieldListForm()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            Text = "Columns";
            Width = 220;
            Height = 320;
            Controls.Add(chooser);
            Deactivate += (s, e) => Close();
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                    Close();
            };
        }

        public FieldList Fields
        {
            get => chooser.Fields;
            set
            {
                chooser.Fields = value;
                Width = System.Math.Max(Width, chooser.GetOptimalWidth());
            }
        }

        public IList<string> MaskedFields
        {
            get => chooser.MaskedFields;
            set => chooser.MaskedFields = value;
        }
    }
}
