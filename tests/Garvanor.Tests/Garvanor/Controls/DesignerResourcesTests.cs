using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// The designers read their images and lists through a resource manager named after their
    /// class; each must find them there, of the type it casts to, or the control cannot open.
    /// </summary>
    public class DesignerResourcesTests
    {
        [Theory]
        [InlineData("Garvanor.Controls.MultiMap.SelectLinesForm", "buttonRemove.ImageOptions.Image", typeof(Image))]
        [InlineData("Garvanor.Controls.MultiMap.MatrixViewForm", "$this.Icon", typeof(Icon))]
        [InlineData("Garvanor.Controls.Search.SearchField", "keywordBox.Keywords", typeof(IList<string>))]
        [InlineData("Garvanor.Controls.Search.QtlSearchTabControl", "searchField.Keywords", typeof(IList<string>))]
        public void TheDesignerFindsItsResourceUnderItsClassName(string className, string key, System.Type expected)
        {
            var manager = new ResourceManager(className, typeof(global::Garvanor.Controls.Bookmarks.PlateKey).Assembly);

            var value = manager.GetObject(key, CultureInfo.InvariantCulture);

            Assert.IsAssignableFrom(expected, value);
        }
    }
}
