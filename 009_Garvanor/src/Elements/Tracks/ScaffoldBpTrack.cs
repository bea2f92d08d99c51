/*
 * Shows scaffolds of a base-pair scaffold map, read from a ScaffoldBpTrackModel, at resolution
 * multiplier 1. Hovering hit-tests only the elements at the level under the pointer. It keeps the
 * highlighted element in its own field and changes the highlight and status text only when a
 * different element is hit.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LandaNor.EngineLib;
using JetBrains.Annotations;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using Garvanor.Controls.Collapse;
using Garvanor.Tracks;


namespace Garvanor.Elements.Tracks {


    [DefaultWidth(80)]
    [MapType(MapType.ScaffoldBpMap)]
    [TrackType(TrackType.SCAFFOLD_BP_TRACK)]
    [SupportedDisplayModes()]
    public class ScaffoldBpTrack : AbstractScaffoldTrack<ScaffoldBpElement> {

        /// <summary>
        /// The element currently highlighted by hover, or null; it is unhighlighted before another
        /// one is highlighted.
        /// </summary>
        private AbstractBaseElement highlightedScaffold;

        public ScaffoldBpTrack(System.Drawing.RectangleF rect, TrackModel model, [NotNull] MapModel mapModel) : 
            base(rect, model, mapModel) { }

        protected override int ResolutionMultiplier => 1;

        protected override IEnumerable<IScaffoldMapping> GetScaffolds(TrackModel model) {

            // The cast throws when the model is not a ScaffoldBpTrackModel.
            var m = (ScaffoldBpTrackModel)model;
            return m.Scaffolds;


        }

        protected override void ScaffoldTrack_MouseOvers(object sender, MouseEventArgs args) {
            // Uses the raw pointer x with no scroll offset. Only elements in that level's z-list
            // are tested, and the first hit wins.
            int level = FromScreenXtoLevel(args.X);
            var found = false;
            var levelElementsToBeChecked = zList.GetZlist(level);
            if (levelElementsToBeChecked != null) {
                foreach (var el in levelElementsToBeChecked) {
                    if (el.IsHit(args.Location)) {
                        // Re-hovering the same element leaves its highlight and the status text as
                        // they are.
                        if (el != highlightedScaffold) {
                            if (highlightedScaffold != null) {
                                highlightedScaffold.UnHighlight();
                            }
                            highlightedScaffold = el;
                            highlightedScaffold.Highlight();

                            MainForm.SetStatusText("Scaffold name: " + el.Name);
                        }
                        found = true;
                        break;
                    }
                } // for each
            }

            // On a miss, any highlight is removed and the status text is cleared.
            if (!found) {
                if (highlightedScaffold != null) {
                    highlightedScaffold.UnHighlight();
                }
                highlightedScaffold = null;
                MainForm.SetStatusText("");
            }
        }
    } // class
}
