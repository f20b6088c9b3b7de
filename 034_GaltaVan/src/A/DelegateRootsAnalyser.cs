/*
 * Finds heap instances that are kept alive by delegates and event handlers and reports them as
 * analysis issues. Issues are split by whether the root is direct, runs through a compiler
 * closure, or is indirect, and by whether the rooted instance is disposed. The static constructor
 * registers the issue kinds. Initialize maps the included runtime types whose base type is
 * Delegate or MulticastDelegate to the fields used to read their target, previous link and
 * invocation list, and it also records the object[] types. Analyse sets up the shared closure-walk
 * state, runs AnalyseDelegates, and then clears that state. AnalyseDelegates builds direct and
 * closure cases, ReportDirectRoots reports them and walks onward to indirect cases, and
 * ReportClosureRoots reports the instances reached through closures.
 */
using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using System;
using System.Collections.Generic;

namespace A
{

	/// <summary>
	/// Keeps three lookup tables (delegate types, event handler types, object[] types) that are
	/// filled once in Initialize and only read during Analyse.
	/// </summary>
	class DelegateRootsAnalyser : IssueAnalyser
	{
		/// <summary>
		/// Used only as an identity key: Initialize registers the Delegate instance set under it,
		/// and Analyse fetches that set with the same object.
		/// </summary>
		private static readonly object DelegateInstancesKey;

		/// <summary>
		/// Maps each included delegate runtime type to its field layout, and membership here is
		/// what IsDelegateType tests. A value can be null when GetDelegateFields or
		/// GetMulticastDelegateFields found no "_target" field. GetDelegateReferences then
		/// classifies that type's references by the referenced object's type.
		/// </summary>
		private Dictionary<RuntimeTypeId, DelegateFields> delegateTypes
			= new Dictionary<RuntimeTypeId, DelegateFields>();

		/// <summary>
		/// A subset of the MulticastDelegate-derived types whose raw name ends in "EventHandler" or
		/// "EventHandler`1"; these share the DelegateFields object also stored in delegateTypes.
		/// </summary>
		private Dictionary<RuntimeTypeId, DelegateFields> eventHandlerTypes
			= new Dictionary<RuntimeTypeId, DelegateFields>();

		/// <summary>
		/// Presence is all that matters, and AddObjectArrayType only ever stores true.
		/// GetDelegateReferences uses it to recognise an object[] as an invocation list.
		/// </summary>
		private Dictionary<RuntimeTypeId, bool> objectArrayTypes
			= new Dictionary<RuntimeTypeId, bool>();

		/// <summary>
		/// Assigned at the start of Analyse and set back to null at its end; CollectClosureRoots
		/// reuses it for each closure it dequeues.
		/// </summary>
		BM.AM referencesEnumerator;

		/// <summary>
		/// Breadth-first work queue for CollectClosureRoots; it lives only during Analyse and is
		/// cleared at the start of every call.
		/// </summary>
		Queue<TypeInstanceId> closureQueue;

		/// <summary>
		/// Closures already enqueued in the current CollectClosureRoots call; cleared per call, so
		/// a closure shared by two targets is walked once for each target.
		/// </summary>
		InstanceSet visitedClosures;

		/// <summary>
		/// Runs once per AppDomain, before the first instance exists, so every issue id used by the
		/// report methods is registered before Analyse can call Result.E with it.
		/// </summary>
		static DelegateRootsAnalyser()
		{
			DelegateInstancesKey = new object();
			// Reported by ReportDirectRoots for a non-disposed target that is held directly by an
			// event handler and whose case does not have ViaClosure set.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DirectEventHandler, AnalysisInfoLevel.Warning, 100, YQ.DirectEventHandlerTypeIssueTitle,
					new AnalysisIssueDescription("One type has instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
							" Investigate the type below for more information.",
							"{0} types have instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
							" Investigate the types below for more information."),
					new AnalysisIssueDescription(YQ.DirectEventHandlerTypeIssueSingularText,
							YQ.DirectEventHandlerTypeIssuePluralText, false),
					new AnalysisIssueDescription(YQ.DirectEventHandlerInstanceIssueText, true), true));

