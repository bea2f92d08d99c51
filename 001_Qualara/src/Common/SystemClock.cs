/*
 * Supplies IClock with the real current UTC time.
 */
using System;
using JetBrains.Annotations;

namespace Qualara.Common
{
	[PublicAPI]
	public class SystemClock : IClock
	{
		public DateTime UtcNow
		{
			get { return DateTime.UtcNow; }
		}
	}
}
