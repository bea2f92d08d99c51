using System.Linq;
using System.Windows.Forms;
using global::Garvanor.Controls.Search;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The search field builds its query from the keywords typed, split at commas with the blanks
    /// dropped, and offers Search only while there is at least one keyword.
    /// </summary>
    public class SearchFieldTests
    {
        [Fact]
        public void TypedKeywordsMakeTheQueryAndEnableSearch()
        {
            using (var field = new SearchField())
            {
                var box = (TextBox)field.Controls.Find("textBox", true).Single();
                var search = field.Controls.Find("buttonSearch", true).Single();

                box.Text = " a, ,b,c ";
                Assert.Equal(new[] { "a", "b", "c" }, field.Keywords);
                Assert.True(search.Enabled);

                box.Text = " , ";
                Assert.Empty(field.Keywords);
                Assert.False(search.Enabled);
            }
        }
    }
}
