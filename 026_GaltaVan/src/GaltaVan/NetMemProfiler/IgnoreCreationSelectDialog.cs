/*
 * Backs a dialog that turns a found analysis issue into an ignore rule and stores it in the
 * default, project or session ignored-issue collection. View events copy the user's choices into
 * ignoreSettings. UpdateOptions then recomputes which options the view enables, from those
 * settings and from the types, call stacks, root paths, allocation methods and instances gathered
 * for the issue. When the view raises CancelClicked, ValidateView checks that each chosen
 * condition has a selection, CreateIgnoredIssue builds criteria from the settings, and
 * GetIssueCollection picks the collection that receives the rule. Type, method and call-stack keys
 * are formatted names whose generic detail depends on IncludeAllInstantiations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler;
using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler
{
    internal sealed partial class IgnoreCreationSelectDialog : IDisposable
    {
        /// <summary>
        /// Cap on the number of distinct root paths GetRootPaths keeps when the issue covers more
        /// than one instance.
        /// </summary>
        internal const int DEFAULT_MAX_PATH_COUNT = 100;
        private IgnoreCreationSelectView view;

        /// <summary>
        /// Working copy of the user's choices; view event handlers write to it, and UpdateOptions,
        /// ValidateView and CreateIgnoredIssue read it.
        /// </summary>
        private IgnoreAnalysisIssueSettings ignoreSettings;

        private UserPreferences userPreferences;

        private FoundAnalysisIssue foundIssue;

        private ProfilerComparison comparison;

        private ProfilerSession session;

        private IList<ProfilerProject> projects;

        private HierarchicalColumnGridView callStackPresenter;

        private IList<TypeName> typeNames;

        private IList<CallStack> callStacks;

        /// <summary>
        /// Distinct type-level root paths for the issue's instances; a non-empty list enables the
        /// root-path option.
        /// </summary>
        private IList<TypeRootPath> roundRootPaths;

        /// <summary>
        /// Distinct top-frame methods of callStacks, sorted by SortAllocationMethod; when there is
        /// exactly one, the method option needs no selection.
        /// </summary>
        private IList<FunctionBase> allocationMethods;

        private IList<TypeInstanceId> instanceIds;

        /// <summary>
        /// Value of IgnoreForInstances at the last UpdateOptions call, used to detect when that
        /// flag flips.
        /// </summary>
        private bool lastIgnoringInstances;

        /// <summary>
        /// Destination that was chosen before instance ignoring was switched on; it is restored
        /// when instance ignoring is switched off.
        /// </summary>
        private IgnoreRuleDestinationItem lastInstanceDestinationItem;

        /// <summary>
        /// Refreshes labels, the destination list and option states; with a single type, the rule
        /// is then set to ignore by type, after UpdateOptions has already run.
        /// </summary>
        void view_NewButtonClicked(object sender, EventArgs e)
        {
            UpdateView();
            UpdateDestinationItems();
            UpdateOptions();

            if (typeNames.Count == 1)
            {
                this.ignoreSettings.IgnoreForTypes = true;
            }
        }

        /// <summary>
        /// Reacts first to a change of IgnoreForInstances and then pushes enable flags to the view.
        /// Instance rules are offered only the session destination, so switching instances on
        /// remembers the current destination and forces Session, and switching off restores the
        /// remembered one; the destination list is rebuilt in both cases. It runs again on each
        /// destination change through OnRuleDestinationChanged.
        /// </summary>
        private void UpdateOptions()
        {
            if (lastIgnoringInstances != ignoreSettings.IgnoreForInstances)
            {
                IgnoreRuleDestinationItem selected;
                // Local copy keeps the previous flag, because the field is overwritten on the next
                // line.
                bool lastIgnoringInstances = this.lastIgnoringInstances;
                this.lastIgnoringInstances = ignoreSettings.IgnoreForInstances;

                if (ignoreSettings.IgnoreForInstances)
                {
                    this.lastInstanceDestinationItem = ignoreSettings.RuleDestination;
                    selected = CreateDestinationItem(IgnoreRuleDestination.Session);
                    ignoreSettings.RuleDestination = selected;
                }
                else if (lastIgnoringInstances)
                {
                    ignoreSettings.RuleDestination = this.lastInstanceDestinationItem;
                }
                UpdateDestinationItems();
            }

            bool canUseCallStacks = callStacks.Count > 0;
            bool canUseRootPaths = roundRootPaths.Count > 0;
            bool canUseAllocation = ignoreSettings.IgnoreForAllocation;
            view.CanIgnoreCallStacks = canUseCallStacks;
            view.CanIgnoreAllocation = canUseAllocation;
            view.CanIgnoreRootPaths = canUseRootPaths;
            view.CanIgnoreAllInstanceOption = instanceIds.Count > 0;

            // A selection list is offered only when there is more than one candidate; with a
            // single type or instance, that item is used directly by GetTypes or GetInstances.
            bool canUseTypes = ignoreSettings.IgnoreForTypes && typeNames.Count > 1;
            bool canUseOnlyInstances = ignoreSettings.IgnoreForInstances && instanceIds.Count > 1;
            bool canUseOnlyRootPaths = ignoreSettings.IgnoreForRootPath;
            bool canUseOnlyMethods = false;

            bool canUseAllocationStacks = false;
            rootPathPresenter.IncludeAllInstantiations = ignoreSettings.IncludeAllInstantiations;
            callStackPresenter.IncludeAllInstantiations = ignoreSettings.IncludeAllInstantiations;

            IList<FunctionBase> methods = null;
            if (canUseAllocation)
            {
                if (ignoreSettings.IgnoreAllocationOption.HasValue)
                {
                    // Both call-stack options enable the stack selector, each with a different
                    // presenter ignore mode; the method option offers allocationMethods as a list
                    // only when it has more than one entry. A null option leaves all of these off.
                    switch (ignoreSettings.IgnoreAllocationOption.Value)
                    {
                        case IgnoreAllocationOption.IgnoreForCallStack:
                            canUseAllocationStacks = true;
                            callStackPresenter.IgnoreOption = HierarchicalColumnGridView.IgnoreHierarchicalColumn.FirstColumnsAtEnd;
                            break;
                        case IgnoreAllocationOption.IgnoreForContainedMethods:
                            canUseAllocationStacks = true;
                            callStackPresenter.IgnoreOption = HierarchicalColumnGridView.IgnoreHierarchicalColumn.Columns;
                            break;
                        case IgnoreAllocationOption.IgnoreForMethod:
                            methods = allocationMethods;
                            canUseOnlyMethods = methods.Count > 1;
                            break;
                    }     
                }
            }

            view.UpdateOptions(canUseTypes, canUseOnlyRootPaths, canUseOnlyMethods, 
                canUseAllocationStacks, canUseOnlyInstances);

            // The method list is filled only for IgnoreForMethod; otherwise the view's list items
            // are not changed here.
            if (methods != null)
                view.IgnoreAllocationMethods.SetItems(methods);

            // Marking as runtime is offered only for rules stored as default ignored issues, the
            // same condition CreateIgnoredIssue applies.
            view.CanMarkAsRuntime = ignoreSettings.RuleDestination.Destination == IgnoreRuleDestination.Default;
        }

        private void rootPathPresenter_SelectionChanged(object sender, EventArgs e)
        {
            // A null result is rejected later by ValidateView when ignoring by root path.
            ignoreSettings.IgnoreRootPath = rootPathPresenter.GetIgnoreRootPath();
        }

        /// <summary>
        /// Copies the functions of the selected frames, in frame order, into
        /// IgnoreCallStackMethods; no selection gives an empty array, which ValidateView rejects
        /// for call-stack allocation rules.
        /// </summary>
        private void callStackPresenter_SelectionChanged(object sender, EventArgs e)
        {
            FunctionBase[] functions;
            CallStackFrame[] frames = callStackPresenter.GetSelectedFrames();
            if (frames != null)
            {
                functions = new FunctionBase[frames.Length];
                int i = 0;
                foreach (CallStackFrame frame in frames)
                {
                    functions[i++] = frame.Function;
                }
            }
            else
            {
                functions = ArrayUtilities<FunctionBase>.Empty;
            }
            ignoreSettings.IgnoreCallStackMethods = functions;
        }

        /// <summary>
        /// Saves the rule when the view raises this event; a failed validation, already reported as
        /// a warning, sets Cancel so the close is stopped. The chosen destination also becomes the
        /// user's default destination.
        /// </summary>
        private void view_CancelClicked(object sender, CancelEventArgs e)
        {
            if (ValidateView(true))
            {
                IgnoredIssue ignoredIssue = CreateIgnoredIssue();

                IgnoredIssuesCollection issueCollection = GetIssueCollection(ignoreSettings.RuleDestination);
                issueCollection.Add(ignoredIssue);
                this.userPreferences.DefaultIgnoreRuleDestination = ignoreSettings.RuleDestination.Destination;                
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void view_IgnoreInstancesChanged(object sender, EventArgs e)
        {
            // Each list handler stores a snapshot of the view's current selection made with
            // ToList.
            ignoreSettings.IgnoreInstances = view.IgnoreInstances.ToList();
        }

        private void view_IgnoreAllocationMethodsChanged(object sender, EventArgs e)
        {
            ignoreSettings.IgnoreAllocationMethods = view.IgnoreAllocationMethods.ToList();
        }

        private void view_IgnoreTypesChanged(object sender, EventArgs e)
        {
            ignoreSettings.IgnoreTypes = view.IgnoreTypes.ToList();
        }

        private void OnRuleDestinationChanged(object sender, EventArgs e)
        {
            UpdateOptions();
        }

        private bool HasProjects
        {
            get
            {
                return projects.Count > 0;
            }
        }

        /// <summary>
        /// Project destinations exist only in the NetMemProfiler edition, which returns every open
        /// project that contains the session; other editions get an empty array.
        /// </summary>
        private static IList<ProfilerProject> GetProjectList(ProfilerSession settingsSession)
        {
            if (ProfilerSettings.Edition == ProfilerEdition.NetMemProfiler)
            {
                List<ProfilerProject> projectsContainingSession = new List<ProfilerProject>();
                ProfilerProject[] allProjects = MemProfilerApplication.GetCurrent().GetProjects();
                foreach (ProfilerProject project in allProjects)
                {
                    if (project.Contains(settingsSession))
                        projectsContainingSession.Add(project);
                }
                return projectsContainingSession;
            }
            else
                return ArrayUtilities<ProfilerProject>.Empty;
        }

        /// <summary>
        /// Builds the rule from ignoreSettings. AlwaysIgnore yields a rule with no criteria.
        /// Otherwise types, allocation and root path each add a criterion; one alone is used as is,
        /// while two or three are wrapped in a CombinedIssueCriteria that also receives the null
        /// ones. Instance criteria stand alone: if any other criterion is already set, an
        /// InvalidOperationException is thrown.
        /// </summary>
        private IgnoredIssue CreateIgnoredIssue()
        {
            IssueCriteria criteria = null;

            if (!ignoreSettings.AlwaysIgnore)
            {
                TypesIssueCriteria typeCriteria = null;
                CallStacksIssueCriteria csCriteria = null;
                RootPathsIssueCriteria rootCriteria = null;
                bool combined = false;

                if (ignoreSettings.IgnoreForTypes)
                {
                    ICollection<TypeName> types = GetTypes();
                    typeCriteria = new TypesIssueCriteria(types, ignoreSettings.IncludeAllInstantiations, false);
                    if (criteria == null)
                        criteria = typeCriteria;
                    else
                        combined = true;
                }
                if (ignoreSettings.IgnoreForAllocation)
                {
                    NamedCallStack[] stacks = GetCallStacks();
                    // The last argument is true only for IgnoreForContainedMethods;
                    // IgnoreForCallStack, IgnoreForMethod and no option all pass false.
                    csCriteria = new CallStacksIssueCriteria(stacks, ignoreSettings.IncludeAllInstantiations,
                        ignoreSettings.IgnoreAllocationOption.GetValueOrDefault() == IgnoreAllocationOption.IgnoreForContainedMethods && ignoreSettings.IgnoreAllocationOption.HasValue);
                    if (criteria == null)
                        criteria = csCriteria;
                    else
                        combined = true;
                }

                if (ignoreSettings.IgnoreForRootPath)
                {
                    rootCriteria = new RootPathsIssueCriteria(new IgnoreRootPath[] { ignoreSettings.IgnoreRootPath },
                        ignoreSettings.IncludeAllInstantiations);
                    if (criteria == null)
                        criteria = rootCriteria;
                    else
                        combined = true;
                }

                if (ignoreSettings.IgnoreForInstances)
                {
                    if (criteria != null)
                        throw new InvalidOperationException(" Cannot combine instance criteria with other criteria");
                    ICollection<TypeInstanceId> ids = GetInstances();
                    criteria = new InstanceIssueCriteria(ids);
                }

                if (criteria != null)
                {
                    if (combined)
                    {
                        criteria = new CombinedIssueCriteria(typeCriteria, csCriteria, rootCriteria);
                    }
                }
            }

            // Runtime marking counts only in debug mode and for default-destination rules; for
            // example, MarkAsRuntime on a session rule gives false.
            bool isRuntimeIssue = ProfilerSettings.DebugMode && ignoreSettings.RuleDestination.Destination 
                == IgnoreRuleDestination.Default && ignoreSettings.MarkAsRuntime;

            return new IgnoredIssue(foundIssue.Issue.IssueId,
                criteria != null ? new IssueCriteria[] { criteria } : ArrayUtilities<IssueCriteria>.Empty,
                isRuntimeIssue);
        }

        /// <summary>
        /// A single instance is used without any selection, which is why ValidateView skips the
        /// instance selection check in that case.
        /// </summary>
        private ICollection<TypeInstanceId> GetInstances()
        {
            if (instanceIds.Count == 1)
                return instanceIds;
            else
                return ignoreSettings.IgnoreInstances;
        }

        /// <summary>
        /// A single type is wrapped in a one-element array and used without any selection;
        /// otherwise the user's selected types are returned.
        /// </summary>
        private ICollection<TypeName> GetTypes()
        {
            ICollection<TypeName> types;
            if (typeNames.Count == 1)
                types = new TypeName[] { typeNames[0] };
            else
                types = ignoreSettings.IgnoreTypes;
            return types;
        }

        /// <summary>
        /// Turns the allocation choice into stacks of function keys. The call-stack options produce
        /// one stack holding the key of each selected frame function, in order. Otherwise each
        /// allocation method becomes its own one-frame stack, so two selected methods give two
        /// stacks of one key each; a single allocation method is used without selection.
        /// </summary>
        private NamedCallStack[] GetCallStacks()
        {
            NamedCallStack[] stacks;

            if (ignoreSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForCallStack ||
                ignoreSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForContainedMethods)
            {
                ICollection<FunctionBase> selectedFunctions = ignoreSettings.IgnoreCallStackMethods;
                List<string> ignoredFunctions = new List<string>();
                foreach (FunctionBase selectedFunction in selectedFunctions)
                {
                    ignoredFunctions.Add(GetFunctionKey(selectedFunction));
                }
                stacks = new NamedCallStack[] { new NamedCallStack(ignoredFunctions.ToArray()) };

            }
            else
            {
                if (allocationMethods.Count == 1)
                {
                    stacks = new NamedCallStack[1];
                    stacks[0] = new NamedCallStack(new string[] { GetFunctionKey(allocationMethods[0]) });
                }
                else
                {
                    stacks = new NamedCallStack[ignoreSettings.IgnoreAllocationMethods.Count];
                    int i = 0;
                    foreach (FunctionBase selectedFunction in ignoreSettings.IgnoreAllocationMethods)
                    {
                        stacks[i++] = new NamedCallStack(new string[] { GetFunctionKey(selectedFunction) });
                    }  
                }
            }
            
            return stacks;
        }

        /// <summary>
        /// Takes the top frame (frames[0]) of each collected call stack as the allocating method
        /// and keeps only managed methods. Methods are keyed by their C# name, formatted with the
        /// same options as GetFunctionKey, so stacks allocated by the same method collapse into one
        /// entry and a later duplicate replaces the earlier one. Empty stacks are skipped.
        /// </summary>
        private void CollectAllocationMethods()
        {
            Dictionary<string, FunctionBase> allocMethodDictionary = new Dictionary<string, FunctionBase>();
            bool ignoreGenericInstantiations = !ignoreSettings.IncludeAllInstantiations;

            TypeNameOptions functionTypeOptions = ignoreGenericInstantiations ? TypeNameOptions.FullIdentifier
                | TypeNameOptions.InCodeSyntax
                | TypeNameOptions.UseReservedNames
                | TypeNameOptions.ShortenTypeArguments 
                | TypeNameOptions.ShortenTypeParameters : TypeNameOptions.FullIdentifier
                | TypeNameOptions.InCodeSyntax
                | TypeNameOptions.UseReservedNames;

            MethodNameOptions functionMethodOptions = ignoreGenericInstantiations ? MethodNameOptions.FullIdentifier
                | MethodNameOptions.ShortenTemplates : MethodNameOptions.FullIdentifier;
            
            foreach (CallStack callStack in this.callStacks)
            {
                CallStackFrame[] frames = session.GetCallStackFunctions(callStack);
                if (frames.Length > 0)
                {
                    FunctionBase allocationMethod = frames[0].Function;
                    ManagedMethod mm = allocationMethod as ManagedMethod;
                    if (mm != null)
                    {
                        string methodName = mm.ToString(SyntaxLanguage.CSharp,
                            functionTypeOptions,
                            functionMethodOptions);
                        allocMethodDictionary[methodName] = allocationMethod;
                    }
                }
            }
            this.allocationMethods = CollectionHelpers.ToReadOnlyCollection(allocMethodDictionary.Values);
            FunctionBase[] methods = (FunctionBase[])this.allocationMethods;
            // Sorts by the neutral display string that GetDestinationToString produces.
            Array.Sort(methods, SortAllocationMethod);
        }

        /// <summary>
        /// Builds one TypeName per distinct C# name. Without IncludeAllInstantiations, type
        /// arguments and parameters are shortened first, so types whose shortened names match give
        /// a single entry. Each name is parsed back with FromReflectionTypeName, so entries are
        /// rebuilt from the string.
        /// </summary>
        private IList<TypeName> GetTypeNames(ReadOnlyCollection<ManagedType> types)
        {
            Dictionary<string, TypeName> typeNames = new Dictionary<string, TypeName>();

            TypeNameOptions typeNameoptions = TypeNameOptions.FullIdentifier | TypeNameOptions.InCodeSyntax
               | TypeNameOptions.UseReservedNames;

            if (!ignoreSettings.IncludeAllInstantiations)
                typeNameoptions |= TypeNameOptions.ShortenTypeArguments | TypeNameOptions.ShortenTypeParameters;

            foreach (ManagedType type in types)
            {
                TypeName typeName = type.TypeName;

                string ownerTypeName = typeName.ToString(SyntaxLanguage.CSharp, typeNameoptions);

                typeNames[ownerTypeName] = TypeName.FromReflectionTypeName(ownerTypeName);
            }

            return CollectionHelpers.ToReadOnlyCollection(typeNames.Values);
        }

        /// <summary>
        /// Enumerates root paths of the given instances through the comparison and converts each
        /// one to a type-level path, keeping the first path for each distinct RootPathKey in
        /// enumeration order.
        /// </summary>
        private IList<TypeRootPath> GetRootPaths(IList<TypeInstanceId> instanceIds)
        {
            const int MaxPathCount = DEFAULT_MAX_PATH_COUNT;
            List<TypeRootPath> roundRootPaths = new List<TypeRootPath>();
            Dictionary<RootPathKey<ManagedType>, bool> includedPaths = new Dictionary<RootPathKey<ManagedType>, bool>();
            foreach (InstanceRootPath instanceRootPath in comparison.EnumRootPaths(instanceIds,
                TypeInstanceId.Empty, true, true))
            {
                TypeRootPath roundRootPath = instanceRootPath.ToTypeRootPath(comparison, TypeRootPathOptions.None);
                RootPathKey<ManagedType> roundRootPathKey = new RootPathKey<ManagedType>(roundRootPath, true);
                if (!includedPaths.ContainsKey(roundRootPathKey))
                {
                    includedPaths[roundRootPathKey] = true;
                    // With several instances, the 101st distinct path ends the scan before it is
                    // added; a single instance keeps every distinct path.
                    if (includedPaths.Count > MaxPathCount && instanceIds.Count > 1)
                        break;
                    roundRootPaths.Add(roundRootPath);
                }
            }
            if (roundRootPaths.Count > MaxPathCount && instanceIds.Count != 1)
            {
                return ArrayUtilities<TypeRootPath>.Empty;
            }
            else
            {
                return roundRootPaths;
            }
        }

        /// <summary>
        /// Display name for a destination object; any other kind of object throws
        /// ArgumentException.
        /// </summary>
        private static string GetDestinationName(object destination)
        {
            if (destination is MemProfilerApplication)
                return "Default ignored issues";
            else if (destination is ProfilerSession)
                return "Current session";
            else if (destination is ProfilerProject)
                return String.Format(ProfilerCulture.Current, "Project: {0}", ((ProfilerProject)destination).NameWithoutExtension);
            else
                throw new ArgumentException("Invalid rule destination.");
        }

        /// <summary>
        /// Project maps to the first project that contains the session, or to null when there is
        /// none.
        /// </summary>
        private object GetDestination(IgnoreRuleDestination destination)
        {
            switch (destination)
            {
                case IgnoreRuleDestination.Default:
                    return MemProfilerApplication.GetCurrent();
                case IgnoreRuleDestination.Session:
                    return session;
                case IgnoreRuleDestination.Project:
                    if (projects.Count > 0)
                        return projects[0];
                    else
                        return null;
                default:
                    throw new ArgumentException("Invalid destination", "destination");

            }
        }

        /// <summary>
        /// Returns null rather than an item when GetDestination finds no object, which happens for
        /// Project with no projects.
        /// </summary>
        private IgnoreRuleDestinationItem CreateDestinationItem(IgnoreRuleDestination destination)
        {
            object destinationCore = GetDestination(destination);
            if (destinationCore == null)
                return null;

            string name = GetDestinationName(destinationCore);

            return new IgnoreRuleDestinationItem(name, destination, destinationCore);
        }

        /// <summary>
        /// Rebuilds the destination list as default, then each project, then session; while
        /// ignoring for instances, the list holds the session alone.
        /// </summary>
        private void UpdateDestinationItems()
        {
            List<IgnoreRuleDestinationItem> list = new List<IgnoreRuleDestinationItem>();

            if (!ignoreSettings.IgnoreForInstances)
            {
                list.Add(new IgnoreRuleDestinationItem(GetDestinationName(MemProfilerApplication.GetCurrent()),
                    IgnoreRuleDestination.Default, MemProfilerApplication.GetCurrent()));

                foreach (ProfilerProject project in projects)
                {
                    list.Add(new IgnoreRuleDestinationItem(GetDestinationName(project),
                        IgnoreRuleDestination.Project, project));
                }
            }
            
            list.Add(new IgnoreRuleDestinationItem(GetDestinationName(session),
                IgnoreRuleDestination.Session, session));
            
            view.UpdateDestinationItems(list.ToArray());
        }


        /// <summary>
        /// Fills the view's labels; a single type, method or instance gets its name in the label,
        /// otherwise a generic "selected" text is shown.
        /// </summary>
        private void UpdateView()
        {
            // The title is HTML-encoded before it is wrapped in bold tags, so markup inside it is
            // shown as text.
            view.OwnerIssueTitle = @"<b>" + StringHelpers.HtmlEncode(foundIssue.Title) + @"</b>";
            view.IssueSeverity = SeverityType.GetImage(foundIssue.Level);

            string typeString = null;
            if (typeNames.Count == 1)
            {
                TypeName typeName = typeNames[0];
                TypeNameOptions options = TypeNameOptions.InCodeSyntax
                    | TypeNameOptions.ShortenReferences | TypeNameOptions.ShortenTypeArguments;
                // Type parameters are shortened only when not including all instantiations.
                if (!ignoreSettings.IncludeAllInstantiations)
                    options |= TypeNameOptions.ShortenTypeParameters;
                typeString = StringHelpers.HtmlEncode(typeName.ToString(userPreferences.SyntaxLanguage, options));
                view.IgnoreOnlyTypes = String.Format(ProfilerCulture.Current,
                    "Only ignore issue for the type <b>{0}</b>", typeString);
            }
            else
                view.IgnoreOnlyTypes = "Only ignore issue for selected types";


            if (allocationMethods.Count == 1)
            {
                FunctionStringOptions options = FunctionStringOptions.FullIdentifier | FunctionStringOptions.ShortenNamespaces;
                if (ignoreSettings.IncludeAllInstantiations)
                    options |= FunctionStringOptions.ShortenTypeInstantiations;
                string methodName = allocationMethods[0].ToString(ProfilerCulture.Current, options, userPreferences.SyntaxLanguage);
                // Every '<' is doubled before the name is placed in the bold markup; for example,
                // List<int> becomes List<<int>.
                methodName = methodName.Replace(@"<", @"<<");
                view.IgnoreOnlyMethod = String.Format(ProfilerCulture.Current,
                    @"Allocated by <b>{0}</b>", methodName);
            }
            else
                view.IgnoreOnlyMethod = "Allocated by selected methods";

            if (instanceIds.Count == 1)
            {
                this.view.IgnoreOnlyInstances = String.Format(ProfilerCulture.Current,
                    "Only ignore for instance <b>{0}</b>", instanceIds[0].ToString("", ProfilerCulture.Current));
            }
            else
            {
                this.view.IgnoreOnlyInstances = "Only ignore for selected instances";
            }
        }

        /// <summary>
        /// Key for one frame in a call-stack criterion. The session's skipped-frames function maps
        /// to an empty string, and managed methods map to their C# name, with generic details
        /// shortened unless IncludeAllInstantiations is set. Other functions map to their IL full
        /// identifier in the invariant culture.
        /// </summary>
        private string GetFunctionKey(FunctionBase function)
        {
            if (function != session.SkippedFramesFunction)
            {
                ManagedMethod mm = function as ManagedMethod;
                if (mm != null)
                {
                    TypeNameOptions options;
                    MethodNameOptions methodOptions;
                    if (ignoreSettings.IncludeAllInstantiations)
                    {
                        options = TypeNameOptions.FullIdentifier | TypeNameOptions.InCodeSyntax
                            | TypeNameOptions.UseReservedNames;
                        methodOptions = MethodNameOptions.FullIdentifier;
                    }
                    else
                    {
                        options = TypeNameOptions.FullIdentifier | TypeNameOptions.InCodeSyntax
                            | TypeNameOptions.UseReservedNames
                            | TypeNameOptions.ShortenTypeArguments | TypeNameOptions.ShortenTypeParameters;
                        methodOptions = MethodNameOptions.FullIdentifier | MethodNameOptions.ShortenTemplates;
                    }

                    return mm.ToString(SyntaxLanguage.CSharp, options, methodOptions);
                }
                else
                    return function.ToString(CultureInfo.InvariantCulture,
                        FunctionStringOptions.FullIdentifier, SyntaxLanguage.IL);
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// Neutral, culture-invariant display string used here for sorting;
        /// includeAllInstantiations adds ShortenTemplates.
        /// </summary>
        private static string GetDestinationToString(FunctionBase function, bool includeAllInstantiations)
        {
            FunctionStringOptions options = FunctionStringOptions.FullIdentifier | FunctionStringOptions.ShortenNamespaces;
            if(includeAllInstantiations)
                options |= FunctionStringOptions.ShortenTemplates;
            return function.ToString(CultureInfo.InvariantCulture, options, SyntaxLanguage.Neutral);
        }

        /// <summary>
        /// Collects every problem into one message, shows it as a warning and returns true only
        /// when nothing was found. With no ignore condition chosen, only that message is reported.
        /// Otherwise each chosen condition is checked for a selection, where a single candidate
        /// type, instance or allocation method counts as selected.
        /// </summary>
        private bool ValidateView(bool showWarningMessage)
        {
            StringBuilder errorMessage = new StringBuilder();
            if (!ignoreSettings.AlwaysIgnore && !ignoreSettings.IgnoreForAllocation
                && !ignoreSettings.IgnoreForInstances && !ignoreSettings.IgnoreForRootPath
                && !ignoreSettings.IgnoreForTypes)
            {
                errorMessage.Append(@"You must specify when the issue should be ignored.");
            }
            else
            {
                bool hasMethods;
                // A null option is not IgnoreForMethod, so it is checked against the call-stack
                // selection.
                if(ignoreSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForMethod)
                {
                    hasMethods = allocationMethods.Count == 1 || ignoreSettings.IgnoreAllocationMethods.Count > 0;
                }
                else
                    hasMethods = ignoreSettings.IgnoreCallStackMethods.Count > 0;

                if (ignoreSettings.IgnoreForAllocation && !hasMethods)
                {
                    if (ignoreSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForMethod)
                    {
                        if (errorMessage.Length > 0)
                            errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(@"Allocation methods must be selected");
                    }
                    else
                    {
                        if (errorMessage.Length > 0)
                            errorMessage.Append(Environment.NewLine);
                        errorMessage.Append(@"Allocation stack methods must be selected");
                    }
                }

                if (ignoreSettings.IgnoreForInstances && ignoreSettings.IgnoreInstances.Count == 0
                    && instanceIds.Count != 1)
                {
                    if (errorMessage.Length > 0)
                        errorMessage.Append(Environment.NewLine);
                    errorMessage.Append("Instances must be selected");
                }

                if (ignoreSettings.IgnoreForTypes && ignoreSettings.IgnoreTypes.Count == 0
                    && typeNames.Count != 1)
                {
                    if (errorMessage.Length > 0)
                        errorMessage.Append(Environment.NewLine);
                    errorMessage.Append("Types must be selected");
                }

                if (ignoreSettings.IgnoreForRootPath && ignoreSettings.IgnoreRootPath == null)
                {
                    if (errorMessage.Length > 0)
                        errorMessage.Append(Environment.NewLine);
                    errorMessage.Append("Root path entries must be selected");
                }
            }

            if (errorMessage.Length > 0)
            {
                MemProfilerApplication.GetCurrent().ShowMessageBox(errorMessage.ToString(),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Project rules go to the collection of the project held in the current RuleDestination
        /// item.
        /// </summary>
        private IgnoredIssuesCollection GetIssueCollection(IgnoreRuleDestinationItem ignoreRuleDestination)
        {
            switch (ignoreRuleDestination.Destination)
            {
                case IgnoreRuleDestination.Default:
                    return MemProfilerApplication.GetCurrent().DefaultIgnoredIssues;
                case IgnoreRuleDestination.Session:
                    return session.IgnoredIssues;
                case IgnoreRuleDestination.Project:
                    return ((ProfilerProject) ignoreSettings.RuleDestination.ActualDestination).IgnoredIssues;
                default:
                    throw new ArgumentException(@"Invalid IgnoreRuleDestination", @"ignoreRuleDestination");
            }
        }

        /// <summary>
        /// Compares the neutral strings with string.CompareTo, which uses the current culture.
        /// </summary>
        private static int SortAllocationMethod(FunctionBase x, FunctionBase y)
        {
            return GetDestinationToString(x, true).CompareTo(GetDestinationToString(y, true));
        }

        #region IDisposable Members

        /// <summary>
        /// Unhooks the two view handlers and disposes both presenters.
        /// </summary>
        public void Dispose()
        {
            view.NewButtonClicked -= new EventHandler(view_NewButtonClicked);
            view.CancelClicked -= new System.ComponentModel.CancelEventHandler(view_CancelClicked);
            callStackPresenter.Dispose();
            rootPathPresenter.Dispose();
        }

        #endregion
    }
}
