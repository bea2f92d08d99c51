/*
 * Describes a marker's mapping interval in base pairs, with settable left and right bounds and a
 * read-only length.
 */
using Qualara.Db;

namespace NorveRel.CommonModels {
    public partial interface IBpMarkerIntervalModel {
        NumId MappingId { get; set; }
        NumId MarkerId { get; set; }
        
        string Name { get; set; }
        
        int BpLeft { get; set; }
        int BpRight { get; set; }
        int BpLength { get; }
    }
}
