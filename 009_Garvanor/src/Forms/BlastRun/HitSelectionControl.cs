/*
 * Draws the hits of the model's selected hit info as rectangles along a horizontal axis, and lets
 * the user pick one by clicking it or by stepping with the previous and next buttons. Setting
 * Model subscribes to its SelectionChanged event and builds one BlastHitElement per hit, sorted by
 * genome start, then maps each span to a pixel rectangle. The paint, mouse and button handlers all
 * read that shared element list. Choosing a hit only writes Model.SelectedHit, while button state
 * and repainting are handled in model_SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Qualara.Common;
using Qualara.Collections.Generic;
using Qualara.GUI;
using NorveRel.Plate;
using DevExpress.XtraEditors;
using System.ComponentModel;

namespace Garvanor.Forms.BlastRun {

	[Description("Displays the horizontal blast hit selector on the BlastHitDetailsForm")]
	public partial class HitSelectionControl : XtraUserControl {

		/// <summary>
		/// Pixel gap kept on each side of the panel; the axis and the hit rectangles are both drawn
		/// inside it.
		/// </summary>
		const int MARGIN = 5;
		const int AXIS_HEIGHT = 4;

		BlastAlignmentModel _model;

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BlastAlignmentModel Model {
			get { return _model; }
			set {
				// The old model is unsubscribed first, so after being replaced it no longer
				// triggers rebuilds or repaints of this control.
				if (_model != value) {
					if (_model != null) {
						_model.SelectionChanged -= model_SelectionChanged;
					}
					_model = value;
					if (_model != null) {
						_model.SelectionChanged += model_SelectionChanged;
					}
					CreateElements();
					UpdateButtons();
				}
			}
		}

		/// <summary>
		/// One element per hit of the selected hit info; CreateElements rebuilds it, and painting,
		/// mouse handling and the buttons read it.
		/// </summary>
		readonly IList<BlastHitElement> elements;

		readonly Brush hitBrush, highlightBrush, selectionBrush;
		readonly Pen highlightPen, selectionPen;

		/// <summary>
		/// Hit whose enlarged rectangle is under the cursor, or null; when painting it wins over
		/// the selection, and it is what a click selects.
		/// </summary>
		BlastHit hitUnderMouse;

		// --- Construction / event handling ---
		public HitSelectionControl() {
			InitializeComponent();
			this.elements = new List<BlastHitElement>();
			this.hitUnderMouse = null;

			// Alpha 200 keeps the fills partly transparent, so overlapping hits stay visible.
			this.hitBrush = new SolidBrush(Color.FromArgb(200, Color.DarkGray));
			this.highlightBrush = new SolidBrush(Color.FromArgb(200, Color.Gold));
			this.highlightPen = new Pen(Color.Goldenrod);
			this.selectionBrush = new SolidBrush(Color.FromArgb(200, Color.Gray));
			this.selectionPen = new Pen(Color.Black);
		}

		void model_SelectionChanged(object sender, BlastSelectEventArgs e) {
			// Elements are rebuilt only when the hit info changed (the model reports it as a map
			// change); a plain selection change only needs the buttons updated and a repaint.
			if ((e.ChangedItems & BlastSelectEventArgs.Items.Map) > 0) {
				CreateElements();
			}
			UpdateButtons();
			panelMap.Refresh();
		}

		// --- Element calculations to get relative positioning ---
		void CreateElements() {
			// Hover state is reset too, since the old hit may no longer be among the elements.
			this.elements.Clear();
			this.hitUnderMouse = null;

			if (Model == null || Model.SelectedHitInfo == null)
				return;

			foreach (BlastHit hit in Model.SelectedHitInfo.Hits) {
				this.elements.Add(new BlastHitElement(hit));
			}

			// Sorting by left genome edge makes list order equal left-to-right screen order, which
			// the previous/next buttons step through.
			this.elements.Sort(delegate(BlastHitElement e1, BlastHitElement e2) {
				return e1.GenomeSpan.Left.CompareTo(e2.GenomeSpan.Left);
			});

			CalcScreenRects();
		}


		// --- Buttons to go through the hits linearly ---
		void UpdateButtons() {
			// Example with three elements: at index 0 previous is disabled, and at index 2 next is
			// disabled; with no selection only next is enabled, and clicking it picks the first
			// hit.
			int i = GetSelectedHitIndex();
			if (i >= 0) {
				buttonPrevious.Enabled = i > 0;
				buttonNext.Enabled = i < elements.Count - 1;
			} else {
				buttonPrevious.Enabled = false;
				buttonNext.Enabled = elements.Count > 0;
			}

		}

		int GetSelectedHitIndex() {
			// -1 covers both no model and no selected hit; the buttons treat it as lying before
			// the first hit.
			if (Model == null)
				return -1;
			BlastHit selected = Model.SelectedHit;
			if (selected != null) {
				return elements.IndexOf(el => Equals(el.Hit, selected));
			}
			return -1;
		}

		// --- Various events ---
		void panelMap_SizeChanged(object sender, EventArgs e) {
			CalcScreenRects();
			panelMap.Invalidate();
		}

		void CalcScreenRects() {
			// Guards calls that arrive before the constructor assigns elements after
			// InitializeComponent.
			if (elements == null)
				return;
			if (Model == null)
				return;

			// Rectangles fill the panel height minus the top and bottom margins, and are never
			// less than 1 pixel tall.
			int height = Math.Max(1, panelMap.Height - 2 * MARGIN);

			foreach (BlastHitElement el in elements) {
				int sLeft = ModelToScreenX(el.GenomeSpan.Left);
				int sRight = ModelToScreenX(el.GenomeSpan.Right);
				// Keeps tiny hits visible: with sLeft = sRight = 50, sLeft becomes 49 and then
				// sRight becomes 51, giving a 3-pixel-wide rectangle; a 1-pixel gap only moves
				// sLeft.
				if (sRight - sLeft < 2) {
					sLeft--;
					if (sRight - sLeft < 2) {
						sRight++;
					}
				}

				el.ScreenRect = new Rectangle(sLeft, MARGIN, sRight - sLeft + 1, height);
			}
		}


		// --- Get interpixel coordinates
		int ModelToScreenX(int nucs) {
			if (Model.SelectedHitInfo == null)
				return 0;

			int width = panelMap.Width - 2 * MARGIN;
			if (width < 1) {
				return 0;
			}

			// Computed in double so nucs * width cannot overflow int; e.g. a panel width of 566
			// leaves 556 pixels, so position 500 on a length of 1000 gives 278 + 5 = 283.
			return (int)((double)nucs * width / Model.SelectedHitInfo.MapItem.GetLength() + MARGIN);
		}

		void panelMap_Paint(object sender, PaintEventArgs e) {
			Graphics g = e.Graphics;

			int midHeight = panelMap.Height / 2;
			// The axis is drawn first, so hit rectangles paint over it.
			g.FillArrowRectangle(null, Brushes.Black, new Rectangle(MARGIN, midHeight - AXIS_HEIGHT / 2, panelMap.Width - 2 * MARGIN, AXIS_HEIGHT), 2, true);

			foreach (BlastHitElement el in elements) {
				// Hover takes precedence, so a hovered hit that is also selected shows in gold
				// without its marker triangle.
				if (Equals(hitUnderMouse, el.Hit)) {
					g.DrawFilledRectangle(highlightPen, highlightBrush, el.ScreenRect);
				} else {
					if (Equals(Model.SelectedHit, el.Hit)) {
						g.DrawFilledRectangle(selectionPen, selectionBrush, el.ScreenRect);

						// The marker triangle sits 1 pixel below the selected rectangle, centred
						// horizontally on it.
						int triangleMidX = (int)Math.Round((el.ScreenRect.Left + el.ScreenRect.Right) / 2D);
						int triangleY = el.ScreenRect.Bottom + 1;
						g.FillTriangle(Brushes.Black, new Point(triangleMidX, triangleY), 4, DockStyle.Top, null, null);
					} else {
						g.FillRectangle(hitBrush, el.ScreenRect);
					}
				}
			}
		}


		// --- Mouse handling hand cursor and selecting ---
		void panelMap_MouseLeave(object sender, EventArgs e) {
			hitUnderMouse = null;
		}

		void panelMap_MouseMove(object sender, MouseEventArgs e) {
			BlastHit previousHitUnderMouse = hitUnderMouse;
			foreach (BlastHitElement el in elements) {
				hitUnderMouse = null;
				Rectangle biggerRect = el.ScreenRect;
				// Each rectangle is enlarged by 2 pixels on every side, so narrow hits are easier
				// to point at.
				biggerRect.Inflate(2, 2);
				if (biggerRect.Contains(e.Location)) {
					hitUnderMouse = el.Hit;
					break;
				}
			}

			Cursor = hitUnderMouse != null ? Cursors.Hand : Cursors.Default;

			// Repaints only when the hovered hit changes, not on every mouse move.
			if (!Equals(previousHitUnderMouse, hitUnderMouse)) {
				panelMap.Invalidate();
			}
		}

		void panelMap_MouseClick(object sender, MouseEventArgs e) {
			if (hitUnderMouse != null) {
				// Button state and repainting are not updated here but in model_SelectionChanged.
				Model.SelectedHit = hitUnderMouse;
			}
		}

		void buttonPrevious_Click(object sender, EventArgs e) {
			int i = GetSelectedHitIndex();
			if (i > 0) {
				Model.SelectedHit = elements[i - 1].Hit;
			}
		}

		void buttonNext_Click(object sender, EventArgs e) {
			int i = GetSelectedHitIndex();
			// With no selection i is -1, so this selects elements[0].
			if (i < elements.Count - 1) {
				Model.SelectedHit = elements[i + 1].Hit;
			}
		}
	}

	/// <summary>
	/// Pairs a hit with its genome span and its current pixel rectangle, which CalcScreenRects
	/// overwrites whenever the panel size or the element list changes.
	/// </summary>
	class BlastHitElement {
		public readonly BlastHit Hit;
		public readonly Interval GenomeSpan;
		public Rectangle ScreenRect;

		public BlastHitElement(BlastHit hit) {
			this.Hit = hit;
			this.ScreenRect = Rectangle.Empty;
			this.GenomeSpan = new Interval();

			// The span starts as a new Interval and is grown by the genome span of each HSP of the
			// hit.
			foreach (BlastHspBase hsp in hit.Hsps) {
				GenomeSpan.GrowOri(new Interval(hsp.GenomeSpan.Left, hsp.GenomeSpan.Right));
			}
		}
	}
}
