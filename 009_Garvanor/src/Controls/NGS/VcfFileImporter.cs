/*
 * Connects VCF files to the generic file importer by registering the "vcf" extension with a SNP
 * count column. Display, loading, replacement and deletion are handed to the assigned
 * VariantCompareControl and VcfNgsDao, so both must be set before those overrides run. Parsing and
 * map-set updates are not done here: Parse returns null and UpdateMapSet returns false.
 */
using Qualara.GUI.QuickSearchGrid;
using NorveRel;
using NorveRel.CommonModels;
using Qualara.Db;
using NorveRel.Files;
using NorveRel.Ngs;
using NorveRel.Snp;
using Garvanor.Files;
using Garvanor.Forms.NGS;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Qualara.Threading;

namespace Garvanor.Controls.NGS
{
  public class VcfFileImporter : SimpleFileImporter
  {
    #region Constructors and destructors

    /// <summary>
    /// The extra column reads VcfMetaRecord.SnpCount and formats it with N0, so 12345 shows as
    /// 12,345 under a culture that uses comma separators.
    /// </summary>
    public VcfFileImporter()
      : base("VCF", new[] { "vcf" },
             new FieldInfo("VcfMetaRecord.SnpCount", "SNP Count", typeof(int), true) { ValueFormat = "N0"})
    { }

    #endregion

    #region Public properties

    public VariantCompareControl VariantCompareControl { get; set; }

    public VcfNgsDao VcfNgsDao { get; set; }

    #endregion

    #region Public methods

    public override Control DisplayUserInterface(IExternalFileRecord record, ParsedMapFileResult result = null)
    {
      MainForm.ActivateSnpTab();
      // The SNP tab is activated first. The file is then added to the VCF form, and that form is
      // returned as the record's control.
      var vcfForm = VariantCompareControl.ShowVcfForm();
      vcfForm.AddVcf(record.FilePath);
      return vcfForm;
    }

    public override void UpdateProgress(Control control, IExternalFileRecord record, ProgressInfo progress, ParsedMapFileResult result, FileRecordEventArgs.EventType flags)
    {
    }

    public override IExternalFileRecord CreateOrReplaceRecord(IExternalFileRecord fileRecord, out bool recordReplaced)
    {
      var vcfUpdate = VcfNgsDao.UpgradeVcfRecord(fileRecord);
      // A null result from the DAO sets recordReplaced to false and returns null.
      recordReplaced = vcfUpdate != null;
      return vcfUpdate;
    }

    public override ParsedMapFileResult Parse(IExternalFileRecord record, IParseStatus status)
    {
      return null;
    }

    public override IEnumerable<IExternalFileRecord> LoadExternalRecords()
    {
      return VcfNgsDao.GetAllMetaRecords().Cast<IExternalFileRecord>();
    }

    public override bool DeleteRecord(IExternalFileRecord record)
    {
      // Only VcfUpdate records can be deleted. Any other record type returns false without calling
      // the DAO.
      var vcfUpdate = record as VcfUpdate;
      if (vcfUpdate == null)
      {
        return false;
      }
      VcfNgsDao.RemoveVcf(vcfUpdate.VcfMetaRecord);
      return true;
    }

    public override bool UpdateMapSet(IExternalFileRecord record, NumId mapSetId, string mapSetName,
                                      IEnumerable<KeyValuePair<string, NumId>> mapMatches)
    {
      return false;
    }

    #endregion
  }
}
