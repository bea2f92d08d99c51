using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Highlight;
using NorveRel.MultiMap;

namespace Garvanor.Controls.MultiMap
{
    /// <summary>Loads the multi-map configuration.</summary>
    internal class LoadConfigTask : VarietyLineTask
    {
        public LoadConfigTask() : base(null, 1, "Load configuration") { }
    }

    /// <summary>Loads the metadata of the lines of the given ids.</summary>
    internal class LoadLineMetadataTask : VarietyLineTask
    {
        public readonly ICollection<NumId> LineIds;

        public LoadLineMetadataTask(ICollection<NumId> lineIds) : base(null, 1, "Load line metadata")
        {
            LineIds = lineIds.ToList();
        }

        public override string UserText => $"{LineIds.Count} lines";
    }

    /// <summary>Loads the lines that a map set offers.</summary>
    internal class LoadAvailableLinesTask : VarietyLineTask
    {
        public readonly NumId MapSetId;

        public LoadAvailableLinesTask(NumId mapSetId) : base(null, 1, "Load available lines")
        {
            MapSetId = mapSetId;
        }

        public override string UserText => MapSetId.ToString();
    }

    /// <summary>Resolves highlighted items that no loaded line knows yet, each through its resolver.</summary>
    internal class LoadHighlightedFeaturesTask : VarietyLineTask
    {
        public readonly IList<KeyValuePair<IItemHighlightResolver, ICollection<IItemHighlight>>> HighlightedItems;

        public LoadHighlightedFeaturesTask(IList<KeyValuePair<IItemHighlightResolver, ICollection<IItemHighlight>>> highlightedItems)
            : base(null, 1, "Load highlighted features")
        {
            HighlightedItems = highlightedItems;
        }
    }

    /// <summary>Finds the lines related to a line, within a map range when one is given.</summary>
    internal class LoadRelatedLinesTask : VarietyLineTask
    {
        public readonly IntervalD MapRange;

        public LoadRelatedLinesTask(IVarietyLine line, IntervalD mapRange) : base(line, 1, "Load related lines")
        {
            MapRange = mapRange;
        }
    }

    /// <summary>Loads the metadata of a bookmark's lines, then restores the bookmark.</summary>
    internal class RestoreBookmarkTask : VarietyLineTask
    {
        public readonly IList<IVarietyLine> NewLines;
        public readonly IList<NumId> LinesToLoad;
        public readonly IMultiMapBookmarkState State;

        public RestoreBookmarkTask(IList<IVarietyLine> newLines, IList<NumId> linesToLoad, IMultiMapBookmarkState state)
            : base(null, 1, "Restore bookmark")
        {
            NewLines = newLines;
            LinesToLoad = linesToLoad;
            State = state;
        }
    }
}
