/*
 * Describes an ortholog hit: its organism, map, gene, annotation and map ids, position range,
 * optional p-value and ranks, method and analysis. It converts to a variety line, reports whether
 * a multi-map view is possible, and merges with another ortholog, returning the result.
 */
using Qualara.Db;
using NorveRel.Common;
using NorveRel.MultiMap;

namespace NorveRel.CommonModels {
    public interface IOrtholog {
        string Organism { get;  }
        string MapName { get;  }
        string MapSetName { get; }
        NumId AnnotId { get; }
        string GeneName { get; }
        NumId MapSetId { get; }
        NumId MapId { get; }
        int StartPos { get; }
        int EndPos { get; }
        double? PValue { get; }
        int? Rank { get;  }
        int? ReverseRank { get;  }
        int MapLength { get; }
        string Method { get; }
        string Analysis { get; }
        bool CanShowMultiMap { get;  }
        IVarietyLine ToVarietyLine();

        IOrtholog MergeWith(IOrtholog other);
    }
}
