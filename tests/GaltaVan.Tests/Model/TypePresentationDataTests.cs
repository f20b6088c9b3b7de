using System.Linq;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.Model
{
    // The extra field columns of a type's instance list are kept in the session's presentation
    // data: eight column slots, a removed column's slot is given to the next added field.
    public class TypePresentationDataTests
    {
        private sealed class Session : ProfilerSession
        {
        }

        [Fact]
        public void FieldPathsTakeTheLowestFreeSlot()
        {
            var storage = new Session().TypesPresentationData;
            var data = storage.GetOrAddPresentationData("Demo.Shape, Demo");
            Assert.Same(data, storage.GetOrAddPresentationData("Demo.Shape, Demo"));

            for (int i = 0; i < 8; i++)
                Assert.True(data.AddFieldPath("f" + i));
            Assert.False(data.AddFieldPath("f8"));
            // A path already shown counts as added.
            Assert.True(data.AddFieldPath("f3"));

            Assert.Equal(2, data.RemoveFieldPath("f2"));
            Assert.Equal(-1, data.RemoveFieldPath("f2"));
            Assert.True(data.AddFieldPath("origin.x"));
            Assert.Equal(2, data.FieldPaths.Single(p => p.FieldPath == "origin.x").FieldIndex);
        }
    }
}
