/*
 * Base for text-box views that mirror a shared nucleotide selection. The constructor hooks the
 * box's key and selection events and registers the view with the position controller. Subclasses
 * supply a readiness check and the conversions between nucleotide and text positions. Selection
 * moves in both directions: controller to box through SetMetricSelection, and box to controller
 * through OnTextSelectionChanged. A counter raised by SelectionIgnoreToken stops each direction
 * from echoing back into the other.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.GUI.HugeTextBox;
using Garvanor.Controls;

namespace Garvanor.Forms.Annot {
    public abstract class SequenceTextBoxController : IMetricsPositionView {

        protected readonly HugeTextBoxCore _textBox;

        /// <summary>
        /// Above zero while any SelectionIgnoreToken is undisposed; both selection paths do nothing
        /// then.
        /// </summary>
        private int _selectionIgnoreCounter;

        public IMetricsPositionController ParentPositionController { get; set; }

        public uint SmallNucStep { get { return 0; } }

        public uint BigNucStep { get { return 0; } }

        public SequenceTextBoxController(HugeTextBoxCore textBox, IMetricsPositionController positionController) {
            _textBox = textBox ?? throw new ArgumentNullException(nameof(textBox));
            //Handle a case when the control has user input permissions but the controller (panel.Panel1) is locked and doesn't allow any user input
            _textBox.PreKeyDown += OnTextPreKeyDown;
            _textBox.SelectionChanged += OnTextSelectionChanged;
            if (positionController.NavigationKeys != null) {
                // Union keeps each key once when the controller's navigation keys are added to the
                // box's allowed keys.
                _textBox.AllowedInputKeys = positionController.NavigationKeys.Union(_textBox.AllowedInputKeys).ToArray();
            }
            // ParentPositionController is not assigned in this constructor. The event handlers and
            // UpdateSelectionFromPositionController dereference it, so it has to be set before
            // they run.
            positionController.AddPositionView(this);
        }

        public void SetMetricSelection(Interval nucSelection) {
            SetNucSelectionToTextBox(nucSelection);
        }

        public void UpdateSelectionFromPositionController() {
            SetNucSelectionToTextBox(ParentPositionController.GetSelection());
        }

        protected void SetNucSelectionToTextBox(Interval nucSelection) {
            if (!IsReadyForMetric() || _selectionIgnoreCounter > 0) {
                return;
            }
            // While the box's selection is set here, the resulting SelectionChanged is ignored, so
            // the controller is not told about a selection it just sent.
            using (new SelectionIgnoreToken(this)) {
                TextRange displayTextRange = new TextRange(ConvertNucPositionToTextPosition(nucSelection.Start), ConvertNucPositionToTextPosition(nucSelection.End));
                _textBox.SetSelection(displayTextRange);
                _textBox.ShowInterval(displayTextRange, true);
            }
        }

        /// <returns>Number of selected nucleotides or zero if none is selected</returns>
        public virtual int GetSelectedNucsNumber() {
            // Converts each end separately and takes the absolute difference, so a backwards
            // selection counts the same.
            return Math.Abs(ConvertTextPositionToNucPosition(_textBox.SelectionStart) - ConvertTextPositionToNucPosition(_textBox.SelectionEnd));
        }

        /// <summary>
        /// For in-box navigation only (<see cref="SetMetricSelection"/> should be called to move selection)
        /// </summary>
        private void OnTextPreKeyDown(object textBox, KeyEventArgs e) {
            if (!IsReadyForMetric()) {
                return;
            }
            ParentPositionController.ProcessKeyDownFromPositionView(this, e);
        }

        private void OnTextSelectionChanged(object textBox, EventArgs args) {
            if (!IsReadyForMetric() || _selectionIgnoreCounter > 0) {
                return;
            }
            // Any selection that the controller pushes back to this view while handling
            // SetSelection is dropped by the counter.
            using (new SelectionIgnoreToken(this)) {
                ParentPositionController.SetSelection(this, new Interval(ConvertTextPositionToNucPosition(_textBox.SelectionStart), ConvertTextPositionToNucPosition(_textBox.SelectionEnd)));
            }
        }

        #region SelectionIgnoreToken
        protected class SelectionIgnoreToken : IDisposable {
            private SequenceTextBoxController _parent;

            public SelectionIgnoreToken(SequenceTextBoxController parent) {
                _parent = parent;
                // Tokens nest: each adds one to the counter, and Dispose subtracts it only once,
                // because clearing _parent makes a second Dispose do nothing.
                _parent._selectionIgnoreCounter++;
            }

            public void Dispose() {
                if (_parent != null) {
                    _parent._selectionIgnoreCounter--;
                    _parent = null;
                }
            }
        }
        #endregion

        protected abstract bool IsReadyForMetric();

        protected abstract int ConvertNucPositionToTextPosition(int nucPos);

        protected abstract int ConvertTextPositionToNucPosition(int textPos);
    }

}
