using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Expression;

namespace Garvanor.Controls.Expression
{
    /// <summary>
    /// Expression analysis of a list of samples: the attributes to group them by, the groups, and
    /// the graph of their expression values, with a close button under them.
    /// </summary>
    public class ExpressionAnalysisControl : UserControl
    {
        /// <summary>The attributes of a sample that the samples can be grouped by.</summary>
        private static readonly string[] ATTRIBUTES = { nameof(SampleItem.Tissue), nameof(SampleItem.Stage) };

        private IList<SampleItem> items;
        private ExprWithGraphControl exprWithGraphControl;
        private Panel panelButtons;
        public Button ButtonClose;

        public ExpressionAnalysisControl()
        {
            InitializeComponent();
        }

        /// <summary>The samples to analyse; setting them offers the attributes to group by.</summary>
        public IList<SampleItem> Items
        {
            get { return items; }
            set
            {
                items = value;
                exprWithGraphControl.ExprGroups.Clear();
                exprWithGraphControl.ListBoxAttributes.Items.Clear();
                if (items != null)
                    exprWithGraphControl.ListBoxAttributes.Items.AddRange(ATTRIBUTES.Cast<object>().ToArray());
                exprWithGraphControl.Invalidate(true);
            }
        }

        /// <summary>The samples picked among the items; none picked means all are analysed.</summary>
        public IList<SampleItem> SelectedItems { get; set; }

        /// <summary>The items that are among the selected ones, or all items when none is selected.</summary>
        public IEnumerable<SampleItem> AnalysedItems
        {
            get
            {
                var all = items ?? new List<SampleItem>();
                if (SelectedItems == null || SelectedItems.Count == 0)
                    return all;
                var selected = new HashSet<SampleItem>(SelectedItems);
                var picked = all.Where(selected.Contains).ToList();
                return picked.Count > 0 ? picked : all;
            }
        }

        private void InitializeComponent()
        {
            exprWithGraphControl = new ExprWithGraphControl();
            panelButtons = new Panel();
            ButtonClose = new Button();
            panelButtons.SuspendLayout();
            SuspendLayout();
            exprWithGraphControl.Dock = DockStyle.Fill;
            exprWithGraphControl.Name = "exprWithGraphControl";
            panelButtons.Controls.Add(ButtonClose);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Height = 36;
            panelButtons.Name = "panelButtons";
            ButtonClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            ButtonClose.DialogResult = DialogResult.Cancel;
            ButtonClose.Location = new Point(panelButtons.Width - 85, 6);
            ButtonClose.Name = "ButtonClose";
            ButtonClose.Size = new Size(75, 23);
            ButtonClose.Text = "Close";
            Controls.Add(exprWithGraphControl);
            Controls.Add(panelButtons);
            Name = "ExpressionAnalysisControl";
            Size = new Size(714, 400);
            panelButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
