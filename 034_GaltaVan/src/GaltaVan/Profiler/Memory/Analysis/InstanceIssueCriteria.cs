using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ignores an issue for the given instances. Instance ids belong to one session, so such a
    /// rule is stored with that session only.
    /// </summary>
    public class InstanceIssueCriteria : IssueCriteria
    {
        private HashSet<TypeInstanceId> instances;

        public InstanceIssueCriteria(ICollection<TypeInstanceId> instances)
        {
            // Duplicate ids collapse into one entry.
            this.instances = new HashSet<TypeInstanceId>(instances);
        }

        internal InstanceIssueCriteria(HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ICriteriaEvaluator CreateCriteriaEvaluator(ProfilerComparison comparison)
        {
            // The evaluator shares this hash set rather than copying it.
            return new Evaluator(this.instances);
        }

        internal override void WriteCore(HierarchicalWriter writer)
        {
            // Ids are written as invariant-culture numbers so they read back the same in any
            // culture. Their order follows the hash set.
            writer.WriteStringArrayElement(this.instances.Select(i => i.ToValue().ToString(CultureInfo.InvariantCulture)).ToArray(), "InstanceIds", "Id");
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            // Parsed as uint with the invariant culture, the form WriteCore writes. An Id that is
            // not such a number throws.
            this.instances = new HashSet<TypeInstanceId>(reader.ReadStringArray("InstanceIds", "Id")
                .Select(s => new TypeInstanceId(uint.Parse(s, CultureInfo.InvariantCulture))));
        }

        public override string ToString()
        {
            return "Instances: " + string.Join(", ", this.instances.Select(i => i.ToString()));
        }

        private sealed class Evaluator : ICriteriaEvaluator
        {
            private readonly HashSet<TypeInstanceId> instances;

            public Evaluator(HashSet<TypeInstanceId> instances)
            {
                this.instances = instances;
            }

            /// <summary>
            /// One hash lookup per issue.
            /// </summary>
            public bool IsFast => true;

            public bool IsCriteriaMet(IssueSource issueSource)
            {
                return this.instances.Contains(issueSource.TypeInstanceId);
            }
        }
    }
}
