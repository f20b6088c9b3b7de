using System.Collections.Generic;
using System.Linq;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ignores an issue when every one of its parts is met. A part passed as null is left out.
    /// </summary>
    public class CombinedIssueCriteria : IssueCriteria
    {
        private IssueCriteria[] parts;

        public CombinedIssueCriteria(TypesIssueCriteria typesCriteria, CallStacksIssueCriteria callStacksCriteria, IssueCriteria rootPathsCriteria)
        {
            // Null parts are dropped here, so the evaluator, WriteCore and ToString never see one.
            // With all three null, parts is empty, and All over an empty array makes every issue
            // met.
            this.parts = new IssueCriteria[] { typesCriteria, callStacksCriteria, rootPathsCriteria }.Where(c => c != null).ToArray();
        }

        internal CombinedIssueCriteria(HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ICriteriaEvaluator CreateCriteriaEvaluator(ProfilerComparison comparison)
        {
            return new Evaluator(this.parts.Select(c => c.CreateCriteriaEvaluator(comparison)).ToArray());
        }

        internal override void WriteCore(HierarchicalWriter writer)
        {
            foreach (IssueCriteria part in this.parts)
                part.Write(writer);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            var read = new List<IssueCriteria>();
            // Parts are read until the next node is not a start element, which ends this
            // criteria's content. They come back in the order WriteCore wrote them.
            while (reader.IsStartElement())
                read.Add(IssueCriteria.Read(reader));
            this.parts = read.ToArray();
        }

        public override string ToString()
        {
            return string.Join(" and ", this.parts.Select(c => c.ToString()));
        }

        private sealed class Evaluator : ICriteriaEvaluator
        {
            private readonly ICriteriaEvaluator[] parts;

            public Evaluator(ICriteriaEvaluator[] parts)
            {
                this.parts = parts;
            }

            /// <summary>
            /// The combination is fast only when every part is fast.
            /// </summary>
            public bool IsFast => this.parts.All(p => p.IsFast);

            public bool IsCriteriaMet(IssueSource issueSource)
            {
                // All stops at the first part not met, so later parts are not asked. Parts run in
                // the order types, call stacks, root paths.
                return this.parts.All(p => p.IsCriteriaMet(issueSource));
            }
        }
    }
}
