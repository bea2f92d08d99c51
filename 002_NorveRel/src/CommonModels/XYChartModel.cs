/*
 * Data model of a scatter chart of named points, with an optional log view, cached bounds and a
 * display mode. Points come from a constructor, from AddPoints or Populate, or from pairing
 * control and treatment features by id in CalcScatterPoints. CalcMinMax must succeed before Width
 * or Height is read. Setting IsLog switches Points to a log-transformed list, and setting Mode
 * raises ModeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class XYChartModel
    {
        /// <summary>
        /// Raw points, always kept.
        /// </summary>
        private List<NamedPoint> points;
        /// <summary>
        /// Log-transformed copy of points. It is built on the first IsLog assignment and never
        /// rebuilt, so points added after that are not in it.
        /// </summary>
        private List<NamedPoint> logPoints;
        /// <summary>
        /// Set by Populate when any raw point has X or Y at or below zero, where the natural log
        /// gives -Infinity or NaN.
        /// </summary>
        public bool IsLogAlready;
        public float? MaxX;
        public float? MaxY;
        public float? MinX;
        public float? MinY;
        private bool isLog;
        public bool IsMazCalculated;

        /// <summary>
        /// Reads return the log list while isLog is true, so callers that modify Points then change
        /// that list rather than the raw one.
        /// </summary>
        public List<NamedPoint> Points
        {
            get { return isLog ? logPoints : points; }
            private set { points = value; }
        }

        public enum Modes
        {
            Diagonal, MA, MAZ
        }

        public bool IsLog
        {
            get { return isLog; }
            set
            {
                // The log list is created on any first assignment, even false.
                if (logPoints == null)
                    logPoints = points.Select(
                        x => new NamedPoint { X = (float)Math.Log(x.X), Y = (float)Math.Log(x.Y), Id = x.Id })
                        .ToList();
                // Only MaxX is cleared. The other bounds stay until CalcMinMax runs again.
                MaxX = null;
                isLog = value;
            }
        }

        private Modes _mode;

        public event EventHandler ModeChanged;

        public Modes Mode
        {
            get { return _mode; }
            // ModeChanged is raised on every assignment, even when the value is the same.
            set
            {
                _mode = value;
                ModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler PointsLoaded;

        public float Width
        {
            get
            {
                // Throws until CalcMinMax has set both bounds, or again after an IsLog assignment
                // has cleared MaxX.
                if (!MaxX.HasValue || !MinX.HasValue)
                    throw new InvalidOperationException("Max or Min is not defined");
                return MaxX.Value - MinX.Value;
            }
        }

        public float Height
        {
            get
            {
                if (!MaxY.HasValue || !MinY.HasValue)
                    throw new InvalidOperationException("Max or Min is not defined");
                return MaxY.Value - MinY.Value;
            }
        }

        public XYChartModel(List<NamedPoint> points)
        {
            Points = points;
        }

        public XYChartModel() : this(new List<NamedPoint>())
        {
        }

        /// <summary>
        /// Appends to whichever list Points returns at the moment, which is the log list while
        /// IsLog is true.
        /// </summary>
        public void AddPoints(IEnumerable<NamedPoint> pointsToAdd)
        {
            Points.AddRange(pointsToAdd);
        }

        public void Populate<T>(IDictionary<NumId, T> controls, IDictionary<NumId, T> treatments)
            where T : IExpressionFeature
        {
            Populate(CalcScatterPoints(controls, treatments));
        }

        public void Populate(IEnumerable<NamedPoint> newPoints)
        {
            QualaraUtil.AddRange(Points, newPoints);
            // The check runs over all raw points, not only the new ones. Once set, the flag is
            // never cleared here.
            if (points.Any(x=>x.X<=0 || x.Y<=0))
                IsLogAlready = true;
        }

        /// <summary>
        /// Inner join on feature id: X comes from the control, Y from the treatment, and Id is the
        /// treatment's FeatureId. Example: controls {1: 2.0, 2: 4.0} and treatments {2: 8.0, 3:
        /// 1.0} give one point, (4.0, 8.0). The capacity is the smaller count, the most matches
        /// possible.
        /// </summary>
        public static ICollection<NamedPoint> CalcScatterPoints<T>(IDictionary<NumId, T> controlFeatures,
            IDictionary<NumId, T> treatmentFeatures) where T : IExpressionFeature
        {
            var res = new List<NamedPoint>(Math.Min(controlFeatures.Count, treatmentFeatures.Count));
            foreach (var x in controlFeatures)
            {
                var feature1Id = x.Key;
                T feature2;
                if (!treatmentFeatures.TryGetValue(feature1Id, out feature2)) continue;
                var point = new NamedPoint { X = x.Value.Expression, Y = feature2.Expression, Id = feature2.FeatureId };
                res.Add(point);
            }
            return res;
        }

        /// <summary>
        /// Returns false and leaves the old bounds in place when there are no points. Otherwise it
        /// sets all four from the current Points view, raw or log.
        /// </summary>
        public bool CalcMinMax()
        {
            if (Points.Count == 0)
                return false;
            MaxY = Points.Max(p => p.Y);
            MaxX = Points.Max(p => p.X);
            MinX = Points.Min(p => p.X);
            MinY = Points.Min(p => p.Y);
            return true;
        }
    }
}
