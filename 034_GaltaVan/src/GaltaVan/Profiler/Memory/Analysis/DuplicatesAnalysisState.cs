using System.Collections.Generic;
using GaltaVan.IO;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The progress of the duplicate instances analysis of one comparison: the groups of instances
    /// still to be hashed, the duplicate sets found, the depths hashed so far, whether the holders
    /// of the sets were identified, and the duplicated sizes computed by hash. Save keeps a copy in
    /// the session's CachedIssueSource under the engine id, so that a later analysis of the same
    /// snapshots resumes from it.
    /// </summary>
    internal class DuplicatesAnalysisState
    {
        private readonly CachedIssueSource source;
        private TypeInstanceId[][] pendingGroups;
        private DuplicateSetData[] duplicateSets = new DuplicateSetData[0];
        private Dictionary<Hash128, ExtendedSize> knownSizes = new Dictionary<Hash128, ExtendedSize>();

        internal DuplicatesAnalysisState(CachedIssueSource source, TypeInstanceId[][] pendingGroups)
        {
            this.source = source;
            this.pendingGroups = pendingGroups;
        }

        /// <summary>
        /// The depth of the last completed All pass; 0 before the first one.
        /// </summary>
        internal int Depth { get; private set; }

        /// <summary>
        /// The depth of the last completed trivial or All pass; 0 before the first one.
        /// </summary>
        internal int TrivialDepth { get; private set; }

        /// <summary>
        /// True once the sets fully held by other sets have been identified.
        /// </summary>
        internal bool HeldDuplicatesIdentified { get; private set; }

        internal TypeInstanceId[][] GetPendingGroups()
        {
            return this.pendingGroups;
        }

        internal DuplicateSetData[] GetDuplicateSets()
        {
            return this.duplicateSets;
        }

        internal IDictionary<Hash128, ExtendedSize> GetKnownSizes()
        {
            return this.knownSizes;
        }

        internal void Update(TypeInstanceId[][] pendingGroups, DuplicateSetData[] duplicateSets, int depth, int trivialDepth, bool heldDuplicatesIdentified)
        {
            this.pendingGroups = pendingGroups;
            this.duplicateSets = duplicateSets;
            this.Depth = depth;
            this.TrivialDepth = trivialDepth;
            this.HeldDuplicatesIdentified = heldDuplicatesIdentified;
        }

        internal void SetKnownSizes(IDictionary<Hash128, ExtendedSize> knownSizes)
        {
            this.knownSizes = new Dictionary<Hash128, ExtendedSize>(knownSizes);
        }

        /// <summary>
        /// Keeps a copy of the state, with the sizes saved before, as the saved state of the
        /// snapshots of <paramref name="engineId"/>.
        /// </summary>
        internal void Save(string engineId)
        {
            DuplicatesAnalysisState saved = this.Copy();
            DuplicatesAnalysisState previous = this.source.GetDuplicatesState(engineId);
            if (previous != null)
                saved.knownSizes = previous.knownSizes;
            this.source.SetDuplicatesState(engineId, saved);
        }

        /// <summary>
        /// Keeps the known sizes in the saved state of the snapshots of <paramref name="engineId"/>.
        /// </summary>
        internal void SaveKnownSizes(string engineId)
        {
            DuplicatesAnalysisState saved = this.source.GetDuplicatesState(engineId);
            if (saved == null)
                this.source.SetDuplicatesState(engineId, this.Copy());
            else
                saved.knownSizes = new Dictionary<Hash128, ExtendedSize>(this.knownSizes);
        }

        /// <summary>
        /// A copy to work on, so that the saved state changes only when saved again.
        /// </summary>
        internal DuplicatesAnalysisState Copy()
        {
            DuplicatesAnalysisState copy = new DuplicatesAnalysisState(this.source, this.pendingGroups);
            copy.Update(this.pendingGroups, this.duplicateSets, this.Depth, this.TrivialDepth, this.HeldDuplicatesIdentified);
            copy.knownSizes = new Dictionary<Hash128, ExtendedSize>(this.knownSizes);
            return copy;
        }
    }
}
