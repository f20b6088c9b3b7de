using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A root path that an ignore rule matches: its entries, in the order of a TypeRootPath's
    /// entries (towards the instance), and the root that ends it, or null when the path is
    /// matched whatever its root. Without a root the entries are the instance's end of the path:
    /// the instance's referrer is the last one (as IgnoreRootPathEntrySelector builds them).
    /// </summary>
    public class IgnoreRootPath
    {
        internal const string ElementName = "RootPath";

        private readonly IgnoreRootPathEntry[] entries;
        private readonly IgnoreRoot root;

        public IgnoreRootPath(IgnoreRootPathEntry[] entries, IgnoreRoot root)
        {
            this.entries = entries;
            this.root = root;
        }

        /// <summary>
        /// Reads a path in the project file's form: its Entry elements, then its root element.
        /// </summary>
        internal IgnoreRootPath(HierarchicalReader reader)
        {
            var read = new List<IgnoreRootPathEntry>();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement(ElementName);
            if (!isEmpty)
            {
                while (reader.IsStartElement(IgnoreRootPathEntry.ElementName))
                    read.Add(new IgnoreRootPathEntry(reader));
                if (IgnoreRoot.IsStartElement(reader))
                    this.root = IgnoreRoot.Read(reader);
                reader.ReadEndElement();
            }
            this.entries = read.ToArray();
        }

        /// <summary>
        /// True when one of the instance's root paths ends with these entries: a chain of
        /// reachable referrers, the last entry holding the instance; with a root, the first entry
        /// is held by that root. Call under the comparison's read lock.
        /// </summary>
        internal bool Matches(ProfilerComparison comparison, TypeInstanceId instanceId, bool includeAllInstantiations)
        {
            return this.Matches(comparison, instanceId, this.entries.Length - 1, includeAllInstantiations);
        }

        private bool Matches(ProfilerComparison comparison, TypeInstanceId targetId, int index, bool includeAllInstantiations)
        {
            InstanceSnapshot instances = comparison.PrimarySnapshot.Instances;
            if (index < 0)
                return this.root == null || instances.GetRootReferrers(targetId.ToValue()).Any(r => this.root.Matches(r, includeAllInstantiations));

            InstanceSnapshot.InstanceReferencesIterator references = comparison.PrimarySnapshot.InstanceReferences(comparison.ReferencesFilter);
            foreach (TypeInstanceId referrerId in instances.GetReferrers(targetId))
            {
                TypeInstance referrer = instances.GetTypeInstance(referrerId);
                if (referrer == null || !referrer.IsReachable)
                    continue;
                // The fields of the referrer that hold the target, named as the root path
                // retriever names them.
                var fields = new List<StructuredField>();
                references.IterateReachable(referrerId);
                while (references.MoveNext())
                {
                    if (references.Current.TargetInstanceId == targetId)
                        fields.Add(RelatedReference.GetField(references.Current.Index, referrer.RuntimeType, comparison.PrimaryProcess, 0, false));
                }
                if (fields.Count > 0 && this.entries[index].Matches(referrer.ManagedType, fields, includeAllInstantiations)
                    && this.Matches(comparison, referrerId, index - 1, includeAllInstantiations))
                    return true;
            }
            return false;
        }

        internal void Write(HierarchicalWriter writer)
        {
            writer.WriteStartElement(ElementName);
            foreach (IgnoreRootPathEntry entry in this.entries)
                entry.Write(writer);
            if (this.root != null)
                this.root.Write(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            IEnumerable<string> texts = this.entries.Select(e => e.ToString());
            if (this.root != null)
                texts = new[] { this.root.ToString() }.Concat(texts);
            return string.Join(" -> ", texts);
        }
    }
}
