/*
 * Implements IPlateDao by passing each call, with its arguments unchanged, as a lambda to the
 * inherited Execute over the daos given to the constructor. Every member has this same shape, so
 * which dao answers and how a failing dao is handled are decided by ChainedDao, not here. A new
 * IPlateDao member needs one more wrapper of the same kind.
 */
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.Plate.Link;

namespace NorveRel.Plate
{
    public class ChainedPlateDao : ChainedDao<IPlateDao>, IPlateDao
    {
        /// <summary>
        /// The daos are handed to the base in the order they are given.
        /// </summary>
        public ChainedPlateDao(params IPlateDao[] daos) : base(daos) { }

        /// <summary>
        /// Leaves the chain as the base's parameterless constructor sets it up.
        /// </summary>
        public ChainedPlateDao() { }

        public PlateData RefinePlateData(PlateData data, IList<NumId> trackIds, LoadPlateOptions requiredItems, LoadPlateOptions optionalItems, Interval nucRange, ICancellableTask status) {
            // The same data, options, range and status objects reach whichever dao Execute
            // invokes.
            return Execute((d) => d.RefinePlateData(data, trackIds, requiredItems, optionalItems, nucRange, status));
        }

        public bool TrackHasQtls(NumId trackId, ICollection<NumId> qtls) {
            return Execute(d => d.TrackHasQtls(trackId, qtls));
        }

        public ICollection<NumId> GetConnectedMarkerIds(NumId fromTrackId, NumId toTrackId) {
            return Execute(d => d.GetConnectedMarkerIds(fromTrackId, toTrackId));
        }
        public bool AnyConnectedMarkerIds(NumId fromTrackId, NumId toTrackId) {
            return Execute(d => d.AnyConnectedMarkerIds(fromTrackId, toTrackId));
        }

        public AnnotAnnotLinkResult GetLinkedAnnotsForTracks(NumId fromTrackId, NumId toTrackId) {
            return Execute(d => d.GetLinkedAnnotsForTracks(fromTrackId, toTrackId));
        }
       
        public IList<TrackRibbonList> LoadSyntenyTrack(NumId fromTrackId) {
            return Execute(d => d.LoadSyntenyTrack(fromTrackId));
        }

        public IList<TrackRibbonList> GetTrackConnectors(NumId fromMapId, NumId toMapId) {
            return Execute(d => d.GetTrackConnectors(fromMapId, toMapId));
        }

        public TrackConnectorRibbonDetails UpdateTrackConnectorDetails(NumId trackRibbonId, TrackConnectorRibbonDetails details) {
            return Execute(d => d.UpdateTrackConnectorDetails(trackRibbonId, details));
        }

        public ICollection<MarkerAnnotLink> GetAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId geneticTrackId) {
            return Execute(d => d.GetAnnotToMarkerConnectorsForTracks(annotTrackId, geneticTrackId));
        }

        public bool AnyAnnotToMarkerConnectorsForTracks(NumId annotTrackId, NumId markerTrackId) {
            return Execute(d => d.AnyAnnotToMarkerConnectorsForTracks(annotTrackId, markerTrackId));
        }

        public bool AnyLinkedAnnots(NumId fromTrackId, NumId toTrackId) {
            return Execute(d => d.AnyLinkedAnnots(fromTrackId, toTrackId));
        }

        public TrackIdLinkMatrix GetAllowedLinks(NumId fromMapId, NumId toMapId) {
            return Execute(d => d.GetAllowedLinks(fromMapId, toMapId));
        }
    }
}
