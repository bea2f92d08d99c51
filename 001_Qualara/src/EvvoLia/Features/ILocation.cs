/*
 * Location with a start and an end that also enumerates nested locations.
 */
using System.Collections.Generic;

namespace EvvoLia.Features
{
	public interface ILocation : IEnumerable<ILocation>
	{
		int Start { get; }
		int End { get; }
	}
}
