namespace GaltaVan.Profiler.Memory
{
    partial class ProfilerComparison
    {
        /// <summary>
        /// Creates a search of the shortest reference and referrer paths between instances of the
        /// primary snapshot; with <paramref name="rawReferences"/> the comparison's references
        /// filter is left out.
        /// </summary>
        public InstancePathsEnumerator CreateInstancePathsEnumerator(bool rawReferences)
        {
            return new InstancePathsEnumerator(new ProfilerData(this.PrimaryProcess, this.PrimaryInstances),
                rawReferences ? null : this.ReferencesFilter);
        }
    }
}
