/*
 * A list of colors that builds per-row color specs from items and a value extractor. A spec may
 * return null for a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace TorleNex.Grid
{
    public interface IRowColorSourceEx : IList<Color>
    {
        IRowColorSpecEx GetColorSpec(IEnumerable items, Func<object, object> valueExtractor, Type valueType);
    }

    public interface IRowColorSpecEx
    {
        Color? GetRowColor(int rowIndex, object rowItem);
    }
}
