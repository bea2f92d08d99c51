/*
 * Arguments for an SNP task: the target view, a key, and the genome DNA and DNA library ids.
 */
using Qualara.Db;

namespace Garvanor.Tiles.Snp
{
    public interface ISnpTaskArgs
    {        
        ISnpChromView View { get; }                
        object Key { get; }        
        NumId GenomeDnaId { get; }
        NumId DnaLibraryId { get; }
    }
}
