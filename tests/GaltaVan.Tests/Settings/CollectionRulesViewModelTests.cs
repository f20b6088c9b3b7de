using System.Linq;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Settings.ViewModels;
using Xunit;

namespace GaltaVan.Tests.Settings
{
    // The data collection page keeps its string and array limits as collection rules: the
    // limits written as rules come back from them, and a catch-all rule collects no other data.
    public class CollectionRulesViewModelTests
    {
        [Fact]
        public void Limits_RoundTripThroughRules()
        {
            var source = new CollectionRulesViewModel { CollectInstanceData = true, MaxStringSize = 1024 };
            DataCollectionRuleCollection rules = source.CollectionRules;

            Assert.Equal(InstanceDataCollection.Never, rules.Last().DataCollection);

            var target = new CollectionRulesViewModel { MaxArraySize = 5 };
            target.CollectionRules = rules;

            Assert.True(target.CollectInstanceData);
            Assert.Equal(1024, target.MaxStringSize);
            Assert.Null(target.MaxArraySize);
        }

        [Fact]
        public void CollectInstanceData_ChangedAfterRead_ReachesTheRules()
        {
            var vm = new CollectionRulesViewModel();
            Assert.False(vm.CollectionRules.CollectInstances);

            vm.CollectInstanceData = true;

            Assert.True(vm.CollectionRules.CollectInstances);
        }
    }
}
