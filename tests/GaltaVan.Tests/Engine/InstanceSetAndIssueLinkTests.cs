using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using System.Linq;
using Xunit;

namespace GaltaVan.Tests.Engine
{
    /// <summary>
    /// The instance sets that the dominator and held-bytes walks fill, and the issue links that the
    /// analysis text is built from.
    /// </summary>
    public class InstanceSetAndIssueLinkTests
    {
        [Fact]
        public void InstanceSetAddsEachIdOnceAndExceptWithRemoves()
        {
            var set = new InstanceSet(new[] { new TypeInstanceId(1), new TypeInstanceId(2) });

            // A walk follows an instance only when adding it succeeds, i.e. the first time.
            Assert.False(set.Add(new TypeInstanceId(2)));
            Assert.True(set.Add(new TypeInstanceId(3)));

            set.ExceptWith(new[] { new TypeInstanceId(1), new TypeInstanceId(9) });
            Assert.Equal(new uint[] { 2, 3 }, set.Select(i => i.ToValue()).OrderBy(v => v));

            set.Dispose();
            Assert.Empty(set);
        }

        [Fact]
        public void IssueLinksAreEqualOnlyForTheSameKindAndTarget()
        {
            Assert.True(new InstanceIssueLink(new TypeInstanceId(5), true).Equals(new InstanceIssueLink(new TypeInstanceId(5), false)));
            Assert.False(new InstanceIssueLink(new TypeInstanceId(5), true).Equals(new InstanceIssueLink(new TypeInstanceId(6), true)));
            Assert.False(new InstanceIssueLink(new TypeInstanceId(5), true).Equals(new MemoryLeakInstanceIssueLink(new TypeInstanceId(5))));
            Assert.False(new TypeIssueLink(null).Equals(new UndisposedTypeIssueLink(null, null, "DeltaUndisposedInstancesCount")));
            Assert.True(new PotentialDuplicateIssueLink((GaltaVan.Metadata.Managed.ManagedType)null).Equals(new PotentialDuplicateIssueLink((GaltaVan.Metadata.Managed.ManagedType)null)));
        }
    }
}
