using System.Linq;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Blast;
using static NorveRel.CommonModels.Maps;
using JetBrains.Annotations;
using Garvanor.Tracks;
using ProtoBuf;

namespace Garvanor.Controls.Bookmarks
{
    /// <summary>
    /// This class encapsulates some bookmarkable properties of a <see cref="Elements.Tracks.Track"/>.
    /// </summary>
    public class TrackProperties
    {
        /// <summary>
        /// Track type.
        /// </summary>
        public TrackType TrackType { get; private set; }

        /// <summary>
        /// Track width integer.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Custom data. Can be null.
        /// </summary>
        public byte[] CustomData { get; set; }



        public TrackProperties(TrackType trackType)
        {
            TrackType = trackType;
        }

        /// <summary>
        /// Only Width takes part in equality; TrackType and CustomData are ignored, so two tracks
        /// of different types with equal width compare equal.
        /// </summary>
        public bool Equals(TrackProperties other)
        {
            return Equals(Width, other.Width);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return obj is TrackProperties && Equals((TrackProperties)obj);
        }

        /// <summary>
        /// Width is settable, so changing it while the instance sits in a hash set or dictionary
        /// key leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable once NonReadonlyMemberInGetHashCode
            return Width;
        }

        /// <summary>
        /// Check if the specified <paramref name="track"/> properties can be bookmarked.
        /// </summary>
        /// <param name="track">The track to be queried.</param>
        /// <returns>Returns <see langword="true"/> when the track can be bookmarked.</returns>
        public static bool IsTrackSupported(Elements.Tracks.Track track)
        {
            // Any track with a valid id is supported regardless of type; the type checks below
            // cover tracks without one.
            if (track.Model.TrackId.HasValue && track.Model.TrackId.Value.IsValid)
                return true;

            if (track.Model.TrackType == TrackType.GC_TRACK)
                return true;

            if (track.Model.TrackType == TrackType.QUANT_TRACK)
                return true;

            // A blast track is only bookmarkable when its details model exists, since that model
            // is what CollectTrackProperties serializes.
            if (track is Elements.Tracks.BlastRunTrack blastTrack && (blastTrack.Model as BlastRunTrackModel)?.BlastDetailsModel != null)
                return true;

            return false;
        }

        /// <summary>
        /// Collect properties values from the specified track.
        /// </summary>
        /// <param name="track">Source track.</param>
        public void CollectTrackProperties(Elements.Tracks.Track track)
        {
            // Width is captured only for resizable tracks; for others it stays 0, which
            // ApplyTrackProperties treats as "leave unchanged".
            if (track is Elements.Tracks.ResizableTrack)
                Width = (int) track.Width;

            if (track is Elements.Tracks.BlastRunTrack blastTrack)
            {
                var blastModel = (blastTrack.Model as BlastRunTrackModel)?.BlastDetailsModel;
                // If serialization returns null, CustomData keeps whatever it held before rather
                // than being cleared.
                if (blastModel != null)
                    CustomData = SerializeBlastModel(blastModel);
            }
        }

        /// <summary>
        /// Apply the properties of this instance to the specified <paramref name="track"/>.
        /// </summary>
        /// <param name="track">Destination track.</param>
        public void ApplyTrackProperties(Elements.Tracks.Track track)
        {
            // Zero or negative width means nothing was captured, so the track keeps its current
            // width.
            if (Width > 0)
            {
                track.Width = Width;
                // Changing the width can leave the scroll thumb out of range, so it is recomputed
                // after resizing.
                if (track is Elements.Tracks.ScrollableTrack scrollableTrack)
                    scrollableTrack.AdjustThumbPosition();
            }
        }

        /// <summary>
        /// Build custom track model from serialized data.
        /// </summary>
        /// <param name="mapId">The map to be used as base.</param>
        /// <returns>Returns a track model according to data.</returns>
        [CanBeNull]
        public TrackModel GetCustomTrackModel(NumId mapId)
        {
            if (CustomData != null && TrackType == TrackType.BLAST_RUN_TRACK)
            {
                // Deserialize blast results.
                var blastModel = DeserializeBlastModel(CustomData);
                if (blastModel == null)
                    return null;

                // Only hits whose parent map item belongs to the requested map go into the track;
                // all results are still passed along for the full details view.
                var hsps = blastModel.AllResults.Where(hsp =>
                {
                    var parent = hsp.Parent;

                    return parent?.MapItem?.MapId == mapId;
                }).Select(x => (NorveRel.Plate.IBlastHsp) x).ToList();

                var result = Garvanor.Blast.Utils.CreateBlastTrackModel(blastModel.BlastRun, hsps, mapId, blastModel.AllResults);
                // The rebuilt details model is attached so a later CollectTrackProperties can
                // serialize the track again.
                if (result != null)
                    result.BlastDetailsModel = blastModel;

                return result;
            }

            return null;
        }

        // Serializes the blast response as compressed text.
        private static byte[] SerializeBlastModel(BlastDetailsModel blastModel)
        {
            // Reads the blast response as text; a null response leaves the caller storing no
            // custom data.
            var response = Garvanor.Blast.Utils.ReadFileFromBlastDetailsModel(blastModel, false);
            if (response == null)
                return null;

            return QualaraUtil.Compress(response);
        }

        // Deserialize
        [CanBeNull]
        private static BlastDetailsModel DeserializeBlastModel(byte[] serialized)
        {
            var decompressedText = QualaraUtil.DecompressText(serialized);
            // Parsed from the decompressed text; a missing blast list makes the whole result null
            // instead of an empty model.
            var blastResultData = new BlastResultData(BlastUtils.ParseBlastResponseString(decompressedText));
            if (blastResultData?.BlastList == null)
                return null;

            var resultMeta = new BlastResultMeta();
            resultMeta.InitializeFromData(blastResultData);

            var taskModel = new BlastDetailsModel(resultMeta);
            Garvanor.Blast.Utils.PopulateBlastDetailsModel(taskModel, ref blastResultData, null, null);
            // The original text is kept on the model so it can be re-read and recompressed when
            // bookmarked again.
            taskModel.BlastResponseText = decompressedText;

            return taskModel;
        }
    }
}
