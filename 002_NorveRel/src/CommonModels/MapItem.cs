/*
 * Describes one map inside a map set: its ids, name, chromosome link and coordinate span, with
 * type and unit read through its MapSet. Equality and hashing rest only on MapId. GetLength turns
 * the Start and End span into a length, which Maps.CompareByDisplayOrder uses to put longer
 * non-chromosome, non-genetic maps first. Both constructors attach an empty MapSetItem.
 * IsFullyLoaded checks that an item has a name and a map set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Qualara.Db;
using Qualara.Common;
using Qualara.IO;
using NorveRel.QtlModels;
using NorveRel.Storage;

namespace NorveRel.CommonModels
{
    public class MapItem : IMapItem, IEquatable<IMapItem>, IMapSetIndexable, IMapSortable
    {
        #region consts
        public const string PHYS_DU = "bp";
        public const string GEN_DU = "cM";
        public const string PHYS_DU_lowercase = "bp";
        public const string GEN_DU_lowercase = "cm";
        #endregion
       
        #region from Map
        [Browsable(false)]
        public MapSetItem MapSet { get; set; }             //map_set_id, map_set_name, unit, distance_unit
       
        [Browsable(false)]
        public ChromosomeItem Chromosome { get; set; }                                                     
        /// <summary>
        /// True only when a ChromosomeItem is attached, and display ordering puts such maps ahead
        /// of all others.
        /// </summary>
        [Browsable(false)]
        public bool IsChromosome { get { return Chromosome != null; } }    
        /// <summary>
        /// False when MapSet is null as well as for any non-genetic type, because the
        /// null-conditional yields null, which never equals Genetic.
        /// </summary>
        [Browsable(false)]
        public bool IsGenetic { get { return MapSet?.MapType == Maps.MapType.Genetic; } }                          
        [Browsable(false)]
        public NumId? OriginalId { get; set; }      //id in the DB from input file (in the case when we have two (for now) loaders loading the same map.
        /// <summary>
        /// The getter falls back to NumId.INVALID_ID when no map set is attached. The setter writes
        /// into the attached MapSet, so MapSet must be present first.
        /// </summary>
        [Browsable(false)]
        public NumId MapSetId
        {
            get
            {
                if (MapSet != null)
                    return MapSet.MapSetId;

                return NumId.INVALID_ID;
            }
            set { MapSet.MapSetId = value; }
        }
        
        [Browsable(false)]
        public NumId MapId { get; set; }
        /// <summary>Map name</summary>
        public string MapName { get; set; }
        /// <summary>MapSetName (optional)</summary>
        public string MapSetName { get { return MapSet?.DisplayName; } }
        /// <summary>id of genome dna data</summary>
        public NumId GenomeDnaId { get; set; }

        public SequenceInfo SequenceInfo { get; set; }

        [Browsable(false)]
        public NumId? GenomeVersion { get; set; }
       
        [Browsable(false)]
        public string DistanceUnit { get { return MapSet?.DistanceUnit; } }
        [Browsable(false)]
        public double? Start { get; set; }
        [Browsable(false)]
        public double? End { get; set; }
        [Browsable(false)]
        public Maps.MapType MapType
        {
            get { return MapSet != null ? MapSet.MapType : Maps.MapType.Unknown; }
        }
        #endregion

        #region From MapSetTreeItem
        [Browsable(false)]
        public string MapSetAccession { get { return MapSet != null ? MapSet.Accession : null; } }
       
        /// <summary>Accession number of the map in database (optional)</summary>
        [Browsable(false)]
        public string MapAccession { get; set; }
        [Browsable(false)]
        public string MapDescription { get; set; }
        [Browsable(false)]
        public int OrderNo { get; set; }
        #endregion

        [Browsable(false)]
        public int MapTranslationCode { get; set; }
        #region Methods

        /// <summary>
        /// Matches on MapId alone, so two items with different names or map sets but the same id
        /// are equal.
        /// </summary>
        public virtual bool Equals(IMapItem other)
        {
            return Equals(MapId, other.MapId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            // Requires the exact MapItem type, so a derived instance never equals a MapItem here.
            if (obj.GetType() != typeof(MapItem))
            {
                return false;
            }

            return Equals((MapItem)obj);
        }

        public override int GetHashCode()
        {
            return MapId.GetHashCode();
        }

        public double GetLength()
        {
            // Returns 1 when either bound is missing, which gives such maps a nominal unit length
            // in display ordering.
            if (End == null || Start == null)
            {
                return 1;
            }

            // In a genetic/physical map the End is coordinate of the last end marker and Start is of the
            // starting marker so if the unit is bp we add one to the length to get the proper map length.
            if (DistanceUnit != PHYS_DU)
            {
                // Any unit other than exactly "bp" takes this branch, including the null unit of a
                // missing MapSet. For example, Start 0 and End 50.5 in cM gives 50.5.
                return End.Value - Start.Value;
            }

            // For example, Start 1 and End 100 in bp gives 100.
            return End.Value - Start.Value + 1;
        }

        public MapItem(NumId mapId, string mapName = null)
        {
            MapId = mapId;
            MapName = mapName;
            MapSet = new MapSetItem();
        }

        public MapItem()
        {
            MapSet = new MapSetItem();
        }
        #endregion
    }

    public class SequenceInfo : StorageInfo
    {
        public SequenceInfo() { }
        public SequenceInfo(StorageType type, string config = null, int length = 0) : base(type, config)
        {
            SequenceLength = length;
        }

        public int SequenceLength { get; set; }
    }

    public static class MapItemExtensions
    {
        /// <summary>
        /// True only for a non-null item with a non-empty MapName and a non-null MapSet. No other
        /// field is checked.
        /// </summary>
        public static bool IsFullyLoaded(this IMapItem item)
        {

            return item != null && !string.IsNullOrEmpty(item.MapName) && item.MapSet!=null;
        }
    }
}
