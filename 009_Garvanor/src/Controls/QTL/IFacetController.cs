/*
 * Controller for one facet. It exposes the IFacet, the property names used for keys and display
 * text, all and visible facet values, and the current selection. It signals SelectionChanged, and
 * ClearSelection resets the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garvanor.Controls.QTL
{
    public interface IFacetController
    {
        string Name { get; }

        IFacet Facet { get; }

        string KeyPropertyName { get; }

        string DisplayTextPropertyName { get; }

        IList AllFacetValues { get; set; }

        IEnumerable VisibleFacetKeys { get; set; }

        IEnumerable SelectedFacetKeys { get; }

        IEnumerable SelectedFacetValues { get; }

        void ClearSelection();

        event EventHandler SelectionChanged;
    }
}
