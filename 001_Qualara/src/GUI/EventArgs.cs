/*
 * Three small EventArgs types each carry a single payload: a NumId, a bool, or a row object with
 * its row index. NumId and Value are public mutable fields, while the row pair is read-only.
 */
using System;
using Qualara.Db;

namespace Qualara.GUI
{
    public class NumIdEventArgs: EventArgs
    {
        public NumId NumId;
        public NumIdEventArgs(NumId numId)
        {
            NumId = numId;
        }
    }

    public class BoolEventArgs : EventArgs
    {
        public bool Value;
        public BoolEventArgs(bool value)
        {
            Value = value;
        }
    }

    public class ItemEventArgs : EventArgs
    {
        public readonly object RowItem;
        public readonly int RowIndex;

        public ItemEventArgs(object rowItem, int rowIndex)
        {
            RowItem = rowItem;
            RowIndex = rowIndex;
        }
    }

}
