/*
 * Supplies SNP data as an InDelSnps object.
 */
using Qualara.Db;

namespace NorveRel.Snp
{
    public interface ISnpProvider
    {
        InDelSnps GetSnps();
    }
}
