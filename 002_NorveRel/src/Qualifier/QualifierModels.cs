using NorveRel.Common;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Qualara;
using Qualara.Db;

namespace NorveRel.Qualifier
{
   /// <summary>
   /// Represents a single qualifier to be displayed along with its value.
   /// </summary>
   public class QualifierContent
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="QualifierContent"/> class.
      /// </summary>
      /// <param name="name">The name of the qualifier.</param>
      /// <param name="value">The value of the qualifier.</param>
      /// <param name="displayText">Text used to describe the qualifier when displayed.  Optional - uses name if not provided.</param>
      public QualifierContent(string name, string value, string displayText = null)
      {
         this.Value = value;
         this.Name = name;
         // An empty string is kept as given; only null falls back to name.
         this.DisplayText = displayText ?? name;
      }

      /// <summary>
      /// Text used to describe the qualifier when displayed.  Used for both the grid row name and tooltip.
      /// </summary>
      [DisplayName("Name")]
      public string DisplayText { get; set; }
      /// <summary>
      /// The value of the qualifier.
      /// </summary>
      public string Value { get; set; }
      /// <summary>
      /// The name used for the data row key.
      /// </summary>
      [Browsable(false)]
      public string Name { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="QualifierContent"/> class.
      /// </summary>
      public QualifierContent() : this(null, null, null)
      {

      }
      
      /// <summary>
      /// Tries to get the 2D row name and column name from the name of the qualifier.
      /// </summary>
      /// <param name="row">The row of the qualifier.</param>
      /// <param name="column">The column of the qualifier.</param>
      /// <returns>If this qualifier should be displayed as part of a 2D table.</returns>
      public bool TryGet2DRowAndColumnNames(out string row, out string column)
      {
         // Match throws if Name is null. A name without the "{row/column}" part returns false with
         // both outputs null.
         var match = QualifierFormattingModel.Qualifier2DName.Match(this.Name);
         if (match.Success)
         {
            row = match.Groups["row"].Value;
            column = match.Groups["column"].Value;
            return true;
         }

         row = null;
         column = null;
         return false;
      }

      public bool Is2D()
      {
         return QualifierFormattingModel.Qualifier2DName.Match(Name).Success;
      }
   }
   /// <summary>
   /// Label and description shown for one qualifier display tab.
   /// </summary>
   public class QualifierTabInfo
   {
      public NumId TabId { get; set; }
      public string Label { get; set; }
      public string Description { get; set; }
   }

   /// <summary>
   /// Represents a mapping between a qualifier and a tab
   /// </summary>
   public class QualifierTabMapping
   {
      /// <summary>
      /// Id of the data source for which this qualifier mapping is configured
      /// </summary>
      public NumId? TabId { get; set; }
      /// <summary>
      /// Qualifier name
      /// </summary>
      public string QualifierName { get; set; }
      /// <summary>
      /// Id of the map set for which this mapping is configured
      /// </summary>
      public NumId? MapSetId { get; set; }
      /// <summary>
      /// When null the mapping applies to every qualifier table.
      /// </summary>
      public QualifierTables? QualifierTable { get; set; }
      /// <summary>
      /// Order of the qualifier in the tab
      /// </summary>
      public int OrderInTab { get; set; }
   }

   /// <summary>
   /// Represents a single row of data from the bn_organism_config table
   /// </summary>
   public class OrganismConfigRow
   {
      public NumId? OrganismId { get; set; }
      public string Feature { get; set; }
      public string ConfigKey { get; set; }
      public string ConfigValue { get; set; }
      public string QualifierLabel { get; set; }
      public string LinkLabel { get; set; }
      public NumId? MapSetId { get; set; }
      /// <summary>
      /// When null, in the same way as OrganismId and MapSetId, the row is not tied to one genome
      /// version, organism or map set.
      /// </summary>
      public int? GenomeVersion { get; set; }
   }
}
