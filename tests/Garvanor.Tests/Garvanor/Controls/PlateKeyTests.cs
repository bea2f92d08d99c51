using global::Garvanor.Controls.Bookmarks;
using Qualara.Db;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// Bookmarks find their plates again by PlateKey: a map plate by its map id alone, a plate of
    /// a custom file by the file's id.
    /// </summary>
    public class PlateKeyTests
    {
        [Fact]
        public void AValidMapIdAloneDecidesEqualityAndHash()
        {
            var a = new PlateKey(new NumId(7L), "file-a");
            var b = new PlateKey(new NumId(7L), "file-b");

            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a.Equals(new PlateKey(new NumId(8L), "file-a")));
        }

        [Fact]
        public void WithoutAMapIdTheCustomFileIdDecides()
        {
            var a = new PlateKey(NumId.INVALID_ID, "file-a");

            Assert.True(a.Equals((object)new PlateKey(NumId.INVALID_ID, "file-a")));
            Assert.Equal(a.GetHashCode(), new PlateKey(NumId.INVALID_ID, "file-a").GetHashCode());
            Assert.False(a.Equals(new PlateKey(NumId.INVALID_ID, "file-b")));
        }
    }
}
