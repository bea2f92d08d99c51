/*
 * A flat-display SNP track whose tile provider is a SnpTileProvider built from the track's chrom
 * model, controller, NGS DAO and key. The base creates it lazily on first access.
 */
using NorveRel.CommonModels;

namespace Garvanor.Tracks.Snp {
    public class SnpTrackModel : SnpTrackModelBase<Tiles.Snp.SnpTileProvider> {
        public SnpTrackModel(MapModel mapModel, SnpChromModel chromModel, string name, object key) :
            base(mapModel, chromModel, name, key)
        {
            displayMode = DisplayMode.FLAT;
        }

        public SnpTrackModel(SnpChromModel chromModel, object key) :
            this(null, chromModel, "SNP track", key) {}

        /// <summary>
        /// Controller and NgsDao are read when the provider is created, so set them before the
        /// first TileProvider access.
        /// </summary>
        protected override Tiles.Snp.SnpTileProvider CreateTileProvider() {
            return new Tiles.Snp.SnpTileProvider(SnpChromModel, Controller, NgsDao, Key);
        }

        /// <summary>
        /// External file changes are ignored.
        /// </summary>
        public override void HandleExternalFileChanged(object sender, Files.FileRecordEventArgs e) {
        }
    }
}
