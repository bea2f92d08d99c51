/*
 * Holds one sample row for an expression table: an id, display columns ordered by Order
 * attributes, an optional cluster number and an expression value. Equality and hashing use only
 * SampleId, so two items with the same id match in sets and dictionaries whatever their other
 * values. Only Cluster raises PropertyChanged; the other properties change silently.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using System;
using System.ComponentModel;
using System.Globalization;

namespace NorveRel.Expression
{
    public class SampleItem : StringQualifierEnabled, INotifyPropertyChanged
    {
        // SampleId column
        [Browsable(false)]
        public NumId SampleId { get; set; }

        // Sample column
        [Order(0)] [DisplayName("Sample Name")]public string SampleName { get; set; }

        // Tissue column
        [Order(1)] public string Tissue { get; set; }

        // Stage column
        [Order(2)] public string Stage { get; set; }
        // Cluster column
        // Not directly bind to the cluster.

        private int? cluster;
        /// <summary>
        /// Formats the cluster with the invariant culture so the text does not vary by locale: 3
        /// becomes "3", and no cluster gives an empty string. It has no setter and raises no change
        /// event of its own.
        /// </summary>
        [Browsable(false)] [Order(3)] public string ClusterString {  get
            {
                return cluster.HasValue ? cluster.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            }
        }
        [Browsable(false)]
        public int? Cluster
        {
            get { return cluster; }
            set
            {
                // Raising only on a real change avoids a notification when the same value, null
                // included, is assigned again.
                if (cluster != value)
                {
                    cluster = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Cluster)));
                }
            }
        }

        // TPM column
        [Order(4)] public float ExprValue { get; set; }

        [Browsable(false)] public NumId IndividualId { get; set; }

        /// <summary>
        /// Starts with an invalid id and an empty name.
        /// </summary>
        public SampleItem() : this(NumId.INVALID_ID, "") { }
        public SampleItem(NumId sampleId, string sampleName)
        {
            SampleId = sampleId;
            SampleName = sampleName;
        }
        public SampleItem(NumId sampleId, string sampleName, string tissue, string stage, float exprValue)
        {
            SampleId = sampleId;
            SampleName = sampleName;
            Tissue = tissue;
            Stage = stage;
            ExprValue = exprValue;
        }

        public bool Equals(SampleItem other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return other.SampleId.Equals(SampleId);
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check means an instance of a derived type never equals a SampleItem
            // here.
            if (obj.GetType() != typeof(SampleItem))
                return false;
            return Equals((SampleItem)obj);
        }
        public override int GetHashCode()
        {
            return SampleId.GetHashCode();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, e);
        }
    }
}
