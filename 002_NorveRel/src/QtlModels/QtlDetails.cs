using Qualara.Common;
using Qualara.Db;
using System;

namespace NorveRel.QtlModels
{
    /// <summary>
    /// Detail view of a single QTL. Positions are nullable, and which ones are set depends on
    /// OpenEnd.
    /// </summary>
    public class QtlDetails : ICloneable
    {
        /// <summary>
        /// Explicit peak position; while it is null, PrecisePeakPos is computed from the range.
        /// </summary>
        private double? _precisePeakPos = null;

        public NumId QtlId
        {
            get;
            set;
        }

        public string QtlName
        {
            get;
            set;
        }

        public string QtlDescription
        {
            get;
            set;
        }

        /// <summary>
        /// This value may or may not be set
        /// if it is null, then the QTL has an open start type
        /// </summary>
        public double? StartPos
        {
            get;
            set;
        }

        /// <summary>
        /// This value may or may not be set
        /// </summary>
        public double? EndPos
        {
            get;
            set;
        }

        /// <summary>
        /// Human-readable location used in the detail pane and report interface
        /// </summary>
        [Obsolete("Use StartPos and EndPos instead")]
        public string Location
        {
            get;
            set;
        }

        public string LeftMarker
        {
            get;
            set;
        }

        public NumId? LeftMarkerId
        {
            get;
            set;
        }

        public string RightMarker
        {
            get;
            set;
        }

        public NumId? RightMarkerId
        {
            get;
            set;
        }

        public string PeakMarker
        {
            get;
            set;
        }

        public NumId? PeakMarkerId
        {
            get;
            set;
        }

        public string MapOrganism
        {
            get;
            set;
        }

        public string MapSetName
        {
            get;
            set;
        }

        public string MapName
        {
            get;
            set;
        }

        public NumId? StudyId
        {
            get;
            set;
        }

        public string StudyName
        {
            get;
            set;
        }

        public string StudyDescription
        {
            get;
            set;
        }

        public string Source
        {
            get;
            set;
        }

        public string Treatment
        {
            get;
            set;
        }

        public string Genotype
        {
            get;
            set;
        }

        public string MaleParent
        {
            get;
            set;
        }

        public string FemaleParent
        {
            get;
            set;
        }

        /// <summary>
        /// This value may or may not be set
        /// </summary>
        public double? ExtStartPos
        {
            get;
            set;
        }

        /// <summary>
        /// This value may or may not be set
        /// </summary>
        public double? ExtEndPos
        {
            get;
            set;
        }

        /// <summary>
        /// This value may or may not be set
        /// </summary>
        public float? Lod
        {
            get;
            set;
        }

        public string LodCode
        {
            get;
            set;
        }

        /// <summary>
        /// Crop trait Id
        /// </summary>
        public NumId TraitId
        {
            get;
            set;
        }

        /// <summary>
        /// Peak position is the relative position of QTL peak within start and end
        /// * PeakPos = 1 means that end of peak is at the end of start-end range
        /// * PeakPos = 0 means peak is at the start of start-end range
        /// </summary>
        public double? PeakPos
        {
            get;
            set;
        }

        /// <summary>
        /// Calculates pecise peak position depending on StartPos, EndPos, and PeakPos props.
        /// </summary>
        public double? PrecisePeakPos
        {
            get
            {
                // Example: StartPos 10, EndPos 20 and PeakPos 0.25 give 12.5. A set value is
                // returned only when it is non-null.
                if (!_precisePeakPos.HasValue && StartPos.HasValue && EndPos.HasValue && PeakPos.HasValue)
                {
                    return StartPos.Value + (EndPos.Value - StartPos.Value) * PeakPos.Value;
                }
                return _precisePeakPos;
            }
            set
            {
                _precisePeakPos = value;
            }
        }

        public string AccessionNo
        {
            get;
            set;
        }

        public string DistanceUnit
        {
            get;
            set;
        }

        public NumId MapId
        {
            get;
            set;
        }

        public QtlModel.OpenEndType OpenEnd
        {
            get;
            set;
        }

        /// <summary>
        /// Shallow copy: reference fields such as strings are shared with the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Normalises positions so that an open side is null. The single known point becomes the
        /// peak or the remaining bound.
        /// </summary>
        public void RearrangePositionsDependingOnOpenEndType()
        {
            if (OpenEnd == QtlModel.OpenEndType.OpenBoth)
            {
                // With both ends open, only a peak remains, taken from StartPos and then EndPos if
                // no peak exists.
                if (!_precisePeakPos.HasValue)
                {
                    PrecisePeakPos = PrecisePeakPos ?? StartPos ?? EndPos;
                }
                StartPos = null;
                EndPos = null;
            }
            else if (OpenEnd == QtlModel.OpenEndType.OpenStart)
            {
                // Missing bounds fall back to PrecisePeakPos. If start equals end there is no separate
                // peak, e.g. 5 and 5 give peak null and end 5.
                double? start = StartPos ?? PrecisePeakPos;
                double? end = EndPos ?? PrecisePeakPos;
                if (start.HasValue && end.HasValue && QualaraUtil.DoublesEqual(start.Value, end.Value))
                {
                    start = null;
                }
                StartPos = null;
                PrecisePeakPos = start;
                EndPos = end;
            }
            else if (OpenEnd == QtlModel.OpenEndType.OpenEnd)
            {
                // Mirror of the open-start case: start is kept, and the peak is dropped when it
                // would equal the start.
                double? start = StartPos ?? PrecisePeakPos;
                double? end = EndPos ?? PrecisePeakPos;
                if (start.HasValue && end.HasValue && QualaraUtil.DoublesEqual(start.Value, end.Value))
                {
                    end = null;
                }
                StartPos = start;
                PrecisePeakPos = end;
                EndPos = null;
            }
        }

    }
}
