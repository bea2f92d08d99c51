/*
 * Mutable value type that holds a point, its previous point, three flags and a bar; assigning it
 * copies all fields.
 */
using System.Drawing;

namespace NorveRel.QuantModels
{
    public struct DoublePoint
    {
        public Point CurPoint;
        public Point PrePoint;
        public bool Sparsed;
        public bool Overlapped;
        public bool VirtualPoint;
        public FatBar CurBar;
    }
}
