/*
 * Holds what an export options UI works from: the source info, the format options, cloned
 * available columns and demo rows. Setting either the source info or the options calls Update on
 * the options whenever both are non-null, so either order of assignment ends with them applied.
 * Setting the available columns pushes them into Genbank or Fasta options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using NorveRel.Export;

namespace LandaNor.ExportEngine.UI.Controls
{
  public class ExportFileOptionsModel
  {
    private IExportSourceInfo sourceInfo;
    private ExportFileOptions options;
    private readonly IList<IExportDataColumn> availableColumns;
    private readonly IList<ExportRow> demoRows;

    public IExportUiFactory ExportUiFactory { get; set; }

    public IExportSourceInfo ExportSourceInfo
    {
      get => this.sourceInfo;
      set
      {
        this.sourceInfo = value;
        if (this.sourceInfo == null)
          return;
        this.options?.Update(this.sourceInfo);
      }
    }

    public ExportFileOptions ExportFileOptions
    {
      get => this.options;
      set
      {
        // Reassigning an equal options object skips the second Update.
        if (object.Equals(this.options, value))
          return;
        this.options = value;
        if (this.sourceInfo != null)
          this.options?.Update(this.sourceInfo);
      }
    }

    public IList<IExportDataColumn> AvailableColumns
    {
      get => this.availableColumns;
      set
      {
        this.availableColumns.Clear();
        if (value != null)
          this.availableColumns.AddRange(value.Select(c => c.Clone() as IExportDataColumn));
        // Genbank options receive this model's own list instance, so later assignments, which
        // clear and refill that list, reach them too.
        if (this.ExportFileOptions is GenbankExportFileOptions)
          (this.ExportFileOptions as GenbankExportFileOptions).AvailableColumns = this.availableColumns;
        if (!(this.ExportFileOptions is FastaExportFileOptions))
          return;
        FastaExportFileOptions exportFileOptions = this.ExportFileOptions as FastaExportFileOptions;
        if (exportFileOptions.HeaderColumns != null)
        {
          // The loop walks backwards so RemoveAt does not shift entries still to be visited; Fasta
          // header columns missing from the new list are dropped.
          for (int index = exportFileOptions.HeaderColumns.Count - 1; index >= 0; --index)
          {
            if (!this.availableColumns.Contains(exportFileOptions.HeaderColumns[index]))
              exportFileOptions.HeaderColumns.RemoveAt(index);
          }
        }
        if (exportFileOptions.SequenceColumn == null)
          return;
        // The sequence column is kept only if it is present in the new list, matched by equality.
        // When kept and parameterised, it takes its parameters from the matching available entry.
        int sequenceIndex = this.availableColumns.IndexOf(exportFileOptions.SequenceColumn);
        if (sequenceIndex < 0)
          exportFileOptions.SequenceColumn = null;
        else if (exportFileOptions.SequenceColumn.SupportsParameters)
          exportFileOptions.SequenceColumn.Parameters = this.availableColumns[sequenceIndex].Parameters;
      }
    }

    public IList<ExportRow> DemoRows
    {
      // Returns a new list, so callers cannot change the stored rows through it.
      get => this.demoRows.ToList<ExportRow>();
      set
      {
        this.demoRows.Clear();
        if (value != null)
          this.demoRows.AddRange(value);
        // Raised on every assignment, including null, which leaves the rows empty.
        this.DemoRowsChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler<EventArgs> DemoRowsChanged;

    public ExportFileOptionsModel()
    {
      this.availableColumns = new List<IExportDataColumn>();
      this.demoRows = new List<ExportRow>();
    }
  }
}
