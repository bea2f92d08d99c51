using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.MultiMap;
using JetBrains.Annotations;

namespace NorveRel.Plate {
    //interface needed to simplify querying by blast pages and such-like
    /// <summary>
    /// This interface could probably use some work, since the whole dna lib concept was added on later...Probably better to have the consumers
    /// provide a grouping based on the library name.  Also, DNALib name is no longer unique, really there is no good way to find a single library
    /// anywhere, other than by GenomeDna.
    /// </summary>
    public interface IPlateDao : IDao {
        /// <summary>
        /// Starts from oldData and returns refined data. status allows the operation to be
        /// cancelled.
        /// </summary>
        PlateData RefinePlateData(PlateData oldData, IList<NumId> trackIds, LoadPlateOptions requiredItems,
                                  LoadPlateOptions optionalItems, Interval nucRange, ICancellableTask status);
        bool TrackHasQtls(NumId trackId, ICollection<NumId> qtls);
        ICollection<NumId> GetConnectedMarkerIds(NumId fromTrackId, NumId toTrackId);
        /// <summary>
        /// The Any* methods ask whether something exists, while the Get* methods return the data
        /// itself.
        /// </summary>
        bool AnyConnectedMarkerIds(NumId fromTrackId, NumId toTrackId);

        bool AnyAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId markerTrackId);
        ICollection<MarkerAnnotLink> GetAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId geneticTrackId);
        bool AnyLinkedAnnots(NumId fromTrackId, NumId toTrackId);
        AnnotAnnotLinkResult GetLinkedAnnotsForTracks(NumId fromTrackId, NumId toTrackId);
        IList<TrackRibbonList> LoadSyntenyTrack(NumId fromTrackId);
        //Loads ribbons for a single given connector between two maps
        //Used by the track connector viewer
        IList<TrackRibbonList> GetTrackConnectors(NumId fromMapId, NumId toMapId);
        /// <summary>
        /// details is CanBeNull.
        /// </summary>
        TrackConnectorRibbonDetails UpdateTrackConnectorDetails(NumId trackRibbonId, [CanBeNull] TrackConnectorRibbonDetails details);

		/// <summary>
		/// Returns the allowed track links between the two maps, in the direction fromMapId to
		/// toMapId.
		/// </summary>
		Link.TrackIdLinkMatrix GetAllowedLinks(NumId fromMapId, NumId toMapId);

	}

}
