/*
 * Supplies the current UTC time through an interface instead of a static call.
 */
using System;

namespace Qualara.Common
{
    public interface IClock
    {
        DateTime UtcNow { get; }
    }
}
