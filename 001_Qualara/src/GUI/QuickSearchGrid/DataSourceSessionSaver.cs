using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid {
	/// <summary>
	/// This embeddable control is meant to manage session-saving and -restoring
	/// for a data source backed by a grid view. It acts as a proxy that collects
	/// all information from a dynamically generated data source.
	/// To apply, simply drag onto a parent form and set a name.
	/// Then register the component object with a component managing session
	/// data - it will be processed like a local Control.
	/// </summary>
	public class DataSourceSessionSaver : UserControl, ISavedStateProvider {

		private ISavedStateProvider item = null;

		private object state = null;

		private IContainer components = null;

		/// <summary>
		/// Nested data source that needs to be wrapped by the saving
		/// functionality, typically a grid view.
		/// Only one configuration is supported.
		/// </summary>
		public ISavedStateProvider Item {
			get {
				return this.item;
			}
			set {
				// Reassigning the same instance does not repeat the restore.
				if (Object.ReferenceEquals(this.item, value)) {
					return;
				}
				this.item = value;
				// A new item immediately gets the cached state, so restoring works whether Item is
				// set before or after RestoreControlState.
				this.item?.RestoreControlState(this.state);
			}
		}

		public DataSourceSessionSaver() {
			InitializeComponent();
		}

		/// <summary>
		/// Collects the state requested by the <see cref="Item"/>.
		/// </summary>
		/// <param name="outState"></param>
		/// <returns>Always false.</returns>
		public bool CollectControlState(out object outState) {
			if (this.item is ISavedStateProvider sp) {
				sp.CollectControlState(out outState);
				// Cached so a later Item assignment receives the last collected state.
				this.state = outState;
			} else {
				// With no item, null is reported and the cached state is left untouched.
				outState = null;
			}
			// The result is false whether or not a state was collected.
			return false;
		}

		/// <summary>
		/// Stores the state to return later after having consumed
		/// it by the <see cref="Item"/>.
		/// In this variant it is consumed right away.
		/// </summary>
		/// <param name="inState"></param>
		public void RestoreControlState(object inState) {
			// Kept even when no item is set yet, so that assigning Item later applies it.
			this.state = inState;
			this.item?.RestoreControlState(this.state);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// FieldSessionSaver
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "FieldSessionSaver";
			this.Size = new System.Drawing.Size(92, 42);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
