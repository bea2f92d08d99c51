/*
 * Declares an empty class with a parameterless constructor and no other members.
 */
using Qualara.Common;
using Qualara.Db;
using NorveRel.Blast;
using NorveRel.Session;
using JetBrains.Annotations;

namespace NorveRel
{
    public class ChromosomeDb
    {
        public ChromosomeDb()
        {
        }
    }
}
