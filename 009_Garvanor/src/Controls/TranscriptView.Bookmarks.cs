/*
 * Pairs a bookmark with an optional list of error messages; the list defaults to null, and the
 * CanBeNull mark warns callers to check for that before use.
 */
using System.Collections.Generic;

using Qualara.Db;
using Qualara.Common;
using NorveRel.Bookmarks;
using TorleNex;
using JetBrains.Annotations;
using EvvoLia.Annotation;
using GeneRendering = Garvanor.GeneRendering;
using GraphicsDX = TorleNex.GraphicsDX.GraphicsDX;

namespace Garvanor.Controls
{
    public class CreateBookmarkResult
    {
        public readonly IBookmark Bookmark;
        [CanBeNull]
        public readonly IList<IErrorMessage> Errors;

        public CreateBookmarkResult(IBookmark bookmark, IList<IErrorMessage> errors = null)
        {
            Bookmark = bookmark;
            Errors = errors;
        }
    }
}
