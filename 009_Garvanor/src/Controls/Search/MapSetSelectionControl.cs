/*
 * Keeps a map set selection keyed by NumId for a list-selection control, showing a placeholder
 * label for each id until its display name is fetched in the background. SelectMapSets and the
 * restore path both go through SetSelectedValues, which rebuilds the selection, keeps labels
 * already known and queues unresolved ids to loadLabelsExecutor. That executor's completion
 * callback writes names into entries that are still selected and refreshes the text. The popup
 * form is built on the shared tree model and seeded with the current ids, and saved state
 * round-trips as id strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using EvtaTo.Search;
using JetBrains.Annotations;
using Garvanor.Forms.Search;

namespace Garvanor.Controls.Search
{
    public class MapSetSelectionControl : ListSelectionControl
    {
        /// <summary>
        /// Placeholder label; SetSelectedValues checks for it to find entries whose name has not
        /// arrived yet.
        /// </summary>
        private const string UNKNOWN_LABEL = "...";
        private const string DEFAULT_TITLE = "Select Map Sets";
        private readonly GarvanorMapSetTreeModel model;
        /// <summary>
        /// The keys are the selection itself; the values only supply the label text shown for each
        /// id.
        /// </summary>
        private readonly IDictionary<NumId, NumIdDropdownItem> selectedValues;
        /// <summary>
        /// Wraps selectedValues.Values as an object collection so the base class can read the
        /// selection through SelectedValues.
        /// </summary>
        private readonly CastingCollection<NumIdDropdownItem, object> selectedValuesShadow;
        private bool allowAny;
        /// <summary>
        /// Holds the launchEvent flag of the last non-empty SetSelectedValues call and decides
        /// whether OnItemsSelected is queued.
        /// </summary>
        private bool autoLaunchEvent;

        private readonly SingleTaskExecutor<LoadMapSetNameArgs, IList<NumIdDropdownItem>> loadLabelsExecutor;

        /// <summary>
        /// Request key for the label executor; equality ignores order, so {3,8} and {8,3} count as
        /// the same request.
        /// </summary>
        private struct LoadMapSetNameArgs : IEquatable<LoadMapSetNameArgs>
        {
            [NotNull] public readonly ICollection<NumId> MapSetIds;

            public LoadMapSetNameArgs(ICollection<NumId> mapSetIds)
            {
                MapSetIds = mapSetIds;
            }

            public bool Equals(LoadMapSetNameArgs other)
            {
                return QualaraUtil.ContainsSameElements(MapSetIds, other.MapSetIds);
            }

            public override bool Equals(object obj)
            {
                if (null == obj) return false;
                return obj is LoadMapSetNameArgs && Equals((LoadMapSetNameArgs) obj);
            }

            public override int GetHashCode()
            {
                // The unordered hash keeps GetHashCode consistent with Equals, so equal id sets in
                // any order hash alike.
                return MapSetIds.GetUnorderedHashCode();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Collection<MapType> ExcludeMapTypes { get; set; }

        [Description("Shows or hides checkboxes on the popup form")]
        [DefaultValue(true)]
        public bool ShowCheckboxes { get; set; }

        [Description("Allow the \"Any\" selection; if false, requries the user to select a specific map set")]
        [DefaultValue(true)]
        public bool AllowAny
        {
            get { return allowAny; }

            set
            {
                allowAny = value;
                // EmptyText is what shows with nothing selected: "Any" when allowed, blank
                // otherwise.
                EmptyText = allowAny ? "Any" : "";
            }
        }

        public MapSetSelectionControl()
        {
            Spinner.BackgroundControl = TextBox;
            Spinner.AutoCenter = true;

            // Worker: looks the ids up in the tree store and returns null when the store returns
            // null.
            loadLabelsExecutor = new SingleTaskExecutor<LoadMapSetNameArgs, IList<NumIdDropdownItem>>(
                ids =>
                {
                    ICollection<MapSetItem> mapSets = model.TreeStore.GetMapSetsById(ids.MapSetIds);
                    return mapSets?.Select(mapSet => new NumIdDropdownItem(mapSet.DisplayName, mapSet.MapSetId)).ToList();
                },
                (ids, items) =>
                {
                    // Completion: only ids still in the selection are overwritten, so ids dropped
                    // while the lookup ran are not added back. UpdateText runs even when items is
                    // null.
                    if (null != items)
                    {
                        foreach (var newItem in items)
                        {
                            if (selectedValues.ContainsKey(newItem.Id))
                            {
                                selectedValues[newItem.Id] = newItem;
                            }
                        }
                    }

                    UpdateText();
                },
                Spinner, this, null){AlwaysExecute = true};

            Title = DEFAULT_TITLE;
            DefaultValue = null;
            selectedValues = new LinkedDictionary<NumId, NumIdDropdownItem>();
            selectedValuesShadow = new CastingCollection<NumIdDropdownItem, object>(selectedValues.Values);
            // The executor's worker reads model only when it runs, so creating the model after the
            // executor is fine.
            model = new GarvanorMapSetTreeModel(this);
            ExcludeMapTypes = null;
            MultiSelect = false;
            ShowCheckboxes = true;
            AllowAny = true;
            autoLaunchEvent = false;

            UpdateText();
        }

        /// <summary>
        /// No item list is kept here; the popup form gets its entries from the tree model.
        /// </summary>
        public override IList<IDropdownItem> Items { get { return null; } set { } }
        protected override ICollection<object> SelectedValues { get { return selectedValuesShadow; } set { } }

        public void SelectMapSets(IList<NumId> mapSetIds, bool fireEvents = true)
        {
            // A list that already implements ICollection is passed as is, otherwise it is copied;
            // null reaches SetSelectedValues and clears the selection.
            SetSelectedValues(mapSetIds as ICollection ?? mapSetIds?.ToList(), fireEvents);
        }

        public IList<NumId> GetSelectedMapSetIds()
        {
            return selectedValues.Keys.ToList();
        }

        protected override void SetSelectedValues(ICollection newSelectedValues, bool launchEvent)
        {
            // Clearing cancels any pending lookup and fires OnItemsSelected only if something was
            // selected before, whatever launchEvent says.
            if (null == newSelectedValues || newSelectedValues.Count == 0)
            {
                if (selectedValues.Count > 0)
                {
                    loadLabelsExecutor.Cancel();
                    Spinner.Visible = false;
                    selectedValues.Clear();
                    UpdateText();
                    OnItemsSelected(EventArgs.Empty);
                }
                return;
            }

            autoLaunchEvent = launchEvent;
            // Same ids with every label resolved just refreshes the text and fires no event; if
            // any placeholder is left, the code falls through so those ids are queued again.
            if (selectedValues.Keys.ContainsSameElementsFast(newSelectedValues))
            {
                if (!selectedValues.Values.Select(s => s.LabelText).Contains(UNKNOWN_LABEL))
                {
                    Spinner.Visible = false;
                    UpdateText();
                    return;
                }
            }

            var newValues = new LinkedDictionary<NumId, NumIdDropdownItem>();
            var partialIds = new HashSet<NumId>();
            foreach (NumId item in newSelectedValues)
            {
                NumIdDropdownItem menuItem;
                // Labels already loaded are kept. Unseen ids get a placeholder, and they and ids still
                // showing a placeholder are queued for lookup. The insertion order of the input is preserved.
                if (selectedValues.TryGetValue(item, out menuItem))
                {
                    newValues[item] = menuItem;
                    if (menuItem.LabelText == UNKNOWN_LABEL)
                    {
                        partialIds.Add(item);
                    }
                }
                else
                {
                    partialIds.Add(item);
                    newValues[item] = new NumIdDropdownItem(UNKNOWN_LABEL, item);
                }
            }

            // Clearing and refilling keeps the same dictionary instance that selectedValuesShadow
            // was built on.
            selectedValues.Clear();
            selectedValues.AddRange(newValues);
            Spinner.Visible = false;

            UpdateText();
            // BeginInvoke queues the event to run after this call returns, and only when the
            // control is visible.
            if (Visible && autoLaunchEvent)
            {
                BeginInvoke(new ThreadStart(() => OnItemsSelected(EventArgs.Empty)));
            }
            if (partialIds.Count > 0)
            {
                // Example: selection {5,7} where 7 still shows the placeholder, new input {5,7,9};
                // partialIds is {7,9} and 5 keeps its name.
                loadLabelsExecutor.Execute(new LoadMapSetNameArgs(partialIds), false, null);
            }
        }

        protected override Form CreatePopupForm(string title, IList<IDropdownItem> allItems2, ICollection<object> selectedValues2, object defaultValue2, bool multiSelect)
        {
            var form = new SearchOptionBrowseMapSetForm(model, title, ExcludeMapTypes)
            {
                MultiSelect = multiSelect,
                ShowCheckboxes = ShowCheckboxes,
                AllowAny = AllowAny
            };
            if (null != selectedValues)
            {
                // Seeds the form from the selectedValues field, not from the selectedValues2
                // parameter.
                form.SelectedMapSetIds = selectedValues.Keys;
            }
            return form;
        }

        protected override ICollection ExtractSelectedValues(Form form)
        {
            return new HashSetCollection<NumId>(((SearchOptionBrowseMapSetForm) form).SelectedMapSetIds);
        }

        protected override IEnumerable<string> CollectSelectedLabels()
        {
            return selectedValues.Values.Select(s => s.LabelText);
        }

        protected override IEnumerable<string> CollectSelectedValues()
        {
            // Saved state holds each id's numeric value as a string, which RestoreSelectedValues
            // parses back.
            return selectedValues.Keys.Select(s => s.Value.ToString());
        }

        private string[] valueToRestore;
        protected override void RestoreSelectedValues(IList<string> restoredSelectedValues)
        {
            valueToRestore = restoredSelectedValues as string[] ?? restoredSelectedValues?.ToArray();
            RestoreSelectedValues();
        }

        private void RestoreSelectedValues()
        {
            if (null == valueToRestore || valueToRestore.Length == 0)
            {
                // Unlike the empty path of SetSelectedValues, this clears without firing
                // OnItemsSelected.
                selectedValues.Clear();
                UpdateText();
                return;
            }

            NumId numValue = NumId.INVALID_ID;
            // numValue is shared by both lambdas: for each element Where's TryParse sets it and
            // Select reads it straight after, and ToList forces that order. Strings that fail to
            // parse are skipped, so ["12","x","30"] gives ids 12 and 30.
            var restoredIds = valueToRestore.Where(tmpValue => NumId.TryParse(tmpValue, out numValue)).Select(tmpValue => numValue).ToList();

            // If no string parsed, the list is empty and SetSelectedValues clears the selection,
            // firing OnItemsSelected if something was selected.
            SetSelectedValues(restoredIds, false);
            valueToRestore = null;
        }
    }
}
