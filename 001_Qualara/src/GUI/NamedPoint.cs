/*
 * Holds a floating-point X and Y position together with a NumId.
 */
using Qualara.Db;

namespace Qualara.GUI
{
    public class NamedPoint
    {
        public float X { get; set; }
        public float Y { get; set; }
        public NumId Id { get; set; }
    }
}
