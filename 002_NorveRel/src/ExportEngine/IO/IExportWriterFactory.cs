/*
 * Returns an IExportWriter for the given non-null options, optionally chosen by file extension.
 */
using Qualara.Common;

using NorveRel.Export;

using JetBrains.Annotations;

namespace NorveRel.ExportEngine.IO
{
    public interface IExportWriterFactory
    {
        IExportWriter GetExportWriter([NotNull] ExportFileOptions options, string fileExtension = null);
    }
}
