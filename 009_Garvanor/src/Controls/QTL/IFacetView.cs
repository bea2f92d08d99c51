using System;
using System.Collections;

namespace Garvanor.Controls.QTL
{
    /// <summary>
    /// A control that shows the values of one facet and lets the user pick some of them.
    /// </summary>
    public interface IFacetView
    {
        IFacet Facet { get; }

        ICollection VisibleValues { get; set; }

        ICollection SelectedValues { get; set; }

        event EventHandler SelectionChanged;
    }
}
