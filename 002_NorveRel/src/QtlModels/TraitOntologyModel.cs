/*
 * Maps TRAIT_ONTOLOGY rows linking a general trait to a specific trait and queries those links
 * whose specific trait is used by a QTL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;

namespace NorveRel.QtlModels
{
	public class TraitOntologyModel : DbRowModel<TraitOntologyModel>
	{
		public NumId GeneralTraitId { get; set; }
		public NumId SpecificTraitId { get; set; }
		public string Description { get; set; }

		public TraitOntologyModel()
		{
		}

		public TraitOntologyModel(QualaraResultSet rs)
		{
			ReadRow(rs);
		}

		public override string TableName
		{
			get { return "TRAIT_ONTOLOGY"; }
		}

		public override Type GetColumnsEnumType
		{
			get { return typeof(Cols); }
		}

		public override void ReadRow()
		{
			GeneralTraitId = GetNumId(Cols.GENERAL_TRAIT_ID);
			SpecificTraitId = GetNumId(Cols.SPECIFIC_TRAIT_ID);
			Description = GetString(Cols.DESCRIPTION);
		}

		private enum Cols
		{
			GENERAL_TRAIT_ID, SPECIFIC_TRAIT_ID, DESCRIPTION
		}

		public static IList<TraitOntologyModel> GetTraitOntologyFromQtl(QualaraDb crsDb)
		{
			if (crsDb == null)
			{
				throw new ArgumentNullException(nameof(crsDb));
			}
			// The inner join keeps only ontology rows whose specific trait is some QTL's trait_id,
			// and grouping by all three selected columns lists each link once however many QTLs
			// share it.
			using (QualaraResultSet rs = QualaraDbHelper.SelectB(crsDb, "select o.specific_trait_id, o.general_trait_id, o.description from qtl q inner join trait_ontology o on o.specific_trait_id = q.trait_id group by o.specific_trait_id, o.general_trait_id, o.description"))
			{
				// ToList runs inside the using block, so all rows are read before the result set
				// is disposed.
				return rs.Cast<QualaraResultSet>().Select(rs1 => new TraitOntologyModel(rs1)).ToList();
			}
		}
	}
}
