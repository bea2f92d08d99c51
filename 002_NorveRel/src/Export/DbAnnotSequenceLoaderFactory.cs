using Qualara.Db;
using Qualara.Db.Factory;
using NorveRel.Sequence;

namespace NorveRel.Export {
	public class DbAnnotSequenceLoaderFactory : IAnnotSequenceLoaderFactory {
		
		public IQualaraDbFactory QualaraDbFactory { get; set; }
		
		public SequenceStore SequenceStore { get; set; }
		
		public IAnnotSequenceLoader CreateAnnotSequenceLoader() {
			// Each call returns a new loader with its own fetcher cache; the QualaraDbFactory property
			// is not passed on.
			return new DbAnnotSequenceLoader { SequenceStore = SequenceStore };
		}
	}
}
