/*
 * Holds the preview tabs produced by export initialisation, plus an exception list that is null
 * unless one is passed.
 */
using System.Collections.Generic;
using NorveRel.Export;

namespace Garvanor.Export
{
  public class ExportInitResults
  {
    public IList<ExportPreviewTab> Tabs { get; }
    public IList<System.Exception> Exceptions { get; }
    public ExportInitResults(IList<ExportPreviewTab> tabs,
                    IList<System.Exception> exceptions = null)
    {
      Tabs = tabs;
      Exceptions = exceptions;
    }
  }
}
