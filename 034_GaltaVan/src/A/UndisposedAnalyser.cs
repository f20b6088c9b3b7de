/*
 * Classifies types whose instances were garbage collected without being disposed, and reports one
 * issue for each classified type. A static constructor runs once. It merges every *.disposedef
 * definition file into a shared catalog and registers the nine issue kinds this analyser can
 * raise. Analyse walks the compared types and asks GetIssueId for a category. GetIssueId looks the
 * type and its base types up in the catalog through GetDisposableTypeInfo, and Analyse then
 * records the types that are not ignored. GetDisposableTypeInfo and GetActionsText are also called
 * by UndisposedAnalysisIssue to build the text shown for an issue.
 */
namespace A
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;
    
    internal class UndisposedAnalyser : IssueAnalyser
    {
        private static readonly ILogger Logger;

        /// <summary>
        /// Catalog shared by every instance and by the static helpers. It is filled only in the
        /// static constructor, so lookups see only the definitions that were read without error.
        /// </summary>
        private static readonly DisposableTypeCatalog DisposableTypes;

        /// <summary>
        /// Runs once, before the first use of the class. A file that fails to read is logged and
        /// skipped, and the remaining files are still read.
        /// </summary>
        static UndisposedAnalyser()
        {
            Logger = LoggerManager.GetLogger("A.RDQ");
            Logger.Info("static UndisposedAnalyser() enter");
            DisposableTypes = new DisposableTypeCatalog();
            foreach (string file in GaltaVan.Profiler.ProfilerFolders.GetDefinitionFiles("*.disposedef", DefinitionFolders.ProfilerAndApplicationData))
            {
                Logger.Info("Reading disposable types definition files: " + file);
                try
                {
                    using (GaltaVan.Serialization.HierarchicalReader hierarchicalReader = new GaltaVan.Serialization.HierarchicalReader(file))
                    {
                        // Definitions from all files are merged into the one shared
                        // DisposableTypes store. Files are read in the order GetDefinitionFiles returns them.
                        DisposableTypes.Read(hierarchicalReader, false);
                    }
                }
                catch (Exception ex)
                {
                    // Fatal exceptions are rethrown. Inside a static constructor this surfaces as
                    // a TypeInitializationException and leaves the class unusable.
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }
                    Logger.Error(string.Format(AnalysisResources.InvalidDisposableTypesFile, file), ex);
                }
            }
            // Registration happens after the definitions are read. It also runs when no definition
            // file exists or every file failed.
            RegisterIssues();
            Logger.Info("static UndisposedAnalyser() leave");
        }

        public UndisposedAnalyser() : 
                base("Undisposed instances")
        {
        }

        /// <summary>
        /// Works in two passes: the first groups qualifying types by issue id and type, and the
        /// second turns each group into one reported type issue. With Settings.OnlyNewIssues set, a
        /// type qualifies only when its delta count of undisposed instances is positive; otherwise
        /// the total count is used. Types whose id comes back Empty, and issues the user has
        /// ignored, are dropped before grouping.
        /// </summary>
        public override void Analyse()
        {
            var profilerInfos = Comparison.GetComparedTypes();
            var issueSource = new IssueSource(Process, Comparison);
            // Keyed by issue id and type. Only CallStackId.Empty is ever added, so each set ends
            // up holding exactly one element.
            var dictionary = new Dictionary<TypeIssueKey, HashSet<GaltaVan.Profiler.CallStackId>>();
            bool useDelta = Settings.OnlyNewIssues;
            foreach (GaltaVan.Profiler.Memory.ComparedTypeInfo info in profilerInfos)
            {
                if (useDelta && info.DeltaUndisposedInstancesCount > 0 || !useDelta && info.UndisposedInstancesCount > 0)
                {
                    GaltaVan.Metadata.Managed.ManagedType type = info.TypeInfo;
                    AnalysisIssueId issueId = GetIssueId(type, Process);
                    if (issueId != AnalysisIssueId.Empty)
                    {
                        // The comparison counts undisposed instances by type, without their
                        // allocation call stacks.
                        GaltaVan.Profiler.CallStackId callStackId = GaltaVan.Profiler.CallStackId.Empty;
                        issueSource.Init(type, callStackId);
                        if (!IsIssueIgnored(issueId, issueSource))
                        {
                            TypeIssueKey issueKey = new TypeIssueKey(issueId, type);
                            if (!dictionary.TryGetValue(issueKey, out HashSet<GaltaVan.Profiler.CallStackId> hashSet))
                            {
                                hashSet = new HashSet<GaltaVan.Profiler.CallStackId>();
                                dictionary.Add(issueKey, hashSet);
                            }
                            hashSet.Add(callStackId);
                        }
                    }
                }
                // Checked after every type, including the ones that did not qualify, so
                // cancellation is noticed even when few types produce issues.
                CheckCancelled();
            }
            foreach (var keyValuePair2 in dictionary)
            {
                TypeIssueKey key = keyValuePair2.Key;
                HashSet<GaltaVan.Profiler.CallStackId> value = keyValuePair2.Value;
                var list = new List<IssueLink>();
                GaltaVan.Metadata.Managed.ManagedType inheritedFrom;
                // Called here only for inheritedFrom: the type, or the base type, whose catalog
                // entry matched first. The returned info itself is discarded.
                GetDisposableTypeInfo(Process, key.Type, out inheritedFrom);
                list.Add(new UndisposedTypeIssueLink(key.Type, inheritedFrom, "DeltaUndisposedInstancesCount"));
                AddTypeIssue(key.IssueId, key.Type, new CombinedIssueSource(value), list.ToArray());
            }
        }

        /// <summary>
        /// Maps the catalog entry of a type to one issue id by testing its flags in a fixed
        /// priority order; the first matching rule wins. A type with no entry gets
        /// UndisposedUnknown. An entry that names substitute dispose methods yields Empty, which
        /// makes Analyse skip the type. Example: ReleaseResource with a finalizer and DetachEvents
        /// set gives UndisposedReleaseResourceRemoveReferences, while the same flags without a
        /// finalizer give UndisposedReleaseResourceNoFinalizer, the only id registered as a serious
        /// warning.
        /// </summary>
        internal static AnalysisIssueId GetIssueId(GaltaVan.Metadata.Managed.ManagedType type, GaltaVan.Profiler.ProfiledProcess process)
        {
            GaltaVan.Metadata.Managed.ManagedType inheritedFrom;
            DisposableTypeInfo disposableTypeInfo = GetDisposableTypeInfo(process, type, out inheritedFrom);
            AnalysisIssueId result = TypeIssueIds.UndisposedUnknown;
            if (disposableTypeInfo != null)
            {
                if (!string.IsNullOrEmpty(disposableTypeInfo.SubstituteDisposeMethods))
                {
                    return AnalysisIssueId.Empty;
                }
                bool hasFinalizer = type.HasFinalizer;
                // Tested before every other flag, so it takes precedence over
                // RemoveFromCollection, DetachEvents and the rest. Inside the else branch, a set
                // ReleaseResource therefore always comes with a finalizer.
                if (disposableTypeInfo.ReleaseResource && !hasFinalizer)
                {
                    result = TypeIssueIds.UndisposedReleaseResourceNoFinalizer;
                }
                else
                {
                    if (disposableTypeInfo.ReleaseResource && hasFinalizer && (disposableTypeInfo.RemoveFromCollection || disposableTypeInfo.DetachEvents))
                    {
                        result = TypeIssueIds.UndisposedReleaseResourceRemoveReferences;
                    }
                    else if (disposableTypeInfo.ReleaseResource && hasFinalizer)
                    {
                        result = TypeIssueIds.UndisposedReleaseResource;
                    }
                    else if (disposableTypeInfo.RemoveFromCollection || disposableTypeInfo.DetachEvents)
                    {
                        result = TypeIssueIds.UndisposedRemoveReferences;
                    }
                    else if (disposableTypeInfo.CommitAction)
                    {
                        result = TypeIssueIds.UndisposedPerformAction;
                    }
                    else if (disposableTypeInfo.DisposeOther || disposableTypeInfo.ReleaseCOM || disposableTypeInfo.SuppressFinalize && hasFinalizer || disposableTypeInfo.PooledInstance)
                    {
                        result = TypeIssueIds.UndisposedUtilization;
                    }
                    else if (disposableTypeInfo.ClearReferences)
                    {
                        result = TypeIssueIds.UndisposedClearReferences;
                    }
                    else
                    {
                        result = TypeIssueIds.UndisposedNone;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the plain text when no link mapper is given, so the same action list can be
        /// produced either as plain text or as HTML links keyed by linkId.
        /// </summary>
        internal static string GetActionLink(string text, string linkId, GaltaVan.Presenters.LinkMapper linkMapper)
        {
            if (linkMapper != null)
            {
                return linkMapper.GetHtmlLink(text, new UndisposedInfoIssueLink(text, linkId));
            }
            return text;
        }

        /// <summary>
        /// Builds an English list of the actions a dispose performs, always in this fixed order
        /// whatever flags are set, and joins them with commas and a final "and". A null info, or an
        /// entry with none of these flags, gives an empty string, which callers treat as having no
        /// details to show.
        /// </summary>
        internal static string GetActionsText(DisposableTypeInfo info, GaltaVan.Presenters.LinkMapper linkMapper)
        {
            var stringBuilder = new StringBuilder();
            var list = new List<string>();
            if (info != null)
            {
                if (info.ReleaseResource)
                {
                    list.Add(GetActionLink("release resource", "releaseResource", linkMapper));
                }
                if (info.DetachEvents)
                {
                    list.Add(GetActionLink("detach events", "detachEvents", linkMapper));
                }
                if (info.RemoveFromCollection)
                {
                    list.Add(GetActionLink("remove external references", "removeReferences", linkMapper));
                }
                if (info.DisposeOther)
                {
                    list.Add(GetActionLink("dispose other instances", "disposeOther", linkMapper));
                }
                if (info.ReleaseCOM)
                {
                    list.Add(GetActionLink("release COM interfaces", "releaseCOM", linkMapper));
                }
                if (info.CommitAction)
                {
                    list.Add(GetActionLink("perform cleanup/exit action", "performCleanup", linkMapper));
                }
                if (info.SuppressFinalize)
                {
                    list.Add(GetActionLink("suppress finalization", "suppressFinalization", linkMapper));
                }
                if (info.ClearReferences)
                {
                    list.Add(GetActionLink("clear references", "clearReferences", linkMapper));
                }
                // The separator before item i is ", " for middle items, " and " before the last of
                // two, and ", and " before the last of three or more. Example with three actions:
                // i=1 appends ", " and i=2 appends ", and ", giving "a, b, and c"; with two
                // actions the result is "a and b".
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        if (i < list.Count - 1)
                        {
                            stringBuilder.Append(", ");
                        }
                        else if (list.Count > 2)
                        {
                            stringBuilder.Append(", and ");
                        }
                        else
                        {
                            stringBuilder.Append(" and ");
                        }
                    }
                    stringBuilder.Append(list[i]);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Walks from the given runtime type up through its base types and looks each one up in the
        /// catalog. The most derived match becomes the result and sets inheritedFrom; matches on
        /// further base types are folded into it with MergeBaseTypeInfo. The do-while means the
        /// starting type is always examined. The walk stops at a null base type or at a type whose
        /// element type is OBJECT, and that type is not examined. Types without an assembly are
        /// skipped, but the walk continues past them. Returns null, with inheritedFrom null, when
        /// nothing matches.
        /// </summary>
        internal static DisposableTypeInfo GetDisposableTypeInfo(GaltaVan.Metadata.Managed.RuntimeType runtimeType, out GaltaVan.Metadata.Managed.ManagedType inheritedFrom)
        {
            DisposableTypeInfo result = null;
            GaltaVan.Metadata.Managed.RuntimeType current = runtimeType;
            inheritedFrom = null;
            do
            {
                if (current.Assembly != null)
                {
                    // Lookup falls back in three steps: first the exact name with the type's own
                    // assembly name, then the fixed mscorlib assembly name for core-library types,
                    // then the name alone for names starting with "System.".
                    DisposableTypeInfo info = DisposableTypes.Find(current.FullName, current.Assembly.FullName);
                    if (info == null && current.Assembly.IsMsCorLib)
                    {
                        info = DisposableTypes.Find(current.FullName, "mscorlib, PublicKeyToken=b77a5c561934e089");
                    }
                    if (info == null && current.FullName.StartsWith("System."))
                    {
                        info = DisposableTypes.Find(current.FullName);
                    }
                    if (result == null)
                    {
                        if (info != null)
                        {
                            result = info;
                            inheritedFrom = current.ManagedType;
                        }
                    }
                    else if (info != null)
                    {
                        result = result.MergeBaseTypeInfo(info);
                    }
                }
                current = current.BaseType;
            }
            while (current != null && current.CorElementType != GaltaVan.Metadata.Managed.CorElementType.OBJECT);
            return result;
        }

        /// <summary>
        /// A managed type may map to several runtime types in the process. They are tried in the
        /// order GetRuntimeTypes returns them, and the first one with catalog info wins, so
        /// inheritedFrom comes from that same runtime type. When the array is empty or nothing
        /// matches, both the result and inheritedFrom are null.
        /// </summary>
        internal static DisposableTypeInfo GetDisposableTypeInfo(GaltaVan.Profiler.ProfiledProcess process, GaltaVan.Metadata.Managed.ManagedType type, out GaltaVan.Metadata.Managed.ManagedType inheritedFrom)
        {
            type.TypeName.ToString(GaltaVan.Metadata.SyntaxLanguage.Reflection, GaltaVan.Metadata.Managed.TypeNameOptions.IncludeNamespaceAndName | GaltaVan.Metadata.Managed.TypeNameOptions.IncludeAssembly | GaltaVan.Metadata.Managed.TypeNameOptions.IncludePublicKey | GaltaVan.Metadata.Managed.TypeNameOptions.ForComparison | GaltaVan.Metadata.Managed.TypeNameOptions.IncludeGenericArguments | GaltaVan.Metadata.Managed.TypeNameOptions.IncludeInternalAssemblies);
            GaltaVan.Metadata.Managed.RuntimeType[] runtimeTypes = process.GetRuntimeTypes(type);
            DisposableTypeInfo result = null;
            GaltaVan.Metadata.Managed.RuntimeType[] array = runtimeTypes;
            for (int i = 0; i < array.Length; i++)
            {
                GaltaVan.Metadata.Managed.RuntimeType runtimeType = array[i];
                result = GetDisposableTypeInfo(runtimeType, out inheritedFrom);
                if (result != null)
                {
                    return result;
                }
            }
            inheritedFrom = null;
            return null;
        }

        /// <summary>
        /// Registers one issue for each id GetIssueId can return apart from Empty, each with its
        /// own level and priority number. Every description uses {0}, and all but the last three
        /// also use {1}. string.Format ignores surplus arguments, so all nine can be formatted with
        /// the same two arguments.
        /// </summary>
        private static void RegisterIssues()
        {
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedReleaseResourceNoFinalizer, AnalysisInfoLevel.SeriousWarning, 100, "Undisposed instances (release resource)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. To improve memory/resource utilization and avoid potential resource leaks, it is recommended that these instances are properly disposed. {1}", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedReleaseResourceRemoveReferences, AnalysisInfoLevel.Warning, 50, "Undisposed instances (release resource and remove external references)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. To improve memory/resource utilization and avoid potential memory leaks, it is recommended that these instances are properly disposed. {1}", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedReleaseResource, AnalysisInfoLevel.Warning, 49, "Undisposed instances (release resource)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. To improve memory/resource utilization, it is recommended that these instances are properly disposed. {1}", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedRemoveReferences, AnalysisInfoLevel.Warning, 48, "Undisposed instances (remove external references)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. To avoid potential memory leaks, it is recommended that these instances are properly disposed. {1}", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedPerformAction, AnalysisInfoLevel.Suggestion, 50, "Undisposed instances (perform action)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. To improve performance and avoid errors, it is recommended that these instances are properly disposed. {1}", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedUtilization, AnalysisInfoLevel.Suggestion, 49, "Undisposed instances (memory/resource utilization)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. To improve memory/resource utilization, it is recommended that these instances are properly disposed. {1}", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedClearReferences, AnalysisInfoLevel.Information, 50, "Undisposed instances (clear references)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. Disposing these instances will clear references to other instances, but since a disposed instance should no longer be used, failing to dispose instances of this type should not cause any side effects.", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedNone, AnalysisInfoLevel.Information, 48, "Undisposed instances (no action)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. Disposing these instances has no effect and it is therefore not necessary to dispose them.", false)));
            AnalysisIssueManager.RegisterIssue(new UndisposedAnalysisIssue(TypeIssueIds.UndisposedUnknown, AnalysisInfoLevel.Information, 49, "Undisposed instances (unclassified)", new AnalysisIssueDescription("This {0} has instances that have been garbage collected without being properly disposed. No information about the disposable type is available, but normally it is recommended that all disposable instances are disposed when they will no longer be used.", false)));
        }
    }
}
