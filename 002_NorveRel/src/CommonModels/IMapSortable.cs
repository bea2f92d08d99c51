/*
 * Exposes chromosome, genetic, order and name fields for sorting maps, plus their length.
 */
namespace NorveRel.CommonModels {
    public interface IMapSortable {
        bool IsChromosome { get;  }
        bool IsGenetic { get; }
        int OrderNo { get; }
        string MapName { get;  }
        double GetLength();
    }
}
