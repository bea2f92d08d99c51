/*
 * Reads QTL data from the database: details for one mapping, qualifiers for QTLs and studies,
 * mapped locations, the map sets each study uses, and the trait ontology. Each public method opens
 * its own connection with OpenConnection and disposes it through a using block before it returns.
 * Several methods only forward to QtlDb, GenotypeModel or other helpers. GetQtlDetails and
 * CreateQtlLocation both shift base-pair positions down by one as they read them, so values read
 * through either method are on the same scale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.Mappings;
using NorveRel.Qualifier;
using NorveRel.QtlModels;
using NorveRel.Tree;
using NorveRel.TO;

namespace NorveRel.Qtl
{
	public class CrsDbQtlDao : CrsDbDao, IQtlDao
	{
		public QtlDetails GetQtlDetails(NumId mappingId)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				return GetQtlDetails(qosmicDB.Db, mappingId);
			}
		}

		/// <summary>
		/// Selects STUDY_ID by qtlId alone; mapSetId does not reach the query.
		/// </summary>
		public NumId GetQtlStudyId(NumId qtlId, NumId? mapSetId)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				return qosmicDB.Db.SelectScalarB<NumId>("SELECT STUDY_ID FROM QTL WHERE QTL_ID=:qtlId", "qtlId", qtlId);
			}
		}

		/// <summary>
		/// Returns null when the mapping has no row. Otherwise it fills a QtlDetails from the first
		/// row only.
		/// </summary>
		private QtlDetails GetQtlDetails(QualaraDb crsDb, NumId mappingId)
		{
			bool hasPrecisePeak;
			bool hasPeakMarker;
			bool hasOpenEnd;
			// FormatQtlPeakQuery fills the {0} column slot and the {1} join slot and reports,
			// through the three flags, whether the precise-peak, peak-marker and open-end columns
			// were added. The flags decide which extra columns are read below, so a column is
			// never read unless the query selects it. "qtli" and "q" are the aliases the helper's
			// fragments are written against, and they must match the aliases in this SQL.
			string qtlDetailsQuery = QtlDb.FormatQtlPeakQuery(crsDb, "SELECT Round(avg_lod, 3)                     AS lod,\r\n             q.qtl_name,\r\n             q.description                         AS qtl_desc,\r\n             s.study_name,\r\n             s.description                         AS study_desc,\r\n             s.source_id,\r\n             t.treatment_name                      AS treatment,\r\n             g.genotype_name,\r\n             mp.genotype_name                      AS male_parent,\r\n             fp.genotype_name                      AS female_parent,\r\n             lm.primary_name                       AS left_marker,\r\n             lm.marker_id                          AS left_marker_id,\r\n             rm.primary_name                       AS right_marker,\r\n             rm.marker_id                          AS right_marker_id,\r\n             trait_id,\r\n             term_id,\r\n             q.accession_no,\r\n             q.peak_pos,\r\n             qtli.ext_start_pos,\r\n             qtli.ext_end_pos,\r\n             mk.map_start_pos,\r\n             mk.map_end_pos,\r\n             mk.lod_code                           AS lod_code,\r\n             ORGANISM.NAME,\r\n             m.Map_Name,\r\n             ms.Display_Name,\r\n             MS.DISTANCE_UNIT,\r\n             m.Map_id,\r\n             qtl_id {0}             \r\n             FROM   qtl q\r\n             JOIN mk_mapping mk using(qtl_id)\r\n             INNER JOIN study s using (study_id)\r\n             LEFT JOIN treatment t using(treatment_id)\r\n             INNER JOIN genotype g using(genotype_id)\r\n             LEFT JOIN genotype mp\r\n                    ON g.male_parent = mp.genotype_id\r\n             LEFT JOIN genotype fp\r\n                    ON g.female_parent = fp.genotype_id\r\n             LEFT JOIN marker lm\r\n                    ON q.left_marker_id = lm.marker_id\r\n             LEFT JOIN marker rm\r\n                    ON q.right_marker_id = rm.marker_id\r\n             LEFT JOIN qtl_confidence_interval qtli\r\n                    ON qtli.mapping_id = mk.mapping_id\r\n             INNER JOIN track tk\r\n                     ON mk.track_id = tk.track_id\r\n             INNER JOIN mk_map m\r\n                     ON tk.map_id = m.map_id\r\n             INNER JOIN map_set ms\r\n                     ON ms.map_set_id = m.Map_set_id\r\n             INNER JOIN organism\r\n                     ON organism.id = MS.ORGANISM_ID\r\n             {1}\r\n            where mk.mapping_id = :mappingId", out hasPrecisePeak, out hasPeakMarker, out hasOpenEnd, "qtli", "q");
			QtlDetails qtlDetails = new QtlDetails();
			using (QualaraResultSet crsResultSet = crsDb.SelectB(qtlDetailsQuery, "mappingId", mappingId))
			{
				if (!crsResultSet.NextRow())
				{
					return null;
				}
				qtlDetails.QtlId = crsResultSet.GetNumId("Qtl_Id");
				qtlDetails.QtlName = crsResultSet.GetString("qtl_name");
				qtlDetails.StudyName = crsResultSet.GetString("study_name");
				qtlDetails.LeftMarker = crsResultSet.GetString("left_marker");
				qtlDetails.LeftMarkerId = crsResultSet.GetNumIdNullable("left_marker_id");
				qtlDetails.RightMarker = crsResultSet.GetString("right_marker");
				qtlDetails.RightMarkerId = crsResultSet.GetNumIdNullable("right_marker_id");
				qtlDetails.QtlDescription = crsResultSet.GetString("qtl_desc");
				qtlDetails.StudyDescription = crsResultSet.GetString("study_desc");
				qtlDetails.Source = crsResultSet.GetString("source_id");
				qtlDetails.Treatment = crsResultSet.GetString("treatment");
				qtlDetails.Genotype = crsResultSet.GetString("genotype_name");
				qtlDetails.MaleParent = crsResultSet.GetString("male_parent");
				qtlDetails.FemaleParent = crsResultSet.GetString("female_parent");
				// The LOD is rounded to three decimals in SQL and then narrowed from double to
				// float.
				qtlDetails.Lod = (float?)crsResultSet.GetDoubleNullable("lod");
				qtlDetails.LodCode = crsResultSet.GetString("lod_code");
				qtlDetails.AccessionNo = crsResultSet.GetString("accession_no");
				NumId? termId = crsResultSet.GetNumIdNullable("term_id");
				// term_id wins over trait_id. If both are null, the result is NumId.INVALID_ID
				// rather than null, for example term_id null and trait_id 12 gives 12.
				qtlDetails.TraitId = termId ?? crsResultSet.GetNumIdNullable("trait_id") ?? NumId.INVALID_ID;
				// When the helper added no precise-peak column, the property stays null instead of
				// reading a missing column.
				qtlDetails.PrecisePeakPos = (hasPrecisePeak ? crsResultSet.GetDoubleNullable("mapping_peak_pos") : null);
				qtlDetails.PeakPos = crsResultSet.GetDoubleNullable("peak_pos");
				qtlDetails.ExtStartPos = crsResultSet.GetDoubleNullable("EXT_START_pos");
				qtlDetails.ExtEndPos = crsResultSet.GetDoubleNullable("EXT_END_pos");
				qtlDetails.MapName = crsResultSet.GetString("map_name");
				qtlDetails.MapSetName = crsResultSet.GetString("display_name");
				qtlDetails.MapOrganism = crsResultSet.GetString("name");
				qtlDetails.DistanceUnit = crsResultSet.GetString("distance_unit");
				// map_start_pos is read as a non-nullable double, while map_end_pos may be null.
				qtlDetails.StartPos = crsResultSet.GetDouble("map_start_pos");
				qtlDetails.EndPos = crsResultSet.GetDoubleNullable("map_end_pos");
				qtlDetails.MapId = crsResultSet.GetNumId("map_id");
				if (hasPeakMarker)
				{
					qtlDetails.PeakMarker = crsResultSet.GetString("peak_marker");
					qtlDetails.PeakMarkerId = crsResultSet.GetNumIdNullable("peak_marker_id");
				}
				// Defaults to None when no open_ended column was selected, so
				// RearrangePositionsDependingOnOpenEndType always gets a defined value.
				QtlModel.OpenEndType openEnd = QtlModel.OpenEndType.None;
				if (hasOpenEnd)
				{
					openEnd = QtlDb.ConvertFromDbOpenEndValue(crsResultSet.GetString("open_ended"));
				}
				qtlDetails.OpenEnd = openEnd;
				// Runs before the base-pair offset below, so the rearranging sees the positions
				// exactly as stored.
				qtlDetails.RearrangePositionsDependingOnOpenEndType();
				// The match is an exact, case-sensitive "bp"; any other unit, or null, leaves the
				// offset at 0. Example: start 1001 bp becomes 1000. The shift covers start, end,
				// precise peak and the two extended positions; PeakPos is kept as read.
				int offset = (object.Equals("bp", qtlDetails.DistanceUnit) ? (-1) : 0);
				if (qtlDetails.StartPos.HasValue)
				{
					qtlDetails.StartPos += offset;
				}
				if (qtlDetails.EndPos.HasValue)
				{
					qtlDetails.EndPos += offset;
				}
				if (qtlDetails.PrecisePeakPos.HasValue)
				{
					qtlDetails.PrecisePeakPos += offset;
				}
				if (qtlDetails.ExtStartPos.HasValue)
				{
					qtlDetails.ExtStartPos += offset;
				}
				if (qtlDetails.ExtEndPos.HasValue)
				{
					qtlDetails.ExtEndPos += offset;
				}
			}
			return qtlDetails;
		}

		public IList<QualifierContent> GetQtlQualifiers(NumId qtlId, NumId? mapSetId)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				// nvl shows the qualifier's display name when the joined display row has one, and
				// the raw qual_name otherwise. The join clause comes from JoinQualifierDisplay
				// under the alias qd, which the select list relies on.
				string query = "select nvl(qd.display_name,qq.qual_name) as display_text, qq.qual_value, qq.qual_name, qd.qual_table  from qtl_qualifier qq " + QualifierDb.JoinQualifierDisplay(qosmicDB.Db, "qq.qual_name", QualifierTables.QTL_QUALIFIER, "qd") + " where qq.qtl_id=:qtlId ";
				using (QualaraResultSet crsResultSet = QualaraDbHelper.SelectB(qosmicDB.Db, query, "qtlId", qtlId))
				{
					return QualifierDb.GetQualifiersList(crsResultSet);
				}
			}
		}

		public IList<QualifierContent> GetStudyQualifiers(NumId studyId, NumId? mapSetId)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				string tableName = QualifierTables.STUDY_QUALIFIER.ToString();
				// The study qualifier table is optional. When it does not exist, the method skips
				// the query and falls through to an empty list rather than letting the SQL fail.
				if (QualaraDbHelper.TablesExist(qosmicDB.Db, new string[1]
				{
					tableName
				}))
				{
					// The table name is taken from the enum's ToString and concatenated into the
					// SQL, so it must equal the name just checked by TablesExist.
					string query = "SELECT nvl(qd.display_name, sq.QUAL_NAME) AS DISPLAY_TEXT, sq.QUAL_NAME, sq.QUAL_VALUE, qd.qual_table  FROM " + tableName + " sq " + QualifierDb.JoinQualifierDisplay(qosmicDB.Db, "sq.qual_name", QualifierTables.STUDY_QUALIFIER, "qd") + " WHERE STUDY_ID=:studyId";
					using (QualaraResultSet crsResultSet = QualaraDbHelper.SelectB(qosmicDB.Db, query, "studyId", studyId))
					{
						return QualifierDb.GetQualifiersList(crsResultSet);
					}
				}
			}
			return new List<QualifierContent>();
		}

		public QtlLocationInfo GetQtlLocationDetails(NumId qtlId, NumId? mapSetId)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				// Both collections come from the same connection before it is disposed.
				return new QtlLocationInfo
				{
					Locations = GetQtlLocations(qosmicDB.Db, qtlId),
					MappingQualifiers = new ReadOnlyCollection<MappingQualifier>(MappingsQualifierDb.GetQtlMappingQualifiers(qosmicDB.Db, qtlId))
				};
			}
		}

		/// <summary>
		/// Lists only mappings on active map sets, ordered by organism, map set and map name.
		/// map_length is abs(end_pos - start_pos + 1), for example 1 to 100 gives 100.
		/// </summary>
		private ReadOnlyCollection<QtlLocation> GetQtlLocations(QualaraDb crsDb, NumId qtlId)
		{
			if (crsDb == null)
			{
				throw new ArgumentNullException("crsDb");
			}
			using (QualaraResultSet rSet = QualaraDbHelper.SelectB(crsDb, "select o.name as organism_name, o.id as o_id, ms.chrom_version as genome_version, ms.display_name as map_set_name, t.map_id, ms.map_set_id, m.map_name, mm.map_start_pos, mm.map_end_pos, mm.mapping_id, ms.distance_unit, mm.score, abs(m.end_pos - m.start_pos + 1) as map_length from mk_mapping mm inner join track t on mm.track_id = t.track_id inner join mk_map m on m.map_id = t.map_id inner join map_set ms on ms.map_set_id = m.map_set_id inner join organism o on o.id = ms.organism_id where ms.is_active = 1 and mm.qtl_id = :qtlId order by organism_name, map_set_name, map_name", "qtlId", qtlId))
			{
				// ToList runs inside the using block, so every row is read before the result set
				// is disposed.
				return new ReadOnlyCollection<QtlLocation>(rSet.Select((QualaraResultSet rs) => CreateQtlLocation(rs)).ToList());
			}
		}

		private QtlLocation CreateQtlLocation(QualaraResultSet rs)
		{
			if (rs == null)
			{
				throw new ArgumentNullException("rs");
			}
			double startPos = rs.GetDouble("map_start_pos");
			double? endPos = rs.GetDoubleNullable("map_end_pos");
			string distanceUnit = rs.GetString("distance_unit");
			// Mirrors the base-pair shift in GetQtlDetails. With unit "bp", start 501 and end 800
			// become 500 and 799; other units are unchanged.
			int offset = (object.Equals("bp", distanceUnit) ? 1 : 0);
			startPos -= offset;
			if (endPos.HasValue)
			{
				endPos = endPos - offset;
			}
			return new QtlLocation
			{
				Organism = rs.GetString("organism_name"),
				MapSetName = rs.GetString("map_set_name"),
				MapName = rs.GetString("map_name"),
				StartPos = startPos,
				EndPos = endPos,
				DistanceUnit = distanceUnit,
				MapId = rs.GetNumId("map_id"),
				MapSetId = rs.GetNumId("map_set_id"),
				MapLength = rs.GetInt32("map_length"),
				MappingId = rs.GetNumId("mapping_id"),
				OrganismId = rs.GetNumId("o_id"),
				GenomeVersion = rs.GetInt32Nullable("genome_version")
			};
		}

		/// <summary>
		/// Groups map sets by study. A map set is listed for a study only when at least one QTL of
		/// that study has a mapping on a track of a map in that set, and the set is active. Study
		/// ids with no such map set get no key at all rather than an empty list.
		/// </summary>
		public IDictionary<NumId, IList<MapSetTreeItem>> GetStudyMapSets(ICollection<NumId> studyIds)
		{
			Dictionary<NumId, IList<MapSetTreeItem>> dictionary = new Dictionary<NumId, IList<MapSetTreeItem>>();
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				// The optimizer hint inside the EXISTS subquery names an index on QTL. The
				// studyIds collection is bound as a single list parameter.
				using (QualaraResultSet rSet = QualaraDbHelper.SelectB(qosmicDB.Db, "select   s.study_id,   ms.map_set_id, o.name as organism_name, ms.display_name, ms.map_type,   ms.genome_dna_run_id, ms.description   from study s, map_set ms, organism o where s.study_id in (:studyIds<list(numid)>)   and exists (     select /*+ INDEX(QTL, PK_QTL_STUDY_ID) */ 1 from qtl q     join mk_mapping using(qtl_id)     join track using(track_id)     join mk_map mp using(map_id)     where q.study_id = s.study_id     and mp.map_set_id = ms.map_set_id)   and o.id = ms.organism_id   and ms.is_active = 1", "studyIds", studyIds))
				{
					foreach (QualaraResultSet item in rSet)
					{
						NumId studyId = item.GetNumId("study_id");
						// The first row seen for a study creates its list. Later rows for that
						// study append to the same list.
						if (!dictionary.TryGetValue(studyId, out var value))
						{
							value = new List<MapSetTreeItem>();
							dictionary[studyId] = value;
						}
						value.Add(MapSetTreeDb.CreateMapSetTreeItem(item));
					}
					return dictionary;
				}
			}
		}

		public IList<QtlMapModel> GetQtlMapsForMapSet(NumId mapSetId, ICancellableTask status = null)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				// Passes null for the third parameter. The optional status is handed on so the
				// caller can cancel the load.
				return QtlDb.GetQtlMapModelsForMapSet(qosmicDB.Db, mapSetId, null, status);
			}
		}

		public ITraitOntologyModel GetTraitOntologyModel()
		{
			// GetInstance receives a factory instead of a built tree. A connection is opened only
			// when that delegate runs, and it is disposed as soon as the tree is read.
			return MemoryTraitOntologyModel.GetInstance(delegate
			{
				using (IQualaraDbConnection crsDb = OpenConnection())
				{
					return QtlDb.GetTraitOntologyModelTree(crsDb.Db);
				}
			});
		}

		public ITraitOntologyModel GetParentSubTree(NumId traitId)
		{
			// Goes through GetTraitOntologyModel, so it uses whatever instance
			// MemoryTraitOntologyModel hands back.
			return TOUtils.GetParentSubTree(GetTraitOntologyModel(), traitId);
		}

		public IList<GenotypeModel> GetGenotypesFromStudies()
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				return GenotypeModel.GetGenotypesFromStudies(qosmicDB.Db);
			}
		}

		public IEnumerable<StudyModel> GetAllStudies()
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				return QtlDb.GetAllStudies(qosmicDB.Db);
			}
		}

		public IEnumerable<StudyTraitModel> GetAllStudyTraits()
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				return QtlDb.GetStudyTraitModels(qosmicDB.Db);
			}
		}

		public IEnumerable<TreatmentModel> GetTreatmentsFromStudies()
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				return QtlDb.GetTreatmentsFromStudies(qosmicDB.Db);
			}
		}

		public QtlTabDataModel GetInitialQtlTabData()
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				return QtlDb.GetInitialQtlTabData(qosmicDB.Db);
			}
		}

		/// <summary>
		/// Maps each study id to the distinct values that its QTLs hold for one qualifier name.
		/// Studies with no matching qualifier do not appear.
		/// </summary>
		public IDictionary<NumId, ICollection<string>> GetQtlValuesByStudy(string qualName)
		{
			using (IQualaraDbConnection qosmicDB = OpenConnection())
			{
				// The factory supplies a new empty list for a study id that is not yet a key, so
				// the loop below can add without checking for the key first.
				SafeDictionary<NumId, ICollection<string>> safeDictionary = new SafeDictionary<NumId, ICollection<string>>(() => new List<string>());
				using (QualaraResultSet crsResultSet = qosmicDB.Db.SelectB("select distinct study_id, qual_value \r\n               from study\r\n               join qtl using(study_id)\r\n               join qtl_qualifier using(qtl_id)\r\n               where qual_name = :qualName", "qualName", qualName))
				{
					while (crsResultSet.NextRow())
					{
						// Columns are read by position, so this line depends on the select order:
						// study_id first, qual_value second. DISTINCT removes repeated study and
						// value pairs before they reach the lists.
						safeDictionary[crsResultSet.GetNumId(0)].Add(crsResultSet.GetString(1));
					}
				}
				return safeDictionary;
			}
		}
	}
}
