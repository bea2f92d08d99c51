/*
 * Declares an empty class with no base type, fields or methods.
 */
using EvvoLia;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel
{
    public class GeneticTrackDBDao
    {
    }
}
