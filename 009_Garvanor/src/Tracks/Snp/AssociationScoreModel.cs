/*
 * Scores SNP association on a normalized scale of negative log10 p-values. It holds the chromosome
 * model it scores, an optional qualifier string, a qualitative flag and a minimum genotype count
 * that the constructor sets to ten.
 */
using NorveRel.SnpModels;
using NorveRel.QuantModels;
using System;

namespace Garvanor.Tracks.Snp
{

  public class AssociationScoreModel : InterpolatedScoreModel
  {

    /// <summary>
    /// Scale bounds in -log10 units: a p-value of 0.05 maps to about 1.30 and 1E-15 to about 15, so
    /// smaller p-values give larger scores. The constructor passes both bounds to a NormScale.
    /// </summary>
    public static readonly float MIN_P_VALUE = (float) -Math.Log10(0.05);
    public static readonly float MAX_P_VALUE = (float) -Math.Log10(1E-15f);

    public const int MIN_GENOTYPES_COUNT = 10;

    public SnpChromModel SnpChromModel { get; private set; }

    public string SelectedQualifier { get; set; }

    private bool isQualitative;
    public bool IsQualitative { get { return isQualitative; } set { isQualitative = value; } }
    public int MinGenotypesCount { get; private set; }

    public AssociationScoreModel(SnpChromModel snpChromModel)
    {
      SnpChromModel = snpChromModel;
      MinGenotypesCount = MIN_GENOTYPES_COUNT;
      isQualitative = false;

      BuildName();

      Scale = new NormScale(MIN_P_VALUE, MAX_P_VALUE);
    }

    public override string BuildName()
    {
      return "Association: " + (string.IsNullOrEmpty(SelectedQualifier) ? ": N/A" : SelectedQualifier);
    }

  }
}
