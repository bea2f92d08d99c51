/*
 * Maps GENOTYPE rows onto GenotypeModel. The private row constructor fills the table columns and
 * then reads the organism name and the parent genotype names from the join aliases name, mother
 * and father. Every query that builds models through it must select those three aliases. ReadAll
 * reads all genotypes, while GetGenotypesFromStudies reads only those used by studies. The latter
 * also applies the filter in GeneralTraitModel.HideSensitiveData.
 */
using Qualara.Db;
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.QtlModels
{
    public class GenotypeModel : DbRowModel<GenotypeModel>
    {
        private enum Cols
        {
            GENOTYPE_ID, GENOTYPE_NAME, ORGANISM_ID, MALE_PARENT, FEMALE_PARENT, DESCRIPTION
        };

        public NumId GenotypeId
        {
            get;
            set;
        }

        public string GenotypeName
        {
            get;
            set;
        }

        public NumId OrganismId
        {
            get;
            set;
        }

        public string OrganismName
        {
            get;
            set;
        }

        public NumId? MaleParentId
        {
            get;
            set;
        }

        public NumId? FemaleParentId
        {
            get;
            set;
        }

        public string FemaleParent
        {
            get;
            set;
        }

        public string MaleParent
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        #region Overrides

        public override string TableName
        {
            get { return "GENOTYPE"; }
        }

        public override System.Type GetColumnsEnumType
        {
            get { return typeof(Cols); }
        }
        #endregion Overrides

        public GenotypeModel()
        {

        }

        /// <summary>
        /// Calls the base ReadRow(rs) for the Cols-mapped columns and then reads the three join
        /// aliases by name; a query that lacks those aliases cannot use this constructor.
        /// </summary>
        private GenotypeModel(QualaraResultSet rs)
        {
            ReadRow(rs);
            OrganismName = rs.GetString("name");
            // "mother" is the female parent's genotype name and "father" the male parent's.
            FemaleParent = rs.GetString("mother");
            MaleParent = rs.GetString("father");
        }

        #region Overrides

        public override void ReadRow()
        {
            GenotypeId = GetNumId(Cols.GENOTYPE_ID);
            GenotypeName = GetString(Cols.GENOTYPE_NAME);
            OrganismId = GetNumId(Cols.ORGANISM_ID);
            // Parent ids are nullable because a genotype may have no recorded parent.
            MaleParentId = GetNumIdNullable(Cols.MALE_PARENT);
            FemaleParentId = GetNumIdNullable(Cols.FEMALE_PARENT);
            Description = GetString(Cols.DESCRIPTION);
        }
        #endregion Overrides

        /// <summary>
        /// The left joins keep genotypes that have no parents, whose mother and father are then
        /// null. The inner join to organism drops any genotype without a matching organism row.
        /// </summary>
        public static List<GenotypeModel> ReadAll(QualaraDb db)
        {
            List<GenotypeModel> list = new List<GenotypeModel>();
            using (var crs = QualaraDbHelper.SelectB(db, @"select G.GENOTYPE_ID, G.GENOTYPE_NAME, G.DESCRIPTION, G.ORGANISM_id, 
            G.MALE_PARENT, G.FEMALE_PARENT, O.GENOTYPE, O.NAME, FG.GENOTYPE_NAME as mother, MG.GENOTYPE_NAME as father
            from genotype g
            join organism o on g.ORGANISM_ID=O.ID
            left join genotype fg on g.FEMALE_PARENT=FG.GENOTYPE_ID
            left join genotype mg on g.MALE_PARENT=MG.GENOTYPE_ID "))
            {
                // Returns an empty list when the table has no rows.
                while (crs.NextRow())
                    list.Add(new GenotypeModel(crs));
                return list;
            }
        }
        public static List<GenotypeModel> GetGenotypesFromStudies(QualaraDb crsDb)
        {
            if (crsDb == null)
            {
                throw new System.ArgumentNullException("crsDb");
            }
            // In SQL, DISTINCT applies to the whole row, not just the parenthesised id. Every
            // selected column depends only on the genotype, so a genotype used by several studies
            // still yields one row.
            var sql = "select distinct(g.genotype_id), g.genotype_name, g.organism_id, g.male_parent, g.female_parent, g.description, o.name, fg.genotype_name as mother, mg.genotype_name as father " +
                      "from study s " +
                      "inner join genotype g on s.genotype_id = g.genotype_id " +
                      "left join genotype fg on g.female_parent = fg.genotype_id " +
                      "left join genotype mg on g.male_parent = mg.genotype_id " +
                      "inner join organism o on o.id = g.organism_id";
            if(GeneralTraitModel.HideSensitiveData)
            {
                // The filter begins with where, because the query has no earlier where clause.
                sql += " where s.source_id != 'Alneto'";
            }
            using(var rs = QualaraDbHelper.SelectB(crsDb, sql))
            {
                // The list is built while the result set is still open inside the using block.
                return rs.Cast<QualaraResultSet>()
                         .Select(r => new GenotypeModel(r))
                         .ToList();
            }
        }

    }
}
