/*
 * Declares data access for grouping a track's annotations under gene names and maintaining those
 * groups. Most operations take the same three optional filters (organism name, map set accession
 * and track name), so counting, erasing, listing and updating can be narrowed to the same scope.
 * Errors go to a logger that can only be set.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using System;
using Qualara.Threading;
using JetBrains.Annotations;

namespace NorveRel.Annot {
    public interface IAnnotGroupDao : IDao {
        /// <summary>
        /// Write-only and marked CanBeNull, so the logger may be left unset.
        /// </summary>
        [CanBeNull]
        IMessageLogger ErrorLogger { set; }

        void EraseOldGroups(
            string organismName = null,
            string mapSetAccession = null,
            string trackName = null
        );

        int GetAnnotationCount(
            string organismName = null,
            string mapSetAccession = null,
            string trackName = null,
            bool replace = false
        );

        /// <summary>
        /// The default strand, DIR | OPP, asks for groups on both strands.
        /// </summary>
        IList<AnnotNameInfo> LoadGroupsForTrack(NumId trackId, ORI strand = ORI.DIR | ORI.OPP);

        /// <summary>
        /// Takes extra gene name qualifiers alongside the strand; whereGroupIsNull defaults to
        /// true, as in both GetTrackIdList overloads.
        /// </summary>
        IEnumerable<AnnotShortInfo> GetAnnotationsWithNamesForTrack(NumId trackId, ORI strand, IList<string> extraGeneNameQualifiers, bool whereGroupIsNull = true);

        IEnumerable<NumId> GetTrackIdList(
            string organismName = null,
            string mapSetAccession = null,
            string trackName = null,
            bool whereGroupIsNull = true);

        /// <summary>
        /// Overload that picks the map set by id instead of by organism name and accession.
        /// </summary>
        IEnumerable<NumId> GetTrackIdList(
            NumId mapSetId,
            string trackName = null,
            bool whereGroupIsNull = true);

        IEnumerable<TrackShortInfo> GetTrackShortInfoList(
            string organismName = null,
            string mapSetAccession = null,
            string trackName = null);

        /// <summary>
        /// Returns throughput progress and reports through the given cancellable task. The lenient,
        /// replace and readOnly switches all default to false, and groupNameQualifier defaults to
        /// an empty string, not null.
        /// </summary>
        ThroughputProgressInfo UpdateGroups(
            IList<string> geneNameQualifiers = null,
            string groupNameQualifier = "",
            string organismName = null,
            string mapSetAccession = null,
            string trackName = null,
            bool lenient = false,
            bool replace = false,
            bool readOnly = false,
            ICancellableTask status = null
        );
    }


    /// <summary>
    /// Value type that bundles a track's id and name with the id, name and accession of its map set
    /// and of its map.
    /// </summary>
    public struct TrackShortInfo {
        public NumId TrackId;
        public string Name;
        public NumId MapSetId;
        public string MapSetName;
        public string MapSetAccession;
        public NumId MapId;
        public string MapName;
        public string MapAccession;
    }
}
