using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using LandaNor;
using LandaNor.ExportEngine.UI;
using Garvanor.IoC;

namespace Garvanor.Export
{
  /// <summary>
  /// Helpers that decide which track types can be exported and build the column-selection UI.
  /// </summary>
  public static class ExportUtils
  {
    /// <summary>
    /// A track type can be exported only when the factory returns an exporter for it.
    /// </summary>
    public static bool CanExportTrackType(TrackType trackType)
    {
      var exporterFactory = Hades.Get<IRowExporterFactory>();
      var exporter = exporterFactory.GetExporter(trackType);
      return exporter != null;
    }    

    /// <summary>
    /// Builds the export UI: captions for each column, then tree nodes under three groups, then
    /// parameter editors for the extra-sequence columns.
    /// </summary>
    public static IExportUiFactory ConfigureExportUiFactory()
    {
      var exportUiFactory = new ExportUiFactory();

      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "Start", "Start");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "End", "End");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "MapName", "Map");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "MapSetName", "Map Set");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "TrackName", "Track");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "AnnotId", "Annotation ID");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "Strand", "Strand");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "CdsStart", "CDS Start");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Basic, "CdsEnd", "CDS End");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Sequence, "CDS", "CDS");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Sequence, "Protein", "Protein");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Sequence, "SplicedSeq", "Spliced Sequence");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Sequence, "UnsplicedSeq", "Unspliced Sequence");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Analysis, "ExonCount", "Exon Count");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Analysis, "CdsLength", "CDS Length");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Analysis, "SeqComplexity", "Protein Complexity");
      // The upstream and downstream captions use extra options, presumably to show the chosen
      // length formatted with N0; what the last two arguments do is not shown here.
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Sequence, "UpstreamSeq", new ColumnCaptionOptions("Upstream Sequence", "N0", " ", string.Empty));
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Sequence, "DownstreamSeq", new ColumnCaptionOptions("Downstream Sequence", "N0", " ", string.Empty));
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Analysis, "SplicedSeqLength", "Spliced Sequence Length");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.Analysis, "UnsplicedSeqLength", "Unspliced Sequence Length");

      // The group ID returned here is the parent for every node registered after it, so a group
      // must exist before its columns.
      int basicPropertiesGroup = exportUiFactory.RegisterOrganizationalNode("Basic Properties");
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "MapName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "MapSetName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "TrackName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "Start", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "End", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "AnnotId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "Strand", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "CdsStart", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "CdsEnd", basicPropertiesGroup);

      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "MarkerId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "MappingId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "PrimaryName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "MarkerType", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "SourceId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "SourceOrganism", basicPropertiesGroup);

      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "Score", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "AssayType", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "Description", basicPropertiesGroup);
      // Registered under the Markers category but placed in the Basic Properties group.
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Markers, "OtherNames", basicPropertiesGroup);

      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "QtlId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "QtlName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "LeftMarkerName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "RightMarkerName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "ConfidenceIntervalStart", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "ConfidenceIntervalEnd", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "PeakPos", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "AvgLodScore", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "Trait", basicPropertiesGroup);

      int sequenceGroup = exportUiFactory.RegisterOrganizationalNode("Sequence");
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "CDS", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "Protein", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "SplicedSeq", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "UnsplicedSeq", sequenceGroup);
      // These names come from the exporter's own field definitions, so the tree stays in step with
      // what it writes.
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, BlastHspRowExporter.TOP_FIELD.Name, sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "TopNoGaps", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, BlastHspRowExporter.MIDDLE_FIELD.Name, sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, BlastHspRowExporter.BOTTOM_FIELD.Name, sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "BottomNoGaps", sequenceGroup);      
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "Alignment", sequenceGroup);

      int analysisGroup = exportUiFactory.RegisterOrganizationalNode("Analysis");
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Analysis, "ExonCount", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Analysis, "CdsLength", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Analysis, "SeqComplexity", analysisGroup);
      // Registered under the Sequence category, matching the captions above, yet shown in the
      // Analysis group.
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "UpstreamSeq", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Sequence, "DownstreamSeq", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Analysis, "SplicedSeqLength", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Analysis, "UnsplicedSeqLength", analysisGroup);

      // Added after the other groups but still placed under Basic Properties.
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "ScaffoldMapId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, "ScaffoldMapName", basicPropertiesGroup);

      // The parameter control stores the extra sequence length; DownstreamMode is the only
      // difference from the downstream editor below.
      exportUiFactory.RegisterColumnParametersControl(ExportDataColumnCategory.Sequence, "UpstreamSeq", new ExportColumnParameterUi<ExtraSequenceControl, int>(
        () => new ExtraSequenceControl() { DownstreamMode = false},
        (c, v) => c.SequenceLength = v,
        (c) => c.SequenceLength
      ));

      exportUiFactory.RegisterColumnParametersControl(ExportDataColumnCategory.Sequence, "DownstreamSeq", new ExportColumnParameterUi<ExtraSequenceControl, int>(
        () => new ExtraSequenceControl() { DownstreamMode = true},
        (c, v) => c.SequenceLength = v,
        (c) => c.SequenceLength
      ));

      // Registers captions and Basic nodes for every exporter column; Score is skipped because it
      // was already added to Basic Properties above.
      foreach (var column in BlastHspRowExporter.ALL_COLUMNS)
      {
        // Columns without a display name keep whatever caption was registered before, if any.
        if (!string.IsNullOrEmpty(column?.DisplayName))
          exportUiFactory.RegisterColumnCaption(column.Category, column.Name, column.DisplayName);

        if (column?.Category == ExportDataColumnCategory.Basic && !Equals(column.Name, "Score"))
          exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.Basic, column.Name, basicPropertiesGroup);
      }

      return exportUiFactory;
    }
  }
}
