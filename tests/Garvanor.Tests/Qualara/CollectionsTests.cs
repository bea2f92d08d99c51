using Qualara.Collections.Generic;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    public class CollectionsTests
    {
        /// <summary>A multi-hashed set made from elements holds them, and finds them by a key path set later.</summary>
        [Fact]
        public void AMultiHashedSetMadeFromElementsHoldsThem()
        {
            var set = new MultiHashedSet<string>(new[] { "ab", "cd", "e" });
            Assert.Equal(3, set.Count);

            set.KeyPaths = new[] { "Length" };
            Assert.Equal(2, set.ContainsKey(2, 0));
        }
    }
}
