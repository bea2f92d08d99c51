/*
 * Checks a binary search tree keyed by int. It should return the value for a present key and null
 * for an absent one, and list Keys in ascending order whatever order they were added in. After a
 * removal, Contains and Count must reflect the change.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common.SearchTree;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    public class SearchTreeTests
    {
        [Fact]
        public void BinarySearchTreeFindsAddedKeysAndKeepsThemInOrder()
        {
            var tree = new BinarySearchTree<int, string>();
            foreach (var k in new[] { 50, 20, 70, 10, 30 })
            {
                tree.Add(k, "v" + k);
            }

            Assert.Equal("v30", tree.Search(30));
            Assert.Null(tree.Search(31));
            Assert.Equal(new[] { 10, 20, 30, 50, 70 }, tree.Keys.ToArray());
            tree.Remove(20);
            Assert.False(tree.Contains(20));
            Assert.Equal(4, tree.Count);
        }
    }
}