			// Used for event handler cases with ViaClosure set, whether or not the target is
			// disposed, so this issue has no disposed variant.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DirectClosureEventHandler, AnalysisInfoLevel.Information, 100, "Direct EventHandler roots to closure",
					new AnalysisIssueDescription("One closure type has instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
							" Investigate the type below for more information.",
							"{0} closure types have instances that are directly rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
							" Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one closure instance that is rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} closure instances that are rooted by an EventHandler. This can indicate that an EventHandler has not been properly removed.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This closure instance is rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed, which can cause a memory leak.\r\n" +
							"The allocation call stacks of the EventHandlers below will provide information about why the EventHandler was created.",
							true), true));

			// Reported by ReportClosureRoots for a non-disposed root that CollectClosureRoots
			// reached from an event handler's closure target.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.EventHandlerViaClosure, AnalysisInfoLevel.Warning, 101, "EventHandler roots via closure",
					new AnalysisIssueDescription("One type has instances that are rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
							" Investigate the type below for more information.",
							"{0} types have instances that are rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
							" Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one instance that is rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} instances that are rooted by an EventHandler via a closure. This can indicate that an EventHandler has not been properly removed.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This instance is rooted by an EventHandler via a closure. This can indicate that the EventHandler has not been properly removed, which can cause a memory leak.\r\n" +
							"Investigate the rooted closure instances below to get more information.",
							true), true));

			// Disposed counterpart of EventHandlerViaClosure; reporting it is followed by QK.LQ on
			// the same instance.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DisposedEventHandlerViaClosure, AnalysisInfoLevel.SeriousWarning, 96, "Disposed instance with EventHandler roots via closure",
					new AnalysisIssueDescription("One type has instances that are disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one instance that is disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} instances that are disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This instance is disposed and rooted by an EventHandler via a closure. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the rooted closure instances below to get more information.",
							true), true));

			// Used for delegate (non event handler) cases with ViaClosure set, whether or not the
			// target is disposed.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DirectClosureDelegate, AnalysisInfoLevel.Information, 100, "Direct delegate roots to closure",
					new AnalysisIssueDescription("One closure type has instances that are directly rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
							" Investigate the type below for more information.",
							"{0} closure types have instances that are directly rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
							" Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one closure instance that is rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} closure instances that are rooted by a delegate. This can indicate that a delegate has not been properly removed.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This closure instance is rooted by a delegate. This can indicate that the delegate has not been properly removed, which can cause a memory leak.\r\n" +
							"The allocation call stacks of the delegates below will provide information about why the delegate was created.",
							true), true));

			// Reported by ReportClosureRoots for a non-disposed root that was reached from a plain
			// delegate's closure target.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DelegateViaClosure, AnalysisInfoLevel.MinorWarning, 101, "Delegate roots via closure",
					new AnalysisIssueDescription("One type has instances that are rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
							" Investigate the type below for more information.",
							"{0} types have instances that are rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
							" Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one instance that is rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} instances that are rooted by a delegate via a closure. This can indicate that a delegate has not been properly removed.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This instance is rooted by a delegate via a closure. This can indicate that the delegte has not been properly removed, which can cause a memory leak.\r\n" +
							"Investigate the rooted closure instances below to get more information.",
							true), true));

			// Disposed counterpart of DelegateViaClosure, raised from the DelegateClosures list of
			// a ClosureCase.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DisposedDelegateViaClosure, AnalysisInfoLevel.SeriousWarning, 89, "Disposed instance with delegate roots via closure",
					new AnalysisIssueDescription("One type has instances that are disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one instance that is disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} instances that are disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This instance is disposed and rooted by a delegate via a closure. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the rooted closure instances below to get more information.",
							true), true));

			// Reported for a disposed target held directly by an event handler when ViaClosure is
			// false. The title uses CountedText with a singular and a plural form.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DisposedDirectEventHandler, AnalysisInfoLevel.SeriousWarning, 95, new CountedText(YQ.DisposedDirectEventHandlerTypeIssueTitle, "Disposed instances with direct EventHandler roots"),
					new AnalysisIssueDescription("One type has instances that are disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are disposed and directly rooted by an EventHandler. This often indicates that an EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription(YQ.DisposedDirectEventHandlerTypeIssueSingularText, YQ.DisposedDirectEventHandlerTypeIssuePluralText, false),
					new AnalysisIssueDescription(YQ.DisposedDirectEventHandlerInstanceIssueText, true), true));

			// Reported for a non-disposed target held directly by a plain delegate when ViaClosure
			// is false.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DirectDelegate, AnalysisInfoLevel.MinorWarning, 90, YQ.DirectDelegateIssueTitle,
					new AnalysisIssueDescription("One type has instances that are directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one instance that is directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} instances that are directly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This instance is directly rooted by a delegate. This can indicate that the delegate has not been properly removed, which can cause a memory leak.\r\n" +
							"The allocation call stacks of the delegates below will provide information about why the delegate was created.",
							true), true));

			// Disposed counterpart of DirectDelegate, chosen in ReportDirectRoots when the target
			// instance reports IsDisposed.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DisposedDirectDelegate, AnalysisInfoLevel.SeriousWarning, 90, new CountedText(YQ.DisposedDirectDelegateIssueTitle, "Disposed instances with direct delegate roots"),
					new AnalysisIssueDescription("One type has instances that are disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are disposed and directly rooted by a delegate. This often indicates that the delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription(YQ.DisposedDirectDelegateTypeIssueSingularText, YQ.DisposedDirectDelegateTypeIssuePluralText, false),
					new AnalysisIssueDescription(YQ.DisposedDirectDelegateInstanceIssueText, true), true));

			// Reported from the second loop of ReportDirectRoots for instances that
			// ReferenceWalker reached while walking from a reported delegate root.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.IndirectDelegate, AnalysisInfoLevel.IndirectWarning, 85, YQ.IndirectDelegateIssueTitle,
					new AnalysisIssueDescription("One type has instances that are indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are indirectly rooted by a delegate. This can indicate that the delegate has not been properly removed.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription(YQ.IndirectDelegateTypeIssueSingularText, YQ.IndirectDelegateTypeIssuePluralText, false),
					new AnalysisIssueDescription(YQ.IndirectDelegateInstanceIssueText, true), true));

			// Disposed counterpart of IndirectDelegate; it takes precedence only over the disposed
			// state, not over the delegate/event handler ordering in that loop.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DisposedIndirectDelegate, AnalysisInfoLevel.IndirectWarning, 90, new CountedText(YQ.DisposedIndirectDelegateIssueTitle, "Disposed instances with indirect delegate roots"),
					new AnalysisIssueDescription("One type has instances that are disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are disposed and still indirectly rooted by a delegate. This often indicates that a delegate has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription(YQ.DisposedIndirectDelegateTypeIssueSingularText, YQ.DisposedIndirectDelegateTypeIssuePluralText, false),
					new AnalysisIssueDescription(YQ.DisposedIndirectDelegateInstanceIssueText, true), true));

			// Reported for indirectly rooted instances whose RootCase has EventHandlers but no
			// Delegates.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.IndirectEventHandler, AnalysisInfoLevel.IndirectWarning, 95, "Indirect EventHandler roots",
					new AnalysisIssueDescription("One type has instances that are indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one instance that is indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
							"Investigate the instance below for more information.",
							"This {0} has {1} instances that are indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This instance is indirectly rooted by an EventHandler. This can indicate that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"The instances below are directly rooted by EventHandler(s). Investigate them to get more information about this issue.",
							true), true));

			// Disposed counterpart of IndirectEventHandler; it is reached only when the indirect
			// case has no Delegates.
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(InstanceIssueIds.DisposedIndirectEventHandler, AnalysisInfoLevel.IndirectWarning, 100, new CountedText("Disposed instance with indirect EventHandler roots", "Disposed instances with indirect EventHandler roots"),
					new AnalysisIssueDescription("One type has instances that are disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the type below for more information.",
							"{0} types have instances that are disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the types below for more information."),
					new AnalysisIssueDescription("This {0} has one instance that is disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the instances below for more information.",
							"This {0} has {1} instances that are disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"Investigate the instances below for more information.", false),
					new AnalysisIssueDescription("This instance is disposed and still indirectly rooted by an EventHandler. This often indicates that the EventHandler has not been properly removed and is a common cause of memory leaks.\r\n" +
							"The instances below are directly rooted by EventHandler(s). Investigate them to get more information about this issue.",
							true), true));
		}

		/// <summary>
		/// The base class receives the analyser's display name; all further setup happens in
		/// Initialize.
		/// </summary>
		public DelegateRootsAnalyser()
			: base("Delegates and EventHandlers")
		{

		}

		/// <summary>
		/// The three fields are assigned before AnalyseDelegates because CollectClosureRoots reads
		/// them without null checks. They are nulled afterwards, so the closure helpers only work
		/// inside this call.
		/// </summary>
		public override void Analyse()
		{
			this.referencesEnumerator = this.UK.FS((ReferencesFilter)null);
			visitedClosures = this.CreateInstanceSet();
			closureQueue = new Queue<TypeInstanceId>();

			// Returns the Delegate instances registered under the same key in Initialize.
			ICollection<TypeInstanceId> instances = this.GetInstances(DelegateInstancesKey);

			this.AnalyseDelegates(instances);

			this.referencesEnumerator = null;
			this.closureQueue = null;
			this.visitedClosures = null;
		}

		/// <summary>
		/// Must run before Analyse: it fills delegateTypes, eventHandlerTypes and objectArrayTypes.
		/// Everything in GetDelegateReferences, IsDelegateType and IsEventHandlerType depends on
		/// these tables.
		/// </summary>
		protected override void Initialize()
		{
			RegisterInstancesType(DelegateInstancesKey, typeof(System.Delegate), true);

			var process = this.Process;
			// The arrays from PK are used in parallel with the converted arrays below, so
			// multicastDelegateFields[i] belongs to multicastDelegateRuntimeTypes[i] and
			// delegateFields[i] to delegateRuntimeTypes[i].
			var delegateRuntimeTypes = this.PK(typeof(System.Delegate), false);
			var multicastDelegateRuntimeTypes = this.PK(typeof(System.MulticastDelegate), false);
			var objectRuntimeTypes = this.PK(typeof(object[]), false);

			var multicastDelegateFields = Array.ConvertAll(multicastDelegateRuntimeTypes, q => GetMulticastDelegateFields(q));
			var delegateFields = Array.ConvertAll(delegateRuntimeTypes, q => GetDelegateFields(q));
			// Dictionary.Add throws on a repeated key, so these tables must be empty when
			// Initialize runs.
			Array.ForEach(objectRuntimeTypes, q => this.AddObjectArrayType(q));

			var filter = this.Comparison.ExecutionContextFilter;

			// Only types whose direct BaseType is one of the looked-up Delegate or
			// MulticastDelegate types are recorded. A type that derives further down the hierarchy
			// is not matched.
			foreach (RuntimeType runtimeType in process.GetRuntimeTypes())
			{
				// Types from runtimes excluded by the execution context filter are left out of
				// every table, so their instances are never treated as delegates.
				if (!filter.IsIncluded(runtimeType.Runtime))
				{
					continue;
				}

				// The MulticastDelegate check comes first, so the else branch only catches types
				// whose direct base is Delegate itself. Those types never get the InvocationList
				// or Previous fields.
				int index = Array.IndexOf(multicastDelegateRuntimeTypes, runtimeType.BaseType);
				if (index >= 0)
				{
					DelegateFields data = multicastDelegateFields[index];

					// The name test only applies to raw type names. For example, a name ending in
					// "EventHandler`1" is classified as an event handler, while a non-raw name is
					// recorded only as a delegate.
					if (runtimeType.TypeName.IsRawName)
					{
						string name = runtimeType.TypeName.Name;

						if (name.EndsWith("EventHandler") || name.EndsWith("EventHandler`1"))
						{
							this.eventHandlerTypes.Add(runtimeType.T, data);
						}
					}
					// Event handler types are also added here, so IsDelegateType is true for every
					// event handler type; data may be null.
					this.delegateTypes.Add(runtimeType.T, data);
				}
				else
				{
					index = Array.IndexOf(delegateRuntimeTypes, runtimeType.BaseType);
					if (index >= 0)
					{
						this.delegateTypes.Add(runtimeType.T, delegateFields[index]);
					}
				}
			}

		}

		/// <summary>
		/// Scans the type's structured reference fields and returns a new DelegateFields with only
		/// Target set to the first field named "_target". It returns null for a null type, a type
		/// without structured fields, or a type without that field.
		/// </summary>
		private static DelegateFields GetDelegateFields(RuntimeType type)
		{
			if (type != null)
			{
				var structuredFields = type.GetStructuredReferenceFields();
				if (structuredFields != null)
				{
					var BaseType = type.BaseType;
					if (BaseType != null)
					{
						var baseType = type.BaseType.O.Value;
					}

					for (int i = 0; i < structuredFields.Length; i++)
					{
						StructuredField structuredField = structuredFields[i];
						if (structuredField.Field.Name == "_target")
						{
							return new DelegateFields { Target = structuredField };
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Takes Target from the base type through GetDelegateFields and then scans this type's own
		/// fields. The loop stops at the first field named "_invocationList" or "_prev", so at most
		/// one of InvocationList and Previous is set. The result is null whenever the base type
		/// yields no "_target" field.
		/// </summary>
		private static DelegateFields GetMulticastDelegateFields(RuntimeType type)
		{
			if (type != null)
			{
				DelegateFields result = GetDelegateFields(type.BaseType);
				if (result != null)
				{
					var structuredFields = type.GetStructuredReferenceFields();
					if (structuredFields != null)
					{
						var BaseType = type.BaseType;
						if (BaseType != null)
						{
							var baseType = type.BaseType.O.Value;

							for (int i = 0; i < structuredFields.Length; i++)
							{
								StructuredField structuredField = structuredFields[i];
								string fieldName = structuredField.Field.Name;
								if (fieldName == "_invocationList")
								{
									result.InvocationList = structuredField;
									break;
								}
								if (fieldName == "_prev")
								{
									result.Previous = structuredField;
									break;
								}
							}
						}
					}
				}

				return result;
			}

			return null;
		}

		/// <summary>
		/// Collects the reference fields of a closure type that link onward: the "&lt;&gt;4__this"
		/// field, and closure-typed fields whose names start with "CS$&lt;&gt;8". Matching is
		/// ordinal on these exact generated names. The result starts as
		/// default(InlineValueCollection&lt;StructuredField&gt;) and gets only the fields matched here.
		/// </summary>
		private static InlineValueCollection<StructuredField> GetClosureFields(RuntimeType type)
		{
			InlineValueCollection<StructuredField> fields = default(InlineValueCollection<StructuredField>);
			// With no structured reference fields, the returned collection stays empty;
			// CollectClosureRoots then ignores every reference of that closure and accepts it.
			var structuredFields = type.GetStructuredReferenceFields();
			if (structuredFields != null)
			{
				for (int i = 0; i < structuredFields.Length; i++)
				{
					StructuredField structuredField = structuredFields[i];
					string fieldName = structuredField.Field.Name;

					if (fieldName.Equals("<>4__this", StringComparison.Ordinal))
					{
						fields.Add(structuredField);
					}
					else if (structuredField.Field != null && structuredField.Field.FieldType != null
						&& CQ.Q(structuredField.Field.FieldType.ManagedType) && fieldName.StartsWith("CS$<>8", StringComparison.Ordinal))
					{
						fields.Add(structuredField);
					}
				}
			}

			return fields;
		}

		/// <summary>
		/// Collects (delegate, target) pairs for each instance in closureInstances and keeps the
		/// targets found in rootInstances that pass the filter. Each kept target becomes a RootCase
		/// keyed by the target. When the target passes CQ.Q, the roots reached through its compiler
		/// fields also become ClosureCases, keyed by each root.
		/// </summary>
		private void AnalyseDelegates(ICollection<TypeInstanceId> delegateIds)
		{
			var heap = this.UK;
			int heapId = this.Process.Id;

			var rootInstances = this.CreateInstanceSet();
			var closureInstances = this.CreateInstanceSet();

			// rootInstances and closureInstances are filled by KPQ.D from the delegate set. Below,
			// each closureInstances entry is read as a delegate, and rootInstances is the set of
			// candidate targets.
			new KPQ(Comparison, ZK).D(CreateInstanceSet(delegateIds), null, null, rootInstances, closureInstances);

			var process = this.Process;
			var cases = new Dictionary<TypeInstanceId, RootCase>();
			var indirectCases = new Dictionary<TypeInstanceId, ClosureCase>();

			List<DelegateTarget> sources = new List<DelegateTarget>();
			List<TypeInstanceId> directSources = new List<TypeInstanceId>();
			var filter = this.Comparison.ExecutionContextFilter;
			foreach (TypeInstanceId instanceId in closureInstances)
			{
				TypeInstanceAccessor closureInstance = new TypeInstanceAccessor(heap, instanceId.ToValue());
				// sources is reused per delegate instance and must be cleared, because
				// CollectDelegateTargets only appends.
				sources.Clear();
				CollectDelegateTargets(closureInstance, sources);

				foreach (var item in sources)
				{
					this.CheckCancelled();
					// Cleared per target because CollectClosureRoots appends to it and its Count
					// later decides ViaClosure.
					directSources.Clear();

					TypeInstanceId source = item.TargetId;
					// Targets outside rootInstances are skipped entirely, so no RootCase or
					// ClosureCase is created for them.
					if (rootInstances.Contains(source))
					{
						TypeInstanceAccessor sourceInstance = GetTypeInstanceAccessor(source);
						bool includeSource = filter.Z(sourceInstance.Z);
						// A target passing CQ.Q is walked as a closure chain. A false result from
						// CollectClosureRoots drops the target, and any roots it already appended
						// to directSources are ignored because includeSource is false.
						if (includeSource && CQ.Q(process.GetManagedType(sourceInstance.TypeId)))
						{
							includeSource = CollectClosureRoots(source, rootInstances, directSources);
						}

						if (includeSource)
						{
							// Classification uses the delegate's type, not the target's type, so
							// one target can collect both EventHandlers and Delegates from
							// different delegates.
							bool isEventHandler = IsEventHandlerType(closureInstance.TypeId);
							// Example: delegate D targets closure C, whose "<>4__this" holds X
							// from rootInstances. Then indirectCases[X] records C, and cases[C]
							// records D with ViaClosure true.
							if (directSources.Count > 0)
							{
								foreach (var directSource in directSources)
								{
									ClosureCase indirectCase;
									if (!indirectCases.TryGetValue(directSource, out indirectCase))
									{
										indirectCase = new ClosureCase();
										indirectCases.Add(directSource, indirectCase);
									}

									if (isEventHandler)
									{
										indirectCase.EventHandlerClosures.Add(source);
									}
									else
									{
										indirectCase.DelegateClosures.Add(source);
									}
								}
							}

							RootCase dictionaryCase;
							// All delegates that target the same instance accumulate in one
							// RootCase, keyed by the target id.
							if (!cases.TryGetValue(source, out dictionaryCase))
							{
								dictionaryCase = new RootCase();
								cases[source] = dictionaryCase;
							}

							// The flag is overwritten on each pair for this target, so the last
							// processed delegate decides which issue ids ReportDirectRoots uses.
							dictionaryCase.ViaClosure = directSources.Count > 0;
							if (isEventHandler)
							{
								GDQ.N(ref dictionaryCase.EventHandlers, item.DelegateId);
							}
							else
							{
								GDQ.N(ref dictionaryCase.Delegates, item.DelegateId);
							}
						}
					}
				}
			}

			// Direct roots are reported first. ReportDirectRoots gets indirectCases as
			// ClosureCases, and its walker skips any instance that is a key there, so roots
			// already covered as closure roots are not reported again as indirect.
			this.ReportDirectRoots(heap, cases, indirectCases, rootInstances);

			this.ReportClosureRoots(heap, indirectCases);
		}

		/// <summary>
		/// Breadth-first walk from a closure through its compiler-generated fields only. A nested
		/// closure (one passing CQ.Q) is enqueued, and a root instance is appended to
		/// directSources. The walk returns false at the first compiler-field reference that is
		/// neither; otherwise it returns true.
		/// </summary>
		private bool CollectClosureRoots(TypeInstanceId closureId, InstanceSet rootInstances, List<TypeInstanceId> directSources)
		{
			var comparison = this.Comparison;
			var process = this.Process;
			closureQueue.Clear();

			// Cleared per call; since roots are never added to visitedClosures, a root referenced
			// by two closures appears twice in directSources.
			this.visitedClosures.Clear();

			closureQueue.Enqueue(closureId);
			// The start closure is marked visited before the loop, so a closure that refers back
			// to itself or to an ancestor is not walked again.
			this.visitedClosures.Add(closureId);
			while (closureQueue.Count > 0)
			{
				var sourceId = closureQueue.Dequeue();
				var clostureInstance = GetTypeInstanceAccessor(sourceId);

				RuntimeType sourceType = process.GetRuntimeType(clostureInstance.TypeId);

				var compilerFields = GetClosureFields(sourceType);

				// The shared enumerator is repositioned for each dequeued closure, so its results
				// are only valid until the next closure is taken from the queue.
				referencesEnumerator.H(sourceId);
				while (referencesEnumerator.MoveNext())
				{
					ZRQ referenceEntry = referencesEnumerator.Current;

					if (this.visitedClosures.Contains(referenceEntry.P))
					{
						continue;
					}

					// References whose field, as resolved by referenceEntry.K, is not one of the
					// closure's compiler fields are ignored and cannot make the walk fail.
					StructuredField structuredField = referenceEntry.K(sourceType, process, null, false);
					if (compilerFields.Contains(structuredField))
					{
						var target = GetTypeInstanceAccessor(referenceEntry.P);
						if (CQ.Q(process.GetManagedType(target.TypeId)))
						{
							closureQueue.Enqueue(referenceEntry.P);
							this.visitedClosures.Add(referenceEntry.P);
						}
						else if (rootInstances.Contains(referenceEntry.P))
						{
							directSources.Add(referenceEntry.P);
						}
						else
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Appends one DelegateTarget for each delegate that has a Target. It recurses through the
		/// Previous link and through every delegate entry of the invocation list, so a multicast
		/// delegate contributes the targets of all its parts. Recursion depth grows with the length
		/// of the chain.
		/// </summary>
		private void CollectDelegateTargets(TypeInstanceAccessor delegateInstance, List<DelegateTarget> targets)
		{
			BM heap = this.UK; ;
			DelegateReferences referencesInfo;
			this.GetDelegateReferences(delegateInstance, out referencesInfo);
			if (referencesInfo.Target != TypeInstanceId.Empty)
			{
				// The pair records the delegate that directly holds the target, which may be an
				// inner entry of an invocation list rather than the outer multicast delegate.
				targets.Add(new DelegateTarget(new TypeInstanceId(delegateInstance.W), referencesInfo.Target));
			}

			if (referencesInfo.Previous != TypeInstanceId.Empty)
			{
				var target = new TypeInstanceAccessor(heap, referencesInfo.Previous.ToValue());
				this.CollectDelegateTargets(target, targets);
			}

			if (referencesInfo.InvocationList != TypeInstanceId.Empty)
			{
				var invocationListInstance = new TypeInstanceAccessor(heap, referencesInfo.InvocationList.ToValue());
				// InvocationCount is -1 when GetDelegateReferences could not read it, and the loop
				// then reads every slot of the array.
				int count = referencesInfo.InvocationCount;
				int num = 0;
				using (BM.TM items = invocationListInstance.H(null).W())
				{
					while (items.MoveNext())
					{
						TypeInstanceId item = items.Current;
						// Example: a count of 2 with a 4-slot array stops after two slots. Empty
						// slots still count toward the limit because num increments for them too.
						if (count >= 0 && num >= count)
						{
							break;
						}

						if (item != TypeInstanceId.Empty)
						{
							TypeInstanceAccessor potentialDelegate = new TypeInstanceAccessor(heap, item.ToValue());

							// Array entries whose type is not in delegateTypes are skipped rather
							// than treated as targets.
							if (IsDelegateType(potentialDelegate.TypeId))
							{
								this.CollectDelegateTargets(potentialDelegate, targets);
							}
						}

						num++;
					}
				}
			}
		}

		/// <summary>
		/// Fills the struct from the delegate's outgoing references. With a known field layout and
		/// a field index (J &gt;= 0), references are matched to Target, Previous or InvocationList
		/// by field identity. Otherwise each reference is classified by the type of the object it
		/// points to. The Empty and -1 values set first mean "not found".
		/// </summary>
		private void GetDelegateReferences(TypeInstanceAccessor delegateInstance, out DelegateReferences references)
		{
			references.InvocationList = TypeInstanceId.Empty;
			references.InvocationCount = -1;
			references.Previous = TypeInstanceId.Empty;
			references.Target = TypeInstanceId.Empty;

			var heap = this.UK;
			RuntimeTypeId sourceRuntimeTypeId = delegateInstance.TypeId;
			DelegateFields knownCompilerClosureFields;
			// Leaves knownCompilerClosureFields null for an unknown type or a type stored with
			// null fields, which routes every reference to the type-based branch.
			this.delegateTypes.TryGetValue(sourceRuntimeTypeId, out knownCompilerClosureFields);
			var process = this.Process;
			var sourceType = process.GetRuntimeType(sourceRuntimeTypeId);
			using (IEnumerator<ZRQ> referenceEntries = delegateInstance.E(null).W())
			{
				while (referenceEntries.MoveNext())
				{
					ZRQ referenceEntry = referenceEntries.Current;
					TypeInstanceId currentId = referenceEntry.P;
					StructuredField structuredField = null;
					// A reference with a field index can be matched to a known delegate field.
					// Other references (index below zero, or a delegate type without known fields)
					// are classified by the type of the referenced object instead.
					if (referenceEntry.J >= 0 && knownCompilerClosureFields != null)
					{

						structuredField = referenceEntry.K(sourceType, process, null, false);
						// Matching uses ReferenceEquals, so it only succeeds when referenceEntry.K
						// yields the same StructuredField objects that were stored in
						// DelegateFields.
						if (ReferenceEquals(structuredField, knownCompilerClosureFields.Target))
						{
							var currentInstance = new TypeInstanceAccessor(heap, currentId.ToValue());
							var currentRuntimeTypeId = currentInstance.TypeId;
							// A "_target" that is itself a delegate is not recorded, so
							// CollectDelegateTargets never reports a delegate as a target.
							if (!IsDelegateType(currentRuntimeTypeId))
							{
								references.Target = currentId;
							}
						}
						else if (ReferenceEquals(structuredField, knownCompilerClosureFields.Previous))
						{
							// Self-references are ignored so that CollectDelegateTargets does not
							// recurse on the same instance forever.
							if (currentId.ToValue() != delegateInstance.W)
							{
								references.Previous = currentId;
							}
						}
						else if (ReferenceEquals(structuredField, knownCompilerClosureFields.InvocationList))
						{
							var currentInstance = new TypeInstanceAccessor(heap, currentId.ToValue());
							var currentRuntimeTypeId = currentInstance.TypeId;

							// An "_invocationList" slot that holds a single delegate is treated as
							// a Previous link, and an object[] is treated as the list itself; any
							// other type is ignored.
							if (IsDelegateType(currentRuntimeTypeId))
							{
								if (currentId.ToValue() != delegateInstance.W)
								{
									references.Previous = currentId;
								}
							}
							else if (objectArrayTypes.ContainsKey(currentRuntimeTypeId))
							{
								references.InvocationList = currentId;
							}
						}
					}
					else
					{
						var currentInstance = new TypeInstanceAccessor(heap, currentId.ToValue());
						var currentTypeId = currentInstance.TypeId;

						if (IsDelegateType(currentTypeId))
						{
							// In the fallback, the first non-self delegate becomes Previous. The
							// first object that is neither a delegate nor an object[] becomes
							// Target, and the last object[] seen becomes InvocationList.
							if (currentId.ToValue() != delegateInstance.W && references.Previous == TypeInstanceId.Empty)
							{
								references.Previous = currentId;
							}
						}
						else if (objectArrayTypes.ContainsKey(currentTypeId))
						{
							references.InvocationList = currentId;
						}
						else if (references.Target == TypeInstanceId.Empty)
						{
							references.Target = currentId;
						}
					}
				}
			}

			// The count is read only when an invocation list was found; without instance data it
			// stays -1 and the whole array is read.
			if (references.InvocationList != TypeInstanceId.Empty && delegateInstance.HasInstanceData)
			{
				var retrievedFields = new InstanceDataRetriever(this.Comparison).RetrieveFields(new TypeInstanceId(delegateInstance.W), int.MaxValue);

				foreach (var field in retrievedFields.Fields)
				{
					if (field.Field.Name == "_invocationCount")
					{
						if (field.Value is int)
						{
							references.InvocationCount = (int)field.Value;
							return;
						}
						else if (field.Value is long)
						{
							// A long is clamped. For example, 5L becomes 5 and 3000000000L becomes
							// int.MaxValue, and int.MaxValue itself also takes the else branch
							// with the same result.
							long val = (long)field.Value;
							if (val < int.MaxValue)
							{
								references.InvocationCount = (int)val;
								return;
							}
							else
							{
								references.InvocationCount = int.MaxValue;
								return;
							}
						}

						// Any other value type for "_invocationCount" leaves the count at -1.
						break;
					}
				}
			}
		}

		/// <summary>
		/// For each direct case, the issue id is chosen from ViaClosure and IsDisposed, and
		/// disposed targets are also passed to QK.LQ. A walker flag is set only when Result.E
		/// returns true, and only then are references walked from the target. The second loop
		/// reports the indirect cases that those walks collected.
		/// </summary>
		private void ReportDirectRoots(BM heap, Dictionary<TypeInstanceId, RootCase> cases, Dictionary<TypeInstanceId, ClosureCase> closureCases, ICollection<TypeInstanceId> rootInstances)
		{
			ReportContext context = new ReportContext();
			context.Analyser = this;
			context.RootInstances = rootInstances;
			context.ClosureCases = closureCases;
			context.Heap = heap;
			context.IndirectCases = new Dictionary<TypeInstanceId, RootCase>();
			var process = this.Process;
			context.Filter = Comparison.ExecutionContextFilter;
			foreach (KeyValuePair<TypeInstanceId, RootCase> kvp in cases)
			{
				// A new walker per case, but the context is shared, so IndirectCases accumulates
				// across all direct roots.
				ReferenceWalker walker = new ReferenceWalker();
				walker.Context = context;
				CheckCancelled();
				walker.SourceId = kvp.Key;
				RootCase value = kvp.Value;
				if (value != null)
				{
					walker.IsEventHandler = false;
					walker.IsDelegate = false;
					if (value.EventHandlers != null)
					{
						TypeInstanceAccessor eventHandler = new TypeInstanceAccessor(walker.Context.Heap, walker.SourceId.ToValue());
						if (!eventHandler.IsDisposed)
						{
							// When ViaClosure is set, the closure issue is used whether or not the
							// target is disposed, so such targets never get a disposed direct
							// issue.
							if (Result.E(value.ViaClosure ? InstanceIssueIds.DirectClosureEventHandler : InstanceIssueIds.DirectEventHandler, walker.SourceId, value.EventHandlers))
							{
								walker.IsEventHandler = true;
							}
						}
						else
						{
							if (Result.E(value.ViaClosure ? InstanceIssueIds.DirectClosureEventHandler : InstanceIssueIds.DisposedDirectEventHandler, walker.SourceId, value.EventHandlers))
							{
								walker.IsEventHandler = true;
							}

							// Called for a disposed target even when Result.E returned false.
							this.QK.LQ(walker.SourceId);
						}
					}

					if (value.Delegates != null)
					{
						TypeInstanceAccessor eventHandler = new TypeInstanceAccessor(walker.Context.Heap, walker.SourceId.ToValue());
						if (!eventHandler.IsDisposed)
						{
							if (Result.E(value.ViaClosure ? InstanceIssueIds.DirectClosureDelegate : InstanceIssueIds.DirectDelegate, walker.SourceId, value.Delegates))
							{
								walker.IsDelegate = true;
							}
						}
						else
						{
							if (Result.E(value.ViaClosure ? InstanceIssueIds.DirectClosureDelegate : InstanceIssueIds.DisposedDirectDelegate, walker.SourceId, value.Delegates))
							{
								walker.IsDelegate = true;
							}

							this.QK.LQ(walker.SourceId);
						}
					}

					if (walker.IsDelegate || walker.IsEventHandler)
					{
						// The one-element SourceIds array is handed to the first indirect case the
						// walk finds; later finds for the same case append SourceId instead.
						walker.SourceIds = new TypeInstanceId[1] { walker.SourceId };
						this.Comparison.WalkReferences(walker.SourceId, false, new ReferenceWalkerCallback(walker.Visit));
					}
				}
			}

			// Delegates are checked first, so an indirect instance that has both Delegates and
			// EventHandlers is reported only as an indirect delegate issue.
			foreach (KeyValuePair<TypeInstanceId, RootCase> keyValuePair2 in context.IndirectCases)
			{
				CheckCancelled();
				TypeInstanceId key = keyValuePair2.Key;
				RootCase value2 = keyValuePair2.Value;
				if (value2.Delegates != null)
				{
					TypeInstanceAccessor eventHandler2 = new TypeInstanceAccessor(context.Heap, key.ToValue());
					if (!eventHandler2.IsDisposed)
					{
						Result.E(InstanceIssueIds.IndirectDelegate, key, value2.Delegates);
					}
					else
					{
						Result.E(InstanceIssueIds.DisposedIndirectDelegate, key, value2.Delegates);

						this.QK.LQ(key);
					}
				}
				else if (value2.EventHandlers != null)
				{
					TypeInstanceAccessor eventHandler2 = new TypeInstanceAccessor(context.Heap, key.ToValue());
					if (!eventHandler2.IsDisposed)
					{
						Result.E(InstanceIssueIds.IndirectEventHandler, key, value2.EventHandlers);
					}
					else
					{
						Result.E(InstanceIssueIds.DisposedIndirectEventHandler, key, value2.EventHandlers);

						this.QK.LQ(key);
					}
				}
			}
		}

		/// <summary>
		/// A root key can get both an event handler issue and a delegate issue, because the two
		/// closure lists are checked independently.
		/// </summary>
		private void ReportClosureRoots(BM heap, Dictionary<TypeInstanceId, ClosureCase> closureCases)
		{
			var process = this.Process;

			foreach (KeyValuePair<TypeInstanceId, ClosureCase> kvp in closureCases)
			{
				TypeInstanceId key = kvp.Key;
				ClosureCase value = kvp.Value;
				if (value.EventHandlerClosures.Count > 0)
				{
					TypeInstanceAccessor eventHandler = new TypeInstanceAccessor(heap, key.ToValue());
					if (!eventHandler.IsDisposed)
					{
						Result.E(InstanceIssueIds.EventHandlerViaClosure, key, value.EventHandlerClosures);
					}
					else
					{
						Result.E(InstanceIssueIds.DisposedEventHandlerViaClosure, key, value.EventHandlerClosures);

						this.QK.LQ(key);
					}
				}

				if (value.DelegateClosures.Count > 0)
				{
					TypeInstanceAccessor eventHandler2 = new TypeInstanceAccessor(heap, key.ToValue());
					if (!eventHandler2.IsDisposed)
					{
						Result.E(InstanceIssueIds.DelegateViaClosure, key, value.DelegateClosures);
					}
					else
					{
						Result.E(InstanceIssueIds.DisposedDelegateViaClosure, key, value.DelegateClosures);

						this.QK.LQ(key);
					}
				}
			}
		}

		/// <summary>
		/// Per-instance record of the delegates and event handlers that hold an object; the arrays
		/// stay null until the first id is added.
		/// </summary>
		private sealed class RootCase
		{
			internal TypeInstanceId[] Delegates;

			internal TypeInstanceId[] EventHandlers;

			internal bool ViaClosure;
		}

		/// <summary>
		/// Per-root record of the closure instances, split by whether the delegate targeting the
		/// closure is an event handler type.
		/// </summary>
		private sealed class ClosureCase
		{
			internal InlineValueCollection<TypeInstanceId> DelegateClosures;

			internal InlineValueCollection<TypeInstanceId> EventHandlerClosures;
		}

		/// <summary>
		/// Per-delegate-type layout. Any field can be null, and GetDelegateReferences compares
		/// these objects by reference with the field resolved for each reference.
		/// </summary>
		private class DelegateFields
		{
			internal StructuredField Target;

			internal StructuredField Previous;

			internal StructuredField InvocationList;
		}

		/// <summary>
		/// Only types recorded in Initialize count; the name test there decides membership.
		/// </summary>
		private bool IsEventHandlerType(RuntimeTypeId typeId)
		{
			return this.eventHandlerTypes.ContainsKey(typeId);
		}

		private bool IsDelegateType(RuntimeTypeId typeId)
		{
			return this.delegateTypes.ContainsKey(typeId);
		}

		/// <summary>
		/// Dictionary.Add throws if the same type id is added twice.
		/// </summary>
		private void AddObjectArrayType(RuntimeType type)
		{
			objectArrayTypes.Add(type.T, true);
		}

		/// <summary>
		/// Pairs the delegate that directly holds a target with that target; built only in
		/// CollectDelegateTargets.
		/// </summary>
		private struct DelegateTarget
		{
			internal readonly TypeInstanceId DelegateId;

			internal readonly TypeInstanceId TargetId;

			internal DelegateTarget(TypeInstanceId delegateId, TypeInstanceId targetId)
			{
				this.DelegateId = delegateId;
				this.TargetId = targetId;
			}
		}

		/// <summary>
		/// State shared by every ReferenceWalker created in one ReportDirectRoots call;
		/// IndirectCases is its only output.
		/// </summary>
		private sealed class ReportContext
		{
			public DelegateRootsAnalyser Analyser;
			public ICollection<TypeInstanceId> RootInstances;
			public Dictionary<TypeInstanceId, ClosureCase> ClosureCases;
			public BM Heap;
			public ManagedExecutionContextFilter Filter;
			public Dictionary<TypeInstanceId, RootCase> IndirectCases;
		}

		/// <summary>
		/// Holds the root being walked and which kind of direct issue was reported for it, so Visit
		/// knows which list of the indirect case to extend.
		/// </summary>
		private sealed class ReferenceWalker
		{
			public TypeInstanceId SourceId;
			public bool IsDelegate;
			public bool IsEventHandler;
			public TypeInstanceId[] SourceIds;
			public ReportContext Context;

			/// <summary>
			/// The walk continues only through instances in RootInstances; any other instance stops
			/// that branch. Instances that are keys in ClosureCases, or that the filter rejects,
			/// are followed but not recorded.
			/// </summary>
			internal ReferenceWalkerAction Visit(TypeInstanceId instanceId)
			{
				this.Context.Analyser.CheckCancelled();

				if (this.Context.RootInstances.Contains(instanceId))
				{
					if (!this.Context.ClosureCases.ContainsKey(instanceId))
					{
						TypeInstanceAccessor instance = new TypeInstanceAccessor(this.Context.Heap, instanceId.ToValue());

						if (this.Context.Filter.Z(instance.Z))
						{
							RootCase value;
							if (!this.Context.IndirectCases.TryGetValue(instanceId, out value))
							{
								value = new RootCase();
								this.Context.IndirectCases[instanceId] = value;
							}

							if (this.IsDelegate)
							{
								// The first hit on an instance stores the shared SourceIds array,
								// and later hits from other roots append SourceId through GDQ.N.
								if (value.Delegates != null)
								{
									GDQ.N(ref value.Delegates, this.SourceId);
								}
								else
								{
									value.Delegates = this.SourceIds;
								}
							}

							if (this.IsEventHandler)
							{
								if (value.EventHandlers != null)
								{
									GDQ.N(ref value.EventHandlers, this.SourceId);
								}
								else
								{
									value.EventHandlers = this.SourceIds;
								}
							}
						}
					}

					return ReferenceWalkerAction.Follow;
				}

				return ReferenceWalkerAction.NoFollow;
			}
		}

		/// <summary>
		/// Per-call result of GetDelegateReferences; Empty means the reference was not found, and
		/// an InvocationCount of -1 means the count is unknown.
		/// </summary>
		private struct DelegateReferences
		{
			internal TypeInstanceId Target;

			internal TypeInstanceId InvocationList;

			internal int InvocationCount;

			internal TypeInstanceId Previous;
		}

    }

}
