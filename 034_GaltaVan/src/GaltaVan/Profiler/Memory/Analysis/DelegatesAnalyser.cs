/*
 * Finds instances in a profiled process that are kept alive by delegates and event handlers, and
 * reports them as memory issues. The static constructor registers the issue kinds. Initialize maps
 * each included delegate type to the fields that hold its target, its chained delegate or its
 * invocation list, and marks event-handler types and object-array types. Analyse creates per-run
 * scratch state and hands the registered instances to ProcessInstances. ProcessInstances flattens
 * every delegate into (delegate, target) pairs, and can follow closure fields from a target to
 * further suspects. It then reports direct roots, instances reached indirectly from them, and
 * instances reached through closures, each with a separate variant for disposed instances.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using A;

namespace GaltaVan.Profiler.Memory.Analysis
{
	/// <summary>
	/// Two kinds of state. The three type maps are filled once by Initialize and only read
	/// afterwards. The enumerator, queue and visited set exist only while Analyse runs; Initialize
	/// must have filled the maps before then, because isDelegate and isEventHandler read them.
	/// </summary>
	internal class DelegatesAnalyser : IssueAnalyser
	{
		/// <summary>
		/// A plain object equals only itself, so this key ties the RegisterInstancesType call in
		/// Initialize to the GetInstances call in Analyse without colliding with any other
		/// registration.
		/// </summary>
		private static readonly object InstancesKey = new object();
		/// <summary>
		/// Holds every included runtime type whose direct base type is one of the Delegate or
		/// MulticastDelegate types from Initialize, so isDelegate is true for event handlers as
		/// well. A value can be null when the base layout had no _target field; getDelegateInfo
		/// then falls back to classifying references by the type of the instance they point to.
		/// </summary>
		private readonly Dictionary<GaltaVan.Metadata.Managed.RuntimeTypeId, DelegateStructureInfo> delegateStructures = new Dictionary<GaltaVan.Metadata.Managed.RuntimeTypeId, DelegateStructureInfo>();
		/// <summary>
		/// A subset of delegateStructures holding only the multicast-derived types whose raw name
		/// ends in EventHandler or EventHandler`1. Only key membership is read, through
		/// isEventHandler.
		/// </summary>
		private readonly Dictionary<GaltaVan.Metadata.Managed.RuntimeTypeId, DelegateStructureInfo> eventHandlerStructures = new Dictionary<GaltaVan.Metadata.Managed.RuntimeTypeId, DelegateStructureInfo>();
		/// <summary>
		/// Used as a set, and every value is true. A reference from a delegate to an instance of
		/// one of these types is taken as the delegate's invocation list.
		/// </summary>
		private readonly Dictionary<GaltaVan.Metadata.Managed.RuntimeTypeId, bool> delegateArrayTypeIds = new Dictionary<GaltaVan.Metadata.Managed.RuntimeTypeId, bool>();

        /// <summary>
        /// Created at the start of Analyse and set back to null at its end. reachesClosureRoot
        /// re-targets it with K for each instance it dequeues, so it is only valid during a run.
        /// </summary>
        private PWH.QWH referencesEnumerator;
        /// <summary>
        /// The breadth-first queue for reachesClosureRoot. Because it is a field that is cleared on
        /// entry, that method must not be nested or re-entered.
        /// </summary>
        private Queue<GaltaVan.Profiler.Memory.TypeInstanceId> closureQueue;
        /// <summary>
        /// The visited set for reachesClosureRoot, cleared on every call so that visits made while
        /// checking one root do not carry over to the next root.
        /// </summary>
        private GaltaVan.Profiler.Memory.InstanceSet visitedInstances;

		/// <summary>
		/// The string is the display name passed to the base analyser. All per-type setup happens
		/// in Initialize, not here.
		/// </summary>
		public DelegatesAnalyser()
			: base("Delegates and EventHandlers")
		{
		}

		/// <summary>
		/// The runtime runs this once, before the type is first used, so every issue id that
		/// Result.P receives later is already registered. Each registration passes an id, a level,
		/// a number used as given, a title, three descriptions and a trailing true. The
		/// descriptions are a summary with a type count in {0}, a per-type text with {0} and {1}
		/// (the second counting instances), and a per-instance text.
		/// </summary>
		static DelegatesAnalyser()
		{
            // The plain direct EventHandler issue. processDirectReferences picks it for a
            // non-disposed root that has event handlers and no closures in its path.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DirectEventHandler,
                    AnalysisInfoLevel.Warning,
                    100,
                    YM.DirectEventHandlerTypeIssueTitle,
                    new AnalysisIssueDescription(
                        "One type has instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        " Investigate the type below for more information.",
                        "{0} types have instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        " Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        YM.DirectEventHandlerTypeIssueSingularText,
                        YM.DirectEventHandlerTypeIssuePluralText,
                        false),
                    new AnalysisIssueDescription(
                        YM.DirectEventHandlerInstanceIssueText,
                        true),
                    true));

            // Picked for a root with event handlers whose HasClosures flag is set. The disposed
            // state does not change this choice, although disposed roots are still passed to
            // HW.OH.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DirectClosureEventHandler,
                    AnalysisInfoLevel.Information,
                    100,
                    "Direct EventHandler roots to closure",
                    new AnalysisIssueDescription(
                        "One closure type has instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        " Investigate the type below for more information.",
                        "{0} closure types have instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        " Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        "This {0} has one closure instance that is rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        "Investigate the instance below for more information.",
                        "This {0} has {1} closure instances that are rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        "Investigate the instances below for more information.",
                        false),
                    new AnalysisIssueDescription(
                        "This closure instance is rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed, which can cause a memory leak.\r\n" +
                        "The allocation call stacks of the EventHandlers below will provide information about why the EventHandler was created.",
                        true),
                    true));

            // processClosureReferences reports this for a non-disposed instance found by
            // reachesClosureRoot whose recorded roots include at least one reached from an event
            // handler.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.EventHandlerViaClosure,
                    AnalysisInfoLevel.Warning,
                    101,                    
                    "EventHandler roots via closure",
                    new AnalysisIssueDescription(
                        "One type has instances that are rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        " Investigate the type below for more information.",
                        "{0} types have instances that are rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        " Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        "This {0} has one instance that is rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        "Investigate the instance below for more information.",
                        "This {0} has {1} instances that are rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
                        "Investigate the instances below for more information.",
                        false),
                    new AnalysisIssueDescription(
                        "This instance is rooted by an EventHandler via a closure. This can indicate that the EventHandler has not been properly removed, which can cause a memory leak.\r\n" +
                        "Investigate the rooted closure instances below to get more information.",
                        true),
                    true));

			// The disposed counterpart of the previous issue. The closure instance is also passed
			// to HW.OH.
			GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.DisposedEventHandlerViaClosure,
                            AnalysisInfoLevel.SeriousWarning,
                            96,                    
                            "Disposed instance with EventHandler roots via closure",
                            new AnalysisIssueDescription(
                                "One type has instances that are disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                "This {0} has one instance that is disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the instance below for more information.",
                                "This {0} has {1} instances that are disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the instances below for more information.",
                                false),
                            new AnalysisIssueDescription(
                                "This instance is disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the rooted closure instances below to get more information.",
                                true),
                            true));
            

            // The delegate counterpart of the direct closure EventHandler issue. It is chosen
            // whenever the root's HasClosures is set and the root has recorded delegates.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DirectClosureDelegate,
                    AnalysisInfoLevel.Information,
                    100,
                    "Direct delegate roots to closure",
                    new AnalysisIssueDescription(
                        "One closure type has instances that are directly rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
                        " Investigate the type below for more information.",
                        "{0} closure types have instances that are directly rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
                        " Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        "This {0} has one closure instance that is rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
                        "Investigate the instance below for more information.",
                        "This {0} has {1} closure instances that are rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
                        "Investigate the instances below for more information.",
                        false),
                    new AnalysisIssueDescription(
                        "This closure instance is rooted by a delegate. This can indicate that the delegate has not been properly removed, which can cause a memory leak.\r\n" +
                        "The allocation call stacks of the delegates below will provide information about why the delegate was created.",
                        true),
                    true));

            // Reported by processClosureReferences for a non-disposed closure-path instance with
            // at least one recorded root reached from a delegate that is not an event handler.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DelegateViaClosure,
                    AnalysisInfoLevel.MinorWarning,
                    101,
                    "Delegate roots via closure",
                    new AnalysisIssueDescription(
                        "One type has instances that are rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
                        " Investigate the type below for more information.",
                        "{0} types have instances that are rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
                        " Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        "This {0} has one instance that is rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
                        "Investigate the instance below for more information.",
                        "This {0} has {1} instances that are rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
                        "Investigate the instances below for more information.",
                        false),
                    new AnalysisIssueDescription(
                        "This instance is rooted by a delegate via a closure. This can indicate that the delegte has not been properly removed, which can cause a memory leak.\r\n" +
                        "Investigate the rooted closure instances below to get more information.",
                        true),
                    true));

            // The disposed counterpart of DelegateViaClosure. The instance is also passed to
            // HW.OH.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.DisposedDelegateViaClosure,
                            AnalysisInfoLevel.SeriousWarning,
                            89,
                            "Disposed instance with delegate roots via closure",
                            new AnalysisIssueDescription(
                                "One type has instances that are disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                "This {0} has one instance that is disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the instance below for more information.",
                                "This {0} has {1} instances that are disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the instances below for more information.",
                                false),
                            new AnalysisIssueDescription(
                                "This instance is disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the rooted closure instances below to get more information.",
                                true),
                            true));

            // Chosen for a disposed root with event handlers and no closures in its path. Its
            // title is a CountedText built from a YM resource and a literal.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.DisposedDirectEventHandler,
                            AnalysisInfoLevel.SeriousWarning,
                            95,
                            new CountedText(YM.DisposedDirectEventHandlerTypeIssueTitle, "Disposed instances with direct EventHandler roots"),
                            new AnalysisIssueDescription(
                                "One type has instances that are disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                YM.DisposedDirectEventHandlerTypeIssueSingularText,
                                YM.DisposedDirectEventHandlerTypeIssuePluralText,
                                false),
                            new AnalysisIssueDescription(
                                YM.DisposedDirectEventHandlerInstanceIssueText,
                                true),
                            true));

            // Chosen for a non-disposed root with recorded delegates and no closures in its path.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.DirectDelegate,
                            AnalysisInfoLevel.MinorWarning,
                            90,
                            YM.DirectDelegateIssueTitle,
                            new AnalysisIssueDescription(
                                "One type has instances that are directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                "This {0} has one instance that is directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                                "Investigate the instance below for more information.",
                                "This {0} has {1} instances that are directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                                "Investigate the instances below for more information.",
                                false),
                            new AnalysisIssueDescription(
                                "This instance is directly rooted by a delegate. This can indicate that the delegate has not been properly removed, which can cause a memory leak.\r\n" +
                                "The allocation call stacks of the delegates below will provide information about why the delegate was created.",
                                true),
                            true)); 

            // Chosen for a disposed root with recorded delegates and no closures in its path.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.DisposedDirectDelegate,
                            AnalysisInfoLevel.SeriousWarning,
                            90,
                            new CountedText(YM.DisposedDirectDelegateIssueTitle, "Disposed instances with direct delegate roots"),
                            new AnalysisIssueDescription(
                                "One type has instances that are disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                YM.DisposedDirectDelegateTypeIssueSingularText,
                                YM.DisposedDirectDelegateTypeIssuePluralText,
                                false),
                            new AnalysisIssueDescription(
                                YM.DisposedDirectDelegateInstanceIssueText,
                                true),
                            true)); 

			// Reported in the second loop of processDirectReferences for a suspect reached by the
			// reference walk from a reported root that had delegates. The delegate form takes
			// priority over the EventHandler form.
			GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.IndirectDelegate,
                            AnalysisInfoLevel.IndirectWarning,
                            85,
                            YM.IndirectDelegateIssueTitle,
                            new AnalysisIssueDescription(
                                "One type has instances that are indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                YM.IndirectDelegateTypeIssueSingularText,
                                YM.IndirectDelegateTypeIssuePluralText,
                                false),
                            new AnalysisIssueDescription(
                                YM.IndirectDelegateInstanceIssueText,
                                true),
                            true)); 

            // The disposed counterpart of IndirectDelegate. The instance is also passed to HW.OH.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.DisposedIndirectDelegate,
                            AnalysisInfoLevel.IndirectWarning,
                            90,
                            new CountedText(YM.DisposedIndirectDelegateIssueTitle, "Disposed instances with indirect delegate roots"),
                            new AnalysisIssueDescription(
                                "One type has instances that are disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                YM.DisposedIndirectDelegateTypeIssueSingularText,
                                YM.DisposedIndirectDelegateTypeIssuePluralText,
                                false),
                            new AnalysisIssueDescription(
                                YM.DisposedIndirectDelegateInstanceIssueText,
                                true),
                            true)); 
            
            // Reported only when the indirectly reached instance has no recorded delegate roots.
            // When an instance was reached from both kinds of root, the else-if makes the delegate
            // issue the one reported.
            GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.IndirectEventHandler,
                            AnalysisInfoLevel.IndirectWarning,
                            95,
                            "Indirect EventHandler roots",
                            new AnalysisIssueDescription(
                                "One type has instances that are indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                "This {0} has one instance that is indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
                                "Investigate the instance below for more information.",
                                "This {0} has {1} instances that are indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
                                "Investigate the instances below for more information.",
                                false),
                            new AnalysisIssueDescription(
                                "This instance is indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "The instances below are directly rooted by EventHandler(s). Investigate them to get more information about this issue.",
                                true),
                            true));

			// The disposed counterpart of IndirectEventHandler. The instance is also passed to
			// HW.OH.
			GaltaVan.Profiler.Memory.Analysis.AnalysisIssueManager.RegisterIssue(
                    new AnalysisIssue(
                            InstanceIssueIds.DisposedIndirectEventHandler,
                            AnalysisInfoLevel.IndirectWarning,
                            100,
                            new CountedText("Disposed instance with indirect EventHandler roots", "Disposed instances with indirect EventHandler roots"),
                            new AnalysisIssueDescription(
                                "One type has instances that are disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the type below for more information.",
                                "{0} types have instances that are disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the types below for more information."),
                            new AnalysisIssueDescription(
                                "This {0} has one instance that is disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the instances below for more information.",
                                "This {0} has {1} instances that are disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "Investigate the instances below for more information.",
                                false),
                            new AnalysisIssueDescription(
                                "This instance is disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                                "The instances below are directly rooted by EventHandler(s). Investigate them to get more information about this issue.",
                                true),
                            true));
		}

        /// <summary>
        /// Scratch state is created first because ProcessInstances, through reachesClosureRoot,
        /// reads the enumerator, queue and visited set. Clearing them afterwards stops the analyser
        /// holding on to them between runs.
        /// </summary>
        public override void Analyse()
        {
            this.referencesEnumerator = CW.SU(null);

            // The visited set comes from CreateInstanceSet, like the other instance sets of this
            // analyser.
            this.visitedInstances = this.CreateInstanceSet();
            this.closureQueue = new Queue<TypeInstanceId>();
            // This returns what was registered under the same key in Initialize, the instances
            // whose type is Delegate.
            var instances = GetInstances(InstancesKey);

            ProcessInstances(instances);

            // These are reset only on the normal path. If ProcessInstances throws, for example
            // when CheckCancelled stops the run, they stay set until the next Analyse replaces
            // them.
            this.referencesEnumerator = null;
            this.closureQueue = null;
            this.visitedInstances = null;
        }

        /// <summary>
        /// Builds the type maps. The layouts are computed once per base type, in arrays parallel to
        /// the base-type arrays, so that index i of multicastDelegateTypes pairs with
        /// delegateStructureInfos[i]. Each runtime type is then matched on its direct base type
        /// only. For example, a type whose BaseType is the entry at index 2 of
        /// multicastDelegateTypes gets delegateStructureInfos[2]. A type derived one level further
        /// down matches neither array.
        /// </summary>
        protected override void Initialize()
        {
            // Registers the instance set that Analyse later fetches with the same key. The true
            // flag is passed through as given.
            this.RegisterInstancesType(InstancesKey, typeof(System.Delegate), true);

            ProfiledProcess profiledProcess = this.Process;
            var delegateTypes = this.IW(typeof(System.Delegate), false);
            var multicastDelegateTypes = this.IW(typeof(System.MulticastDelegate), false);
            var delegateArrayTypes = this.IW(typeof(object[]), false);

            // ConvertAll keeps the index order, which the IndexOf lookups in the loop depend on.
            // Entries can be null when no _target field was found.
            var delegateStructureInfos = Array.ConvertAll(multicastDelegateTypes, x => GetMulticastStructureInfo(x));
            var delegateSingleCastStructureInfos = Array.ConvertAll(delegateTypes, x => GetSingleCastStructureInfo(x));
            
            // Every type returned for object[] becomes an invocation-list candidate.
            // Dictionary.Add throws on a repeated key, so two of these types must not share the
            // same O.
            Array.ForEach(delegateArrayTypes, item => this.AddDelegateArrayType(item));

            ManagedExecutionContextFilter filter = this.Comparison.ExecutionContextFilter;

            foreach (var rtType in profiledProcess.GetRuntimeTypes())
            {
                // Types from runtimes that the comparison's execution-context filter excludes are
                // never added, so their instances are not treated as delegates anywhere later.
                if (!filter.IsIncluded(rtType.Runtime))
                    continue;

                // IndexOf compares the direct base type against the MulticastDelegate types first,
                // so a multicast-derived type never falls through to the single-cast branch.
                int index = Array.IndexOf(multicastDelegateTypes, rtType.BaseType);
                if (index >= 0)
                {
                    var sInfo = delegateStructureInfos[index];
                    // The suffix test applies only to raw names. For example,
                    // PropertyChangedEventHandler and the generic EventHandler`1 become event
                    // handlers, while Action`1 stays an ordinary delegate. A type whose name is
                    // not raw is always an ordinary delegate.
                    if (rtType.TypeName.IsRawName)
                    {
                        string name = rtType.TypeName.Name;
                        if (name.EndsWith("EventHandler") || name.EndsWith("EventHandler`1"))
                            this.eventHandlerStructures.Add(rtType.O, sInfo);
                    }

                    // Event-handler types are added here as well, so isDelegate is true for them.
                    // Dictionary.Add throws if two included types share the same O.
                    this.delegateStructures.Add(rtType.O, sInfo);
                }
                else
                {
                    // Reached only when the base type is not a MulticastDelegate type. Such a type
                    // gets the single-cast layout, which has only TargetField.
                    index = Array.IndexOf(delegateTypes, rtType.BaseType);
                    if (index >= 0)
                    {
                        var sInfo = delegateSingleCastStructureInfos[index];
                        this.delegateStructures.Add(rtType.O, sInfo);
                    }
                }
            }
        }
        
		/// <summary>
		/// Returns a new info whose only set field is the first reference field named exactly
		/// _target. It returns null for a null type, for a type without reference fields, and for a
		/// type without a _target field. The string == comparison is ordinal and case-sensitive.
		/// </summary>
		private static DelegateStructureInfo GetSingleCastStructureInfo(RuntimeType type)
		{
			if (type != null)
			{
				StructuredField[] fields = type.GetStructuredReferenceFields();
				if (fields != null)
				{
					if (type.BaseType != null)
					{
						var baseType = type.BaseType.V.Value;
					}

					for (int i = 0; i < fields.Length; i++)
					{
						StructuredField sField = fields[i];
						if (sField.Field.Name == "_target")
							return new DelegateStructureInfo { TargetField = sField };
					}
				}
			}
			return null;

		}

		/// <summary>
		/// Starts from the base type's single-cast layout, so TargetField is a field of the base
		/// type. It then scans this type's own reference fields. The loop stops at the first field
		/// named _invocationList or _prev, so at most one of InvocationListField and PrevField is
		/// set. The result is null when the type is null or the base type has no _target field.
		/// Each call builds a new info object, so no two types share one.
		/// </summary>
		private static DelegateStructureInfo GetMulticastStructureInfo(RuntimeType type)
		{
			if (type != null)
			{
				DelegateStructureInfo info = GetSingleCastStructureInfo(type.BaseType);
				if (info != null)
				{
					StructuredField[] fields = type.GetStructuredReferenceFields();
					if (fields != null)
					{
						var baseType = type.BaseType.V.Value;

						// Reaching the end without a match leaves both fields null.
						// getDelegateInfo then finds only the target by field identity.
						for (int i = 0; i < fields.Length; i++)
						{
							StructuredField sField = fields[i];
							string fieldName = sField.Field.Name;
							if (fieldName == "_invocationList")
							{
								info.InvocationListField = sField;
								break;
							}
							if (fieldName == "_prev")
							{
								info.PrevField = sField;
								break;
							}
						}
					}
				}

                return info;
			}
			return null;
		}

		/// <summary>
		/// Collects the fields along which reachesClosureRoot may follow a reference. A field named
		/// exactly &lt;&gt;4__this is collected whatever its type. A field whose name starts with
		/// CS$&lt;&gt;8, for example CS$&lt;&gt;8__locals1, is collected only when KM.C accepts its
		/// field type. Both checks are ordinal.
		/// </summary>
		private static MKH<StructuredField> GetClosureFieldInfo(RuntimeType closure)
		{
			MKH<StructuredField> closureFields = default(MKH<StructuredField>);

			// A simple way to detect references held by lambdas, anonymous methods and local functions.

			StructuredField[] fields = closure.GetStructuredReferenceFields();
			// A type with no reference fields gives back the default collection, so
			// reachesClosureRoot follows nothing from that instance.
			if (fields != null)
			{
				for (int i = 0; i < fields.Length; i++)
				{
					StructuredField sField = fields[i];

                    string fieldName = sField.Field.Name;
                    // The "this" reference of a closure is named <>4__this.
					if (fieldName.Equals("<>4__this", StringComparison.Ordinal))
					{
						closureFields.Add(sField);
					}
					else if (sField.Field != null && sField.Field.FieldType != null
						&& KM.C(sField.Field.FieldType.ManagedType)
						&& fieldName.StartsWith("CS$<>8", StringComparison.Ordinal))
					{
						closureFields.Add(sField);
					}
				}
			}

			return closureFields;
		}

		/// <summary>
		/// Processes the actual leak suspect instances.
		/// </summary>
		/// <param name="instances"></param>
		private void ProcessInstances(ICollection<TypeInstanceId> instances)
		{
			// First FOH(...).D is given two empty sets, then read as suspects and
			// delegateInstances. Every delegate instance is flattened into (delegate, target)
			// pairs. A target that is a suspect becomes an actual root when filter.F accepts it
			// and, where KM.C accepts its managed type, reachesClosureRoot also succeeds. Each
			// root collects its delegates or event handlers in actualRoots, and each closure found
			// on the way collects its roots in closureIds.
			PWH analysisReferenceData = this.CW;
		    long processId = Process.Id;

			InstanceSet suspects = this.CreateInstanceSet();
			InstanceSet delegateInstances = this.CreateInstanceSet();
			new FOH(this.Comparison, QW).D(this.CreateInstanceSet(instances), null, null, suspects, delegateInstances);

            ProfiledProcess profiledProcess = this.Process;
			
			// Keyed by the target instance, not the delegate. One root can therefore gather
			// several delegates, which end up in its Delegates or EventHandlers array.
			Dictionary<TypeInstanceId, RootInfo> actualRoots = new Dictionary<TypeInstanceId, RootInfo>();
			// Keyed by the instance that reachesClosureRoot collected, and holding the roots it
			// was reached from. The walk in processDirectReferences skips these instances, and
			// processClosureReferences reports them.
			Dictionary<TypeInstanceId, ClosureRootInfo> closureIds = new Dictionary<TypeInstanceId, ClosureRootInfo>();
			// Both lists are reused and cleared for each delegate and each pair, so the loops
			// avoid new allocations.
			List<DelegateReference> references = new List<DelegateReference>();
            List<TypeInstanceId> closuresInPath = new List<TypeInstanceId>();
            var filter = this.Comparison.ExecutionContextFilter;

            foreach (var item in delegateInstances)
            {
                TypeInstanceAccessor ta = new TypeInstanceAccessor(analysisReferenceData, item.ToValue());
                references.Clear();
                // findDelegates follows chained delegates and invocation-list entries, so one
                // delegate instance can yield many pairs. For a chained or listed delegate,
                // deleRef.Parent is the inner delegate rather than item.
                findDelegates(ta, references);
                foreach (var deleRef in references)
                {
                    this.CheckCancelled();
                    closuresInPath.Clear();
                    var root = deleRef.Root;
                    // Targets that are not leak suspects are dropped here, before any filtering or
                    // closure walk.
                    if (suspects.Contains(root))
                    {
                        var rootTa = this.GetTypeInstanceAccessor(root);

                        // isActualRoot is decided first by filter.F on the root's F value. Only
                        // when that passes and KM.C accepts the root's managed type does the
                        // closure walk below get the final say.
                        bool isActualRoot = filter.F(rootTa.F);
                        if (isActualRoot && KM.C(profiledProcess.GetManagedType(rootTa.TypeId)))
                        {
                            // The allocation call stack for the EventHandler instances with closures typically
                            // gives little relevant information. We'll therefore include the closures in the path
                            // called by the EventHandler.
                            // However, only closure instances directly reachable by the EventHandler instance should be checked.

                            isActualRoot = this.reachesClosureRoot(root, suspects, closuresInPath);
                        }
                        if (isActualRoot)
                        {
                            // The kind is taken from the outer delegate's type (ta), not from the
                            // pair's Parent. Every target reached from an EventHandler instance,
                            // including those inside its invocation list, counts as an
                            // event-handler root.
                            bool isEventHandler = this.isEventHandler(ta.TypeId);
                            if (closuresInPath.Count > 0)
                            {
                                // Each collected instance records this root in the list for its
                                // kind. A new ClosureRootInfo is created on first sight.
                                foreach (var closureId in closuresInPath)
                                {
                                    ClosureRootInfo closureRootInfo;
                                    if (!closureIds.TryGetValue(closureId, out closureRootInfo))
                                    {
                                        closureRootInfo = new ClosureRootInfo();
                                        closureIds.Add(closureId, closureRootInfo);
                                    }
                                    if (isEventHandler)
                                        closureRootInfo.EventHandlerRoots.Add(root);
                                    else
                                        closureRootInfo.DelegateRoots.Add(root);
                                }
                            }

                            RootInfo instRootInfo;
                            // One RootInfo per root, shared by all pairs that reach the same
                            // target.
                            if (!actualRoots.TryGetValue(root, out instRootInfo))
                            {
                                instRootInfo = new RootInfo();
                                actualRoots[root] = instRootInfo;
                            }

                            // This is overwritten by every accepted pair, so the last pair for a
                            // root decides it. For example, a root reached first with two closures
                            // and later with none ends with HasClosures false.
                            instRootInfo.HasClosures = closuresInPath.Count > 0;
                            if (isEventHandler)
                            {
                                // The holding delegate is recorded through IKH.Q.
                                // processDirectReferences treats a null EventHandlers or Delegates
                                // array as nothing recorded of that kind.
                                IKH.Q<TypeInstanceId>(ref instRootInfo.EventHandlers, deleRef.Parent);
                            }
                            else
                            {
                                IKH.Q<TypeInstanceId>(ref instRootInfo.Delegates, deleRef.Parent);
                            }
                        }
                    }
                }
            }

			// Runs after the loop, so closureIds is complete. Its walk relies on that to skip
			// every instance that processClosureReferences will report.
			this.processDirectReferences(analysisReferenceData, actualRoots, closureIds, suspects);

			this.processClosureReferences(analysisReferenceData, closureIds);
		}

        /// <summary>
        /// A breadth-first walk from the root, following only the fields GetClosureFieldInfo picks
        /// for each instance's type. A target that KM.C accepts is queued and walked further. A
        /// target in roots is appended to closures. Any other target ends the walk with false. For
        /// example, if root R holds &lt;&gt;4__this pointing to suspect S, which KM.C rejects, then
        /// closures becomes [S] and the result is true.
        /// </summary>
        private bool reachesClosureRoot(TypeInstanceId currentId, InstanceSet roots, List<TypeInstanceId> closures)
        {
            var profiledProcess = this.Process;

            // Starts from the event handler, and only checks instances that are directly reachable from the handler.
            // This is done to not break the allocation call stack of the handler with closure instances that are
            // not directly connected.

            // Processing queue, should only be used if method is not called recursively.

            closureQueue.Clear();
            // Both shared structures are reset here. Nothing from the previous root's walk affects
            // this one, and this method cannot be nested.
            visitedInstances.Clear();

            closureQueue.Enqueue(currentId);
            visitedInstances.Add(currentId);

            while (closureQueue.Count > 0)
            {
                var current = closureQueue.Dequeue();
                TypeInstanceAccessor ta = GetTypeInstanceAccessor(current);
                var rta = profiledProcess.GetRuntimeType(ta.TypeId);
                var info = GetClosureFieldInfo(rta);

                // The shared enumerator is pointed at each dequeued instance in turn, so its
                // MoveNext loop sees only that instance's outgoing references.
                referencesEnumerator.K(current);
                while (referencesEnumerator.MoveNext())
                {
                    var refInfo = referencesEnumerator.Current;

                    // Only queued instances are marked visited. A suspect reached from two
                    // different queued instances is appended to closures twice.
                    if (visitedInstances.Contains(refInfo.A))
                        continue;

                    // The reference is resolved to a field of the current instance's runtime type.
                    // References whose field is not among the closure fields are ignored without
                    // affecting the result.
                    var sField = refInfo.R(rta, profiledProcess, null, false);
                    if (info.Contains(sField))
                    {
                        TypeInstanceAccessor refInstanceAccessor = this.GetTypeInstanceAccessor(refInfo.A);

                        if (KM.C(profiledProcess.GetManagedType(refInstanceAccessor.TypeId)))
                        {
                            closureQueue.Enqueue(refInfo.A);
                            visitedInstances.Add(refInfo.A);
                        }
                        else if (roots.Contains(refInfo.A))
                        {
                            closures.Add(refInfo.A);
                        }
                        else
                        {
                            // Returning early leaves partial entries in closures. ProcessInstances
                            // reads that list only when the result is true, so they are never
                            // recorded.
                            return false;
                        }
                    }
                }
            }

            // Also reached when no closure field matched at all. The result is then true with an
            // empty list, and the root counts as a plain direct root.
            return true;
        }

        /// <summary>
        /// Recursively flattens a delegate into DelegateReference pairs of (delegate holding the
        /// target, target). It follows the chained delegate and every delegate element of the
        /// invocation list. The recursion goes one level deeper for each link of a chain.
        /// </summary>
        private void findDelegates(TypeInstanceAccessor delegateAccessor, List<DelegateReference> references)
        {
            PWH analysisReferenceData = this.CW;
            DelegateInfo delegateInfo;
            this.getDelegateInfo(delegateAccessor, out delegateInfo);

            // Target is Empty when the delegate referenced no suitable non-delegate instance. Such
            // a delegate adds no pair of its own but can still contribute through its chain or
            // list.
            if (delegateInfo.Target != GaltaVan.Profiler.Memory.TypeInstanceId.Empty)
            {
                // The delegate target field
                references.Add(new DelegateReference(new TypeInstanceId(delegateAccessor.W), delegateInfo.Target));
            }

            if (delegateInfo.Chained != GaltaVan.Profiler.Memory.TypeInstanceId.Empty)
            {
                // Chained event handlers / delegates

                var chainedRef = new TypeInstanceAccessor(analysisReferenceData, delegateInfo.Chained.ToValue());
                this.findDelegates(chainedRef, references);
            }

            if (delegateInfo.InvocationList != GaltaVan.Profiler.Memory.TypeInstanceId.Empty)
            {
                // The delegate invocation list field (of multicast delegates)
                TypeInstanceAccessor multicastListRef = new TypeInstanceAccessor(analysisReferenceData, delegateInfo.InvocationList.ToValue());
                // The value -1 means the count is unknown, and then every element is read. For
                // example, a count of 2 with a four-slot array stops after two elements. The array
                // can be longer than the number of live entries.
                int invocationCount = delegateInfo.InvocationCount;
                int count = 0;

                // The element enumerator is disposed by the using block even when CheckCancelled
                // throws inside the recursion.
                using (PWH.MWH elements = multicastListRef.K(null).W())
                {
                    while (elements.MoveNext())
                    {
                        var eleId = elements.Current;

                        // actual count is from a private field, so it might not be set

                        if (invocationCount >= 0 && count >= invocationCount)
                            break;

                        // Empty slots are still counted, so the count limit applies to slot
                        // positions and not to non-empty entries.
                        if (eleId != GaltaVan.Profiler.Memory.TypeInstanceId.Empty)
                        {
                            TypeInstanceAccessor ele = new TypeInstanceAccessor(analysisReferenceData, eleId.ToValue());
                            var eleTypeId = ele.TypeId;
                            // Elements that are not delegates are skipped. This is what keeps the
                            // recursion limited to delegate instances.
                            if (this.isDelegate(eleTypeId))
                            {
                                // Add all delegate elements to elements to be checked
                                this.findDelegates(ele, references);
                            }
                        }

                        count++;
                    }
                }
            }
        }

		/// <summary>
		/// All four results start as Empty or -1 before the scan, so an unmatched reference leaves
		/// its slot unset. Each outgoing reference of the delegate is then classified either by
		/// field identity or, when no layout is known, by the type of the instance it points to.
		/// Last, the invocation count is read from instance data when an invocation list was found.
		/// </summary>
		private void getDelegateInfo(TypeInstanceAccessor delegateAccessor, out DelegateInfo info)
		{
			info.InvocationList = TypeInstanceId.Empty;
			info.InvocationCount = -1;
			info.Chained = TypeInstanceId.Empty;
			info.Target = TypeInstanceId.Empty;

			PWH analysisReferenceData = this.CW;

			RuntimeTypeId baseTypeId = delegateAccessor.TypeId;
			// A type id missing from delegateStructures leaves baseStructureInfo null, which the
			// loop below checks.
			this.delegateStructures.TryGetValue(baseTypeId, out DelegateStructureInfo baseStructureInfo);

			ProfiledProcess profiledProcess = this.Process;
			RuntimeType rBaseType = profiledProcess.GetRuntimeType(baseTypeId);
			// The reference enumerator is disposed in finally, so it is released even when a
			// lookup in the loop throws.
			var enumerator = delegateAccessor.P(null).W();
			try
			{
				while (enumerator.MoveNext())
				{
					var refInfo = enumerator.Current;
					TypeInstanceId refInstanceId = refInfo.A;

					// References with a non-negative N are matched by field identity against the
					// structure info, when one exists. The others are classified only by the type
					// of the referenced instance.
					if (refInfo.N >= 0 && baseStructureInfo != null)
					{
						// Field matching below compares references, so a reference matches a
						// layout field only when R returns that same StructuredField object.
						var sField = refInfo.R(rBaseType, profiledProcess, null, false);
						// A target that is itself a delegate is ignored here. It is not followed
						// as a chain either.
						if ((object)sField == (object)baseStructureInfo.TargetField)
						{
							TypeInstanceAccessor refInstance = new TypeInstanceAccessor(analysisReferenceData, refInstanceId.ToValue());
							if (!this.isDelegate(refInstance.TypeId))
							{
								info.Target = refInstanceId;
							}
						}
						else if ((object)sField == (object)baseStructureInfo.PrevField)
						{
							// A delegate whose chained field points back at itself is not
							// recorded. Otherwise findDelegates would recurse on the same
							// instance.
							if (refInstanceId.ToValue() != delegateAccessor.W)
								info.Chained = refInstanceId;
						}
						else if ((object)sField == (object)baseStructureInfo.InvocationListField)
						{
							TypeInstanceAccessor refInstance = new TypeInstanceAccessor(analysisReferenceData, refInstanceId.ToValue());
							var refInstanceTypeId = refInstance.TypeId;
							if (this.isDelegate(refInstanceTypeId))
							{
								if (refInstanceId.ToValue() != delegateAccessor.W)
									info.Chained = refInstanceId;
							}
							else if (this.delegateArrayTypeIds.ContainsKey(refInstanceTypeId))
							{
								info.InvocationList = refInstanceId;
							}
						}
					}
					else
					{
						// Fallback by type. The first delegate reference becomes Chained, and any
						// array of a registered type becomes InvocationList, with a later one
						// replacing an earlier one. The first remaining reference becomes Target.
						// For example, references to object X, delegate D and array A give Target
						// X, Chained D and InvocationList A.
						TypeInstanceAccessor refInstance = new TypeInstanceAccessor(analysisReferenceData, refInstanceId.ToValue());
						var refInstanceTypeId = refInstance.TypeId;
						if (this.isDelegate(refInstanceTypeId))
						{
							if (refInstanceId.ToValue() != delegateAccessor.W && info.Chained == TypeInstanceId.Empty)
								info.Chained = refInstanceId;
						}
						else if (this.delegateArrayTypeIds.ContainsKey(refInstanceTypeId))
						{
							info.InvocationList = refInstanceId;
						}
						else if (info.Target == TypeInstanceId.Empty)
						{
							info.Target = refInstanceId;
						}
					}
				}
			}
			finally
			{
				if (enumerator != null)
					enumerator.Dispose();
			}

			// The count only matters when there is a list to read, and it needs the delegate's
			// instance data. Otherwise it stays -1 and findDelegates reads every element.
			if (info.InvocationList != TypeInstanceId.Empty && delegateAccessor.HasInstanceData)
			{
				var connector = new InstanceDataRetriever(this.Comparison);
				var fieldData = connector.RetrieveFields(new TypeInstanceId(delegateAccessor.W), int.MaxValue);
				var fields = fieldData.Fields;
				foreach (var field in fields)
				{
					if (field.Field.Name == "_invocationCount")
					{
						// The first field named _invocationCount ends the search whatever its
						// value type. An int is used as is.
						if (field.Value is int)
						{
							info.InvocationCount = (int)field.Value;
							break;
						}
						// A long is clamped at the top. For example, 5L gives 5 and any value at
						// or above int.MaxValue gives int.MaxValue. A negative long such as -1L is
						// cast unchanged, so -1 still means unknown.
						if (field.Value is long)
						{
							long l = (long)field.Value;
							if (l < int.MaxValue)
								info.InvocationCount = (int)l;
							else
								info.InvocationCount = int.MaxValue;
						}
						// Any other value type leaves the count at -1.
						break;
					}
				}
			}
		}

		/// <summary>
		/// For each root, the event-handler and delegate issues are reported independently. The
		/// closure variant is chosen when HasClosures is set, otherwise the disposed or plain
		/// variant, and disposed roots are also passed to HW.OH. When Result.P accepts either
		/// report, a reference walk from the root marks every reachable non-closure suspect as
		/// indirectly rooted by it. Those indirect entries are reported after all roots are done.
		/// </summary>
		private void processDirectReferences(PWH analysisReferenceData,
			Dictionary<TypeInstanceId, RootInfo> actualRoots,
			Dictionary<TypeInstanceId, ClosureRootInfo> closureIds, ICollection<TypeInstanceId> leakSuspects)
		{
			// For each delegate candidate, determine whether it is rooted by an EventHandler directly
			// or indirectly via one or more delegates.
			var indirectRoots = new Dictionary<TypeInstanceId, RootInfo>();
			ManagedExecutionContextFilter filter = this.Comparison.ExecutionContextFilter;

            foreach (var item in actualRoots)
			{
				CheckCancelled();
                TypeInstanceId rootId = item.Key;
                var rootInfo = item.Value;
				// The entries come from ProcessInstances, which never stores null. The check only
				// guards the loop body.
				if (rootInfo != null)
				{
					bool eventHandlerReported = false;
					bool delegateReported = false;
					if (rootInfo.EventHandlers != null)
					{
                        TypeInstanceAccessor accessor = new TypeInstanceAccessor(analysisReferenceData, rootId.ToValue());
						if (!accessor.IsDisposed)
						{
							// The boolean returned by Result.P sets eventHandlerReported. Only an
							// accepted report starts the indirect walk below.
							if (this.Result.P(rootInfo.HasClosures ? InstanceIssueIds.DirectClosureEventHandler : InstanceIssueIds.DirectEventHandler, rootId, rootInfo.EventHandlers))
							{
								eventHandlerReported = true;
							}
						}
						else
						{
							if (this.Result.P(rootInfo.HasClosures ? InstanceIssueIds.DirectClosureEventHandler : InstanceIssueIds.DisposedDirectEventHandler, rootId, rootInfo.EventHandlers))
							{
								eventHandlerReported = true;
							}

                            // Called for every disposed root that has event handlers, whether or
                            // not Result.P accepted the report.
                            this.HW.OH(rootId);
						}
					}
					if (rootInfo.Delegates != null)
					{
                        TypeInstanceAccessor accessor = new TypeInstanceAccessor(analysisReferenceData, rootId.ToValue());
						if (!accessor.IsDisposed)
						{
							if (this.Result.P(rootInfo.HasClosures ? InstanceIssueIds.DirectClosureDelegate : InstanceIssueIds.DirectDelegate, rootId, rootInfo.Delegates))
							{
								delegateReported = true;
							}
						}
						else
						{
							if (this.Result.P(rootInfo.HasClosures ? InstanceIssueIds.DirectClosureDelegate : InstanceIssueIds.DisposedDirectDelegate, rootId, rootInfo.Delegates))
							{
								delegateReported = true;
							}

                            this.HW.OH(rootId);
						}
					}

					// The walk runs at most once per root even when both kinds were reported. Each
					// reached instance then records the root under each accepted kind.
					if (delegateReported | eventHandlerReported)
					{
                        // This one-element array becomes the initial Delegates or EventHandlers
                        // array of every instance first reached from this root.
                        TypeInstanceId[] rootPath = new[] { rootId };
                        // The callback returns Follow only for leak suspects, so the walk stays
                        // inside the suspect set and never continues through instances that are
                        // not suspects.
                        this.Comparison.WalkReferences(rootId, false, id =>
                        {
                            this.CheckCancelled();

                            if (leakSuspects.Contains(id))
                            {
                                // Closure-path instances are still followed but never recorded
                                // here, because processClosureReferences reports them instead.
                                if (!closureIds.ContainsKey(id))
                                {
                                    TypeInstanceAccessor ta = new TypeInstanceAccessor(analysisReferenceData, id.ToValue());
                                    // The same execution-context filter as for direct roots
                                    // decides whether a reached suspect is recorded.
                                    if (filter.F(ta.F))
                                    {
                                        RootInfo indirectInfo;
                                        if (!indirectRoots.TryGetValue(id, out indirectInfo))
                                        {
                                            indirectInfo = new RootInfo();
                                            indirectRoots[id] = indirectInfo;
                                        }
                                        // An instance reached from several roots gathers each of
                                        // them through IKH.Q after its first array has been set.
                                        if (delegateReported)
                                        {
                                            if (indirectInfo.Delegates != null)
                                            {
                                                IKH.Q<TypeInstanceId>(ref indirectInfo.Delegates, rootId);
                                            }
                                            else
                                            {
                                                indirectInfo.Delegates = rootPath;
                                            }
                                        }
                                        if (eventHandlerReported)
                                        {
                                            if (indirectInfo.EventHandlers != null)
                                            {
                                                IKH.Q<TypeInstanceId>(ref indirectInfo.EventHandlers, rootId);
                                            }
                                            else
                                            {
                                                indirectInfo.EventHandlers = rootPath;
                                            }
                                        }
                                    }
                                }
                                return ReferenceWalkerAction.Follow;
                            }
                            return ReferenceWalkerAction.NoFollow;
                        });
					}
				}
			}

            // For each indirectly reached instance, delegate roots take priority. An instance that
            // also has event-handler roots gets only the delegate issue, which is the else-if
            // below.
            foreach (var closure in indirectRoots)
			{
				CheckCancelled();
				TypeInstanceId closureId = closure.Key;
				RootInfo info = closure.Value;
				if (info.Delegates != null)
				{
                    TypeInstanceAccessor ta = new TypeInstanceAccessor(analysisReferenceData, closureId.ToValue());
					if (!ta.IsDisposed)
					{
						this.Result.P(InstanceIssueIds.IndirectDelegate, closureId, info.Delegates);
					}
					else
					{
						this.Result.P(InstanceIssueIds.DisposedIndirectDelegate, closureId, info.Delegates);
                        this.HW.OH(closureId);
					}	
				}
                else if (info.EventHandlers != null)
                {

					TypeInstanceAccessor ta = new TypeInstanceAccessor(analysisReferenceData, closureId.ToValue());
					if (!ta.IsDisposed)
					{
						this.Result.P(InstanceIssueIds.IndirectEventHandler, closureId, info.EventHandlers);
					}
					else
					{
						this.Result.P(InstanceIssueIds.DisposedIndirectEventHandler, closureId, info.EventHandlers);
                        this.HW.OH(closureId);
					}
                }
			}
		}

		/// <summary>
		/// Each closure-path instance can receive both an event-handler issue and a delegate issue,
		/// because the two checks are independent. A disposed instance gets the disposed variants
		/// and is passed to HW.OH once for each kind reported.
		/// </summary>
		private void processClosureReferences(PWH analysisReferenceData, Dictionary<GaltaVan.Profiler.Memory.TypeInstanceId, ClosureRootInfo> closureIds)
		{
			ProfiledProcess profiledProcess = this.Process;
			foreach (var pair in closureIds)
			{
				TypeInstanceId closureId = pair.Key;
                ClosureRootInfo closureRootInfo = pair.Value;

                // An instance is only in closureIds if at least one root was added for it, so at
                // least one of the two counts is above zero.
                if (closureRootInfo.EventHandlerRoots.Count > 0)
				{
                    TypeInstanceAccessor ta = new TypeInstanceAccessor(analysisReferenceData, closureId.ToValue());
					if (!ta.IsDisposed)
					{
						this.Result.P(InstanceIssueIds.EventHandlerViaClosure, closureId, closureRootInfo.EventHandlerRoots);
					}
					else
					{
						this.Result.P(InstanceIssueIds.DisposedEventHandlerViaClosure, closureId, closureRootInfo.EventHandlerRoots);
                        this.HW.OH(closureId);
					}	
				}

				if (closureRootInfo.DelegateRoots.Count> 0)
				{
                    TypeInstanceAccessor ta = new TypeInstanceAccessor(analysisReferenceData, closureId.ToValue());
					if (!ta.IsDisposed)
					{
						this.Result.P(InstanceIssueIds.DelegateViaClosure, closureId, closureRootInfo.DelegateRoots);
					}
					else
					{
						this.Result.P(InstanceIssueIds.DisposedDelegateViaClosure, closureId, closureRootInfo.DelegateRoots);
                        this.HW.OH(closureId);
					}
				}
			}
		}

        /// <summary>
        /// Membership alone decides. It is true only for included multicast-derived types whose raw
        /// name passed the suffix check in Initialize.
        /// </summary>
        private bool isEventHandler(RuntimeTypeId runtimeTypeId)
		{
            return this.eventHandlerStructures.ContainsKey(runtimeTypeId);
		}

		/// <summary>
		/// True for every type in delegateStructures, event handlers included, even when the stored
		/// layout is null.
		/// </summary>
		private bool isDelegate(RuntimeTypeId runtimeTypeId)
		{
            return this.delegateStructures.ContainsKey(runtimeTypeId);
		}

		/// <summary>
		/// The key is the type's O and the value is always true. Dictionary.Add throws if the same
		/// key comes in twice.
		/// </summary>
		private void AddDelegateArrayType(RuntimeType type)
		{
			// Used to detect arrays of delegates/event handlers.
			this.delegateArrayTypeIds.Add(type.O, true);
		}

		/// <summary>
		/// Parent is the delegate instance that holds the reference, which can be an inner chained
		/// or listed delegate. Root is its non-delegate target, later checked against the suspects.
		/// </summary>
		private struct DelegateReference
		{
            internal readonly TypeInstanceId Parent;
            internal readonly TypeInstanceId Root;

            internal DelegateReference(TypeInstanceId parent, TypeInstanceId root)
			{
                this.Parent = parent;
				this.Root = root;
			}
		}

        /// <summary>
        /// Filled by getDelegateInfo. An Empty id means that part was not found, and an
        /// InvocationCount of -1 means the count is unknown.
        /// </summary>
        private struct DelegateInfo
        {
            internal TypeInstanceId Target;
            internal TypeInstanceId InvocationList;
            internal int InvocationCount;
            internal TypeInstanceId Chained;
        }

		/// <summary>
		/// The three fields are compared by reference against resolved reference fields.
		/// TargetField comes from the base type. PrevField or InvocationListField, at most one of
		/// them, is set only for multicast-derived types.
		/// </summary>
		private class DelegateStructureInfo
		{
            internal StructuredField TargetField;
            internal StructuredField PrevField;
            internal StructuredField InvocationListField;
		}

        /// <summary>
        /// Per root. Delegates and EventHandlers stay null until something of that kind is
        /// recorded, and processDirectReferences uses null to mean none. HasClosures reflects only
        /// the last accepted pair for the root.
        /// </summary>
        private sealed class RootInfo
        {
            internal TypeInstanceId[] Delegates;
            internal TypeInstanceId[] EventHandlers;
            internal bool HasClosures;
        }

        /// <summary>
        /// Per closure-path instance. It holds the roots it was reached from, split by whether the
        /// outer delegate was an event handler. processClosureReferences reads each list's Count.
        /// </summary>
        private sealed class ClosureRootInfo
        {
            internal MKH<TypeInstanceId> DelegateRoots;
            internal MKH<TypeInstanceId> EventHandlerRoots;
        }
    }

}
