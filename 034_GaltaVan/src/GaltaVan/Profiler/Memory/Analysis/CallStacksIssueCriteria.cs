using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ignores an issue for instances allocated at one of the named call stacks. With child
    /// allocations, a stack also matches when it starts one frame below the top, that is when
    /// the named method allocated through a method it called directly.
    /// </summary>
    public class CallStacksIssueCriteria : IssueCriteria
    {
        private NamedCallStack[] callStacks;
        private bool includeAllInstantiations;
        private bool includeChildAllocations;

        public CallStacksIssueCriteria(NamedCallStack[] callStacks, bool includeAllInstantiations, bool includeChildAllocations)
        {
            this.callStacks = callStacks;
            this.includeAllInstantiations = includeAllInstantiations;
            this.includeChildAllocations = includeChildAllocations;
        }

        internal CallStacksIssueCriteria(HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ICriteriaEvaluator CreateCriteriaEvaluator(ProfilerComparison comparison)
        {
            return new Evaluator(this);
        }

        internal override void WriteCore(HierarchicalWriter writer)
        {
            // Written in this order: CallStacks, then the two flags. ReadCore reads them back in
            // the same order.
            writer.WriteStartElement("CallStacks");
            foreach (NamedCallStack callStack in this.callStacks)
                callStack.Write(writer);
            writer.WriteEndElement();
            writer.Write("IncludeAllInstantiations", this.includeAllInstantiations);
            writer.Write("IncludeChildAllocations", this.includeChildAllocations);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            var stacks = new List<NamedCallStack>();
            // Checked before ReadStartElement moves past the element. An empty CallStacks element
            // has no end element, so ReadEndElement runs only when it was not empty.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("CallStacks");
            if (!isEmpty)
            {
                while (reader.IsStartElement("CallStack"))
                    stacks.Add(new NamedCallStack(reader));
                reader.ReadEndElement();
            }
            this.callStacks = stacks.ToArray();
            // The project file's form leaves a false flag out (DefaultValue(false)).
            this.includeAllInstantiations = reader.IsStartElement("IncludeAllInstantiations") && reader.ReadBoolean("IncludeAllInstantiations");
            // Must be read after IncludeAllInstantiations, matching the order in WriteCore.
            this.includeChildAllocations = reader.IsStartElement("IncludeChildAllocations") && reader.ReadBoolean("IncludeChildAllocations");
        }

        public override string ToString()
        {
            // For example, "Allocated by: A; B".
            return "Allocated by: " + string.Join("; ", this.callStacks.Select(s => s.ToString()));
        }

        private sealed class Evaluator : ICriteriaEvaluator
        {
            private readonly CallStacksIssueCriteria criteria;

            public Evaluator(CallStacksIssueCriteria criteria)
            {
                this.criteria = criteria;
            }

            public bool IsFast => false;

            public bool IsCriteriaMet(IssueSource issueSource)
            {
                // An issue source without a call stack never meets this criteria.
                if (issueSource.CallStack == null)
                    return false;
                ICallStackFrame[] frames = issueSource.CallStack.GetCallStackFrames();
                // Start offsets 0 and 1 are tried with child allocations, and only 0 without.
                int lastStart = this.criteria.includeChildAllocations ? 1 : 0;
                // The first matching stack and offset wins. An empty list of call stacks never
                // matches.
                foreach (NamedCallStack callStack in this.criteria.callStacks)
                {
                    for (int start = 0; start <= lastStart; start++)
                    {
                        if (callStack.Matches(frames, start, this.criteria.includeAllInstantiations))
                            return true;
                    }
                }
                return false;
            }
        }
    }
}
