/*
 * Checks that assigning null to the only item of an InlineValueCollection keeps the count at one
 * instead of removing it.
 */
using A;
using Xunit;

namespace GaltaVan.Tests.CoreA
{
    public class InlineValueCollectionTests
    {
        [Fact]
        public void SettingTheOnlyItemToNullKeepsIt()
        {
            var items = new InlineValueCollection<string>();
            items.Add("a");

            items[0] = null;

            Assert.Equal(1, items.Count);
            Assert.Null(items[0]);
        }
    }
}
