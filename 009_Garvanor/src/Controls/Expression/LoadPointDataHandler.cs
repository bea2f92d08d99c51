/*
 * Delegate that loads point data for a set of NumId values and returns it as untyped objects.
 */
using System.Collections.Generic;
using Qualara.Db;

namespace Garvanor.Controls.Expression
{
    public delegate IList<object> LoadPointDataHandler(IEnumerable<NumId> ids);
}
