using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using Xunit;

namespace GaltaVan.Tests.Engine
{
    /// <summary>
    /// Ignore rules are stored with the default ignored issues, a project or a session: each
    /// criteria of a rule must read back as it was written.
    /// </summary>
    public class IgnoreRuleCriteriaTests
    {
        [Fact]
        public void StoredRulesReadBackWithTheirCriteria()
        {
            var types = new TypesIssueCriteria(new[] { TypeName.FromReflectionTypeName("System.String") }, false);
            var callStacks = new CallStacksIssueCriteria(new[] { new NamedCallStack(new[] { "A.B.M()", "" }) }, true, true);
            var stored = new IgnoredIssuesCollection
            {
                new IgnoredIssue(new AnalysisIssueId("Test.Combined"), new IssueCriteria[] { new CombinedIssueCriteria(types, callStacks, null) }, true),
                new IgnoredIssue(new AnalysisIssueId("Test.Instances"), new IssueCriteria[] { new InstanceIssueCriteria(new[] { new TypeInstanceId(5), new TypeInstanceId(9) }) }, false),
            };

            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("IgnoredIssues");
                ((IXmlSerializable)stored).WriteXml(writer);
                writer.WriteEndElement();
            }
            var read = new IgnoredIssuesCollection();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                ((IXmlSerializable)read).ReadXml(reader);
            }

            Assert.Equal(2, read.Count);
            Assert.True(read[0].IsRuntimeIssue);
            Assert.IsType<CombinedIssueCriteria>(read[0].Criterias[0]);
            for (int i = 0; i < 2; i++)
                Assert.Equal(stored[i].GetLongCriteriaText(CultureInfo.InvariantCulture), read[i].GetLongCriteriaText(CultureInfo.InvariantCulture));
        }
    }
}
