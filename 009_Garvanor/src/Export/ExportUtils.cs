/*
 * Export helpers: a check of whether a track type has a row exporter, and the construction of the
 * export UI factory. ConfigureExportUiFactory first registers display captions. It then builds a
 * column tree of three organisational groups, Basic Properties, Sequence and Analysis, and places
 * named columns under them. Next it attaches parameter controls to the upstream and downstream
 * sequence columns, and finally adds the BLAST HSP exporter's own columns. Registration goes
 * through the category-based extension methods, which key categories by their string form.
 */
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
  public static class ExportUtils
  {
    /// <summary>
    /// A track type is exportable exactly when the row exporter factory obtained from Hades returns
    /// a non-null exporter for it.
    /// </summary>
    public static bool CanExportTrackType(TrackType trackType)
    {
      // The factory is fetched from Hades on every check and is not cached.
      var exporterFactory = Hades.Get<IRowExporterFactory>();
      var exporter = exporterFactory.GetExporter(trackType);
      return exporter != null;
    }    

    /// <summary>
    /// Builds a new factory on each call, so every caller gets its own set of registrations.
    /// </summary>
    public static IExportUiFactory ConfigureExportUiFactory()
    {
      var exportUiFactory = new ExportUiFactory();

      // Captions map internal column names to display text; most are the same words spaced out,
      // but MapName shows as "Map".
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "Start", "Start");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "End", "End");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "MapName", "Map");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "MapSetName", "Map Set");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "TrackName", "Track");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "AnnotId", "Annotation ID");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "Strand", "Strand");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "CdsStart", "CDS Start");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.BASIC, "CdsEnd", "CDS End");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.SEQUENCE, "CDS", "CDS");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.SEQUENCE, "Protein", "Protein");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.SEQUENCE, "SplicedSeq", "Spliced Sequence");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.SEQUENCE, "UnsplicedSeq", "Unspliced Sequence");
      // SeqComplexity is the one caption that differs in meaning from its name, shown as "Protein
      // Complexity".
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.ANALYSIS, "ExonCount", "Exon Count");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.ANALYSIS, "CdsLength", "CDS Length");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.ANALYSIS, "SeqComplexity", "Protein Complexity");
      // These two use the full ColumnCaptionOptions form, whose arguments include the standard
      // .NET N0 numeric format, which gives grouped digits and no decimals.
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.SEQUENCE, "UpstreamSeq", new ColumnCaptionOptions("Upstream Sequence", "N0", " ", string.Empty));
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.SEQUENCE, "DownstreamSeq", new ColumnCaptionOptions("Downstream Sequence", "N0", " ", string.Empty));
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.ANALYSIS, "SplicedSeqLength", "Spliced Sequence Length");
      exportUiFactory.RegisterColumnCaption(ExportDataColumnCategory.ANALYSIS, "UnsplicedSeqLength", "Unspliced Sequence Length");

      // The returned int identifies the group and is passed as the parent for each column node
      // below.
      int basicPropertiesGroup = exportUiFactory.RegisterOrganizationalNode("Basic Properties");
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "MapName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "MapSetName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "TrackName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "Start", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "End", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "AnnotId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "Strand", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "CdsStart", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "CdsEnd", basicPropertiesGroup);

      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "MarkerId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "MappingId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "PrimaryName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "MarkerType", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "SourceId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "SourceOrganism", basicPropertiesGroup);

      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "Score", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "AssayType", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "Description", basicPropertiesGroup);
      // OtherNames is the only node here filed under VALUE_LIST, though it sits in the Basic
      // group.
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.VALUE_LIST, "OtherNames", basicPropertiesGroup);

      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "QtlId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "QtlName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "LeftMarkerName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "RightMarkerName", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "ConfidenceIntervalStart", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "ConfidenceIntervalEnd", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "PeakPos", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "AvgLodScore", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "Trait", basicPropertiesGroup);

      // The Sequence group mixes annotation sequence columns with the BLAST HSP exporter's field
      // columns.
      int sequenceGroup = exportUiFactory.RegisterOrganizationalNode("Sequence");
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "CDS", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "Protein", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "SplicedSeq", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "UnsplicedSeq", sequenceGroup);
      // These node names come from the exporter's own field constants, so they match the columns
      // it produces, while TopNoGaps, BottomNoGaps and Alignment are given as literals.
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, BlastHspRowExporter.TOP_FIELD.Name, sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "TopNoGaps", sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, BlastHspRowExporter.MIDDLE_FIELD.Name, sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, BlastHspRowExporter.BOTTOM_FIELD.Name, sequenceGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "BottomNoGaps", sequenceGroup);      
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "Alignment", sequenceGroup);

      // The Analysis group also holds UpstreamSeq and DownstreamSeq, registered under the SEQUENCE
      // category to match their captions and parameter controls.
      int analysisGroup = exportUiFactory.RegisterOrganizationalNode("Analysis");
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.ANALYSIS, "ExonCount", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.ANALYSIS, "CdsLength", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.ANALYSIS, "SeqComplexity", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "UpstreamSeq", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.SEQUENCE, "DownstreamSeq", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.ANALYSIS, "SplicedSeqLength", analysisGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.ANALYSIS, "UnsplicedSeqLength", analysisGroup);

      // Scaffold map columns join the Basic group after the other groups exist, through its saved
      // handle.
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "ScaffoldMapId", basicPropertiesGroup);
      exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, "ScaffoldMapName", basicPropertiesGroup);

      // The upstream column gets an ExtraSequenceControl with DownstreamMode off; the column
      // parameter is the control's SequenceLength, written by the second delegate and read back by
      // the third.
      exportUiFactory.RegisterColumnParametersControl(ExportDataColumnCategory.SEQUENCE, "UpstreamSeq", new ExportColumnParameterUi<ExtraSequenceControl, int>(
        () => new ExtraSequenceControl() { DownstreamMode = false},
        (c, v) => c.SequenceLength = v,
        (c) => c.SequenceLength
      ));

      // Same as the upstream column but with DownstreamMode on, and a new control is built on each
      // call of the first delegate.
      exportUiFactory.RegisterColumnParametersControl(ExportDataColumnCategory.SEQUENCE, "DownstreamSeq", new ExportColumnParameterUi<ExtraSequenceControl, int>(
        () => new ExtraSequenceControl() { DownstreamMode = true},
        (c, v) => c.SequenceLength = v,
        (c) => c.SequenceLength
      ));

      // Registers captions and Basic nodes for every exporter column; Score and AnnotId are skipped
      // because they were already added to Basic Properties above.
      foreach (var column in BlastHspRowExporter.ALL_COLUMNS)
      {
        // Null columns and columns with no display name get no caption, and the string overload
        // wraps the display name in ColumnCaptionOptions.
        if (!string.IsNullOrEmpty(column?.DisplayName))
          exportUiFactory.RegisterColumnCaption(column.Category, column.Name, column.DisplayName);

        // The null-conditional makes a null column fail this test, so it is skipped here too.
        if (column?.Category == ExportDataColumnCategory.BASIC && !Equals(column.Name, "Score") && !Equals(column.Name, "AnnotId"))
          exportUiFactory.RegisterExportColumnNode(ExportDataColumnCategory.BASIC, column.Name, basicPropertiesGroup);
      }

      // The caller receives the factory through its IExportUiFactory interface.
      return exportUiFactory;
    }
  }
}
