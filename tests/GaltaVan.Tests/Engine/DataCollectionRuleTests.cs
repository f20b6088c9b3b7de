using System.IO;
using GaltaVan.Profiler.Memory;
using Xunit;

namespace GaltaVan.Tests.Engine
{
    /// <summary>
    /// The instance data collection rules that a session is started with: the default rules, their
    /// change notification, and the form they are stored in.
    /// </summary>
    public class DataCollectionRuleTests
    {
        [Fact]
        public void ResetGivesStringArrayAndAnyRulesWithOneChangeEvent()
        {
            var rules = new DataCollectionRuleCollection(false);
            int changes = 0;
            rules.RulesChanged += (s, e) => changes++;

            // Reset sets three rules but raises RulesChanged only once.
            rules.Reset();

            Assert.Equal(1, changes);
            Assert.Equal(3, rules.Count);
            Assert.Equal(CollectionClassType.String, rules[0].GetClasses()[0].ClassType);
            Assert.Equal(InstanceDataCollection.AlwaysIfSizeLess, rules[0].DataCollection);
            Assert.Equal(DataCollectionRuleCollection.DefaultMaxStringSize, rules[0].Size);
            Assert.Equal(DataCollectionRuleCollection.DefaultMaxArraySize, rules[1].Size);
            Assert.Equal(CollectionClassType.Any, rules[2].GetClasses()[0].ClassType);
            Assert.Equal(InstanceDataCollection.Always, rules[2].DataCollection);
        }

        [Fact]
        public void RulesSurviveBinaryRoundTripAndAssigningEqualRulesRaisesNothing()
        {
            var rules = new DataCollectionRuleCollection(true);
            // The added class comes after the rule's existing class, so it is read back at index
            // 1.
            rules[1].AddClass(new DataCollectionClass("MyApp.Customer", true));
            rules.CollectInstances = false;

            var stream = new MemoryStream();
            rules.Serialize(new BinaryWriter(stream));
            stream.Position = 0;
            var read = new DataCollectionRuleCollection(new BinaryReader(stream));

            Assert.False(read.CollectInstances);
            Assert.Equal(rules.Count, read.Count);
            Assert.Equal(new DataCollectionClass("MyApp.Customer", true), read[1].GetClasses()[1]);

            int changes = 0;
            rules.RulesChanged += (s, e) => changes++;
            // Assigning rules equal to the current ones raises no event.
            rules.Assign(read);
            Assert.Equal(0, changes);

            // The defaults differ, since CollectInstances was false: exactly one event, and
            // CollectInstances is true again.
            rules.Assign(new DataCollectionRuleCollection(true));
            Assert.Equal(1, changes);
            Assert.True(rules.CollectInstances);
        }

        [Fact]
        public void EditingARuleNotifiesOnlyWhileItIsInTheCollection()
        {
            var rules = new DataCollectionRuleCollection(true);
            DataCollectionRule rule = rules[0];
            int changes = 0;
            rules.RulesChanged += (s, e) => changes++;

            rule.Size = 100;
            Assert.Equal(1, changes);

            // The removal itself raises the second event. Editing the removed rule afterwards
            // raises none, so the count stays at 2.
            rules.RemoveAt(0);
            rule.Size = 200;
            Assert.Equal(2, changes);
        }
    }
}
