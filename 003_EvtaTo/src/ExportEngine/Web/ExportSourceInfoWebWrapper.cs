using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;

namespace EvtaTo.ExportEngine.Web
{
    /// <summary>
    /// Wrapper around export source information suitable for serialization.
    /// </summary>
    public class ExportSourceInfoWebWrapper : IExportSourceInfo, ICloneable, IEquatable<IExportSourceInfo>
    {
        #region Contructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportSourceInfoWebWrapper"/> class.
        /// </summary>
        public ExportSourceInfoWebWrapper()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportSourceInfoWebWrapper"/> class.
        /// </summary>
        /// <param name="exportSourceInfo">The export source information.</param>
        public ExportSourceInfoWebWrapper(IExportSourceInfo exportSourceInfo)
        {
            // A null source leaves every property at its default, including a null IdentifierList.
            if (exportSourceInfo != null)
            {
                UpdateState(exportSourceInfo);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the type of the export source.
        /// </summary>
        /// <value>
        /// The type of the export source
        /// </value>
        public ExportSourceType SourceType { get; set; }

        /// <summary>
        /// Gets or sets the DistanceUnit <see cref="IExportSourceInfo"/>.
        /// </summary>
        /// <value>
        /// The Unit of Distance
        /// </value>
        public DistanceUnitTypes DistanceUnit { get; set; }
        /// <summary>
        /// Gets or sets the map set ID containining the map being examined (if any).
        /// </summary>
        /// <value>
        /// The map set ID.
        /// </value>
        public NumId MapSetId { get; set; }

        /// <summary>
        /// Gets or sets the name of the track ID if source type is specified as a genomic
        /// marker, genomic feature, genomic marker map or genomic feature map.
        /// </summary>
        /// <value>
        /// The name of the track.
        /// </value>
        public string TrackName { get; set; }

        /// <summary>
        /// Gets or sets the track id if source type is specified as a genomic
        /// marker, genomic feature, genomic marker map or genomic feature map.
        /// </summary>
        /// <value>
        /// The track id.
        /// </value>
        public NumId TrackId { get; set; }

        /// <summary>
        /// Gets or sets the map ID containing the map being examined (if any).
        /// </summary>
        /// <value>
        /// The map ID.
        /// </value>
        public NumId MapId { get; set; }

        /// <summary>
        /// Gets or sets the method of sampling used in constructing the map (if any).
        /// </summary>
        /// <value>
        /// The method.
        /// </value>
        public string Method { get; set; }

        /// <summary>
        /// Gets or sets the region of the map being examined (if any).
        /// </summary>
        /// <value>
        /// The map region.
        /// </value>
        public IntervalD MapRegion { get; set; }

        /// <summary>
        /// Gets or sets an <see cref="IEnumerable{T}"/> of numeric identifiers to include for this
        /// request.
        /// </summary>
        /// <value>
        /// The numeric identifiers.
        /// </value>
        public IList<NumId> NumIdIdentifiers
        {
            // Returns a live filtered view of IdentifierList, or null when there is no list at
            // all.
            get
            {
                return GetIdentifiers<NumId>();
            }
            set
            {
                // Assigning appends rather than replaces: setting the same list twice duplicates
                // its entries. Null removes only entries of that element type.
                SetIdentifierData(value);
            }
        }

        /// <summary>
        /// Gets or sets an <see cref="IList{T}"/> of string identifiers to include for this
        /// request.
        /// </summary>
        /// <value>
        /// The string identifiers.
        /// </value>
        public IList<string> StringIdentifiers
        {
            get
            {
                return GetIdentifiers<string>();
            }
            set
            {
                SetIdentifierData(value);
            }
        }
        
        /// <summary>
        /// Gets the heterogeneous list of identifiers.
        /// </summary>
        /// <value>
        /// The identifier list.
        /// </value>
        public IList<object> IdentifierList { get; set; }

        #endregion

        /// <summary>
        /// IdentifierList is shared by reference with the source, not copied, so changes through
        /// either object affect both.
        /// </summary>
        public void UpdateState(IExportSourceInfo exportSourceInfo)
        {
            SourceType = exportSourceInfo.SourceType;
            MapSetId = exportSourceInfo.MapSetId;
            TrackName = exportSourceInfo.TrackName;
            TrackId = exportSourceInfo.TrackId;
            MapId = exportSourceInfo.MapId;
            Method = exportSourceInfo.Method;
            MapRegion = exportSourceInfo.MapRegion;
            IdentifierList = exportSourceInfo.IdentifierList;
            DistanceUnit = exportSourceInfo.DistanceUnit;
        }

        private IList<T> GetIdentifiers<T>()
        {
            if (IdentifierList != null)
            {
                // The adapter presents only the elements of type T from the shared heterogeneous
                // list.
                return new HeteroListAdapter<object, T>(IdentifierList);
            }

            return null;
        }
      
        private void SetIdentifierData<T>(IList<T> value)
        {
            if (value == null)
            {
                if (IdentifierList == null)
                {
                    return;
                }

                // Snapshot with ToList first so elements can be removed without changing the
                // collection being enumerated.
                foreach (var o in IdentifierList.Where(l => l is T).ToList())
                {
                    IdentifierList.Remove(o);
                }
            }
            else
            {
                if (IdentifierList == null)
                {
                    IdentifierList = new List<object>();
                }

                // Appends to whatever is already present; callers wanting a replacement must clear
                // the type first by assigning null.
                IdentifierList.AddRange(value);
            }
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone copies references, so the identifier list is replaced with a copy to
            // avoid sharing it with the original.
            ExportSourceInfoWebWrapper clone = MemberwiseClone() as ExportSourceInfoWebWrapper;
            clone.IdentifierList = IdentifierList == null ? null : IdentifierList.ToList();
            // make sure these get copied properly

            clone.NumIdIdentifiers = NumIdIdentifiers == null ? null : NumIdIdentifiers.ToList();
            // Each identifier setter appends to the already copied IdentifierList, so the list is
            // copied again afterwards to hold each identifier once.
            clone.StringIdentifiers = StringIdentifiers == null ? null : StringIdentifiers.ToList();
            clone.IdentifierList = IdentifierList == null ? null : IdentifierList.ToList();
            return clone;
        }
        
        /// <summary>
        /// Gets a copy of this instance with the cotents of the <see cref="IdentifierList" />
        /// replaced by the specified list.
        /// </summary>
        /// <param name="identifierList">The identifier list.</param>
        public IExportSourceInfo ReplaceIdentifierList(IList<object> identifierList)
        {
            return new ExportSourceInfoWebWrapper
            {
                IdentifierList = identifierList,
                DistanceUnit = DistanceUnit,
                MapId = MapId,
                MapRegion = MapRegion,
                MapSetId = MapSetId,
                Method = Method,
                SourceType = SourceType,
                TrackId = TrackId,
                TrackName = TrackName
            };
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            return obj is IExportSourceInfo && Equals((IExportSourceInfo)obj);
        }

        /// <summary>
        /// Hashing and equality come from ExportSourceInfoExtensions so wrappers and other
        /// implementations compare consistently.
        /// </summary>
        public override int GetHashCode()
        {
            return ExportSourceInfoExtensions.GetHashCode(this);
        }

        public bool Equals(IExportSourceInfo other)
        {
            return ExportSourceInfoExtensions.Equals(this, other);
        }
    }
}
