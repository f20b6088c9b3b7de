/*
 * Finds heap instances kept alive by delegates and event handlers and reports them as analysis
 * issues. The static constructor registers every issue kind once. Initialize maps each runtime
 * type that derives directly from a Delegate or MulticastDelegate system type to a record of the
 * fields holding its target, chained handler and invocation list. Analyse expands each registered
 * delegate into delegate-target pairs and traces closure targets back to the source instances
 * behind them. A direct pass then reports targets and the indirect sources that reach them, and a
 * via-closure pass reports those sources; disposed instances get their own ids and are removed
 * from the Analyser.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    using System;
    using System.Collections.Generic;

    using GaltaVan.Collections;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;

    /// <summary>
    /// "Delegates and event handlers" analyser.
    /// </summary>
    internal class DelegateRootsAnalyser : IssueAnalyser
    {
        /// <summary>
        /// Only its identity matters: the same object is passed to RegisterInstancesType in
        /// Initialize and to GetInstances in Analyse, which pairs the two calls. A fresh object
        /// cannot equal any other key.
        /// </summary>
        private static readonly object EventHandlerIssuesKey = new object();

        /// <summary>
        /// Breadth-first work queue for TraceToRoot. It is created at the start of Analyse, cleared
        /// at the start of each trace and set back to null when Analyse ends, so it only ever holds
        /// closures for the trace in progress.
        /// </summary>
        private Queue<TypeInstanceId> toProcess;

        /// <summary>
        /// Closure instances already queued in the current trace, so a closure reached through
        /// several fields, or through a cycle of closures, is processed once. It has the same
        /// lifetime as toProcess and is cleared with it.
        /// </summary>
        private InstanceSet collectedInstances;

        /// <summary>
        /// Maps from type to its Delegate or EventHandler pseudo type.
        /// </summary>
        private Dictionary<RuntimeTypeId, DelegateArtificialType> runtimeTypeToEventHandlerType = new Dictionary<RuntimeTypeId, DelegateArtificialType>();

        /// <summary>
        /// Contains the standard EventHandler pseudo types.
        /// </summary>
        /// <remarks>
        /// This is a subset of <see cref="runtimeTypeToEventHandlerType"/>.
        /// </remarks>
        private Dictionary<RuntimeTypeId, DelegateArtificialType> runtimeTypeToStandardEventHandlerType = new Dictionary<RuntimeTypeId, DelegateArtificialType>();

        /// <summary>
        /// Used as a set of Object[] system types: every value is true and only ContainsKey is
        /// read. In CollectEventHandlerInfo, a reference whose target has one of these types is
        /// taken as a multicast invocation list.
        /// </summary>
        private Dictionary<RuntimeTypeId, Boolean> clrEventHandlerTypes = new Dictionary<RuntimeTypeId, Boolean>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateRootsAnalyser"/> class.
        /// </summary>
        public DelegateRootsAnalyser()
            : base("Delegates and EventHandlers")
        {
        }

        /// <summary>
        /// Runs once, before the class is first used, so each issue kind is registered a single
        /// time however many analysers are created. Every registration supplies an id, a level, a
        /// number, a title, type-level text in singular and plural form, per-type text and
        /// per-instance text. All fourteen ids registered here are the ids that the Process methods
        /// below pass to Result.Add.
        /// </summary>
        static DelegateRootsAnalyser()
        {
            // Direct handlers
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DirectEventHandler,
                    AnalysisInfoLevel.Warning,
                    100,
                    AnalysisResources.DirectEventHandlerTypeIssueTitle,
                    new AnalysisIssueDescription(
                        "One type has instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                         " Investigate the type below for more information.",
                        "{0} types have instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
                         " Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        AnalysisResources.DirectEventHandlerTypeIssueSingularText,
                        AnalysisResources.DirectEventHandlerTypeIssuePluralText,
                        false),
                    new AnalysisIssueDescription(AnalysisResources.DirectEventHandlerInstanceIssueText, true),
                    true));

            // Reported by ProcessDirectDelegateRootIssues for a target held by a standard
            // EventHandler when the target's ViaClosure flag is set. It applies whether or not the
            // target is disposed, and the disposed case still removes the target from the
            // Analyser.
            AnalysisIssueManager.RegisterIssue(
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

            // Via closure handlers
            AnalysisIssueManager.RegisterIssue(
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

            // Reported by ProcessViaClosureRootIssues for a disposed source instance that roots
            // closures held by standard EventHandlers. After the report, that source is removed
            // from the Analyser.
            AnalysisIssueManager.RegisterIssue(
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

            // Direct CLR delegate handlers
            AnalysisIssueManager.RegisterIssue(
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

            // Counterpart of EventHandlerViaClosure for delegates whose type is not in the
            // standard EventHandler map. It is reported for source instances that are not
            // disposed.
            AnalysisIssueManager.RegisterIssue(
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

            // Disposed form of DelegateViaClosure. A source can receive this id and
            // DisposedEventHandlerViaClosure together, because ProcessViaClosureRootIssues checks
            // its handler list and its delegate list independently.
            AnalysisIssueManager.RegisterIssue(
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

            // Used only when the target is disposed and its ViaClosure flag is false. A disposed
            // target with the flag set is reported under DirectClosureEventHandler instead.
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DisposedDirectEventHandler,
                    AnalysisInfoLevel.SeriousWarning,
                    95,
                    new CountedText(AnalysisResources.DisposedDirectEventHandlerTypeIssueTitle, "Disposed instances with direct EventHandler roots"),
                    new AnalysisIssueDescription(
                        "One type has instances that are disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                        "Investigate the type below for more information.",
                        "{0} types have instances that are disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
                        "Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        AnalysisResources.DisposedDirectEventHandlerTypeIssueSingularText,
                        AnalysisResources.DisposedDirectEventHandlerTypeIssuePluralText,
                        false),
                    new AnalysisIssueDescription(AnalysisResources.DisposedDirectEventHandlerInstanceIssueText, true),
                    true));

            // Direct CLR delegate handlers
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DirectDelegate,
                    AnalysisInfoLevel.MinorWarning,
                    90,
                    AnalysisResources.DirectDelegateIssueTitle,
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

            // Disposed form of DirectDelegate, chosen by the same rule as the handler case: only
            // when the target's ViaClosure flag is false.
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DisposedDirectDelegate,
                    AnalysisInfoLevel.SeriousWarning,
                    90,
                    new CountedText(AnalysisResources.DisposedDirectDelegateIssueTitle, "Disposed instances with direct delegate roots"),
                    new AnalysisIssueDescription(
                        "One type has instances that are disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                        "Investigate the type below for more information.",
                        "{0} types have instances that are disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                        "Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        AnalysisResources.DisposedDirectDelegateTypeIssueSingularText,
                        AnalysisResources.DisposedDirectDelegateTypeIssuePluralText,
                        false),
                    new AnalysisIssueDescription(AnalysisResources.DisposedDirectDelegateInstanceIssueText, true),
                    true));

            // Indirect CLR delegate roots
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.IndirectDelegate,
                    AnalysisInfoLevel.IndirectWarning,
                    85,
                    AnalysisResources.IndirectDelegateIssueTitle,
                    new AnalysisIssueDescription(
                        "One type has instances that are indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                        "Investigate the type below for more information.",
                        "{0} types have instances that are indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
                        "Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        AnalysisResources.IndirectDelegateTypeIssueSingularText,
                        AnalysisResources.IndirectDelegateTypeIssuePluralText,
                        false),
                    new AnalysisIssueDescription(AnalysisResources.IndirectDelegateInstanceIssueText, true),
                    true));

            // Reported by the second loop of ProcessDirectDelegateRootIssues for a disposed source
            // that reaches a direct delegate target. When an indirect entry holds both delegates
            // and handlers, only this id or IndirectDelegate is used for it.
            AnalysisIssueManager.RegisterIssue(
                new AnalysisIssue(
                    InstanceIssueIds.DisposedIndirectDelegate,
                    AnalysisInfoLevel.IndirectWarning,
                    90,
                    new CountedText(AnalysisResources.DisposedIndirectDelegateIssueTitle, "Disposed instances with indirect delegate roots"),
                    new AnalysisIssueDescription(
                        "One type has instances that are disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                        "Investigate the type below for more information.",
                        "{0} types have instances that are disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
                        "Investigate the types below for more information."),
                    new AnalysisIssueDescription(
                        AnalysisResources.DisposedIndirectDelegateTypeIssueSingularText,
                        AnalysisResources.DisposedIndirectDelegateTypeIssuePluralText,
                        false),
                    new AnalysisIssueDescription(AnalysisResources.DisposedIndirectDelegateInstanceIssueText, true),
                    true));

            // Indirect EventHandler roots
            AnalysisIssueManager.RegisterIssue(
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

            // Used only for a disposed indirect entry whose Delegates array is null, because the
            // delegate check comes first in the same if-else chain.
            AnalysisIssueManager.RegisterIssue(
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
        /// Analyses the delegate and EventHandler roots synchronously.
        /// </summary>
        public override void Analyse()
        {
            // Created before any trace runs, because TraceToRoot clears and reuses this set and
            // the queue instead of allocating them on every call.
            this.collectedInstances = this.CreateInstanceSet();

            this.toProcess = new Queue<TypeInstanceId>();

            // The key ties this lookup to the RegisterInstancesType call in Initialize, which
            // registered the Delegate type under the same object.
            ICollection<TypeInstanceId> instances = this.GetInstances(EventHandlerIssuesKey);

            // All tracing and issue reporting happen inside this call. The scratch fields must
            // stay set until it returns, and the maps filled by Initialize must already be
            // populated.
            this.ProcessDelegateIssues(instances);

            // Drops the scratch state once the run is over. TraceToRoot reads both fields
            // directly, so it may only run while Analyse is active.
            this.toProcess = null;

            this.collectedInstances = null;
        }

        protected override void Initialize()
        {
            // Registers Delegate with the base class under the shared key, so that Analyse can
            // fetch the matching instances later.
            this.RegisterInstancesType(EventHandlerIssuesKey, typeof(Delegate), true);

            ProfiledProcess process = this.Process;
            // delegateTypes is parallel to delegates, and eventHandlerTypes is parallel to
            // eventHandlers. The same index in each pair refers to the same system type, and the
            // IndexOf lookups in the loop below depend on that.
            RuntimeType[] delegateTypes = this.FindSystemTypes(typeof(Delegate));
            RuntimeType[] eventHandlerTypes = this.FindSystemTypes(typeof(MulticastDelegate));

            // These Object[] system types fill clrEventHandlerTypes. A reference to an instance of
            // one of them is later read as an invocation list.
            RuntimeType[] arrays = this.FindSystemTypes(typeof(Object[]));

            // Each MulticastDelegate system type gets a record with its _target field, searched on
            // its base type, plus either its _invocationList or its _prev field. Each Delegate
            // system type gets a record with _target only. An entry is null when no _target field
            // is found, and that null is stored in the maps like any other record.
            var eventHandlers = Array.ConvertAll(eventHandlerTypes, t => CreateDataClosureDelegateArtificialType(t));
            var delegates = Array.ConvertAll(delegateTypes, t => CreateDelegateType(t));

            // clrEventHandlerTypes.Add throws on a repeated type id, so FindSystemTypes must not
            // yield the same id twice.
            Array.ForEach(arrays, this.AddEventHandlerType);
            
            // Types whose runtime this filter excludes are left out of both maps. Their instances
            // are then never classified as delegates or handlers by IsEventHandler or
            // CollectEventHandlerInfo.
            ManagedExecutionContextFilter contextFilter = this.Comparison.ExecutionContextFilter;

            foreach (RuntimeType type in process.GetRuntimeTypes())
            {
                if (contextFilter.IsIncluded(type.Runtime))
                {
                    
                    // Only the immediate base type is compared with the system types. A type
                    // derived from some other delegate subclass matches only if its own base is
                    // one of them. Example: a type whose base equals eventHandlerTypes[1] takes
                    // the record eventHandlers[1].
                    int eventHandlerIndex = Array.IndexOf(eventHandlerTypes, type.BaseType);
                    if (eventHandlerIndex >= 0)
                    {
                        var ehs = eventHandlers[eventHandlerIndex];
                        // The name test applies only to raw names. A type named
                        // "System.EventHandler`1" or "MyEventHandler" joins the standard map as
                        // well. One named "System.Action" goes only into the general map at the
                        // next step.
                        if(type.TypeName.IsRawName)
                        {
                            string name = type.TypeName.Name;
                            if (name.EndsWith("EventHandler") || name.EndsWith("EventHandler`1"))
                            {
                                // Every standard entry is also added to the general map just
                                // below, which keeps the standard map a subset of it.
                                // Dictionary.Add throws if the same type id arrives twice.
                                this.runtimeTypeToStandardEventHandlerType.Add(type.Id, ehs);
                            }
                        }
                        this.runtimeTypeToEventHandlerType.Add(type.Id, ehs);
                    }
                    else
                    {
                        // Reached only when the base is not a MulticastDelegate system type. Types
                        // found here go only into the general map, so IsStandardEventHandler is
                        // false for them and their connections are reported as delegates, not as
                        // handlers.
                        int delegateIndex = Array.IndexOf(delegateTypes, type.BaseType);
                        if (delegateIndex >= 0)
                        {
                            this.runtimeTypeToEventHandlerType.Add(type.Id, delegates[delegateIndex]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the event handler delegate type instance.
        /// </summary>
        /// <param name="type">The base type.</param>
        /// <returns>The created artificial delegate type.</returns>
        private static DelegateArtificialType CreateDelegateType(RuntimeType type)
        {
            if (type != null)
            {
                RuntimeType baseType = type.BaseType;
                // Takes the first reference field named _target; fields after it are not examined.
                // The method returns null when the type is null, when it has no reference fields,
                // or when none of them is named _target.
                StructuredField[] fields = type.GetStructuredReferenceFields();

                if (fields != null)
                {
                    for(int i = 0;i<fields.Length;i++)
                    {
                        StructuredField field = fields[i];
                        if(field.Field.Name == "_target")
                        {
                            return new DelegateArtificialType { Target = field };
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the record for a MulticastDelegate system type. The _target field comes from the
        /// base type through CreateDelegateType, and then this type's own reference fields are
        /// searched. Returns null when the type is null or its base has no _target field.
        /// </summary>
        private static DelegateArtificialType CreateDataClosureDelegateArtificialType(RuntimeType type)
        {
            if (type != null)
            {
                DelegateArtificialType dcType = CreateDelegateType(type.BaseType);
                if (dcType != null)
                {
                    StructuredField[] fields = type.GetStructuredReferenceFields();

                    if (fields != null)
                    {
                        for (int i = 0; i < fields.Length; i++)
                        {
                            StructuredField field = fields[i];
                            string name = field.Field.Name;
                            // The loop stops at whichever of _invocationList or _prev comes first
                            // in field order, so a record never has both set.
                            // CollectEventHandlerInfo handles the two fields in separate branches.
                            if (name == "_invocationList")
                            {
                                dcType.InvocationList = field;
                                break;
                            }

                            if (name == "_prev")
                            {
                                dcType.NextHandler = field;
                                break;
                            }
                        }
                    }
                }

                return dcType;
            }

            return null;
        }

        /// <summary>
        /// Picks the fields of a closure type that TraceToRoot follows. These are a field named
        /// exactly &lt;&gt;4__this, and any field whose name starts with CS$&lt;&gt;8 and whose
        /// declared type is itself a closure. Both tests use ordinal comparison, and every other
        /// field of the closure is ignored.
        /// </summary>
        private static List<StructuredField> GetClosureThisFields(RuntimeType type)
        {
            // The list starts empty, so a type with no matching fields makes
            // TraceToRoot skip every reference of that instance.
            List<StructuredField> result = new List<StructuredField>();
            // A type with no reference fields gives an empty list, not null, so callers can use
            // Contains on it directly.
            StructuredField[] fields = type.GetStructuredReferenceFields();
            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    StructuredField field = fields[i];
                    string name = field.Field.Name;
                    if (name.Equals("<>4__this", StringComparison.Ordinal))
                    {
                        result.Add(field);
                    }
                    else if(field.Field?.FieldType != null && field.Field.FieldType.ManagedType.IsClosure() && name.StartsWith("CS$<>8", StringComparison.Ordinal))
                    {
                        // Field bound to closure class.
                        result.Add(field);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Expands every delegate into its delegate-target pairs and sorts the pairs into two maps,
        /// then hands both maps to the reporting passes. Walk fills cachedInstanceSet and
        /// delegateSet. Below, the first is used as the set of instances that may be reported or
        /// traced to, and the second as the delegate instances to expand.
        /// </summary>
        private void ProcessDelegateIssues(ICollection<TypeInstanceId> cachedInstances)
        {
            InstanceSet cachedInstanceSet = this.CreateInstanceSet();
            InstanceSet delegateSet = this.CreateInstanceSet();

            DelegateRootReferenceWalker rootWalker = new DelegateRootReferenceWalker(this.Comparison, this.Comparison.ReferencesFilter);
            rootWalker.Walk(this.CreateInstanceSet(cachedInstances), null, null, cachedInstanceSet, delegateSet);

            ProfiledProcess process = this.Process;
            // The first map is keyed by target instance. The second is keyed by a source instance
            // found behind a closure, and lists the closures that lead to that source.
            Dictionary<TypeInstanceId, EventHandlerTemp> instanceToEventHandlerIssue = new Dictionary<TypeInstanceId, EventHandlerTemp>();
            Dictionary<TypeInstanceId, EventHandlerViaClosureTemp> instanceToEventHandlerViaClosureInstance = new Dictionary<TypeInstanceId, EventHandlerViaClosureTemp>();

            // Both lists are reused across iterations and cleared before each use, so no list is
            // allocated per delegate or per connection.
            List<EventHandlerData> connections = new List<EventHandlerData>();
            List<TypeInstanceId> delegateRoots = new List<TypeInstanceId>();
            
            foreach (TypeInstanceId delegateId in delegateSet)
            {
                TypeInstanceAccessor delegateInstance = this.GetTypeInstanceAccessor(delegateId);
                
                connections.Clear();
                // Adds one pair per target reachable through this delegate, following chained
                // handlers and invocation lists recursively.
                this.GetEventHandlerData(delegateInstance, connections);

                foreach (EventHandlerData connection in connections)
                {
                    // Checked once per connection, so a long delegate chain can be cancelled
                    // midway.
                    this.CheckCancelled();
                    delegateRoots.Clear();
                    TypeInstanceId targetInstanceId = connection.Target;
                    // Targets outside cachedInstanceSet are skipped entirely: they are neither
                    // traced nor reported.
                    if (cachedInstanceSet.Contains(targetInstanceId))
                    {
                        TypeInstanceAccessor target = this.GetTypeInstanceAccessor(targetInstanceId);
                        // Non-analysed targets are dropped before tracing, so IsAnalysedInstance
                        // gates both the trace and the report.
                        bool add = this.Comparison.IsAnalysedInstance(targetInstanceId);
                        if (add)
                        {
                            // A closure target is kept only if TraceToRoot shows that every
                            // followed field leads to another closure or to an instance in
                            // cachedInstanceSet; any other target drops the connection. A closure
                            // with no followed references succeeds with no roots and is then
                            // treated as a direct target.
                            if (process.GetManagedType(target.TypeId).IsClosure())
                            {
                                // Check if the closure (or one of its indirect references) are rooted by a known 
                                // EventHandler or Delegate.
                                add = this.TraceToRoot(targetInstanceId, cachedInstanceSet, delegateRoots);
                            }
                        }

                        if (add)
                        {
                            // The classification uses the type of the delegate taken from
                            // delegateSet, not the type of connection.EventHandler. Every
                            // connection expanded from one delegate is therefore counted as the
                            // same kind.
                            bool isEventHandler = this.IsStandardEventHandler(delegateInstance.TypeId);
                            EventHandlerTemp temp;
                            // Example: standard handler H targets closure C, and C's <>4__this
                            // field holds S, which is in cachedInstanceSet. TraceToRoot yields
                            // [S]. S's via-closure entry gets C in Handlers, and C's own entry
                            // below gets H with ViaClosure set to true.
                            if (delegateRoots.Count > 0)
                            {
                                // Add EventHandler/Delegates roots for each closure target instance.
                                foreach (TypeInstanceId delegateRoot in delegateRoots)
                                {
                                    EventHandlerViaClosureTemp ehvc;
                                    if (!instanceToEventHandlerViaClosureInstance.TryGetValue(delegateRoot, out ehvc))
                                    {
                                        ehvc = new EventHandlerViaClosureTemp();
                                        instanceToEventHandlerViaClosureInstance.Add(
                                            delegateRoot,
                                            ehvc);
                                    }

                                    if (isEventHandler)
                                    {
                                        ehvc.Handlers.Add(targetInstanceId);
                                    }
                                    else
                                    {
                                        ehvc.Delegates.Add(targetInstanceId);
                                    }
                                }
                            }

                            if (!instanceToEventHandlerIssue.TryGetValue(targetInstanceId, out temp))
                            {
                                temp = new EventHandlerTemp();
                                instanceToEventHandlerIssue[targetInstanceId] = temp;
                            }

                            // Overwritten on every connection, so the flag reflects only the
                            // latest connection that reached this target.
                            temp.ViaClosure = delegateRoots.Count > 0;

                            if (isEventHandler)
                            {
                                // Records connection.EventHandler, which may be a handler nested
                                // in the outer delegate's chain rather than the outer delegate
                                // itself. The array is passed by ref so the helper can replace it.
                                ArrayUtilities.Add(ref temp.Handlers, connection.EventHandler);
                            }
                            else
                            {
                                ArrayUtilities.Add(ref temp.Delegates, connection.EventHandler);
                            }
                        }
                    }
                }
            }

            // The direct pass runs first and gets the via-closure map so it can leave those
            // sources out of the indirect entries. The via-closure pass then reports the sources
            // themselves.
            this.ProcessDirectDelegateRootIssues(instanceToEventHandlerIssue, instanceToEventHandlerViaClosureInstance, cachedInstanceSet);
            this.ProcessViaClosureRootIssues(instanceToEventHandlerViaClosureInstance);
        }

        /// <summary>
        /// Reports each target under a direct id chosen by kind (handler or delegate), by disposal
        /// and by the ViaClosure flag. For each target that produced an issue, it walks references
        /// and records every analysed cachedInstanceSet instance it meets as an indirect source. A
        /// second loop reports those sources once all targets are done.
        /// </summary>
        private void ProcessDirectDelegateRootIssues(
            Dictionary<TypeInstanceId, EventHandlerTemp> instanceToEventHandlerIssue, 
            Dictionary<TypeInstanceId, EventHandlerViaClosureTemp> instanceToEventHandlerViaClosureInstance,
            ICollection<TypeInstanceId> ignoredSourceInstances)
        {
            Dictionary<TypeInstanceId, EventHandlerTemp> instanceToIndirectIssue = new Dictionary<TypeInstanceId, EventHandlerTemp>();

            foreach (var kvp in instanceToEventHandlerIssue)
            {
                this.CheckCancelled();

                TypeInstanceId targetInstanceId = kvp.Key;
                EventHandlerTemp temp = kvp.Value;

                if (temp != null)
                {
                    bool addViaDirectEventHandlers = false;
                    bool addViaDirectDelegates = false;
                    if (temp.Handlers != null)
                    {
                        TypeInstanceAccessor target = this.GetTypeInstanceAccessor(targetInstanceId);

                        // Example of the id choice for a handler target. Live and not via closure
                        // gives DirectEventHandler; disposed and not via closure gives
                        // DisposedDirectEventHandler. Via closure gives DirectClosureEventHandler
                        // whether or not the target is disposed.
                        if (!target.IsDisposed)
                        {
                            // The flag is set only when Result.Add returns true, so a target whose
                            // add was refused does not start a reference walk.
                            if (this.Result.Add(
                                temp.ViaClosure ? InstanceIssueIds.DirectClosureEventHandler : InstanceIssueIds.DirectEventHandler,
                                targetInstanceId,
                                temp.Handlers))
                            {
                                addViaDirectEventHandlers = true;
                            }
                        }
                        else
                        {
                            if (this.Result.Add(
                                temp.ViaClosure ? InstanceIssueIds.DirectClosureEventHandler : InstanceIssueIds.DisposedDirectEventHandler,
                                targetInstanceId,
                                temp.Handlers))
                            {
                                addViaDirectEventHandlers = true;
                            }

                            // Runs whether or not the add succeeded. It can run twice for a target
                            // that has both handlers and delegates.
                            this.Analyser.Remove(targetInstanceId);
                        }
                    }

                    // This block does not depend on the handler block, so one target can be
                    // reported under both a handler id and a delegate id.
                    if (temp.Delegates != null)
                    {
                        TypeInstanceAccessor target = this.GetTypeInstanceAccessor(targetInstanceId);

                        if (!target.IsDisposed)
                        {
                            if (this.Result.Add(
                                temp.ViaClosure ? InstanceIssueIds.DirectClosureDelegate : InstanceIssueIds.DirectDelegate,
                                targetInstanceId,
                                temp.Delegates))
                            {
                                addViaDirectDelegates = true;
                            }
                        }
                        else
                        {
                            if (this.Result.Add(
                                temp.ViaClosure ? InstanceIssueIds.DirectClosureDelegate : InstanceIssueIds.DisposedDirectDelegate,
                                targetInstanceId,
                                temp.Delegates))
                            {
                                addViaDirectDelegates = true;
                            }

                            this.Analyser.Remove(targetInstanceId);
                        }
                    }

                    if (addViaDirectDelegates || addViaDirectEventHandlers)
                    {
                        // This one-element array is shared as the initial Handlers or Delegates of
                        // every indirect entry created in this walk, and ArrayUtilities.Add is
                        // handed it by ref for later additions.
                        TypeInstanceId[] targetInstances = new TypeInstanceId[] { targetInstanceId };

                        // A new walker is made for each target. The callback receives each source
                        // id the walker reaches and returns Follow only for cachedInstanceSet
                        // members, so the walk goes on only through those and stops at any other
                        // instance.
                        new ReferenceWalker(this.Comparison, this.Comparison.ReferencesFilter, this.OpToken).WalkReferences(
                            targetInstanceId,
                            false,
                            sourceId =>
                            {
                                this.CheckCancelled();

                                if (ignoredSourceInstances.Contains(sourceId))
                                {
                                    // Sources that are via-closure roots are still followed but
                                    // get no indirect entry, because ProcessViaClosureRootIssues
                                    // reports them.
                                    if (!instanceToEventHandlerViaClosureInstance.ContainsKey(sourceId))
                                    {
                                        TypeInstanceAccessor sourceAccessor = this.GetTypeInstanceAccessor(sourceId);

                                        // A source that is not analysed is still followed but is
                                        // not recorded.
                                        if (this.Comparison.IsAnalysedInstance(sourceId))
                                        {
                                            // Found an ignored source in the current reference path.
                                            EventHandlerTemp temp2;
                                            // Example: targets T1 and T2 both reach source S
                                            // through delegates. T1 creates S's entry with
                                            // Delegates set to the one-element array holding T1.
                                            // T2 then adds itself through ArrayUtilities.Add, so
                                            // the entry ends up listing both targets.
                                            if (!instanceToIndirectIssue.TryGetValue(sourceId, out temp2))
                                            {
                                                temp2 = new EventHandlerTemp();
                                                instanceToIndirectIssue[sourceId] = temp2;
                                            }

                                            // Add reference to the direct roots.
                                            if (addViaDirectDelegates)
                                            {
                                                if (temp2.Delegates != null)
                                                {
                                                    ArrayUtilities.Add(ref temp2.Delegates, targetInstanceId);
                                                }
                                                else
                                                {
                                                    temp2.Delegates = targetInstances;
                                                }
                                            }

                                            if (addViaDirectEventHandlers)
                                            {
                                                if (temp2.Handlers != null)
                                                {
                                                    ArrayUtilities.Add(ref temp2.Handlers, targetInstanceId);
                                                }
                                                else
                                                {
                                                    temp2.Handlers = targetInstances;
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

            // Runs after all direct targets have been walked, so each indirect entry already lists
            // every direct target that reached it.
            foreach (var kvp in instanceToIndirectIssue)
            {
                this.CheckCancelled();

                TypeInstanceId sourceInstanceId = kvp.Key;
                EventHandlerTemp temp = kvp.Value;

                // Delegates are tested before Handlers in an else-if chain. An entry holding both
                // is reported only in its delegate form, and its handler targets are not reported
                // here.
                if (temp.Delegates != null)
                {
                    TypeInstanceAccessor source = this.GetTypeInstanceAccessor(sourceInstanceId);
                    if (!source.IsDisposed)
                    {
                        // The return value of Result.Add is not used here, unlike in the direct
                        // loop.
                        this.Result.Add(
                            InstanceIssueIds.IndirectDelegate,
                            sourceInstanceId,
                            temp.Delegates);
                    }
                    else
                    {
                        this.Result.Add(
                            InstanceIssueIds.DisposedIndirectDelegate,
                            sourceInstanceId,
                            temp.Delegates);
                        // A disposed source is removed from the Analyser after its report.
                        this.Analyser.Remove(sourceInstanceId);
                    }
                }
                else if (temp.Handlers != null)
                {
                    TypeInstanceAccessor source = this.GetTypeInstanceAccessor(sourceInstanceId);
                    if (!source.IsDisposed)
                    {
                        this.Result.Add(
                            InstanceIssueIds.IndirectEventHandler,
                            sourceInstanceId,
                            temp.Handlers);
                    }
                    else
                    {
                        this.Result.Add(
                            InstanceIssueIds.DisposedIndirectEventHandler,
                            sourceInstanceId,
                            temp.Handlers);
                        this.Analyser.Remove(sourceInstanceId);
                    }
                }
            }
        }

        /// <summary>
        /// Reports each source found behind closures. Handler closures and delegate closures are
        /// checked separately, so one source can carry both kinds of issue. Both lists exist from
        /// the moment an entry is created, so Count is never read on null.
        /// </summary>
        private void ProcessViaClosureRootIssues(Dictionary<TypeInstanceId, EventHandlerViaClosureTemp> instanceToEventHandlerViaClosureInstance)
        {
            // Compute View Root Closure
            foreach (var kvp in instanceToEventHandlerViaClosureInstance)
            {
                TypeInstanceId closureInstanceId = kvp.Key;
                EventHandlerViaClosureTemp temp = kvp.Value;
                
                // Handlers holds closures targeted by standard handlers, and Delegates holds
                // closures targeted by other delegates, as filled in ProcessDelegateIssues.
                if (temp.Handlers.Count > 0)
                {
                    TypeInstanceAccessor source = this.GetTypeInstanceAccessor(closureInstanceId);
                    if (!source.IsDisposed)
                    {
                        this.Result.Add(
                            InstanceIssueIds.EventHandlerViaClosure,
                            closureInstanceId,
                            temp.Handlers);
                    }
                    else
                    {
                        this.Result.Add(
                            InstanceIssueIds.DisposedEventHandlerViaClosure,
                            closureInstanceId,
                            temp.Handlers);
                        this.Analyser.Remove(closureInstanceId);
                    }
                }

                if (temp.Delegates.Count > 0)
                {
                    TypeInstanceAccessor source = this.GetTypeInstanceAccessor(closureInstanceId);
                    if (!source.IsDisposed)
                    {
                        this.Result.Add(
                            InstanceIssueIds.DelegateViaClosure,
                            closureInstanceId,
                            temp.Delegates);
                    }
                    else
                    {
                        this.Result.Add(
                            InstanceIssueIds.DisposedDelegateViaClosure,
                            closureInstanceId,
                            temp.Delegates);
                        this.Analyser.Remove(closureInstanceId);
                    }
                }
            }
        }

        /// <summary>
        /// One delegate paired with the target it holds. EventHandler is the delegate instance
        /// itself, which may be a handler nested inside an outer delegate.
        /// </summary>
        private struct EventHandlerData
        {
            internal readonly TypeInstanceId EventHandler;
            internal readonly TypeInstanceId Target;
            internal EventHandlerData(TypeInstanceId eventHandler, TypeInstanceId target)
            {
                this.EventHandler = eventHandler;
                this.Target = target;
            }
        }

        /// <summary>
        /// True for types that derive directly from a MulticastDelegate system type and have a raw
        /// name ending in EventHandler or EventHandler`1.
        /// </summary>
        private bool IsStandardEventHandler(RuntimeTypeId typeId)
        {
            return this.runtimeTypeToStandardEventHandlerType.ContainsKey(typeId);
        }

        /// <summary>
        /// ContainsKey is true even when the mapped record is null, so a type whose base had no
        /// _target field still counts as a delegate type.
        /// </summary>
        private bool IsEventHandler(RuntimeTypeId typeId)
        {
            return this.runtimeTypeToEventHandlerType.ContainsKey(typeId);
        }

        /// <summary>
        /// The references of an instance, once for each field that holds them, with a null field
        /// where no field is known.
        /// </summary>
        private IEnumerable<TypeInstanceAndField> GetReferences(TypeInstanceId instanceId)
        {
            // A missing instance gives an empty array instead of null, so callers can enumerate
            // the result without a check.
            TypeInstance instance = this.Comparison.GetTypeInstance(instanceId);
            return instance != null ? instance.EnumReferences(ReferencesOption.AllReachable) : new TypeInstanceAndField[0];
        }

        /// <summary>
        /// Result of scanning one delegate. Empty in an id means nothing was found. InvocationCount
        /// is -1 when no count was read, and GetEventHandlerData takes -1 as no limit.
        /// </summary>
        private struct EventHandlerInfo
        {
            internal TypeInstanceId Target;
            internal TypeInstanceId NextHandler;
            internal int InvocationCount;
            internal TypeInstanceId InvocationList;
        }

        /// <summary>
        /// Recursively flattens a delegate into pairs: its own target, then everything reached
        /// through the chained handler, then each delegate in the invocation list up to the
        /// recorded count. Example: with InvocationCount 2 and list references [A, B, C], only A
        /// and B are visited; with -1 all three are. Empty slots count toward the limit, and
        /// entries whose type is not a known delegate type are skipped.
        /// </summary>
        private void GetEventHandlerData(TypeInstanceAccessor instance, List<EventHandlerData> EventHandlerData)
        {
            this.CollectEventHandlerInfo(instance,out EventHandlerInfo EHI);

            // A delegate with no target adds no pair, but its chain and invocation list are still
            // followed.
            if (EHI.Target != TypeInstanceId.Empty)
            {
                EventHandlerData.Add(new EventHandlerData(instance.InstanceId, EHI.Target));
            }

            if (EHI.NextHandler != TypeInstanceId.Empty)
            {
                TypeInstanceAccessor next = this.GetTypeInstanceAccessor(EHI.NextHandler);
                this.GetEventHandlerData(next, EventHandlerData);
            }

            if (EHI.InvocationList != TypeInstanceId.Empty)
            {
                TypeInstanceAccessor list = this.GetTypeInstanceAccessor(EHI.InvocationList);
                int invocationCount = EHI.InvocationCount;
                int i = 0;
                foreach (TypeInstanceId child in list.GetReferences(null))
                {
                    if (invocationCount >= 0 && i >= invocationCount)
                    {
                        break;
                    }

                    if (child != TypeInstanceId.Empty)
                    {
                        TypeInstanceAccessor instance2 = this.GetTypeInstanceAccessor(child);
                        if (this.IsEventHandler(instance2.TypeId))
                        {
                            this.GetEventHandlerData(instance2, EventHandlerData);
                        }
                    }

                    i++;
                }
            }   
        }

        /// <summary>
        /// Scans the delegate's outgoing references in one pass. References that carry a field are
        /// matched against the record for the delegate's type; references without one are
        /// classified by the target's type. If an invocation list was found, it then reads
        /// _invocationCount.
        /// </summary>
        private void CollectEventHandlerInfo(TypeInstanceAccessor instance, out EventHandlerInfo EventHandlerInfo)
        {
            // An out parameter must be fully assigned before it is read. So every member first
            // gets its not-found value, which is also the result when nothing matches.
            EventHandlerInfo.InvocationList = TypeInstanceId.Empty;
            EventHandlerInfo.InvocationCount = -1;
            EventHandlerInfo.NextHandler = TypeInstanceId.Empty;
            EventHandlerInfo.Target = TypeInstanceId.Empty;

            RuntimeTypeId eventHandlerTypeId = instance.TypeId;
            // The type may have no record, or a null one. In that case ehvc is null and each field
            // comparison below is made against null.
            this.runtimeTypeToEventHandlerType.TryGetValue(eventHandlerTypeId, out DelegateArtificialType ehvc);

            foreach (TypeInstanceAndField singleRefData in this.GetReferences(instance.InstanceId))
            {
                TypeInstanceId id = singleRefData.ToInstanceId;
                // A null Field is a reference not tied to a structured field. Such references
                // are classified by the target's type instead of by field identity.
                if (singleRefData.Field != null)
                {
                    StructuredField structuredField = singleRefData.Field;

                    // A target that is itself a delegate is not taken as the target. A delegate
                    // that wraps another delegate therefore yields no pair at this level.
                    if (structuredField.Equals(ehvc?.Target))
                    {
                        TypeInstanceAccessor target = this.GetTypeInstanceAccessor(id);
                        RuntimeTypeId runtimeTypeId = target.TypeId;

                        if (!this.IsEventHandler(runtimeTypeId))
                        {
                            EventHandlerInfo.Target = id;
                        }
                        
                    }
                    else if (structuredField.Equals(ehvc?.NextHandler))
                    {
                        // A self-reference is ignored, so the recursion in GetEventHandlerData
                        // does not revisit the same delegate through NextHandler.
                        if (id != instance.InstanceId)
                        {
                            EventHandlerInfo.NextHandler = id;
                        }
                    }
                    else if (structuredField.Equals(ehvc?.InvocationList))
                    {
                        // The invocation-list field can hold a single delegate instead of an
                        // array. That case is taken as the next handler, and only an Object[]
                        // system type is taken as a list.
                        TypeInstanceAccessor target = this.GetTypeInstanceAccessor(id);
                        RuntimeTypeId runtimeTypeId = target.TypeId;

                        if (this.IsEventHandler(runtimeTypeId))
                        {
                            if (id != instance.InstanceId)
                            {
                                EventHandlerInfo.NextHandler = id;
                            }
                        }
                        else
                        {
                            if (this.clrEventHandlerTypes.ContainsKey(runtimeTypeId))
                            {
                                EventHandlerInfo.InvocationList = id;
                            }
                        }
                    }
                }
                else
                {
                    // Without a field, the first delegate-typed reference other than the instance
                    // itself becomes NextHandler, and the first reference of any other non-array
                    // type becomes Target. An Object[] reference becomes InvocationList, with a
                    // later one replacing an earlier one.
                    TypeInstanceAccessor target = this.GetTypeInstanceAccessor(id);
                    RuntimeTypeId runtimeTypeId = target.TypeId;
                    if (this.IsEventHandler(runtimeTypeId))
                    {
                        // It's an Event handler field
                        if (id != instance.InstanceId)
                        {
                            if (EventHandlerInfo.NextHandler == TypeInstanceId.Empty)
                            {
                                EventHandlerInfo.NextHandler = id;
                            }
                        }
                    }
                    else if (this.clrEventHandlerTypes.ContainsKey(runtimeTypeId))
                    {
                        EventHandlerInfo.InvocationList = id;
                    }
                    else
                    {
                        if (EventHandlerInfo.Target == TypeInstanceId.Empty)
                        {
                            EventHandlerInfo.Target = id;
                        }
                    }
                }
            }

            // The count is read only when a list was found and the instance has data; otherwise it
            // stays at -1.
            if (EventHandlerInfo.InvocationList != TypeInstanceId.Empty)
            {
                if (instance.HasInstanceData)
                {
                    InstanceDataRetriever retriever = new InstanceDataRetriever(this.Comparison);
                    var data = retriever.RetrieveFields(instance.InstanceId, int.MaxValue);

                    foreach (RetrievedFieldData field in data.InstanceFields)
                    {
                        // The first field with this name ends the loop whatever its value type. A
                        // value that is neither Int32 nor Int64 leaves the count at -1.
                        if (field.Field.Name == "_invocationCount")
                        {
                            if (field.Value is Int32)
                            {
                                EventHandlerInfo.InvocationCount = (Int32)field.Value;
                                break;
                            }

                            if (field.Value is Int64)
                            {
                                Int64 value = (Int64)field.Value;
                                // Example: an Int64 value of 5 becomes 5, while 3,000,000,000 is
                                // clamped to Int32.MaxValue.
                                if (value < Int32.MaxValue)
                                {
                                    EventHandlerInfo.InvocationCount = (Int32)value;
                                }
                                else
                                {
                                    EventHandlerInfo.InvocationCount = Int32.MaxValue;
                                }

                                break;
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called through Array.ForEach in Initialize, once for each Object[] system type.
        /// </summary>
        private void AddEventHandlerType(RuntimeType type)
        {
            this.clrEventHandlerTypes.Add(type.Id, true); 
        }

        /// <summary>
        /// Traces a closure instance to the source instances that root it.
        /// </summary>
        /// <param name="id">The closure instance.</param>
        /// <param name="sourceInstances">The source instances.</param>
        /// <param name="roots">Receives the source instances found.</param>
        /// <returns>True if the closure could be traced to source instances only.</returns>
        private bool TraceToRoot(TypeInstanceId id, InstanceSet sourceInstances, List<TypeInstanceId> roots)
        {
            ProfiledProcess process = this.Process;
            
            // Clearing both shared fields starts each trace fresh. Without it, closures from an
            // earlier trace would count as already visited and would be skipped.
            this.toProcess.Clear();
            this.collectedInstances.Clear();

            this.toProcess.Enqueue(id);
            // The start closure is marked as collected, so a nested closure that refers back to it
            // is skipped.
            this.collectedInstances.Add(id);

            while (this.toProcess.Count > 0)
            {
                TypeInstanceId currTypeId = this.toProcess.Dequeue();

                TypeInstanceAccessor instance = this.GetTypeInstanceAccessor(currTypeId);
                RuntimeType type = process.GetRuntimeType(instance.TypeId);

                // Only references through these fields are examined, and references with a null
                // field never match. A closure with no such fields contributes nothing, so the
                // trace can end true with no roots.
                List<StructuredField> fields = GetClosureThisFields(type);
                
                foreach (TypeInstanceAndField referenceData in this.GetReferences(currTypeId))
                {
                    TypeInstanceId targetInstanceId = referenceData.ToInstanceId;  
                    if (!this.collectedInstances.Contains(targetInstanceId))
                    {
                        StructuredField field = referenceData.Field;

                        if (!fields.Contains(field))
                        {
                            continue;
                        }

                        TypeInstanceAccessor target = this.GetTypeInstanceAccessor(targetInstanceId);
                        
                        // Example: closure C1's CS$<>8 field holds closure C2, and C2's <>4__this
                        // holds S in sourceInstances. C2 is queued, S is added to roots, and the
                        // method returns true with [S]. If C2's field held an instance outside
                        // sourceInstances, the method would return false at that point.
                        if (process.GetManagedType(target.TypeId).IsClosure())
                        {
                            this.toProcess.Enqueue(targetInstanceId);
                            this.collectedInstances.Add(targetInstanceId);
                        }
                        else if (sourceInstances.Contains(targetInstanceId))
                        {
                            // Sources are not added to collectedInstances or queued, so tracing
                            // stops at them and never reads their references.
                            roots.Add(targetInstanceId);
                        }
                        else 
                        {
                            // Not traceable to a root.
                            return false;
                        }
                    }
                }
            }

            // Reached when the queue empties without meeting an untraceable reference. On a false
            // return, any roots already added stay in the list, but the caller drops the
            // connection and clears the list first.
            return true;
        }

        /// <summary>
        /// The fields identified on one system delegate type. One record is shared by every runtime
        /// type that derives directly from that system type.
        /// </summary>
        private class DelegateArtificialType
        {
            internal StructuredField Target;
            internal StructuredField NextHandler;
            internal StructuredField InvocationList;
        }

        /// <summary>
        /// Accumulator for one target. Each array stays null until the first delegate of that kind
        /// is added, and the direct pass reads null as no issue of that kind.
        /// </summary>
        private sealed class EventHandlerTemp
        {
            internal TypeInstanceId[] Delegates;
            internal TypeInstanceId[] Handlers;
            internal bool ViaClosure;
        }

        /// <summary>
        /// Accumulator for one source found behind closures. Both lists are created eagerly, so
        /// ProcessViaClosureRootIssues can read Count without null checks.
        /// </summary>
        private sealed class EventHandlerViaClosureTemp
        {
            internal List<TypeInstanceId> Handlers = new List<TypeInstanceId>();
            internal List<TypeInstanceId> Delegates = new List<TypeInstanceId>();
        }
    }
}
