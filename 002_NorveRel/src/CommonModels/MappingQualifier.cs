/*
 * Extends qualifier content with the id of the mapping it belongs to, and can turn back into a
 * plain QualifierContent without that link.
 */
using Qualara.Db;
using System.ComponentModel;
using NorveRel.Qualifier;

namespace NorveRel.CommonModels
{
    /// <summary>
    /// This class will hold display and data for all properties (qualifiers)
    /// </summary>
    public class MappingQualifier : QualifierContent
    {
        #region Public fields
        [Browsable(false)]
        public NumId MappingId { get; set; }
        #endregion

        #region C'tor
        public MappingQualifier(string name, string value, string displayText, NumId mappingId)
            : base(name, value, displayText)
        {
            MappingId = mappingId;
        }

        public MappingQualifier()
        {

        }

        public QualifierContent CreateQualifierContent()
        {
            // Copies only Name, Value and DisplayText, so MappingId is dropped.
            return new QualifierContent(Name, Value, DisplayText);
        }

        #endregion

       
    }
}
