/*
 * Declares a DAO type that adds no members to its CrsDbDao base.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using log4net;
using JetBrains.Annotations;

namespace NorveRel
{
    public class CrsDbChromosomeDao : CrsDbDao
    {
        
    }
}
