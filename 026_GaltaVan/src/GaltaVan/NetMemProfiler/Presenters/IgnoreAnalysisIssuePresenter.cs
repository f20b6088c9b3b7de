using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using DevExpress.Mvvm;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Drives the ignore analysis issue dialog (<see cref="IgnoreAnalysisIssueViewModel"/>): offers
    /// the types, allocation methods, instances and root paths of a found issue, and on Ignore stores an
    /// <see cref="IgnoredIssue"/> built from the chosen settings at the chosen destination.
    /// </summary>
    internal sealed class IgnoreAnalysisIssuePresenter : IDisposable
    {
        private readonly ProfilerMainPresenter mainPresenter;
        private readonly IgnoreAnalysisIssueViewModel model;
        private readonly ProfilerSession session;
        private readonly FoundAnalysisIssue originalIssue;
        private readonly UserPreferences userPreferences;
        private readonly IgnoreAnalysisIssueSettings settings = new IgnoreAnalysisIssueSettings();
        private readonly IList<ProfilerProject> projectTargets;
        private readonly IList<TypeName> containingTypes;
        private readonly IList<TypeInstanceId> instances;
        private readonly IList<FunctionBase> callStackMethods;
        private readonly IgnoreRootPathEntrySelector rootPathSelector;
        private bool disposed;

        /// <summary>
        /// mainPresenter is not checked for null but is used right away. The comparison must have a
        /// primary session; otherwise InvalidOperationException is thrown.
        /// </summary>
        internal IgnoreAnalysisIssuePresenter(ProfilerMainPresenter mainPresenter, IgnoreAnalysisIssueViewModel model,
            ProfilerComparison comparison, FoundAnalysisIssue foundIssue, UserPreferences userPreferences)
        {
            ArgumentChecker.NotNull(model, nameof(model));
            ArgumentChecker.NotNull(comparison, nameof(comparison));
            ArgumentChecker.NotNull(foundIssue, nameof(foundIssue));
            ArgumentChecker.NotNull(userPreferences, nameof(userPreferences));

            this.mainPresenter = mainPresenter;
            this.model = model;
            this.session = comparison.PrimarySession;
            if (this.session == null)
                throw new InvalidOperationException("Comparison must have an active session.");
            this.originalIssue = foundIssue;
            this.userPreferences = userPreferences;
            this.projectTargets = AnalysisPresenterCommon.RetrieveSessionProjects(this.session);

            CombinedIssueSource issueSource = foundIssue.IssueSource;
            // Types are deduplicated by their C# name with namespace and generic arguments,
            // keeping the first of each group, so types that print alike are offered once.
            this.containingTypes = issueSource.Types.Select(t => t.TypeName)
                .GroupBy(t => t.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments))
                .Select(g => g.First()).ToList();
            this.instances = issueSource.TypeInstanceIds;
            this.callStackMethods = GetTopFrameMethods(mainPresenter.Process, issueSource.CallStacks);
            this.rootPathSelector = new IgnoreRootPathEntrySelector(mainPresenter, model.RootPathSelectorView);

            // A stored Project default falls back to all sessions when no loaded project holds
            // this session.
            IgnoreRuleDestination destination = userPreferences.DefaultIgnoreRuleDestination;
            if (destination == IgnoreRuleDestination.Project && this.projectTargets.Count == 0)
                destination = IgnoreRuleDestination.AllSessions;
            this.settings.RuleDestination = CreateDestinationItem(destination, this.projectTargets.FirstOrDefault());
            // With exactly one candidate type, the type option starts checked.
            this.settings.IgnoreForTypes = this.containingTypes.Count == 1;

            model.Settings = this.settings;
            model.IssueTitle = foundIssue.Issue.Title;
            model.IssueLevel = foundIssue.Issue.Level;
            model.SelectTypesView.AvailableItems = this.containingTypes.Select(t => new IgnoreItem<TypeName>(t, t.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments))).ToList();
            model.SelectMethodsView.AvailableItems = this.callStackMethods.Select(f => new IgnoreItem<FunctionBase>(f, NamedCallStack.GetFunctionName(f, false))).ToList();
            model.SelectInstancesView.AvailableItems = this.instances.Select(i => new IgnoreItem<TypeInstanceId>(i, i.ToString())).ToList();
            model.TypeOptionEnable = this.containingTypes.Count > 0;
            model.TypeOptionText = FormattedText.FromPlain(this.containingTypes.Count == 1
                ? "Ignore for the type " + model.SelectTypesView.AvailableItems.First().Text : "Ignore for the selected types");
            model.AllocationOptionEnable = this.callStackMethods.Count > 0;
            model.AllocationSettingsEnable = this.callStackMethods.Count > 0;
            model.MethodAllocationText = FormattedText.FromPlain(this.callStackMethods.Count == 1
                ? "Ignore for allocations by " + model.SelectMethodsView.AvailableItems.First().Text : "Ignore for allocations by the selected methods");
            model.InstanceOptionEnable = this.instances.Count > 0;
            model.InstanceOptionText = FormattedText.FromPlain(this.instances.Count == 1 ? "Ignore for this instance" : "Ignore for the selected instances");
            model.MarkAsRuntimeVisible = ProfilerSettings.DebugMode;
            model.IgnoreCommand = new DelegateCommand(this.OnIgnore);

            // Subscribed only after the initial settings are assigned; UpdateControlStates is then
            // run once explicitly.
            this.settings.SettingsChanged += this.OnSettingsChanged;
            this.UpdateControlStates();
            // async void and not awaited: the constructor returns before any root paths arrive.
            this.LoadRootPaths(comparison);
        }

        public void Dispose()
        {
            // Lets a root path lookup that is still running drop its result after disposal.
            this.disposed = true;
            this.settings.SettingsChanged -= this.OnSettingsChanged;
            this.rootPathSelector.Dispose();
        }

        /// <summary>
        /// Offers the shortest root paths of the issue's instances (as the root paths browser finds
        /// them by default), for the user to select the part to ignore.
        /// </summary>
        private async void LoadRootPaths(ProfilerComparison comparison)
        {
            if (this.instances.Count == 0)
                return;
            // CancellationToken.None means the lookup is never cancelled; disposal only makes its
            // result be ignored.
            RetrievedTypeRootPaths retrieved = await comparison.GetShortestTypeRootPathsAsync(this.instances, false, 0, RootPathTrunc.None,
                int.MaxValue, 10, new OpInfoToken(CancellationToken.None));
            if (this.disposed)
                return;
            IList<TypeRootPath> rootPaths = retrieved.GetTypeRootPaths().Select(p => p.RootPath).ToList();
            this.rootPathSelector.UpdateRootPaths(rootPaths);
            // The root path option is enabled only when at least one path was found. Without
            // instances this line is never reached.
            this.model.RootPathOptionEnable = rootPaths.Count > 0;
        }

        private static IList<FunctionBase> GetTopFrameMethods(ProfiledProcess process, ICollection<CallStackId> callStacks)
        {
            // Only the top frame of each allocation stack is offered; equal methods are merged.
            var functions = new List<FunctionBase>();
            if (process != null)
            {
                foreach (CallStackId stackId in callStacks)
                {
                    // A fresh CallStack is made per id, and frames[0] is taken as the top frame.
                    var stack = new CallStack(process);
                    stack.SetCallStackId(stackId);
                    ICallStackFrame[] frames = stack.GetCallStackFrames();
                    if (frames.Length > 0 && frames[0].Function != null && !functions.Contains(frames[0].Function))
                        functions.Add(frames[0].Function);
                }
            }
            return functions;
        }

        /// <summary>
        /// Any destination other than AllSessions and CurrentSession is treated as a project, and
        /// then project must not be null.
        /// </summary>
        private IgnoreRuleDestinationItem CreateDestinationItem(IgnoreRuleDestination destination, ProfilerProject project)
        {
            switch (destination)
            {
                case IgnoreRuleDestination.AllSessions:
                    return new IgnoreRuleDestinationItem("Default ignored issues", destination, this.mainPresenter.Application);
                case IgnoreRuleDestination.CurrentSession:
                    return new IgnoreRuleDestinationItem("Current session", destination, this.session);
                default:
                    return new IgnoreRuleDestinationItem("Project: " + project.NameWithoutExtension, destination, project);
            }
        }

        private void UpdateControlStates()
        {
            // Rules for instances can only be stored with the session.
            var destinations = new List<IgnoreRuleDestinationItem>();
            if (!this.settings.IgnoreForInstances)
            {
                destinations.Add(CreateDestinationItem(IgnoreRuleDestination.AllSessions, null));
                destinations.AddRange(this.projectTargets.Select(p => CreateDestinationItem(IgnoreRuleDestination.Project, p)));
            }
            destinations.Add(CreateDestinationItem(IgnoreRuleDestination.CurrentSession, null));
            this.model.AvailableRuleDestinations = destinations.ToArray();
            // The items are recreated on every call, so keeping the chosen destination depends on
            // IgnoreRuleDestinationItem equality. Otherwise the last entry, which is always
            // Current session, is taken.
            if (!destinations.Contains(this.settings.RuleDestination))
                this.settings.RuleDestination = destinations[destinations.Count - 1];

            // Selection lists are shown only for more than one candidate; a single candidate is
            // implied by GetSelected.
            this.model.TypesVisible = this.settings.IgnoreForTypes && this.containingTypes.Count > 1;
            this.model.MethodsVisible = this.settings.IgnoreForAllocation && this.callStackMethods.Count > 1;
            this.model.InstancesVisible = this.settings.IgnoreForInstances && this.instances.Count > 1;
            // CreateIgnoredIssue applies the same AllSessions condition again, so a mark set
            // earlier is dropped for other destinations.
            this.model.MarkAsRuntimeEnabled = this.settings.RuleDestination.Destination == IgnoreRuleDestination.AllSessions;
            this.rootPathSelector.IncludeAllInstantiations = this.settings.IncludeAllInstantiations;
        }

        private void OnSettingsChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private ICollection<T> GetSelected<T>(IList<T> available, ICollection<IgnoreItem<T>> selected)
        {
            // With a single candidate, that candidate is implied even when nothing is selected.
            return available.Count == 1 ? available : selected.Select(i => i.Value).ToList();
        }

        /// <summary>
        /// Returns an empty string when the criteria are valid. Otherwise the messages are returned
        /// one per line. A missing choice of option is reported alone.
        /// </summary>
        private string CheckCriteria()
        {
            var errors = new StringBuilder();
            if (!this.settings.AlwaysIgnore && !this.settings.IgnoreForAllocation && !this.settings.IgnoreForInstances && !this.settings.IgnoreForTypes && !this.settings.IgnoreForRootPath)
                return "You must specify when the issue should be ignored.";
            if (this.settings.IgnoreForAllocation && GetSelected(this.callStackMethods, this.settings.IgnoreAllocationMethods).Count == 0)
                errors.AppendLine("Allocation methods must be selected");
            if (this.settings.IgnoreForInstances && GetSelected(this.instances, this.settings.IgnoreInstances).Count == 0)
                errors.AppendLine("Instances must be selected");
            if (this.settings.IgnoreForTypes && GetSelected(this.containingTypes, this.settings.IgnoreTypes).Count == 0)
                errors.AppendLine("Types must be selected");
            if (this.settings.IgnoreForRootPath && this.rootPathSelector.GetIgnoreRootPath() == null)
                errors.AppendLine("Root path entries must be selected");
            return errors.ToString().TrimEnd();
        }

        private IgnoredIssue CreateIgnoredIssue()
        {
            IssueCriteria ignoreCriteria = null;
            bool allInstantiations = this.settings.IncludeAllInstantiations;

            // AlwaysIgnore gives a rule without criteria, which ignores the issue unconditionally.
            if (!this.settings.AlwaysIgnore)
            {
                // Instance criteria exclude all others: with instances chosen, the type,
                // allocation and root path settings are not used.
                if (this.settings.IgnoreForInstances)
                {
                    ignoreCriteria = new InstanceIssueCriteria(GetSelected(this.instances, this.settings.IgnoreInstances));
                }
                else
                {
                    TypesIssueCriteria typesCriteria = null;
                    CallStacksIssueCriteria callStacksCriteria = null;
                    if (this.settings.IgnoreForTypes)
                        typesCriteria = new TypesIssueCriteria(GetSelected(this.containingTypes, this.settings.IgnoreTypes), allInstantiations);
                    if (this.settings.IgnoreForAllocation)
                    {
                        // Each selected method becomes a one-frame call stack made of its name.
                        NamedCallStack[] callStacks = GetSelected(this.callStackMethods, this.settings.IgnoreAllocationMethods)
                            .Select(f => new NamedCallStack(new[] { NamedCallStack.GetFunctionName(f, allInstantiations) })).ToArray();
                        callStacksCriteria = new CallStacksIssueCriteria(callStacks, allInstantiations,
                            this.settings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForContainedMethods);
                    }
                    RootPathsIssueCriteria rootPathsCriteria = null;
                    if (this.settings.IgnoreForRootPath)
                        rootPathsCriteria = new RootPathsIssueCriteria(new[] { this.rootPathSelector.GetIgnoreRootPath() }, allInstantiations);
                    // A combination is made only for more than one part, and the null parts are
                    // passed along. With no part, ignoreCriteria stays null and the rule gets no
                    // criteria, as with AlwaysIgnore.
                    IssueCriteria[] parts = new IssueCriteria[] { typesCriteria, callStacksCriteria, rootPathsCriteria }.Where(c => c != null).ToArray();
                    if (parts.Length > 1)
                        ignoreCriteria = new CombinedIssueCriteria(typesCriteria, callStacksCriteria, rootPathsCriteria);
                    else
                        ignoreCriteria = parts.FirstOrDefault();
                }
            }

            // The runtime mark applies only in debug mode and for rules of all sessions.
            bool markAsRuntime = ProfilerSettings.DebugMode && this.settings.MarkAsRuntime
                && this.settings.RuleDestination.Destination == IgnoreRuleDestination.AllSessions;
            // A rule without criteria gets an empty array, never null.
            return new IgnoredIssue(this.originalIssue.Issue.IssueId,
                ignoreCriteria != null ? new[] { ignoreCriteria } : new IssueCriteria[0], markAsRuntime);
        }

        private void OnIgnore()
        {
            // Invalid criteria keep the dialog open so that the user can correct them.
            string errors = CheckCriteria();
            if (errors.Length > 0)
            {
                this.mainPresenter.Application.DialogServices.ShowMessage(errors, "Ignore Analysis Issue", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            IgnoreRuleDestinationItem destination = this.settings.RuleDestination;
            IgnoredIssuesCollection ignoreList;
            switch (destination.Destination)
            {
                case IgnoreRuleDestination.AllSessions:
                    // The cast throws InvalidCastException if the current application is not a
                    // ProfilerApplicationCore.
                    ignoreList = ((ProfilerApplicationCore)ProfilerApplication.Current).DefaultIgnoredIssues;
                    break;
                case IgnoreRuleDestination.CurrentSession:
                    ignoreList = this.session.IgnoredIssues;
                    break;
                default:
                    ignoreList = ((ProfilerProject)destination.ActualDestination).IgnoredIssues;
                    break;
            }
            ignoreList.Add(CreateIgnoredIssue());
            // The chosen destination becomes the default for the next dialog, and is stored only
            // after the rule has been added.
            this.userPreferences.DefaultIgnoreRuleDestination = destination.Destination;
            this.model.DialogResult = true;
        }
    }
}
