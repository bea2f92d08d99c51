/*
 * Wraps a BlastHspResult as an IHit, so the hit map can place it by Left and Right and shade it by
 * PercentIdentity.
 */
using NorveRel.Blast;
using NorveRel.Search;
using Qualara.Db;

namespace Garvanor.Forms.BlastRun {
	public struct BlastHspHit : IHit {
		public readonly BlastHspResult hspResult;

		public NumId Id { get { return hspResult.Id; } }
		public double Left { get { return hspResult.Left; } }
		public double Right { get { return hspResult.Right; } }
		public double PercentIdentity { get { return hspResult.PercentIdentity; } }

		public BlastHspHit(BlastHspResult hspResult) {
			this.hspResult = hspResult;
		}
	}
}
