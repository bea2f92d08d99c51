/*
 * Maps a GENERAL_TRAIT row onto GeneralTraitModel through DbRowModel and the Cols enum, and
 * exposes its R, G and B values as a Color. GetGeneralTraitsFromQtls lists the general traits that
 * QTLs reach through trait_ontology. When the static HideSensitiveData flag is set, it also
 * excludes studies from one source; GenotypeModel reads the same flag.
 */
using Qualara.Db;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NorveRel.QtlModels
{
    public class GeneralTraitModel : DbRowModel<GeneralTraitModel>
    {
        private enum Cols
        {
            GENERAL_TRAIT_ID, GENERAL_TRAIT_NAME, DESCRIPTION, R, G, B
        };

        /// <summary>
        /// A mutable static shared by the whole process: changing it changes the queries in this
        /// class and in GenotypeModel.
        /// </summary>
        public static bool HideSensitiveData = false;

        public NumId GeneralTraitId { get; private set; }

        public string GeneralTraitName { get; private set; }

        public string Description { get; private set; }

        public int R { get; set; }

        public int G { get; set; }

        public int B { get; set; }

        public Color RGBColor
        {
            // Alpha is fixed at 255. Color.FromArgb throws ArgumentException if any component lies
            // outside 0–255.
            get { return Color.FromArgb(R, G, B); }
        }

        public GeneralTraitModel() { }

        private GeneralTraitModel(QualaraResultSet rs) : base(rs) { }

        public override string TableName
        {
            get { return "GENERAL_TRAIT"; }
        }

        public override System.Type GetColumnsEnumType
        {
            get { return typeof(Cols); }
        }

        public override void ReadRow()
        {
            GeneralTraitId = GetNumId(Cols.GENERAL_TRAIT_ID);
            GeneralTraitName = GetString(Cols.GENERAL_TRAIT_NAME);
            Description = GetString(Cols.DESCRIPTION);
            R = GetInt32(Cols.R);
            G = GetInt32(Cols.G);
            B = GetInt32(Cols.B);
        }

        public static List<GeneralTraitModel> GetGeneralTraitsFromQtls(QualaraDb crsDb)
        {
            if(crsDb == null)
            {
                throw new System.ArgumentNullException("crsDb");
            }
            // The distinct keeps one row per general trait even when many QTLs map to it.
            string sql = "select distinct(general_trait_id), gt.general_trait_name, gt.description, gt.r, gt.g, gt.b " +
                         "from qtl q inner join trait_ontology o on q.trait_id = o.specific_trait_id " +
                         "inner join general_trait gt using (general_trait_id) ";
            if(HideSensitiveData)
            {
                // The study join and the where clause are appended before the order by, which the
                // SQL grammar requires.
                sql += "inner join study s using (study_id) where s.source_id != 'Alneto' ";
            }
            sql += "order by general_trait_name";
            using(var rs = QualaraDbHelper.SelectB(crsDb, sql))
            {
                // The list is built inside the using block, while the result set is still open.
                return rs.Select(r => new GeneralTraitModel(r))
                         .ToList();
            }
        }

    }
}
