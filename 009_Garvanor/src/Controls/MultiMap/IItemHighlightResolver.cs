/*
 * Resolves highlight items of one SupportedType against a write-only MultiMapStore. It resolves
 * either a single item immediately or a batch, which it returns as a collection.
 */
using System;
using System.Collections.Generic;
using NorveRel.Highlight;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    public interface IItemHighlightResolver
    {
        MultiMapStore MultiMapStore { set; }

        Type SupportedType { get; }

        IItemHighlight ResolveImmediately(IItemHighlight item);

        ICollection<IItemHighlight> Resolve(IEnumerable<IItemHighlight> items);
    }
}
