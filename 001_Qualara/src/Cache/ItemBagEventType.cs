/*
 * Flag set of item events whose values are distinct bits, so they can be combined.
 */
using System;

namespace Qualara.Cache
{
    [Flags]
    public enum ItemBagEventType : byte
    {
        NONE = 0,
        ADD = 1,
        UPDATE = 2,
        REMOVE = 4
    }
}
