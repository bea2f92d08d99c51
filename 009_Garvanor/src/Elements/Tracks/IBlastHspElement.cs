/*
 * Stackable BLAST HSP element that holds its hit, nucleotide span and percent identity.
 * UpdateScale takes a scale and the parent's screen rectangle, and CachedScreenRect is settable
 * apart from the read-only ScreenRect.
 */
using System.Drawing;
using Qualara.Common;
using NorveRel.Plate;
using Garvanor.Elements.Collapse;

namespace Garvanor.Elements.Tracks
{
    public interface IBlastHspElement : IStackableElement
    {
        BlastHit Hit { get; }
        Interval NucSpan { get; }
        double PercentIdentity { get; }
        void UpdateScale(float scale, Rectangle parentScreenRect);
        Rectangle CachedScreenRect { get; set; }
        Rectangle ScreenRect { get; }
        bool IsHighlighted { get; set; }
    }
}
