/*
 * A region from a BigBed source that carries a settable map name and index, and can render itself
 * as a fields string.
 */
using System;
using System.IO.Compression;
using Qualara.Common;
using Qualara.Common.SearchTree;

namespace Qualara.BrowserExtensibleData.BigBinaryIndexed
{
	public interface IBigBedItem : IRegion
    {
        string MapName { get; set; }
        int Index { get; set; }
        string ToFieldsString();
    }

}
