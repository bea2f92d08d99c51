/*
 * Extends a selected annotation with the point coordinates at which it was selected, and notifies
 * bound listeners when those coordinates change. The constructor copies the identifying fields of
 * an existing SelectedAnnotInfo, then sets Coords through the property, so the constructor and
 * later updates take the same path. XText and YText render the coordinates for display.
 */
using System;
using System.Drawing;
using NorveRel;
using System.ComponentModel;
using NorveRel.Expression;
using NorveRel.Search;

namespace Garvanor.Controls.Expression
{
    class SelectedAnnotPointInfo : SelectedAnnotInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Allows up to three decimals and forces no digits: 12.34567 gives "12.346", 0.5 gives
        /// ".5", and 0 gives an empty string.
        /// </summary>
        public const string COORD_FORMAT = "{0:##.###}";
        private PointF coords;
        public PointF Coords
        {
            get { return coords; }
            set
            {
                coords = value;
                // Only the name "Coords" is announced; XText and YText change with it but raise no
                // notification of their own.
                OnPropertyChanged(new PropertyChangedEventArgs("Coords"));
            }
        }

        public string XText
        {
            get
            {
                // PointF.IsEmpty is true when both X and Y are 0, so the origin shows as blank
                // text.
                if (!Coords.IsEmpty)
                {
                    return String.Format(COORD_FORMAT,Coords.X);
                }
                return string.Empty;
            }
        }

        public string YText
        {
            get
            {
                if (!Coords.IsEmpty)
                {
                    return string.Format(COORD_FORMAT, Coords.Y);
                }
                return string.Empty;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
       
        public SelectedAnnotPointInfo(SelectedAnnotInfo annot, PointF coords)
        {
            AnnotId = annot.AnnotId;
            MapId = annot.MapId;
            MapSetId = annot.MapSetId;
            Span = annot.Span;
            Name = annot.Name;
            Function = annot.Function;
            ChromName = annot.ChromName;
            Method = annot.Method;
            Coords = coords;
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

    } // class
} // ns
