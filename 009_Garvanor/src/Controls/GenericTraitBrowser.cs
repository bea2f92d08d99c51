/*
 * Shows a trait ontology as a tree on the left and, on the right, a detail panel for the chosen
 * term under a history bar. Choosing a node in the tree looks up its term through Model, shows it
 * in the detail panel and records it with the navigation controller. The history buttons read the
 * controller's current object back and select it again in the tree and the detail panel. Clicking
 * a related term in the detail panel clears any search and selects that term in the tree. Model
 * must be set before a selection produces details, and the controller is attached to the history
 * bar only once the control loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows.Forms;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.TO;
using TorleNex.Common;

namespace Garvanor.Controls
{
    [Description("Displays trait ontology")]
    public partial class GenericTraitBrowser : DevExpress.XtraEditors.XtraUserControl
    {
        private NavigationController navigationController;

        public GenericTraitBrowser()
        {
            InitializeComponent();

            // These override the designer's settings, including recursive checking, which it turns
            // on. This leaves a plain single-selection tree, which fits the selection handler
            // reading only the first selected trait.
            this.traitBrowser.ShowCheckboxes = false;
            this.traitBrowser.MultiSelect = false;
            this.traitBrowser.AllowRecursiveNodeChecking = false;

            // Created here but handed to the history bar only in the Load handler.
            navigationController = new NavigationController();
        }

        [Description("Shows or hides the trait browser's spinner.")]
        [DefaultValue(false)]
        public bool SpinnerVisible
        {
            // The getter reports true only when both spinners are visible, while the setter always
            // sets both to the same value.
            get { return this.traitBrowser.SpinnerVisible && this.traitTermDetailControl.SpinnerVisible; }
            set  { this.traitBrowser.SpinnerVisible = this.traitTermDetailControl.SpinnerVisible = value; }
        }

        [Description("Whether or not to show the details panel")]
        [DefaultValue(true)]
        public bool ShowDetails
        {
            // Hiding details collapses the split to Panel1, the tree, so any visibility other than
            // Both reads as false.
            get { return this.splitContainer.PanelVisibility == DevExpress.XtraEditors.SplitPanelVisibility.Both; }
            set
            {
                this.splitContainer.PanelVisibility = value
                    ? DevExpress.XtraEditors.SplitPanelVisibility.Both
                    : DevExpress.XtraEditors.SplitPanelVisibility.Panel1;
            }
        }

        [Description("The currentlyselected traits, if any.")]
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public IList<TraitNode> SelectedTraits
        {
            get { return traitBrowser.SelectedTraits; }
            set { traitBrowser.SelectedTraits = value; }
        }

        [Description("The currently selected trait terms, if any.")]
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public IList<TraitTerm> SelectedTraitTerms
        {
            get { return traitBrowser.SelectedTraitTerms; }
            set { traitBrowser.SelectedTraitTerms = value; }
        }

        [Description("The currently selected trait IDs, if any.")]
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public ICollection<NumId> SelectedTraitIds
        {
            get { return traitBrowser.SelectedTraitIds; }
            set { traitBrowser.SelectedTraitIds = value; }
        }

        [Description("The model containing the traits.")]
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public ITraitOntologyModel Model
        {
            get { return traitBrowser.Model; }
            set
            {
                // The tree and the detail control get the same model. The selection handler also
                // uses it to turn a node's TraitId into a TraitTerm.
                this.traitBrowser.Model = value;
                this.traitTermDetailControl.Model = value;
            }
        }

        [Description("If not null or empty, hides all nodes whose parents (or their own IDs) are not on the list.")]
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public ICollection<NumId> FilteredParents
        {
            get { return traitBrowser.FilteredParents; }
            set { traitBrowser.FilteredParents = value; }
        }

        [Description("If false, the search box will not be shown.")]
        [DefaultValue(true)]
        public bool SearchEnabled
        {
            get { return this.traitBrowser.SearchEnabled; }
            set { this.traitBrowser.SearchEnabled = value; }
        }

        [Description("Passthrough for the text in the search box.")]
        [DefaultValue(true)]
        public string SearchText
        {
            get { return this.traitBrowser.SearchText; }
            set { this.traitBrowser.SearchText = value; }
        }

        public void ExpandAll()
        {
            this.traitBrowser.ExpandAll();
        }

        public void CollapseAll()
        {
            this.traitBrowser.CollapseAll();
        }

        private void traitBrowser_SelectionChanged(object sender, EventArgs e)
        {
            // With no model or no selection nothing changes, so clearing the selection leaves the
            // previous term shown in the detail panel.
            if (this.Model == null) return;
            if (this.traitBrowser.SelectedTraits.Count == 0) return;

            // Only the first selected node is used, which is the single selection while
            // MultiSelect stays off.
            TraitTerm term = this.Model.GetTerm(this.traitBrowser.SelectedTraits[0].TraitId);
            traitTermDetailControl.TraitTerm = term;
            // Each tree selection is recorded here, which is what the history bar's buttons later
            // move through.
            navigationController.Navigate(term);
        }

        private void GenericTraitBrowser_Load(object sender, EventArgs e)
        {
            // The label expression makes the history bar show each recorded TraitTerm by its Name.
            this.navigationControl.Controller = navigationController;
            this.navigationControl.SetLabelProperty(new Qualara.OGNL.OgnlExpression(typeof(TraitTerm), "Name"));
        }

        private void navigationControl_OnButtonClick(object sender, EventArgs e)
        {
            TraitTerm term = navigationController.GetCurrentObject() as TraitTerm;
            // A missing current object, or one that is not a TraitTerm, leaves the tree and
            // details as they are.
            if (term == null)
            {
                return;
            }
            // The tree and the detail panel are set directly here, without calling Navigate.
            traitBrowser.SelectedTraitIds = new NumId[] { term.TraitId };
            traitTermDetailControl.TraitTerm = term;
        }

        private void traitTermDetailControl_RelatedTraitTermClicked(object sender, RelatedTraitTermLinkClickedEventArgs e)
        {
            // Any search text is cleared and the tree collapsed before selecting, so the related
            // term is chosen against the unsearched tree.
            if (!String.IsNullOrEmpty(traitBrowser.SearchText))
            {
                traitBrowser.SearchText = string.Empty;
                CollapseAll();
            }

            // Parent and any other relationship select the related term by its own ID. Child
            // passes both the current term's ID and the child's ID, so the tree can find the child
            // under that parent.
            switch (e.Relationship)
            {
                case RelatedTraitTermLinkClickedEventArgs.RelationshipType.Parent:
                    traitBrowser.SelectedTraitIds = new NumId[] { e.RelatedTraitTerm.TraitId };
                    break;
                case RelatedTraitTermLinkClickedEventArgs.RelationshipType.Child:
                    traitBrowser.SelectChildNode(e.TraitTerm.TraitId, e.RelatedTraitTerm.TraitId);
                    break;
                default:
                    traitBrowser.SelectedTraitIds = new NumId[] { e.RelatedTraitTerm.TraitId };
                    break;
            }
        }
    }
}
