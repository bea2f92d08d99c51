/*
 * Defines the members of a scored, selectable marker interval, and a concrete class built on the
 * double-valued IntervalD. MarkerIntervalModel adds the marker and mapping ids, score, selection
 * and colour. It exposes integer base-pair views of the bounds, and AdjustForBp returns a copy
 * shifted one position to the left.
 */
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace NorveRel.CommonModels
{
    public interface IMarkerIntervalModel
    {
        string Name { get; }
        NumId MarkerId { get; }
        double Start { get; }
        double End { get; }
        double Length { get; }
        double? Score { get; }
        bool Selected { get; set; }
    }

    public partial interface IBpMarkerIntervalModel : IMarkerIntervalModel
    {
    }

    public class MarkerIntervalModel : IntervalD, IBpMarkerIntervalModel
    {
        public NumId MarkerId { get; set; }
        public NumId MappingId { get; set; }

        public virtual string GetSource()
        {
            return null;
        }

        public double? Score { get; set; }

        public bool Selected { get; set; }

        public Color Color { get; set; } = Color.Empty;

        public MarkerIntervalModel(NumId markerId, double start, double end, double? score = null)
            : base(start, end)
        {
            MarkerId = markerId;
            Score = score;
            Selected = false;
        }

        public MarkerIntervalModel()
        {

        }

        /// <summary>
        /// Reading truncates toward zero through the int cast, so a Start of 12.7 gives 12; writing
        /// stores the int as a double.
        /// </summary>
        public int BpLeft
        {
            get { return (int)Start; }
            set { Start = value; }
        }

        public int BpRight
        {
            get { return (int)End; }
            set { End = value; }
        }

        /// <summary>
        /// Truncates Length; how Length relates to Start and End is defined by IntervalD.
        /// </summary>
        public int BpLength
        {
            get { return (int)Length; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual MarkerIntervalModel AdjustForBp()
        {
            // Builds a new object instead of changing this one and shifts both bounds down by one,
            // so 101..200 becomes 100..199. Name, MappingId, Selected and Color are carried over.
            return new MarkerIntervalModel(MarkerId, Start - 1, End - 1, Score)
            {
                Name = Name,
                MappingId = MappingId,
                Selected = Selected,
                Color = Color
            };
        }
    }
}
