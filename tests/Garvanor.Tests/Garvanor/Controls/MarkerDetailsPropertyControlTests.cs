/*
 * Checks that MarkerDetailsPropertyControl.ShowMappingQualifiers places each mapping qualifier by
 * its tab mapping row: a row with no TabId lists the qualifier in the mapping table's own list,
 * and a row with a tab id puts it under a tab page with that tab's label. The placed results are
 * read from private fields through the Field helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.XtraTab;
using global::Garvanor.Controls;
using NorveRel.Common;
using NorveRel.Qualifier;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    public class MarkerDetailsPropertyControlTests
    {
        /// <summary>
        /// Reads a private instance field by name through reflection; if the field is renamed,
        /// GetField returns null and the test fails with a NullReferenceException rather than an
        /// assertion.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// A mapping's qualifiers are placed by the tab settings made for mapping qualifiers: Primer,
        /// set for the mapping table's own list, is listed there, and Allele gets its Genotyping tab.
        /// </summary>
        [Fact]
        public void AMappingsQualifiersFollowTheTabSettingsForMappingQualifiers()
        {
            // Both rows name the mapping qualifier table: Primer's row has a null TabId, while
            // Allele's row points at tab 5, whose label is Genotyping.
            var tabs = new QualifierTabConfig
            {
                Tabs = new Dictionary<NumId, QualifierTabInfo> { { new NumId(5L), new QualifierTabInfo { TabId = new NumId(5L), Label = "Genotyping" } } },
                TabMappings = new List<QualifierTabMapping>
                {
                    new QualifierTabMapping { TabId = null, QualifierName = "Primer", QualifierTable = QualifierTables.MAPPING_QUALIFIER, OrderInTab = 1 },
                    new QualifierTabMapping { TabId = new NumId(5L), QualifierName = "Allele", QualifierTable = QualifierTables.MAPPING_QUALIFIER, OrderInTab = 1 },
                },
            };
            var mapping = new QualifierFormattingModel { Qualifiers = { new QualifierContent("Primer", "ACGT"), new QualifierContent("Allele", "A/T") } };
            using (var control = new MarkerDetailsPropertyControl())
            {
                control.ShowMappingQualifiers(mapping, tabs, null);
                // The mapping table is read only as object, and then its own private qualifierList
                // is read.
                var listed = Field<IList<QualifierContent>>(Field<object>(control, "tableMappingQualifier"), "qualifierList");
                // Only Primer may be listed, so Allele, which went to its tab, must not appear
                // here too.
                Assert.Equal(new[] { "Primer" }, listed.Select(q => q.Name));
                // The Genotyping page is expected to be the last tab page.
                Assert.Equal("Genotyping", Field<XtraTabControl>(control, "tabControlMappingQualifiers").TabPages.Cast<XtraTabPage>().Last().Text);
                control.Closing();
            }
        }
    }
}
