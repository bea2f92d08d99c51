/*
 * Shows scaffold mappings from a ScaffoldTrackModel at resolution multiplier 1000 and links them
 * to the parent Plate's scaffold connectors. When hover moves to a different element, the Plate
 * hides all connectors and reveals only those of the hovered scaffold's mapping. Setting IsVisible
 * hides the connectors as well. Once the track is on a Plate, connectors are built between it and
 * the Plate's first MarkerTrack.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Garvanor.Controls.Collapse;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks {


    [DefaultWidth(80)]
    [TrackType(TrackType.SCAFFOLD_TRACK)]
    [SupportedDisplayModes()]
    public class ScaffoldTrack : AbstractScaffoldTrack<ScaffoldElement> {

        private const int INCREASE_RES = 1000;
        private ScaffoldTrackModel scaffoldTrackModel;
        public override bool IsVisible {
            get => base.IsVisible;
            // Connectors are hidden on every set, whether the track becomes visible or hidden.
            set {
                base.IsVisible = value;
                var plate = Parent as Plate;
                plate?.HideScafConnectors();
            }
        }

        public ScaffoldTrack(System.Drawing.RectangleF rect, TrackModel model, MapModel mapModel) : 
            base(rect, model, mapModel) {
            
            // The "as" cast stores null for another model type, while GetScaffolds uses a hard
            // cast that throws instead.
            scaffoldTrackModel = model as ScaffoldTrackModel;
        }
        protected override int ResolutionMultiplier => INCREASE_RES;

        protected override IEnumerable<IScaffoldMapping> GetScaffolds(TrackModel model) {

            var m = (ScaffoldTrackModel) model;
            return m.Scaffolds;


        }
        protected override void ScaffoldTrack_MouseOvers(object sender, MouseEventArgs args) {
            AbstractBaseElement foundElement = null;
            // Adds the horizontal scroll offset so the pointer is in the same content coordinates
            // as the elements.
            var loc = new System.Drawing.Point(args.X + OffsetX, args.Y);
            int level = FromScreenXtoLevel(loc.X);
            var levelElementsToBeChecked = zList.GetZlist(level);
            if (levelElementsToBeChecked != null) {
                foreach (var el in levelElementsToBeChecked) {
                    if (el.IsHit(loc)) {
                        // Highlight and the hand cursor are applied on every move over an element.
                        // Unhighlighting only happens when the hovered element changes.
                        el.Highlight();
                        Cursor.Current = Cursors.Hand;
                        foundElement = el;

                        MainForm.SetStatusText("Scaffold name: " + el.Name);
                        break;
                    } 
                }
            }

            // The connector work runs only when the hovered element changes. Moving onto empty
            // space hides all connectors.
            if (foundElement != HighlightedElement) {
                if (HighlightedElement != null) {
                    HighlightedElement.UnHighlight();
                }

                var plate = Parent as Plate;
                if (plate != null) {
                    plate.HideScafConnectors();
                    AbstractScaffoldElement<ScaffoldElement> el = foundElement as AbstractScaffoldElement<ScaffoldElement>;
                    if (el != null) {
                        // Connectors for the mapping are revealed only when the Plate has a
                        // RulerTrack.
                        if (plate.RulerTrack != null) {
                            var scaffoldMappingId = el.Mapping.MappingId;
                            plate.UnHideScafConnectors(scaffoldMappingId);
                        }
                    }
                }
            }
            HighlightedElement = foundElement; // take care of Unhighlighting
            if (HighlightedElement == null) {
                MainForm.SetStatusText("");
            }
        }

        public IList<ScaffoldElement> GetScaffoldElements() {
            // Returns a new list of the children that are ScaffoldElements, so callers can change
            // it freely.
            return zList.OfType<ScaffoldElement>().ToList();
        }

        public override void AfterAddedToPlate(Plate parent) {
            parent.AddScaffoldConnectors(parent.GetFirstTrackOfType<MarkerTrack>(), this);
        }
    } // class
}
