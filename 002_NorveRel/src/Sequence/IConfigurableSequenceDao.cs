/*
 * Extends the sequence DAO contract with the configuration string the store was built from.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Sequence
{
    public interface IConfigurableSequenceDao : ISequenceDao, IDao
    {
        string Config { get; }
    }
}
