using System;
using System.Collections.Generic;
using System.IO;
using ServiceStack;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Bookmarks;
using static NorveRel.CommonModels.Maps;
using TorleNex.MatrixChart;

namespace Garvanor.Controls.SyntenyMatrix {
    /// <summary>
    /// State in Synteny Matrix, which is saved in bookmark
    /// </summary>
    internal class SyntenyMatrixBookmarkState : IBookmarkState, IStreamSerializable, ICloneable, IEquatable<SyntenyMatrixBookmarkState> {
        /// <summary>
        /// The latest version of the class.
        /// </summary>
        private const int LATEST_VERSION = 1;

        /// <summary>
        /// A stream version of this object. A stored state is restored only if its version matches the latest version
        /// </summary>
        private int Version { get; set; }

        /// <summary>
        /// Map set id of x axis
        /// </summary>
        public NumId XMapSetId { get; set; }

        /// <summary>
        /// Map set id of y axis
        /// </summary>
        public NumId YMapSetId { get; set; }

        /// <summary>
        /// Map set name of x axis
        /// </summary>
        public string XMapSetName { get; set; }

        /// <summary>
        /// Map set name of y axis
        /// </summary>
        public string YMapSetName { get; set; }
        /// <summary>
        /// Track name on x axis
        /// </summary>
        public string XTrackName { get; set; }

        /// <summary>
        /// Track name on y axis
        /// </summary>
        public string YTrackName { get; set; }

        /// <summary>
        /// Track type on which is the chart
        /// </summary>
        public TrackType TrackType { get; set; }

        /// <summary>
        /// Line ids of x axis
        /// </summary>
        public IList<NumId> XLineIds { get; set; }

        /// <summary>
        /// Line ids of y axis
        /// </summary>
        public IList<NumId> YLineIds { get; set; }

        /// <summary>
        /// Multiple plotting animation info
        /// </summary>
        public AnimationState MultiPlotState { get; set; }

        /// <summary>
        /// Current multiple plotting animation display width
        /// </summary>
        public int MultiPlotWidth { get; set; }

        /// <summary>
        /// Current multiple plotting animation display height
        /// </summary>
        public int MultiPlotHeight { get; set; }

        /// <summary>
        /// The state of the synteny matrix control
        /// </summary>
        public SyntenyMatrixControlState SyntenyMatrixControlState { get; set; }

        /// <summary>
        /// Creates a state with the latest version
        /// </summary>
        public SyntenyMatrixBookmarkState() {
            // New states carry the latest version, which ReadBytes requires of a stored state.
            Version = LATEST_VERSION;
        }


        #region IStreamSerializable members
        /// <inheritdoc />
        public void WriteBytes(Stream outputStream) {
            // The whole state is written as one JSON string, which ReadBytes reads back.
            SerializationUtils.WriteString(outputStream, this.ToJson());
        }

        /// <inheritdoc />
        public void ReadBytes(Stream inputStream) {
            var json = SerializationUtils.ReadString(inputStream);
            // An empty or missing string restores nothing, so the object keeps the values it
            // already had.
            if (!string.IsNullOrEmpty(json)) {
                var state = json.FromJson<SyntenyMatrixBookmarkState>();
                if (state != null && state.Version == LATEST_VERSION) {
                    // Only a stored state with the latest version is copied in. A null result or
                    // another version leaves this object with its current values.
                    ReflectionUtils.MemberwiseCopy(this, state);
                }
            }
        }
        #endregion

        #region ICloneable members
        /// <summary>
        /// Create clone of this state
        /// </summary>
        /// <returns>The clone</returns>
        public object Clone() {
            var ret = (SyntenyMatrixBookmarkState)this.MemberwiseClone();
            // MemberwiseClone copies references, so the animation state is cloned on its own to
            // keep the copies apart. The line id lists and the control state are still shared with
            // the original.
            ret.MultiPlotState = (AnimationState)this.MultiPlotState?.Clone();
            return ret;
        }
        #endregion

        #region IEquatable members
        /// <inheritdoc />
        public bool Equals(SyntenyMatrixBookmarkState other) {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            // The animation state, the display width and height, and the control state are not
            // compared, so states that differ only in these count as equal. The line id lists go
            // through object.Equals, which for a plain List is true only for the same instance.
            return (Version == other.Version)
                && XMapSetId.Equals(other.XMapSetId)
                && YMapSetId.Equals(other.YMapSetId)
                && string.Equals(XMapSetName, other.XMapSetName)
                && string.Equals(YMapSetName, other.YMapSetName)
                && string.Equals(XTrackName, other.XTrackName)
                && string.Equals(YTrackName, other.YTrackName)
                && TrackType == other.TrackType
                && object.Equals(XLineIds, other.XLineIds)
                && object.Equals(YLineIds, other.YLineIds);
        }

        /// <inheritdoc />
        public override bool Equals(object obj) {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type must match, so an instance of a derived type is never equal to this
            // one.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((SyntenyMatrixBookmarkState)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode() {
            unchecked {
                // The hash uses the same fields as Equals, so equal states hash equally. The
                // unchecked block lets the multiplications by 397 wrap on overflow instead of
                // throwing.
                var hashCode = Version;
                hashCode = (hashCode * 397) ^ XMapSetId.GetHashCode();
                hashCode = (hashCode * 397) ^ YMapSetId.GetHashCode();
                hashCode = (hashCode * 397) ^ (XMapSetName != null ? XMapSetName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (YMapSetName != null ? YMapSetName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (XTrackName != null ? XTrackName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (YTrackName != null ? YTrackName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)TrackType;
                hashCode = (hashCode * 397) ^ (XLineIds != null ? XLineIds.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (YLineIds != null ? YLineIds.GetHashCode() : 0);
                return hashCode;
            }
        }
        #endregion



    }
}
