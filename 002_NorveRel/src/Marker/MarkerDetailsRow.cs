using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Qualara.Db;
using Qualara.Db.Query;

namespace NorveRel.Marker
{
    /// <summary>
    /// Only Start and End raise PropertyChanged, so a bound form refreshes on position changes
    /// alone. Edits to the other properties are not announced.
    /// </summary>
    public class MarkerDetailsRow : StringQualifierEnabled, INotifyPropertyChanged
    {
        /// <summary>
        ///     Name of the marker from the database
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Marker id from the database
        /// </summary>
        public NumId MarkerId { get; set; }

        /// <summary>
        /// Organism name 
        /// </summary>
        public String OrganismName { get; set; }
        /// <summary>
        /// Marker type/protocol where the marker is from.
        /// </summary>
        public String MarkerType { get; set; }
        /// <summary>
        /// Aliases of the marker in comma separated format.
        /// </summary>
        public String Names { get; set; }
        private float? start = null;
        /// <summary>
        /// Marker Start Pos
        /// </summary>
        public float? Start {
            get { return start;  }
            // Raises the event on every set, even when the value is unchanged.
            set { start = value;
                OnPropertyChanged();
            } }

        private float? end = null;
        /// <summary>
        ///     Marker End Pos on the mapping
        /// </summary>
        public float? End {
            get { return end; }
            set
            {
                end = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Mapping for the marker.
        /// </summary>
        [Browsable(false)]
        public NumId? MappingId { get; set; }
        /// <summary>
        ///     DNA sequences of the markes
        /// </summary>
        public IDictionary<string, string> Sequences { get; set; }
        public MarkerDetailsRow()
        {
            // Starts empty rather than null, so sequences can be added right away.
            Sequences = new Dictionary<string, string>();
        }
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// CallerMemberName fills in "Start" or "End" from the calling setter.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
