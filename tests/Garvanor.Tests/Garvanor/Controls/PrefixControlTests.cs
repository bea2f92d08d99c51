using global::Garvanor.Controls.BirdEye;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    /// <summary>
    /// Map matching shows names without the prefix that they share: the common prefix is found
    /// unless one is given, and names that lack it are kept whole.
    /// </summary>
    public class PrefixControlTests
    {
        [Fact]
        public void TheCommonOrGivenPrefixIsStrippedFromTheNamesThatHaveIt()
        {
            using (var control = new PrefixControl())
            {
                var names = control.UpdateList(new[] { "chr1", "chr2", "chr10" }, null);
                Assert.Equal("chr", control.CurrentPrefix);
                Assert.Equal(new[] { "1", "2", "10" }, names);

                names = control.UpdateList(new[] { "chr 1", "scaffold2" }, "chr");
                Assert.Equal("chr", control.CurrentPrefix);
                Assert.Equal(new[] { "1", "scaffold2" }, names);
            }
        }
    }
}
