/*
 * Describes a sequence feature by key, location and a lookup of qualifier values by name;
 * FrameMode lists InFrame, two offsets and OffFrame.
 */
using System.Linq;

namespace EvvoLia.Features
{
    public enum FrameMode : int { InFrame, Offset1, Offset2, OffFrame }

    public interface IFeature
    {
        string Key { get; }
        ILocation Location { get; }
        ILookup<string, object> Qualifiers { get; }

        string ToString(string format);
    }
}
