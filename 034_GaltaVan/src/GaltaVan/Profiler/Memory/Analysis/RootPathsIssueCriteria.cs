using System.Collections.Generic;
using System.Linq;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ignores an issue for the instances whose root path matches one of the named root paths.
    /// Any root path of an instance counts (the dialog offers the shortest ones); only a source
    /// that is an instance can match.
    /// </summary>
    public class RootPathsIssueCriteria : IssueCriteria
    {
        private IgnoreRootPath[] rootPaths;
        private bool includeAllInstantiations;

        public RootPathsIssueCriteria(IgnoreRootPath[] rootPaths, bool includeAllInstantiations)
        {
            // The array is kept as given, not copied.
            this.rootPaths = rootPaths;
            this.includeAllInstantiations = includeAllInstantiations;
        }

        internal RootPathsIssueCriteria(HierarchicalReader reader)
            : base(reader)
        {
        }

        public override ICriteriaEvaluator CreateCriteriaEvaluator(ProfilerComparison comparison)
        {
            return new Evaluator(this, comparison);
        }

        internal override void WriteCore(HierarchicalWriter writer)
        {
            writer.WriteStartElement("RootPaths");
            foreach (IgnoreRootPath rootPath in this.rootPaths)
                rootPath.Write(writer);
            writer.WriteEndElement();
            // The flag is written after RootPaths, and ReadCore reads it in that order.
            writer.Write("IncludeAllInstantiations", this.includeAllInstantiations);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            var paths = new List<IgnoreRootPath>();
            // Taken before ReadStartElement, which moves past the start tag. An empty RootPaths
            // element then has no end tag to read.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("RootPaths");
            if (!isEmpty)
            {
                while (reader.IsStartElement(IgnoreRootPath.ElementName))
                    paths.Add(new IgnoreRootPath(reader));
                reader.ReadEndElement();
            }
            this.rootPaths = paths.ToArray();
            // The project file's form leaves a false flag out (DefaultValue(false)).
            this.includeAllInstantiations = reader.IsStartElement("IncludeAllInstantiations") && reader.ReadBoolean("IncludeAllInstantiations");
        }

        public override string ToString()
        {
            return "Root paths: " + string.Join("; ", this.rootPaths.Select(p => p.ToString()));
        }

        private sealed class Evaluator : ICriteriaEvaluator
        {
            private readonly RootPathsIssueCriteria criteria;
            private readonly ProfilerComparison comparison;

            public Evaluator(RootPathsIssueCriteria criteria, ProfilerComparison comparison)
            {
                this.criteria = criteria;
                this.comparison = comparison;
            }

            /// <summary>
            /// Matching walks the instance's root paths under a read lock, so this part is not
            /// fast.
            /// </summary>
            public bool IsFast => false;

            public bool IsCriteriaMet(IssueSource issueSource)
            {
                // Sources that are not an instance, and comparisons without a primary snapshot's
                // instances, never match.
                if (issueSource.TypeInstanceId == TypeInstanceId.Empty || this.comparison?.PrimarySnapshot?.Instances == null)
                    return false;
                // All matching happens inside one read. LeaveRead is in finally so that an
                // exception from Matches does not leave the read open.
                this.comparison.EnterRead();
                try
                {
                    // Any stops at the first matching path.
                    return this.criteria.rootPaths.Any(p => p.Matches(this.comparison, issueSource.TypeInstanceId, this.criteria.includeAllInstantiations));
                }
                finally
                {
                    this.comparison.LeaveRead();
                }
            }
        }
    }
}
