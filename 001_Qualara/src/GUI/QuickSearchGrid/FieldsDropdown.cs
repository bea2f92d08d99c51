using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;


namespace Qualara.GUI.QuickSearchGrid {
	/// <summary>
	/// Drop-down list of available Fields.
	/// </summary>
	[Description("Displays a combo box with Fields in it; allows the user to select a single field")]
	public class FieldsDropdown : ComboBox {
		/// <summary>
		/// Index 0 is always the default placeholder entry, and the combo box items are kept in the
		/// same order as this list, so a SelectedIndex is also an index into it.
		/// </summary>
		private List<FieldInfo> dataSource;
		private FieldList fields;
        private HashSet<string> maskedFields;
		private string defaultLabel;
		private bool visibleFieldsOnly;
		/// <summary>
		/// While false, index changes caused by RebuildList do not raise SelectedFieldChanged.
		/// </summary>
		private bool fireEvents;

		/// <summary>
		/// Gets or sets the Field to show info for
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FieldList Fields {
			get { return fields; }
			set {
				if (value == fields) {
					return;
				}
				// Detaching before the swap keeps the old list from triggering rebuilds of this
				// box.
				if (fields != null) {
					DetachEvents(fields);
				}
				fields = value;
				if (fields != null) {
					AttachEvents(fields);
				}
				RebuildList();
			}
		}

        /// <summary>
        /// Gets the names of Fields that are specifically excluded from the listbox; all
        /// others will be shown.
        /// </summary>
        [Description("Fields on this list will never be shown in the listbox")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<string> MaskedFields
        {
            // A new list is returned each time, so editing the result has no effect on the mask.
            get { return maskedFields.ToList(); }
            set {
                // This is a reference check only: a different list with the same names still
                // causes a rebuild. Null becomes an empty mask.
                if (maskedFields == value) {
                    return;
                }
                maskedFields = (value == null) ? new HashSet<string>() : new HashSet<string>(value);
                RebuildList();
            }
        }

		/// <summary>
		/// Gets or sets the text displayed for the dummy record at the beginning of the list.
		/// </summary>
		[Description("The label for the default selection, when no actual fields are selected.")]
		[DefaultValue("---")]
		public string DefaultLabel {
			get { return defaultLabel; }
			set {
				if (defaultLabel != value) {
					defaultLabel = value;
					RebuildList();
				}
			}
		}

	/// <summary>
		/// Gets or sets the currently selected Field.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public FieldInfo SelectedField {
			get {
				if (dataSource == null) {
					return null;
				}
				int n = SelectedIndex;
				if (n < 0 || n >= dataSource.Count) {
					return null;
				}
				return dataSource[n];
			}
			set {
				// Null, or a field that is not in the list, selects the placeholder at index 0.
				if (dataSource == null || value == null) {
					SelectedIndex = 0;
					return;
				}
				for (int i = 0; i < dataSource.Count; i++) {
					// Fields are matched by PropertyName rather than by reference, so an
					// equivalent FieldInfo from another list still selects the row.
					if (object.Equals(dataSource[i].PropertyName, value.PropertyName)) {
						SelectedIndex = i;
						return;
					}
				}
				SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Gets or sets the name of the currently selected Field.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SelectedFieldName {
			get {
				var @field = SelectedField;
				return @field == null ? null : @field.PropertyName;
			}
			set {
				if (dataSource == null) {
					return;
				} else if (Items.Count < 1) {
					return;
				}
				if (value == null) {
					SelectedIndex = 0;
					return;
				}
				for (int i = 0; i < dataSource.Count; i++) {
					if (object.Equals(dataSource[i].PropertyName, value)) {
						SelectedIndex = i;
						return;
					}
				}
				SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether only visible fields are shown.
		/// </summary>
		[Description("If true, shows only visible fields in the box. Otherwise, shows all fields.")]
		[DefaultValue(true)]
		public bool VisibleFieldsOnly {
			get { return visibleFieldsOnly; }
			set {
				if (visibleFieldsOnly != value) {
					visibleFieldsOnly = value;
					// The visibility event only matters when hidden fields are filtered out, so it
					// is subscribed only while this flag is true.
					if (fields != null) {
						if (value) {
							fields.FieldVisibilityChanged += fieldList_FieldVisibilityChanged;
						} else {
							fields.FieldVisibilityChanged -= fieldList_FieldVisibilityChanged;
						}
					}
					RebuildList();
				}
			}
		}

		/// <summary>
		/// Occurs when the user selects a different Field.
		/// </summary>
		public event EventHandler SelectedFieldChanged;


		/// <summary>
		/// Constructs a new FieldsDropdown instance.
		/// </summary>
		public FieldsDropdown() {
			defaultLabel = "---";
			visibleFieldsOnly = true;
			maskedFields = new HashSet<string>();
			// These bind to FieldInfo's PropertyName and Caption members for display and value.
			ValueMember = "PropertyName";
			DisplayMember = "Caption";
			DropDownStyle = ComboBoxStyle.DropDownList;
			RebuildList();
			// This is set only after the first RebuildList, so construction raises no selection
			// event.
			fireEvents = true;
			SelectedIndexChanged += this_SelectedIndexChanged;
		}

		private void this_SelectedIndexChanged(object sender, EventArgs e) {
			if (fireEvents) {
				OnSelectedFieldChanged(e);
			}
		}

		/// <summary>
		/// Rebuilds the list of Fields in this combo box.
		/// </summary>
		private void RebuildList() {
			if (GuiUtils.IsDesignMode(this)) {
				return;  // we can't consume ANY resources at design time, because we might be part of a user control in a library that
				// is trying to run at design type (that is, we can't assume the DLL is in the same place as the app!)
			}
			// The selection is saved by name and restored after the rebuild. The user's choice
			// survives when that field is still listed, and otherwise falls back to the
			// placeholder, without raising an event.
			fireEvents = false;
			var currentField = SelectedFieldName;

			dataSource = new List<FieldInfo>();
			// The placeholder has an empty PropertyName, and it stays first because it is added
			// before the sorted fields.
			dataSource.Add(new FieldInfo("", defaultLabel, true, null));
			if (fields != null) {
                // Fields are filtered by visibility (when the flag is set) and by mask, then
                // sorted by caption.
                dataSource.AddRange(
                    fields.Where(f => (!visibleFieldsOnly || f.Visible) && !maskedFields.Contains(f.PropertyName))
                    .OrderBy(f => f, FieldInfo.CAPTION_COMPARER)
                );
			}

			Items.Clear();
			foreach (var fd in dataSource) {
				Items.Add(fd);
			}

			SelectedFieldName = currentField;
			fireEvents = true;
		}

		private void DetachEvents(FieldList fieldList) {
			fieldList.FieldsChanged -= fieldList_FieldsChanged;
			fieldList.FieldVisibilityChanged -= fieldList_FieldVisibilityChanged;
		}

		private void AttachEvents(FieldList fieldList) {
			fieldList.FieldsChanged += fieldList_FieldsChanged;
			if (visibleFieldsOnly) {
				fieldList.FieldVisibilityChanged += fieldList_FieldVisibilityChanged;
			}
		}

		private void fieldList_FieldVisibilityChanged(FieldList sender, FieldInfo field) {
			RebuildList();
		}

		private void fieldList_FieldsChanged(FieldList sender, EventArgs e) {
			RebuildList();
		}

		/// <summary>
		/// Raises the SelectedFieldChanged event
		/// </summary>
		protected virtual void OnSelectedFieldChanged(EventArgs e) {
			SelectedFieldChanged?.Invoke(this, e);
		}
	}
}
