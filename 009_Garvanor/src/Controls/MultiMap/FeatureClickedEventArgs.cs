/*
 * Carries a variety line and a line feature together as event data, both fixed at construction.
 */
using System;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
	public class FeatureClickedEventArgs : EventArgs
	{
		public readonly IVarietyLine Line;
		public readonly ILineFeature Feature;

		public FeatureClickedEventArgs(IVarietyLine line, ILineFeature feature)
		{
			Line = line;
			Feature = feature;
		}
	}
}
