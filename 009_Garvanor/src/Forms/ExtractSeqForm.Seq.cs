using System.Collections.Generic;
using System.Windows.Forms;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Sequence;
using NorveRel.Tree;
using Garvanor.Controls.Collapse;
using Garvanor.Elements.Tracks;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    public partial class ExtractSeqForm
    {
        private readonly NumId mapId;
        private readonly CollapseContainerControl container;

        public SequenceStore SequenceStore { get; set; }

        /// <summary>
        /// The region selected on the ruler of a map, shown in a collapse container with the
        /// plate's track groups; its sequence is loaded when the form opens.
        /// </summary>
        public ExtractSeqForm(NumId mapId, RulerTrack rulerTrack, IMapItem mapItem, IDictionary<NumId, GroupInfo> groups)
            : this()
        {
            this.mapId = mapId;
            SequenceStore = Hades.Get<SequenceStore>();
            if (mapItem != null)
                Text = "Sequence - " + mapItem.MapSetName + " / " + mapItem.MapName;

            container = new CollapseContainerControl { Dock = DockStyle.Fill, Groups = groups };
            container.MapModel = rulerTrack.Model.MapModel;
            container.SeqRange = rulerTrack.SelectedSeqRegion;
            Controls.Add(container);
            container.BringToFront();

            Load += (s, e) => ExtractSequence(false);
        }

        /// <summary>
        /// Loads the sequence of the container's range into it. With wait, it is loaded before
        /// this returns, so the caller can use it at once; otherwise off the UI thread.
        /// </summary>
        public void ExtractSequence(bool wait)
        {
            Interval range = container.SeqRange;
            if (range == null)
                return;
            if (SequenceStore == null)
            {
                container.IsSequenceDaoNotAvailable = true;
                return;
            }

            if (wait)
            {
                ShowSequence(SequenceStore.GetDnaFragment(mapId, range));
            }
            else
            {
                this.SingleTaskAsync(r => SequenceStore.GetDnaFragment(mapId, r), (r, f) => ShowSequence(f), range);
            }
        }

        private void ShowSequence(SequenceFragment fragment)
        {
            container.IsSequenceLoadedInverted = false;
            container.Sequence = fragment.Sequence;
            container.SetStatusText(fragment.Exception != null ? fragment.Exception.Message : null);
        }
    }
}
