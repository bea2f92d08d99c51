/*
 * Named menu group carrying an integer OrderNo.
 */
using JetBrains.Annotations;

namespace TorleNex.Menu
{
    public interface ICrsMenuGroup
    {
        string Name { get; }

        int OrderNo { get; }
    }
}
