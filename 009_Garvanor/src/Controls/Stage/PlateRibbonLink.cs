/*
 * Wraps a PlateLink so that two links count as equal when PlateLink.Matches says so, letting the
 * wrapper serve as a key in equality-based collections.
 */
using System;
using LandaNor.EngineLib;

namespace Garvanor.Controls.Stage
{
	internal struct PlateRibbonLink : IEquatable<PlateRibbonLink>
	{
		public readonly PlateLink Link;

		public PlateRibbonLink( PlateLink link )
		{
			Link = link;
		}

		public bool Equals( PlateRibbonLink other )
		{
			return Link.Matches(other.Link);
		}

		public override bool Equals( object obj )
		{
			if (obj == null) return false;
			// Anything other than a boxed PlateRibbonLink, including null, is unequal.
			return obj is PlateRibbonLink && Equals( (PlateRibbonLink)obj );
		}

		public override int GetHashCode()
		{
			return Link.GetHashCode();
		}

		public override string ToString()
		{
			return Link.ToString();
		}
	}
}
