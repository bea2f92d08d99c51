/*
 * Lets the user choose and order a subset of labels by dragging them between a landing strip at
 * the top (selected) and a parking area below it (unselected). Each label is a LabelControl whose
 * Tag holds its DraggableLabel, and two sets record which area each one is in. Order within an
 * area comes only from position, so code that wants a given order first writes placeholder
 * locations and then calls RearrangeAllLabels to flow the labels into rows. A transparent overlay
 * covering the control takes every mouse event: a press picks up a label, moves drag it and show a
 * caret, and release files it, reflows and raises SelectedLabelsChanged if its selected state
 * flipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;
using DevExpress.XtraEditors;
using Padding = System.Windows.Forms.Padding;

namespace TorleNex.Common
{
    [Description("Control that allows to drag the labels and change their order.")]
    public class DraggableLabelHost : XtraUserControl
    {
        /// <summary>
        /// Label being dragged, or null when no drag is in progress; it is taken out of both sets
        /// on the first move.
        /// </summary>
        private LabelControl labelInHand;
        /// <summary>
        /// Labels in the landing strip, which are the selected ones. A label is in at most one of
        /// the two sets, and in neither while it is dragged.
        /// </summary>
        private readonly HashSet<LabelControl> landedLabels = new HashSet<LabelControl>();
        private readonly HashSet<LabelControl> parkedLabels = new HashSet<LabelControl>();
        /// <summary>
        /// Cursor position minus the picked label's top-left, so the grab point stays under the
        /// cursor while dragging.
        /// </summary>
        private Point clickOffset;
        /// <summary>
        /// Drop X found by the last Land call, which is the right edge of the nearest label or the
        /// area's left edge.
        /// </summary>
        private int landingX;
        /// <summary>
        /// Y used when a label is dropped outside the landing strip, before RearrangeAllLabels
        /// moves it into the parking rows.
        /// </summary>
        private const int LABEL_PARK_Y = 22;
        private const int LABEL_PARK_X = 20;
        private const int LABEL_BETWEEN_X = 5;
        private const int LABEL_BETWEEN_Y = 2;
        private const int GAPX = 5;
        private const int GAPY = 5;
        /// <summary>
        /// Designer height of the landing strip, kept so an empty strip never shrinks below it.
        /// </summary>
        private readonly int minimumPanelLandingHeight;
        /// <summary>
        /// Whether the press that started the drag fell inside the landing strip. MouseUp compares
        /// it with the drop area to decide whether the selection changed.
        /// </summary>
        private bool wasLabelInHandSelected;

        public DraggableLabelHost()
        {
            InitializeComponent();
            // Read after InitializeComponent so it holds the designer height, 20 pixels.
            minimumPanelLandingHeight = panelLanding.Height;
        }

        /// <summary>
        ///     All the labels available for selection.
        /// </summary>
        [Description("All the labels available for selection.")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<DraggableLabel> AllLabels
        {
            get
            {
                // Parked labels come first, then landed ones, each in hash-set order rather than
                // screen order.
                var allLabels = parkedLabels.Select(parkedLabel => parkedLabel.Tag as DraggableLabel).ToList();
                allLabels.AddRange(landedLabels.Select(landedLabel => landedLabel.Tag as DraggableLabel));
                return allLabels;
            }
            // A null value is treated as an empty list, which disposes every label.
            set => SetAllLabels(value != null ? new List<DraggableLabel>(value) : new List<DraggableLabel>());
        }

        /// <summary>
        ///     All the selected labels in the order they appear on screen
        /// </summary>
        [Description("All the selected labels in the order they appear on screen")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<DraggableLabel> SelectedLabels
        {
            // Landed labels are sorted by GetLabelOrder, so the result matches the row-major order
            // on screen.
            get => landedLabels.OrderBy(GetLabelOrder).Select(lc => lc.Tag as DraggableLabel).ToList();
            set => SetSelectedLabels(value != null ? new List<DraggableLabel>(value) : new List<DraggableLabel>());
        }

        /// <summary>
        /// Syncs the labels with the given set, which is compared using DraggableLabel value
        /// equality: labels not in it are disposed, existing ones keep their area, and new ones are
        /// created parked. Each kept or new label gets the placeholder X 0, 1, 2… in input order,
        /// with a separate counter per area, so the reflow lays each area out in the order of the
        /// input.
        /// </summary>
        private void SetAllLabels(ICollection<DraggableLabel> labels)
        {
            // Labels still in the parked area
            var labelsToRemove = new List<LabelControl>();
            foreach (var parkedLabel in parkedLabels)
            {
                var l = parkedLabel.Tag as DraggableLabel;
                if (!labels.Contains(l))
                {
                    labelsToRemove.Add(parkedLabel);
                }
            }

            // Removal happens after the loop because a HashSet cannot be changed while it is
            // enumerated.
            foreach (var label in labelsToRemove)
            {
                parkedLabels.Remove(label);
                label.Dispose();
            }

            // Labels in the landing area
            var labelsToRemove2 = new List<LabelControl>();
            foreach (var landedLabel in landedLabels)
            {
                var l = landedLabel.Tag as DraggableLabel;
                if (!labels.Contains(l))
                {
                    labelsToRemove2.Add(landedLabel);
                }
            }

            foreach (var label in labelsToRemove2)
            {
                landedLabels.Remove(label);
                label.Dispose();
            }

            int nextParkedX = 0;
            int nextLandedX = 0;
            foreach (var label in labels)
            {
                LabelControl existingLabel = parkedLabels.FirstOrDefault(pl =>
                {
                    var x = pl.Tag as DraggableLabel;
                    return x != null && Equals(x, label);
                });
                if (existingLabel != null)
                {
                    existingLabel.Location = new Point(nextParkedX++, 0);
                }
                else
                {
                    LabelControl existingLabel2 = landedLabels.FirstOrDefault(ll =>
                    {
                        var x = ll.Tag as DraggableLabel;
                        return x != null && Equals(x, label);
                    });
                    if (existingLabel2 != null)
                    {
                        existingLabel2.Location = new Point(nextLandedX++, 0);
                    }
                    else
                    {
                        var lc = new LabelControl
                        {
                            Text = label.Label,
                            BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat,
                            Padding = new Padding(1),
                            Location = new Point(nextParkedX++, 0),
                            Tag = label
                        };

                        Controls.Add(lc);
                        parkedLabels.Add(lc);
                    }
                }
            }

            // Replaces the placeholder locations with the real flowed layout.
            RearrangeAllLabels();
        }

        /// <summary>
        /// Makes exactly the given labels landed, in the given order. Parked labels that are
        /// selected are disposed and recreated as landed. Landed labels that are no longer selected
        /// move to the parking set but keep their old location. That location sits above the
        /// parking rows, so they sort ahead of the labels already parked.
        /// </summary>
        private void SetSelectedLabels(ICollection<DraggableLabel> labels)
        {
            // Remove existing parked labels that are selected
            var selectedParkedLabels = new List<LabelControl>();
            foreach (var parkedLabel in parkedLabels)
            {
                var l = parkedLabel.Tag as DraggableLabel;
                if (labels.Contains(l))
                {
                    selectedParkedLabels.Add(parkedLabel);
                }
            }

            foreach (var label in selectedParkedLabels)
            {
                parkedLabels.Remove(label);
                label.Dispose();
            }

            // Remove existing landed labels that are not anymore selected
            var unselectedLandedLabels = new List<LabelControl>();
            foreach (var landedLabel in landedLabels)
            {
                var l = landedLabel.Tag as DraggableLabel;
                if (!labels.Contains(l))
                {
                    unselectedLandedLabels.Add(landedLabel);
                }
            }

            // These controls are moved, not disposed, so the same LabelControl reappears in the
            // parking area.
            foreach (var label in unselectedLandedLabels)
            {
                landedLabels.Remove(label);
                parkedLabels.Add(label);
            }

            int nextLandedX = 0;
            foreach (var label in labels)
            {
                LabelControl existingLabel2 = landedLabels.FirstOrDefault(ll =>
                {
                    var x = ll.Tag as DraggableLabel;
                    return x != null && Equals(x, label);
                });
                if (existingLabel2 != null)
                {
                    // Reorder existing landed labels
                    existingLabel2.Location = new Point(nextLandedX++, 0);
                }
                else
                {
                    // Add new landed labels
                    var lc = new LabelControl
                    {
                        Text = label.Label,
                        BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.HotFlat,
                        Padding = new Padding(1),
                        Location = new Point(nextLandedX++, 0),
                        Tag = label
                    };

                    Controls.Add(lc);
                    landedLabels.Add(lc);
                }
            }

            RearrangeAllLabels();

            // New labels are appended to Controls, which places them behind earlier controls. This
            // restores the overlay on top so it still gets the mouse, and puts the landing strip
            // at the back so labels are drawn over it.
            transparentControl.BringToFront();
            panelLanding.SendToBack();
        }

        /// <summary>
        /// Besides returning whether p lies in the landing strip, this stores the drop X in
        /// landingX as a side effect.
        /// </summary>
        private bool Land(Point p)
        {
            landingX = FindLandingX(p);
            return panelLanding.Bounds.Contains(p);
        }

        /// <summary>
        /// Only X is compared, not rows. For example, with right edges 60 and 120 and p.X 100 in
        /// the landing strip at X 0, the deltas are 100, then 40, then 20, so the result is 120.
        /// </summary>
        private int FindLandingX(Point p)
        {
            bool onLandingArea = panelLanding.Bounds.Contains(p);
            HashSet<LabelControl> labels = onLandingArea ? landedLabels : parkedLabels;
            int bestX = onLandingArea ? panelLanding.Location.X : LABEL_PARK_X;
            int delta = Math.Abs(bestX - p.X);
            foreach (LabelControl label in labels)
            {
                int newDelta = Math.Abs(label.Bounds.Right - p.X);
                if (newDelta < delta)
                {
                    delta = newDelta;
                    bestX = label.Bounds.Right;
                }
            }

            return bestX;
        }

        private void transparentControl1_MouseDown(object sender, MouseEventArgs e)
        {
            // Converts the overlay's coordinates into host coordinates, which is where label
            // bounds are measured.
            var mouseP = new Point(e.X + transparentControl.Location.X, e.Y + transparentControl.Location.Y);
            // Every label under the cursor is checked, so if labels overlap the last match becomes
            // the one in hand.
            foreach (LabelControl label in Controls.OfType<LabelControl>())
            {
                if (label.Bounds.Contains(mouseP))
                {
                    clickOffset = new Point(e.X - label.Location.X, e.Y - label.Location.Y);
                    // Tests the press point itself, so a press inside the strip counts as picking
                    // up a selected label.
                    wasLabelInHandSelected = Land(new Point(e.X, e.Y));
                    labelInHand = label;
                    // Brings the label above the other labels, then the overlay back above it so
                    // mouse events keep arriving at the overlay.
                    labelInHand.BringToFront();
                    transparentControl.BringToFront();
                    panelLanding.SendToBack();
                }
            }
        }

        private void transparentControl1_MouseMove(object sender, MouseEventArgs e)
        {
            if (labelInHand == null) return;
            // Leaving both sets excludes the dragged label from FindLandingX and from any reflow
            // during the drag.
            if (parkedLabels.Contains(labelInHand))
            {
                parkedLabels.Remove(labelInHand);
            }

            if (landedLabels.Contains(labelInHand))
            {
                landedLabels.Remove(labelInHand);
                // Repaints the strip so the empty-strip hint can reappear if this was the last
                // landed label.
                panelLanding.Invalidate();
            }

            if (labelInHand == null) return;
            labelInHand.Location = new Point(e.Location.X - clickOffset.X, e.Location.Y - clickOffset.Y);
            // Uses the label's top-left corner, not the cursor, to decide the area and the caret
            // position.
            if (Land(labelInHand.Location))
            {
                panelCaret.Visible = true;
                panelCaret.Location = new Point(landingX,
                    panelLanding.Location.Y + 1);
            }
            else
            {
                panelCaret.Visible = false;
            }
        }

        private void transparentControl1_MouseUp(object sender, MouseEventArgs e)
        {
            if (labelInHand == null) return;
            if (Land(labelInHand.Location))
            {
                // Places the label just past the chosen right edge, on that label's row, so its
                // order value falls right after that label and the reflow inserts it there. With
                // an empty strip, the X becomes the strip edge plus GAPX minus one.
                labelInHand.Location = new Point(landingX - 1 + (landedLabels.Any() ? LABEL_BETWEEN_X : GAPX),
                    landedLabels.FirstOrDefault(l => l.Bounds.Right == landingX)?.Location.Y ?? panelLanding.Location.Y);
                landedLabels.Add(labelInHand);
                RearrangeAllLabels();
                // The event fires only when the selection changes. Reordering within the strip, or
                // moving within the parking area, does not raise it.
                if (!wasLabelInHandSelected)
                {
                    OnSelectedLabelsChanged();
                }
            }
            else
            {
                labelInHand.Location = new Point(landingX + (parkedLabels.Any() ? LABEL_BETWEEN_X : 0), LABEL_PARK_Y);
                parkedLabels.Add(labelInHand);
                RearrangeAllLabels();
                if (wasLabelInHandSelected)
                {
                    OnSelectedLabelsChanged();
                }
            }

            // Clears the drag state so later moves without a press do nothing.
            wasLabelInHandSelected = false;
            labelInHand = null;

            panelCaret.Visible = false;
        }

        /// <summary>
        /// Flows the landed labels into the strip and grows the strip to fit, but never below its
        /// minimum height. It then flows the parked labels GAPY below the strip and sets the host
        /// height to their bottom. Changing Size raises SizeChanged, which runs this again; that
        /// second pass gives the same height, so it stops there.
        /// </summary>
        private void RearrangeAllLabels()
        {
            int maxLandingY = Math.Max(
                RearrangeLabels(landedLabels, panelLanding.Location.X + GAPX, panelLanding.Location.Y),
                minimumPanelLandingHeight);
            panelLanding.Size = new Size(panelLanding.Width, maxLandingY);
            int parkY = RearrangeLabels(parkedLabels, LABEL_PARK_X, maxLandingY + GAPY);

            panelLanding.Invalidate();
            Size = new Size(Width, parkY);
        }

        /// <returns> Max Height Of The Labels </returns>
        private int RearrangeLabels(IEnumerable<LabelControl> labels, int startingX, int startingY)
        {
            int lastLabelHeight = 0;
            int nextX = startingX;
            int nextY = startingY;
            int w = Width;
            foreach (LabelControl label in labels.OrderBy(GetLabelOrder))
            {
                if (nextX + label.Bounds.Width >= w - GAPX)
                {
                    nextX = startingX;
                    // The row step uses the height of the label that wraps.
                    nextY += LABEL_BETWEEN_Y + label.Bounds.Height;
                }

                label.Location = new Point(nextX, nextY);
                nextX = label.Bounds.Right + LABEL_BETWEEN_X;
                lastLabelHeight = label.Bounds.Height;
            }

            return nextY + lastLabelHeight;
        }

        private void transparentControl_SizeChanged(object sender, EventArgs e)
        {
            // The overlay is fill-docked, so its size follows the host, and the strip is kept at
            // the host's full width.
            panelLanding.Width = Width;
        }

        private void panelLanding_Paint(object sender, PaintEventArgs e)
        {
            // The hint is drawn only while the strip is empty.
            if (landedLabels.Any()) return;
            e.Graphics.DrawString("Drag labels here", SystemFonts.MessageBoxFont, Brushes.Gray, panelLanding.Left,
                panelLanding.Top);
        }

        /// <summary>
        ///     Handles the event that the selected labels have changed.
        /// </summary>
        [Description("Handles the event that the selected labels have changed.")]
        public event EventHandler<EventArgs> SelectedLabelsChanged;

        private void OnSelectedLabelsChanged()
        {
            SelectedLabelsChanged?.Invoke(this, EventArgs.Empty);
        }

        private int GetLabelOrder(LabelControl label)
        {
            // Row-major key, valid while X is less than Width. With width 668, (110, 0) gives 110
            // and (5, 18) gives 12029, so every label on a higher row sorts first.
            return label.Location.X + label.Location.Y * Width;
        }

        private void DraggableLabelHost_SizeChanged(object sender, EventArgs e)
        {
            RearrangeAllLabels();
        }

        #region Designer

        private IContainer components;
        private PanelControl panelLanding;
        private TransparentControl transparentControl;
        private System.Windows.Forms.Panel panelCaret;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the landing strip at (0,0), the fill-docked transparent overlay that carries the
        /// mouse handlers, and the hidden red caret. They are added in that z-order: the caret is
        /// frontmost and the strip is at the back.
        /// </summary>
        private void InitializeComponent()
        {
            panelLanding = new PanelControl();
            transparentControl = new TransparentControl();
            panelCaret = new System.Windows.Forms.Panel();
            ((ISupportInitialize) panelLanding).BeginInit();
            SuspendLayout();
            // 
            // panelLanding
            // 
            panelLanding.Location = new Point(0, 0);
            panelLanding.Name = "panelLanding";
            panelLanding.Size = new Size(668, 20);
            panelLanding.TabIndex = 1;
            panelLanding.Paint += panelLanding_Paint;
            // 
            // transparentControl
            // 
            transparentControl.BackColor = Color.Transparent;
            transparentControl.Dock = DockStyle.Fill;
            transparentControl.Location = new Point(0, 0);
            transparentControl.Name = "transparentControl";
            transparentControl.Size = new Size(668, 38);
            transparentControl.TabIndex = 2;
            transparentControl.Text = "transparentControl1";
            transparentControl.SizeChanged += transparentControl_SizeChanged;
            transparentControl.MouseDown += transparentControl1_MouseDown;
            transparentControl.MouseMove += transparentControl1_MouseMove;
            transparentControl.MouseUp += transparentControl1_MouseUp;
            // 
            // panelCaret
            // 
            panelCaret.BackColor = Color.Red;
            panelCaret.Location = new Point(3, 20);
            panelCaret.Name = "panelCaret";
            panelCaret.Size = new Size(5, 16);
            panelCaret.TabIndex = 0;
            panelCaret.Visible = false;
            // 
            // DraggableLabelHost
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panelCaret);
            Controls.Add(transparentControl);
            Controls.Add(panelLanding);
            Name = "DraggableLabelHost";
            Size = new Size(668, 38);
            SizeChanged += DraggableLabelHost_SizeChanged;
            ((ISupportInitialize) panelLanding).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// A selectable entry made of a display text and an arbitrary value. Two entries are equal when
    /// both Label and Value are equal, and the host uses this to match its controls to the lists it
    /// receives.
    /// </summary>
    public class DraggableLabel : IEquatable<DraggableLabel>
    {
        public readonly string Label;
        public readonly object Value;

        public DraggableLabel(object value, string label)
        {
            Label = label;
            Value = value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // This operator compares references, because the type does not overload ==.
            if (obj == this) return true;
            return obj is DraggableLabel && Equals((DraggableLabel) obj);
        }

        public bool Equals(DraggableLabel other)
        {
            if (other == null) return false;
            if (other == this) return true;
            return Equals(Label, other.Label) && Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            // Combines the hashes of both fields, so entries that are equal by Equals also hash
            // alike.
            return Label.GetHashCode() * 397 ^ Value.GetHashCode();
        }
    }
}
