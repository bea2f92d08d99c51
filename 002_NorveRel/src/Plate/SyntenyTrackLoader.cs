/*
 * Loads a track's synteny ribbon lists from SyntenyDb and wraps them with the requested range and
 * the track's cache category. Validation checks only the genome DNA id, while loading also needs a
 * track id.
 */
using System;
using System.Collections.Generic;
using Qualara.Cache;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db.Factory;
using NorveRel.CommonModels;

namespace NorveRel.Plate {
	public class SyntenyTrackLoader : ITrackLoader {

		public void Validate(IMapItem mapItem, TrackInfo trackInfo) {
			if (!mapItem.GenomeDnaId.IsValid) {
				throw new ArgumentException("mapItem.GenomeDnaId is invalid", nameof(mapItem));
			}
		}

		public ITrackData LoadHighRes(Qualara.Db.IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem, TrackInfo trackInfo, Interval nucRange = null) {
			IList<TrackRibbonList> syntenies = null;
			// Without a track id, or when the database returns null, an empty list is stored, so
			// HasHighRes still reports true.
			if (trackInfo.TrackId.HasValue) {
				syntenies = NorveRel.Synteny.SyntenyDb.LoadSyntenyTrack(conn.Db, trackInfo.TrackId.Value);
			}
			return new SyntenyTrackData {
				Syntenys = syntenies ?? new List<TrackRibbonList>(),
				NucRange = nucRange,
				CacheCategory = trackInfo.ToCacheCategory()
			};
		}
	}
}
