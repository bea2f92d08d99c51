using System.Collections.Generic;

namespace Qualara.GUI
{
    /// <summary>
    /// A combo box of any toolkit whose items are the values of the enum T (or items that stand for them).
    /// </summary>
    public interface IAnyEnumComboBox<T>
    {
        T EnumValue { get; set; }

        object Value { get; set; }

        int SelectedIndex { get; set; }

        void SetItems<TItem>(IList<TItem> items);

        bool RemoveItem(T item);
    }
}
