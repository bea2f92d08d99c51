/*
 * Maps a row of the TREATMENT table to a model with a nullable id, a name and a description.
 */
using System;
using Qualara.Db;

namespace NorveRel.QtlModels {
    public class TreatmentModel : DbRowModel<TreatmentModel> {

        /// <summary>
        /// Column names the base class reads by.
        /// </summary>
        private enum Cols {
            TREATMENT_ID, TREATMENT_NAME, DESCRIPTION
        }

        public NumId? TreatmentId { get; set; }
        public String TreatmentName { get; set; }
        public String Description { get; set; }
        public TreatmentModel() {}

        public TreatmentModel(QualaraResultSet rs) : base(rs) {}

        public override string TableName { get { return "TREATMENT"; } }
        public override Type GetColumnsEnumType { get { return typeof (Cols); } }

        /// <summary>
        /// Reads each column by its Cols entry; the id may be null.
        /// </summary>
        public override void ReadRow() {
            Description = GetString(Cols.DESCRIPTION);
            TreatmentId = GetNumIdNullable(Cols.TREATMENT_ID);
            TreatmentName = GetString(Cols.TREATMENT_NAME);
        }
    }
}
