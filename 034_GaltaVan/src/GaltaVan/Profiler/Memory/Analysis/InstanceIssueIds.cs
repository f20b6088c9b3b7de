namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ids of the issues found on single instances.
    /// </summary>
    public static class InstanceIssueIds
    {
        /// <summary>
        /// Each id string starts with "Instance.", so it stays apart from a Summary or Type id with
        /// the same rest. For example, Instance.SessionState and Summary.SessionState are two ids.
        /// The fields are static readonly because an AnalysisIssueId object cannot be a const; each
        /// is one shared instance.
        /// </summary>
        public static readonly AnalysisIssueId CacheKey = new AnalysisIssueId("Instance.CacheKey");
        public static readonly AnalysisIssueId CacheValue = new AnalysisIssueId("Instance.CacheValue");
        public static readonly AnalysisIssueId DelegateViaClosure = new AnalysisIssueId("Instance.DelegateViaClosure");
        public static readonly AnalysisIssueId DirectClosureDelegate = new AnalysisIssueId("Instance.DirectClosureDelegate");
        public static readonly AnalysisIssueId DirectClosureEventHandler = new AnalysisIssueId("Instance.DirectClosureEventHandler");
        public static readonly AnalysisIssueId DirectDelegate = new AnalysisIssueId("Instance.DirectDelegate");
        public static readonly AnalysisIssueId DirectEventHandler = new AnalysisIssueId("Instance.DirectEventHandler");
        /// <summary>
        /// The Disposed ids sit beside the plain ones with the same rest of the name, such as
        /// DirectDelegate and DisposedDirectDelegate. Each is a separate id.
        /// </summary>
        public static readonly AnalysisIssueId DisposedDelegateViaClosure = new AnalysisIssueId("Instance.DisposedDelegateViaClosure");
        public static readonly AnalysisIssueId DisposedDirectDelegate = new AnalysisIssueId("Instance.DisposedDirectDelegate");
        public static readonly AnalysisIssueId DisposedDirectEventHandler = new AnalysisIssueId("Instance.DisposedDirectEventHandler");
        public static readonly AnalysisIssueId DisposedEventHandlerViaClosure = new AnalysisIssueId("Instance.DisposedEventHandlerViaClosure");
        public static readonly AnalysisIssueId DisposedIndirectDelegate = new AnalysisIssueId("Instance.DisposedIndirectDelegate");
        public static readonly AnalysisIssueId DisposedIndirectEventHandler = new AnalysisIssueId("Instance.DisposedIndirectEventHandler");
        public static readonly AnalysisIssueId DisposedInstance = new AnalysisIssueId("Instance.DisposedInstance");
        /// <summary>
        /// Duplicate, IndirectDuplicate, TrivialDuplicate and TrivialIndirectDuplicate are four
        /// separate ids. A rule made for one of them does not name the others.
        /// </summary>
        public static readonly AnalysisIssueId DuplicateInstance = new AnalysisIssueId("Instance.DuplicateInstance");
        public static readonly AnalysisIssueId EmptyWeakReference = new AnalysisIssueId("Instance.EmptyWeakReference");
        public static readonly AnalysisIssueId EventHandlerViaClosure = new AnalysisIssueId("Instance.EventHandlerViaClosure");
        public static readonly AnalysisIssueId FinalizerPending = new AnalysisIssueId("Instance.FinalizerPending");
        public static readonly AnalysisIssueId FinalizerTimout = new AnalysisIssueId("Instance.FinalizerTimout");
        public static readonly AnalysisIssueId FinalizerUnknown = new AnalysisIssueId("Instance.FinalizerUnknown");
        public static readonly AnalysisIssueId FixedValueType = new AnalysisIssueId("Instance.FixedValueType");
        public static readonly AnalysisIssueId IndirectDelegate = new AnalysisIssueId("Instance.IndirectDelegate");
        public static readonly AnalysisIssueId IndirectDuplicateInstance = new AnalysisIssueId("Instance.IndirectDuplicateInstance");
        public static readonly AnalysisIssueId IndirectEventHandler = new AnalysisIssueId("Instance.IndirectEventHandler");
        public static readonly AnalysisIssueId IndirectFinalizer = new AnalysisIssueId("Instance.IndirectFinalizer");
        public static readonly AnalysisIssueId InternedString = new AnalysisIssueId("Instance.InternedString");
        public static readonly AnalysisIssueId Large = new AnalysisIssueId("Instance.Large");
        public static readonly AnalysisIssueId MemoryLeak = new AnalysisIssueId("Instance.MemoryLeak");
        public static readonly AnalysisIssueId Pinned = new AnalysisIssueId("Instance.Pinned");
        public static readonly AnalysisIssueId PinnedHeap = new AnalysisIssueId("Instance.PinnedHeap");
        public static readonly AnalysisIssueId ResurrectedInstance = new AnalysisIssueId("Instance.ResurrectedInstance");
        /// <summary>
        /// Key, state and value are three ids; SummaryIssueIds has its own SessionState.
        /// </summary>
        public static readonly AnalysisIssueId SessionKey = new AnalysisIssueId("Instance.SessionKey");
        public static readonly AnalysisIssueId SessionState = new AnalysisIssueId("Instance.SessionState");
        public static readonly AnalysisIssueId SessionValue = new AnalysisIssueId("Instance.SessionValue");
        public static readonly AnalysisIssueId TrivialDuplicateInstance = new AnalysisIssueId("Instance.TrivialDuplicateInstance");
        public static readonly AnalysisIssueId TrivialIndirectDuplicateInstance = new AnalysisIssueId("Instance.TrivialIndirectDuplicateInstance");
        /// <summary>
        /// Each WPF binding kind has a Source and a Target id here, and SummaryIssueIds has one
        /// summary id for each of these three kinds.
        /// </summary>
        public static readonly AnalysisIssueId WpfBindingLeakSource = new AnalysisIssueId("Instance.WpfBindingLeakSource");
        public static readonly AnalysisIssueId WpfBindingLeakTarget = new AnalysisIssueId("Instance.WpfBindingLeakTarget");
        public static readonly AnalysisIssueId WpfBindingMissingPropertyChangedSource = new AnalysisIssueId("Instance.WpfBindingMissingPropertyChangedSource");
        public static readonly AnalysisIssueId WpfBindingMissingPropertyChangedTarget = new AnalysisIssueId("Instance.WpfBindingMissingPropertyChangedTarget");
        public static readonly AnalysisIssueId WpfBindingPotentialLeakSource = new AnalysisIssueId("Instance.WpfBindingPotentialLeakSource");
        public static readonly AnalysisIssueId WpfBindingPotentialLeakTarget = new AnalysisIssueId("Instance.WpfBindingPotentialLeakTarget");
    }
}
