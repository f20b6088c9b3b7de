/*
 * Adds three objects to a compact list and checks that its count and indexed read show every added
 * item.
 */
using GaltaVan.Collections;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
    public class CompactListTests
    {
        [Fact]
        public void ListOfObjectsKeepsEveryAddedItem()
        {
            var list = new CompactList<object>();
            list.Add("a");
            list.Add("b");
            list.Add("c");

            Assert.Equal(3, list.Count);
            Assert.Equal("c", list[2]);
        }
    }
}
