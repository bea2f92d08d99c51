/*
 * Describes a map within a map set by combining the equality, map set indexing and sorting
 * contracts. It adds the distance unit, optional start and end, map type, accessions, and sequence
 * and genome details. Only the chromosome, map set and translation code are settable.
 */
using System;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.CommonModels {
    public interface IMapItem : IEquatable<IMapItem>, IMapSetIndexable, IMapSortable {
        string MapSetName { get; }
        string DistanceUnit { get; }
        double? Start { get; }
        double? End { get; }
        MapType MapType { get; }
        string MapSetAccession { get; }
        NumId GenomeDnaId { get; }
        SequenceInfo SequenceInfo { get; }
        string MapDescription { get; }
        NumId? OriginalId { get; }
        string MapAccession { get; }
        ChromosomeItem Chromosome { get; set; }
        NumId? GenomeVersion { get; }
        MapSetItem MapSet { get; set; }
        int MapTranslationCode { get; set; }
    }

}
