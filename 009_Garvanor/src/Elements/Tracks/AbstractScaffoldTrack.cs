/*
 * Lays out a track model's scaffold mappings as narrow vertical bars and handles clicks on them.
 * CreateLowResElements gets the mappings from the subclass through GetScaffolds.
 * CreateScaffoldElements turns each mapping into a TScaffoldElement, places it with DefineLevel
 * and DefineLevelX, wires its click to OpenLinkedMap, and sets ContentWidth. RenderContents fills
 * that width with RenderInfo's back brush before base rendering, and Dispose releases RenderInfo
 * after the base.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using Garvanor.Controls;
using Garvanor.Forms;
using Garvanor.IoC;
using Garvanor.Tracks;

namespace Garvanor.Elements.Tracks
{
    public abstract class AbstractScaffoldTrack<TScaffoldElement> : ScrollableTrack
        where TScaffoldElement : AbstractScaffoldElement<TScaffoldElement>, new()
    {
        #region Fields

        private const int BARW = 5;
        protected const int DEFAULT_TRACK_WIDTH = 80;
        public readonly ScaffoldRenderInfo RenderInfo;

        private const string SCAFFOLD_CLICK_SETTING = "ScaffoldOpenOnClick";

        #endregion

        #region Properties

        /// <summary>
        /// Scales integer start and end before level assignment, so overlap tests run in the
        /// subclass's units; start 10 and end 20 with multiplier 1000 give the interval 10000 to
        /// 20000.
        /// </summary>
        protected abstract int ResolutionMultiplier { get; }

        #endregion

        #region Methods

        protected abstract System.Collections.Generic.IEnumerable<IScaffoldMapping> GetScaffolds(TrackModel model);

        protected AbstractScaffoldTrack(RectangleF rect, TrackModel model, [NotNull] MapModel mapModel)
            : base(rect)
        {
            Model = model;
            Name = model.Name;
            RenderInfo = ScaffoldUtils.GetBrushPen(Model);            
        }

        private void CreateScaffoldElements(System.Collections.Generic.IEnumerable<IScaffoldMapping> scaffolds)
        {
            var resolutionMultiplier = ResolutionMultiplier;
                
            if (scaffolds != null)
            {
                foreach (var scaffold in scaffolds)
                {
                    // Only the column uses the scaled integer interval; the vertical position
                    // below uses the unscaled float start.
                    int lyIndex = DefineLevel(new Interval(scaffold.GetIntStart()*resolutionMultiplier,
                        scaffold.GetIntEnd()*resolutionMultiplier));
                    int lx = DefineLevelX(lyIndex);

                    float scStart;
                    if (scaffold.IsDir)
                        scStart = scaffold.GetFloatStart();
                    else
                        scStart = scaffold.GetFloatStart() - scaffold.GetLength(); // In case of minus element we use end instead of start
                    // The height is the absolute length times logicalScaleY; a bp mapping of
                    // length 99 at scale 0.5 becomes (99 + 1) * 0.5 = 50.
                    var se = new TScaffoldElement
                    {
                        ParentTrack = this,
                        RectInParent = new RectangleF(lx, FromModelToLocalY(scStart), BARW,
                            // a bp scaffold spans its last base too, as genes do
                            (float) ((System.Math.Abs(scaffold.GetLength()) + (scaffold is ScaffoldBpMapping ? 1 : 0))*logicalScaleY)),
                        Name = scaffold.Name,
                        Mapping = scaffold,
                        IsInverted = !scaffold.IsDir
                    };
                    // The closure captures se, so each click handler opens the map for its own
                    // segment.
                    se.LeftClick +=
                        (s2, e) => OpenLinkedMap(se);
                    AddChild(se,lyIndex);
                }
            }
            // The hover handler is attached even when scaffolds is null, so an empty track still
            // receives mouse-overs.
            MouseOvers += ScaffoldTrack_MouseOvers;
            // The background fill in RenderContents covers only this width, which ends at the
            // first unused column.
            ContentWidth = FirstEmtpyLevelX();            
        }

        public override void CreateLowResElements()
        {
            CreateScaffoldElements(GetScaffolds(Model));
        }

        protected abstract void ScaffoldTrack_MouseOvers(object sender, MouseEventArgs e);

        /// <summary>
        /// Subtracting the height after mirroring Y keeps each bar's span on the same model range
        /// once the axis is flipped.
        /// </summary>
        protected override void InvertElements()
        {
            foreach (var gsegm in zList)
                gsegm.Y = InvertLocalCoordinate(gsegm.Y) - gsegm.Height;
        }

        protected override void RenderContents(PaintEventArgs args)
        {
            var gr = args.Graphics;
            var r = ScreenRect;
            r.Width = ContentWidth;
            gr.FillRectangle(RenderInfo.BackBrush, r);
            BaseRenderPassThrough(args);
        }

        protected void OpenLinkedMap(TScaffoldElement scaff)
        {
            // The setting defaults to off, which opens the qualifier form. When it is on, the
            // current map is pinned before the linked map is shown, and nothing happens if
            // DrawingControl is not an IMapStage.
            if (Hades.IsFeatureEnabled(SCAFFOLD_CLICK_SETTING, false))
            {
                var stage = DrawingControl as IMapStage;
                if (stage == null)
                    return;
                stage.SetMapPinned(Model.MapModel.MapId, true);
                stage.ShowMap(new ShowMapInfo(new MapItem(scaff.Mapping.MappingId, null)));
            }
            else
            {
                MapQualifierForm.ShowForm(scaff.Mapping, DrawingControl);
            }
        }

        /// <summary>
        /// Places iv on the first level, in enumeration order, whose intervals none touch it,
        /// otherwise on a new key one past the last visited. For example, with [0,10] on level 0,
        /// [5,15] goes to level 1 and [20,30] to level 0.
        /// </summary>
        protected int DefineLevel(Interval iv)
        {
            if (Levels.Count == 0)
            {
                Levels[0].Add(iv);
                return 0;
            }
            else
            {
                int i = 0;
                foreach (var kvp in Levels)
                {
                    var levelList = kvp.Value;
                    i = kvp.Key;

                    if (!levelList.Any(iv.Touches))
                    {
                        Levels[i].Add(iv);
                        return i;
                    }
                }

                Levels[++i].Add(iv);
                return i;
            }
        }

        public override void Dispose()
        {
            // The base is disposed before the brushes and pens held by RenderInfo are released.
            base.Dispose();
            if (RenderInfo != null)
                RenderInfo.Dispose();
        }

        #endregion

    }
}
