/*
 * Delegate signatures for change notifications from a FieldList, either for the list as a whole or
 * for one FieldInfo.
 */
using System;

namespace Qualara.GUI.QuickSearchGrid
{
    public delegate void FieldListChangedEventHandler(FieldList sender, EventArgs e);

    public delegate void FieldChangedEventHandler(FieldList sender, FieldInfo field);

    public delegate void FieldWeightEventHandler(FieldList sender, FieldInfo field);
}
