using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The progress of the duplicate instances analysis of the compared snapshots.
    /// </summary>
    public partial class ProfilerComparison
    {
        private DuplicatesAnalysisState duplicatesState;
        private CachedIssueSource duplicatesSource;
        private string duplicatesEngineId;

        /// <summary>
        /// The duplicates analysis state of the compared snapshots, kept while they are compared.
        /// On first use it is a copy of the state that the session saved for them, else a new state
        /// whose pending groups are the first candidates (see CreateDuplicateCandidateGroups). The
        /// session's CachedIssueSource takes the id of the snapshots, under which the state is saved.
        /// </summary>
        internal DuplicatesAnalysisState DuplicatesState
        {
            get
            {
                CachedIssueSource source = this.PrimarySession.CachedIssueSource;
                string engineId = string.Format(CultureInfo.InvariantCulture, "{0}.{1}/{2}.{3}",
                    this.primarySnapshot.Snapshot.SnapShotNumber, this.primarySnapshot.ProcessId,
                    this.comparisonSnapshot.Snapshot.SnapShotNumber, this.comparisonSnapshot.ProcessId);
                source.EngineId = engineId;

                if (this.duplicatesState == null || this.duplicatesSource != source || this.duplicatesEngineId != engineId)
                {
                    DuplicatesAnalysisState saved = source.GetDuplicatesState(engineId);
                    this.duplicatesState = saved != null ? saved.Copy() : new DuplicatesAnalysisState(source, this.CreateDuplicateCandidateGroups());
                    this.duplicatesSource = source;
                    this.duplicatesEngineId = engineId;
                }
                return this.duplicatesState;
            }
        }

        /// <summary>
        /// The reachable instances of the primary snapshot that have instance data, grouped by type
        /// and by the values of their fields other than references (a reference field counts only
        /// as null or set); groups of one instance are left out.
        /// </summary>
        private TypeInstanceId[][] CreateDuplicateCandidateGroups()
        {
            InstanceSnapshot instances = this.primarySnapshot.Instances;
            var groups = new Dictionary<KeyValuePair<RuntimeType, string>, List<TypeInstanceId>>();
            var key = new StringBuilder();

            foreach (TypeInstance instance in instances.Instances)
            {
                object[] values = instances.GetFieldValues(instance.InstanceId);
                if (!instance.IsReachable || values == null)
                    continue;

                key.Clear();
                AppendFieldValues(key, values);

                var groupKey = new KeyValuePair<RuntimeType, string>(instance.RuntimeType, key.ToString());
                List<TypeInstanceId> group;
                if (!groups.TryGetValue(groupKey, out group))
                {
                    group = new List<TypeInstanceId>();
                    groups.Add(groupKey, group);
                }
                group.Add(instance.InstanceId);
            }

            return groups.Values.Where(group => group.Count > 1).Select(group => group.ToArray()).ToArray();
        }

        private static void AppendFieldValues(StringBuilder key, object[] values)
        {
            key.Append('[');
            foreach (object value in values)
            {
                if (value is TypeInstanceId)
                    key.Append((TypeInstanceId)value == TypeInstanceId.Empty ? "0;" : "r;");
                else if (value is object[])
                    AppendFieldValues(key, (object[])value);
                else if (value is string)
                    key.Append(((string)value).Length).Append(':').Append((string)value).Append(';');
                else if (value == null)
                    key.Append("n;");
                else if (value is IFormattable)
                    key.Append(((IFormattable)value).ToString(value is double || value is float ? "R" : null, CultureInfo.InvariantCulture)).Append(';');
                else
                    key.Append(value).Append(';');
            }
            key.Append(']');
        }
    }
}
