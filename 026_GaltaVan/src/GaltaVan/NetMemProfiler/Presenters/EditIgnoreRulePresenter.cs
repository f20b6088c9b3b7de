/*
 * Builds one ignore rule for a found analysis issue from the user's choices in a dialog, then
 * stores it in the chosen ignore list when the dialog closes. The constructor gathers the issue's
 * distinct types, top call-stack methods, instances and type root paths, picks a starting
 * destination, and hands each candidate list to a view helper or a child presenter. Selection
 * events from those helpers copy the user's picks into editSettings, which is the shared state
 * that the view binds to and whose SettingsChanged event refreshes control states. On closing,
 * CheckCriteria validates editSettings. If it passes, CreateIgnoredIssue turns it into criteria
 * and the rule is added to the destination's list; otherwise the close is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Encapsulates the code related to the EditIgnoreRuleForm. 
    /// </summary>
    sealed internal partial class EditIgnoreRulePresenter : IDisposable
    {
        #region Constants and Fields
        /// <summary>
        /// Cap on distinct type root paths kept when the issue covers more than one instance;
        /// GetIgnoreRootPaths stops collecting at this count.
        /// </summary>
        internal const int MaxTypeRootPaths = 100;

        private IEditIgnoreRuleView view;

        /// <summary>
        /// Created at field initialisation so that GetContainingTypes and UpdateStackMethods,
        /// called from the constructor before the view is wired, can already read
        /// IncludeAllInstantiations.
        /// </summary>
        private IgnoreAnalysisIssueSettings editSettings = new IgnoreAnalysisIssueSettings();

        private UserPreferences userPreferences;

        private FoundAnalysisIssue originalIssue;

        private ProfilerComparison comparison;
        private ProfilerSession session;

        /// <summary>
        /// The open projects that contain the session. 
        /// </summary>
        private IList<ProfilerProject> projectTargets;
        private GetCallStackMethodsFormPresenter callStackMethodsForm;

        /// <summary>
        /// Distinct type names of the issue, normalised to the name parts chosen by
        /// IncludeAllInstantiations; a count of exactly 1 means types need not be picked by hand.
        /// </summary>
        private IList<TypeName> containingTypes;
        private IList<CallStack> callStacks;
        private IList<TypeRootPath> ignoreRootPaths;
        /// <summary>
        /// Distinct managed methods found at the top frame of the issue's call stacks, sorted by
        /// CompareCallStackFunction; a count of exactly 1 means allocation methods need not be
        /// picked by hand.
        /// </summary>
        private IList<FunctionBase> callStackMethods;
        private IList<TypeInstanceId> instances;

        private bool initialIgnoreForInstances;

        /// <summary>
        /// Starts as the destination item chosen in the constructor.
        /// </summary>
        private IgnoreRuleDestinationItem lastValidDestination;

        #endregion

        #region Constructors and Destructors

        internal EditIgnoreRulePresenter(NetMemProfilerForm form, IEditIgnoreRuleView view,
            ProfilerComparison comparison,
            FoundAnalysisIssue foundIssue, UserPreferences userPreferences)
        {
            Check.Require(view, "view");
            Check.Require(comparison, "comparison");
            Check.Require(foundIssue, "issue");
            Check.Require(userPreferences, "preferences");

            this.view = view;

            this.comparison = comparison;
            this.session = comparison.PrimarySession;
            // A primary session is required because call-stack frames, the skipped-frames marker
            // and the session ignore list are all read from it.
            if (session == null)
            {
                throw new InvalidOperationException("Comparison must have an active session.");
            }

            this.originalIssue = foundIssue;
            this.userPreferences = userPreferences;

            // Computed before the destination is chosen, because HasProject and the Project
            // destination item both depend on this list.
            this.projectTargets = GetProjectTargets(this.session);

            CombinedIssueSource issueSource = this.originalIssue.IssueSource;
            this.containingTypes = GetContainingTypes(issueSource.Types);
            this.callStacks = issueSource.CallStacks;
            this.instances = issueSource.TypeInstanceIds;

            // Root paths and stack methods are derived once here, with IncludeAllInstantiations as
            // it stands at construction.
            this.ignoreRootPaths = this.GetIgnoreRootPaths(this.instances);
            this.UpdateStackMethods();

            IgnoreRuleDestination destination = this.userPreferences.DefaultIgnoreRuleDestination;
            // A Project default cannot be honoured when the session is in no open project, which
            // is always the case outside the Professional edition, so the rule falls back to the
            // global list.
            if (destination == IgnoreRuleDestination.Project && !HasProject)
                destination = IgnoreRuleDestination.Global;
            IgnoreRuleDestinationItem destItem = this.CreateDestinationItem(destination);

            editSettings.RuleDestination = destItem;
            this.lastValidDestination = destItem;

            this.initialIgnoreForInstances = editSettings.IgnoreForInstances;

            // Subscribed only after the initial destination is assigned, so those constructor
            // assignments do not reach UpdateControlStates.
            editSettings.SettingsChanged += new EventHandler(OnEditSettingsChanged);

            this.view.EditSettings = editSettings;
            this.view.Comparison = this.comparison;
            this.view.FormClosing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);

            // Types and instances are offered as candidates; the AddedItems handlers copy the
            // current selection back into editSettings. The allocation helper gets no collection
            // here.
            this.view.TypesHelper.AddCollection(this.containingTypes);
            this.view.TypesHelper.AddedItems += new EventHandler(OnIgnoreTypesChanged);
            this.view.AllocationHelper.AddedItems += new EventHandler(OnIgnoreAllocationMethodsChanged);
            this.view.InstancesHelper.AddCollection(this.instances);
            this.view.InstancesHelper.AddedItems += new EventHandler(this.OnIgnoreInstancesChanged);

            // The child presenter fills the call-stack tree; its SelectionChanged event turns the
            // selected frames into IgnoreCallStackMethods.
            this.callStackMethodsForm = new GetCallStackMethodsFormPresenter(comparison,
                this.view.CallStacksView.TreeList, this.view.CallStacksView.ToolTipController);
            this.callStackMethodsForm.IgnoreAllInstantiations = editSettings.IncludeAllInstantiations;

            this.callStackMethodsForm.SetValues(this.callStacks);
            this.callStackMethodsForm.SelectionChanged += new EventHandler(this.OnCallStackSelectionChanged);

            // The root path viewer shows the collected type root paths and reports the chosen one
            // through IgnoreRootPathSelected.
            this.rootPathViewer = new RootPathViewerPresenter(form, this.view.RootPathViewer);
            this.rootPathViewer.IgnoreAllInstantiations = editSettings.IncludeAllInstantiations;
            this.rootPathViewer.SetTypeRootPaths(this.ignoreRootPaths);

            this.rootPathViewer.IgnoreRootPathSelected += new EventHandler(this.OnRootPathSelected);

            this.view.IssueDebugMode = ProfilerSettings.DebugMode;
            this.view.IssueDebugModeChanged += new EventHandler(this.OnIssueDebugModeChanged);
        }

        /// <summary>
        /// Keys each method by its C# name string, so stacks whose top frame gives the same name
        /// add one entry, and the last one seen wins. When IncludeAllInstantiations is false, the
        /// name carries type arguments and original parameter lists, so different generic
        /// instantiations stay separate. When it is true, these parts are dropped and
        /// instantiations of one generic method share a key.
        /// </summary>
        private void UpdateStackMethods()
        {
            Dictionary<string, FunctionBase> functions = new Dictionary<string, FunctionBase>();
            bool addOriginalParamLists = !this.editSettings.IncludeAllInstantiations;
            TypeNameOptions options = addOriginalParamLists
                ? (TypeNameOptions.OriginalParameterLists | TypeNameOptions.Namespace | TypeNameOptions.TypeParameters | TypeNameOptions.TypeArguments)
                : (TypeNameOptions.Namespace | TypeNameOptions.TypeParameters);
            MethodNameOptions nameOptions = addOriginalParamLists ? MethodNameOptions.BeforeLastWithSignature : MethodNameOptions.Default;
            foreach (CallStack stack in this.callStacks)
            {
                // Only frame 0, the top of the stack, is used. Empty stacks and non-managed top
                // frames add nothing.
                CallStackFrame[] frames = this.session.GetCallStackFunctions(stack);
                if (frames.Length > 0)
                {
                    FunctionBase function = frames[0].Function;
                    if (function is ManagedMethod)
                    {
                        functions[((ManagedMethod)function).ToString(SyntaxLanguage.CSharp, options, nameOptions)] = function;
                    }
                }
            }

            this.callStackMethods = CollectionUtility.ToReadOnlyArray(functions.Values);
            Array.Sort((FunctionBase[])this.callStackMethods, CompareCallStackFunction);
        }

        /// <summary>
        /// Deduplicates types by their C# name string and rebuilds each TypeName from that string,
        /// so the stored name holds only the chosen parts. For example, with
        /// IncludeAllInstantiations true, two closed instantiations of one generic type print
        /// without type arguments, give the same string and keep a single entry.
        /// </summary>
        private IList<TypeName> GetContainingTypes(ReadOnlyCollection<ManagedType> allocTypes)
        {
            Dictionary<string, TypeName> typeNames = new Dictionary<string, TypeName>();

            bool addOriginalParamLists = !this.editSettings.IncludeAllInstantiations;
            TypeNameOptions options = addOriginalParamLists
                ? (TypeNameOptions.OriginalParameterLists | TypeNameOptions.Namespace | TypeNameOptions.TypeParameters | TypeNameOptions.TypeArguments)
                : (TypeNameOptions.Namespace | TypeNameOptions.TypeParameters);
            foreach (ManagedType type in allocTypes)
            {
                TypeName typeName = type.TypeName;
                string typeNameString = typeName.ToString(SyntaxLanguage.CSharp, options);
                typeNames[typeNameString] = TypeName.FromReflectionTypeName(typeNameString);
            }

            return CollectionUtility.ToReadOnlyArray(typeNames.Values);
        }

        /// <summary>
        /// Creates the list of root paths for ignoring.
        /// </summary>
        /// <param name="allocInstanceIds">The alloc instance ids.</param>
        /// <returns></returns>
        private IList<TypeRootPath> GetIgnoreRootPaths(IList<TypeInstanceId> allocInstanceIds)
        {
            // Distinct type-level paths in first-seen order; foundKeys dedupes them by
            // RootPathKey.
            List<TypeRootPath> rootPaths = new List<TypeRootPath>();

            Dictionary<RootPathKey<ManagedType>, bool> foundKeys = new Dictionary<RootPathKey<ManagedType>, bool>();

            foreach (InstanceRootPath path in this.comparison.EnumRootPaths(allocInstanceIds, TypeInstanceId.Empty, true, true))
            {
                TypeRootPath typePath = path.ToTypeRootPath(this.comparison, TypeRootPathOptions.None);
                RootPathKey<ManagedType> key = new RootPathKey<ManagedType>(typePath, true);
                if (!foundKeys.ContainsKey(key))
                {
                    foundKeys[key] = true;
                    // With several instances, the loop stops on the 101st distinct path before
                    // adding it, so at most 100 paths are returned. A single instance is never
                    // truncated here.
                    if (foundKeys.Count > (MaxTypeRootPaths) && allocInstanceIds.Count > 1)
                        break;

                    rootPaths.Add(typePath);
                }
            }

            // For more than one instance the break keeps the count at or below the cap, so the
            // list is returned; for exactly one instance every path is returned.
            return (rootPaths.Count <= (MaxTypeRootPaths) || allocInstanceIds.Count == 1) ? rootPaths : ArrayUtilities<TypeRootPath>.Empty;
        }

        /// <summary>
        /// Maps a destination object to the label shown for it: AppCore is the global list, a
        /// session is the current session, and a project shows its name without extension. Any
        /// other object throws.
        /// </summary>
        static string GetTreeItemString(object destination)
        {
            if (destination is AppCore)
            {
                return "Default ignored issues";
            }
            if (destination is ProfilerSession)
            {
                return "Current session";
            }
            else if (destination is ProfilerProject)
            {
                return String.Format(FormatCulture.Current, "Project: {0}", ((ProfilerProject)destination).NameWithoutExtension);
            }
            else
                throw new ArgumentException("Invalid rule destination.");

        }

        #endregion

        #region Methods

        bool HasProject
        {
            get { return this.projectTargets.Count > 0; }
        }

        /// <summary>
        /// Gets the list of projects containing the session.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        private static IList<ProfilerProject> GetProjectTargets(ProfilerSession session)
        {
            // Only the Professional edition looks up projects. Other editions get an empty list,
            // so no Project destination is ever offered or used.
            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                List<ProfilerProject> projects = new List<ProfilerProject>();
                foreach (ProfilerProject project in AppCore.Instance.GetOpenProjects())
                {
                    if (project.Contains(session))
                    {
                        projects.Add(project);
                    }
                }

                return projects;
            }
            else
            {
                return ArrayUtilities<ProfilerProject>.Empty;
            }
        }

        /// <summary>
        /// Builds the rule from editSettings. AlwaysIgnore skips every criterion, giving an empty
        /// criteria array. Otherwise the types, allocation and root-path criteria are each built if
        /// enabled, and the first one becomes ignoreCriteria. When two or more are enabled they are
        /// wrapped together, so types plus root path gives Combined(types, null, rootPaths).
        /// Instance criteria may not be combined with any other.
        /// </summary>
        private IgnoredIssue CreateIgnoredIssue()
        {
            IssueCriteria ignoreCriteria = null;

            if (!this.editSettings.AlwaysIgnore)
            {
                TypesIssueCriteria typesCriteria = null;
                CallStacksIssueCriteria callStacksCriteria = null;
                RootPathsIssueCriteria rootPathsCriteria = null;

                bool hasMultipleCriteria = false;

                if (this.editSettings.IgnoreForTypes)
                {
                    ICollection<TypeName> types = this.GetIgnoreTypes();

                    typesCriteria = new TypesIssueCriteria(types, this.editSettings.IncludeAllInstantiations);
                    if (ignoreCriteria == null)
                        ignoreCriteria = typesCriteria;
                    else
                        hasMultipleCriteria = true;
                }

                if (this.editSettings.IgnoreForAllocation)
                {
                    NamedCallStack[] callStack = this.GetIgnoreCallStack();
                    callStacksCriteria = new CallStacksIssueCriteria(callStack,
                        this.editSettings.IncludeAllInstantiations, this.editSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForContainedMethods);

                    if (ignoreCriteria == null)
                        ignoreCriteria = callStacksCriteria;
                    else
                        hasMultipleCriteria = true;
                }

                if (this.editSettings.IgnoreForRootPath)
                {
                    rootPathsCriteria = new RootPathsIssueCriteria(new IgnoreRootPath[] { this.editSettings.IgnoreRootPath }, this.editSettings.IncludeAllInstantiations);
                    if (ignoreCriteria == null)
                        ignoreCriteria = rootPathsCriteria;
                    else
                        hasMultipleCriteria = true;
                }

                if (this.editSettings.IgnoreForInstances)
                {
                    // Instance criteria are exclusive: reaching here with another criterion
                    // already built throws rather than mixing them.
                    if (ignoreCriteria != null)
                        throw new InvalidOperationException(" Cannot combine instance criteria with other criteria");
                    ICollection<TypeInstanceId> instances = this.GetIgnoreInstances();
                    ignoreCriteria = new InstanceIssueCriteria(instances);
                }

                if (ignoreCriteria != null)
                {
                    if (hasMultipleCriteria)
                    {
                        ignoreCriteria = new CombinedIssueCriteria(typesCriteria, callStacksCriteria, rootPathsCriteria);
                    }
                }
            }

            // The runtime mark is kept only in debug mode and only for a global rule; otherwise it
            // is false whatever the setting holds.
            bool markAsRuntime = (ProfilerSettings.DebugMode && this.editSettings.RuleDestination.Destination == IgnoreRuleDestination.Global
                && this.editSettings.MarkAsRuntime);

            return new IgnoredIssue(this.originalIssue.Issue.IssueId,
                ignoreCriteria != null ? new IssueCriteria[] { ignoreCriteria } : ArrayUtilities<IssueCriteria>.Empty,
                markAsRuntime);
        }

        private ICollection<TypeInstanceId> GetIgnoreInstances()
        {
            // A single instance is implied without a selection, matching the rule in
            // CheckCriteria.
            if (this.instances.Count == 1)
            {
                return this.instances;
            }
            else
            {
                ICollection<TypeInstanceId> instances = this.editSettings.IgnoreInstances;

                return instances;
            }
        }

        private ICollection<TypeName> GetIgnoreTypes()
        {
            ICollection<TypeName> types;
            // A single containing type is implied without a selection, matching the rule in
            // CheckCriteria.
            if (this.containingTypes.Count == 1)
            {
                types = new TypeName[] { this.containingTypes[0] };
            }
            else
            {
                types = this.editSettings.IgnoreTypes;
            }
            return types;
        }

        private NamedCallStack[] GetIgnoreCallStack()
        {
            NamedCallStack[] callStack;

            // The call-stack and contained-methods options give one NamedCallStack holding every
            // selected frame's name, in selection order. The method option gives one single-name
            // stack per allocation method.
            if (this.editSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForCallStack
                || this.editSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForContainedMethods)
            {
                ICollection<FunctionBase> methods = this.editSettings.IgnoreCallStackMethods;
                string[] names = new string[methods.Count];
                int fcount = 0;
                foreach (FunctionBase fb in methods)
                {
                    names[fcount++] = GetOriginalParamFunctionName(fb);
                }

                callStack = new NamedCallStack[] { new NamedCallStack(names) };
            }
            else
            {
                // With exactly one candidate method, that method is used even if nothing was
                // selected.
                if (this.callStackMethods.Count == 1)
                {
                    callStack = new NamedCallStack[1];
                    callStack[0] = new NamedCallStack(new string[] { this.GetOriginalParamFunctionName(this.callStackMethods[0]) });
                }
                else
                {
                    callStack = new NamedCallStack[this.editSettings.IgnoreAllocationMethods.Count];
                    int i = 0;
                    foreach (FunctionBase fb in this.editSettings.IgnoreAllocationMethods)
                    {
                        callStack[i++] = new NamedCallStack(new string[] { this.GetOriginalParamFunctionName(fb) });
                    }
                }
            }
            return callStack;
        }

        /// <summary>
        /// Produces the name stored in the rule. The skipped-frames marker becomes an empty string.
        /// A managed method uses the same name options as UpdateStackMethods for the current
        /// IncludeAllInstantiations, so stored names match the grouping the user saw. Other
        /// functions use entity syntax with invariant culture.
        /// </summary>
        private string GetOriginalParamFunctionName(FunctionBase fb)
        {
            if (fb != this.session.SkippedFramesFunction)
            {
                ManagedMethod managedMethod = fb as ManagedMethod;
                if (managedMethod != null)
                {
                    TypeNameOptions typeOptions;
                    MethodNameOptions nameOptions;
                    if (this.editSettings.IncludeAllInstantiations)
                    {
                        typeOptions = TypeNameOptions.Namespace | TypeNameOptions.TypeParameters;
                        nameOptions = MethodNameOptions.Default;
                    }
                    else
                    {
                        typeOptions = TypeNameOptions.OriginalParameterLists | TypeNameOptions.Namespace | TypeNameOptions.TypeParameters | TypeNameOptions.TypeArguments;
                        nameOptions = MethodNameOptions.BeforeLastWithSignature;
                    }
                    return managedMethod.ToString(
                        SyntaxLanguage.CSharp,
                        typeOptions,
                        nameOptions);
                }
                else
                {
                    return fb.ToString(System.Globalization.CultureInfo.InvariantCulture, FunctionStringOptions.ReturnType | FunctionStringOptions.ParamAsType, SyntaxLanguage.Entity);
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Checks that the criteria are valid. 
        /// </summary>
        /// <returns></returns>
        bool CheckCriteria(bool showMessage)
        {
            // Every failing check appends its own message, separated by new lines, so one message
            // box can list all problems at once.
            StringBuilder errorsBuilder = new StringBuilder();

            if (!this.editSettings.AlwaysIgnore
              && !this.editSettings.IgnoreForAllocation
              && !this.editSettings.IgnoreForInstances
              && !this.editSettings.IgnoreForRootPath
              && !this.editSettings.IgnoreForTypes)
            {
                errorsBuilder.Append("You must specify when the issue should be ignored.");
            }
            else
            {
                bool gotCallStackMethod;

                // Call stack and contained methods options use the selected stack frames; any
                // other option uses the allocation methods.
                if (this.editSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForCallStack
                    || this.editSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForContainedMethods)
                {
                    gotCallStackMethod = this.editSettings.IgnoreCallStackMethods.Count > 0;
                }
                else // Allocation methods
                {
                    // The method option is satisfied either by a single candidate method or by at
                    // least one selected allocation method.
                    gotCallStackMethod = this.callStackMethods.Count == 1 || this.editSettings.IgnoreAllocationMethods.Count > 0;
                }

                if (this.editSettings.IgnoreForAllocation && !gotCallStackMethod)
                {
                    if (this.editSettings.IgnoreAllocationOption == IgnoreAllocationOption.IgnoreForMethod)
                    {
                        if (errorsBuilder.Length > 0)
                            errorsBuilder.Append(Environment.NewLine);
                        errorsBuilder.Append("Allocation methods must be selected");
                    }
                    else
                    {
                        if (errorsBuilder.Length > 0)
                            errorsBuilder.Append(Environment.NewLine);
                        errorsBuilder.Append("Allocation stack methods must be selected");
                    }
                }

                // An instance selection is needed only when the issue has zero or several
                // instances.
                if (this.editSettings.IgnoreForInstances
                    && this.editSettings.IgnoreInstances.Count == 0
                    && this.instances.Count != 1)
                {
                    if (errorsBuilder.Length > 0)
                        errorsBuilder.Append(Environment.NewLine);
                    errorsBuilder.Append("Instances must be selected");
                }

                // A type selection is needed only when there is not exactly one containing type.
                if (this.editSettings.IgnoreForTypes
                    && this.editSettings.IgnoreTypes.Count == 0
                    && this.containingTypes.Count != 1)
                {
                    if (errorsBuilder.Length > 0)
                        errorsBuilder.Append(Environment.NewLine);
                    errorsBuilder.Append("Types must be selected");
                }

                if (this.editSettings.IgnoreForRootPath
                    && this.editSettings.IgnoreRootPath == null)
                {
                    if (errorsBuilder.Length > 0)
                        errorsBuilder.Append(Environment.NewLine);
                    errorsBuilder.Append("Root path entries must be selected");
                }
            }

            // Returning false makes OnFormClosing cancel the close, so the dialog stays open for
            // corrections.
            if (errorsBuilder.Length > 0)
            {
                AppCore.Instance.ShowMessageBox(errorsBuilder.ToString(), System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Exclamation);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Sets up the destinations that are available for the rule. 
        /// </summary>
        void SetupOperations()
        {
            // Instance rules are offered only the session destination. Other rules also get the
            // global list and each containing project, listed before the session.
            List<IgnoreRuleDestinationItem> availableItems = new List<IgnoreRuleDestinationItem>();

            if (!editSettings.IgnoreForInstances)
            {
                availableItems.Add(new IgnoreRuleDestinationItem(GetTreeItemString(AppCore.Instance), IgnoreRuleDestination.Global, AppCore.Instance));
                foreach (ProfilerProject project in this.projectTargets)
                {
                    availableItems.Add(new IgnoreRuleDestinationItem(GetTreeItemString(project), IgnoreRuleDestination.Project, project));
                }
            }

            availableItems.Add(new IgnoreRuleDestinationItem(GetTreeItemString(session),
                IgnoreRuleDestination.Session, session));

            view.SetAvailableDestinations(availableItems.ToArray());
        }

        public void Dispose()
        {
            // Detaches the view handlers and disposes both child presenters.
            this.view.IssueDebugModeChanged -= new EventHandler(this.OnIssueDebugModeChanged);
            this.view.FormClosing -= new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
            this.callStackMethodsForm.Dispose();
            this.rootPathViewer.Dispose();
        }

        #endregion

        /// <summary>
        /// Builds the sort key for a method as a display string with return type, its namespace and
        /// parameter types, optionally with the parameter list, in module-qualified C# syntax and
        /// invariant culture.
        /// </summary>
        static string GetOriginalParamFunctionDisplayString(FunctionBase function, bool includeParamList)
        {
            // Disregard the user preference for displaying generic instantiations,
            // as we should always display the original <T> definitons for ignoring.
            FunctionStringOptions options = FunctionStringOptions.ReturnType
                                            | FunctionStringOptions.ReturnTypeNamespace
                                            | FunctionStringOptions.ParamAsType;
            if (includeParamList)
            {
                options |= FunctionStringOptions.ParamList;
            }

            return function.ToString(System.Globalization.CultureInfo.InvariantCulture, options,
                SyntaxLanguage.CSharpWithModules);
        }

        #region Private Methods


        /// <summary>
        /// Closing is the commit point. A valid rule is added to the chosen list and its
        /// destination becomes the next default, while invalid input cancels the close.
        /// </summary>
        private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.CheckCriteria(true))
            {
                IgnoredIssue newIssue = this.CreateIgnoredIssue();
                IgnoredIssuesCollection ignoreList = this.GetDestinationIgnoreList(this.editSettings.RuleDestination);
                ignoreList.Add(newIssue);

                this.userPreferences.DefaultIgnoreRuleDestination = this.editSettings.RuleDestination.Destination;
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void OnRootPathSelected(object sender, EventArgs e)
        {
            editSettings.IgnoreRootPath = rootPathViewer.IgnoreRootPath;
        }

        private void OnCallStackSelectionChanged(object sender, EventArgs e)
        {
            FunctionBase[] functions;
            CallStackFrame[] frames = callStackMethodsForm.GetSelectedFrames();

            // A null selection becomes an empty array, so IgnoreCallStackMethods is never set to
            // null from here.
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

            editSettings.IgnoreCallStackMethods = functions;
        }

        private void OnEditSettingsChanged(object sender, EventArgs e)
        {
            this.UpdateControlStates();
        }

        private void OnIgnoreTypesChanged(object sender, EventArgs e)
        {
            editSettings.IgnoreTypes = view.TypesHelper.GetSelectedValues();
        }

        private void OnIgnoreInstancesChanged(object sender, EventArgs e)
        {
            editSettings.IgnoreInstances = view.InstancesHelper.GetSelectedValues();
        }

        private void OnIgnoreAllocationMethodsChanged(object sender, EventArgs e)
        {
            editSettings.IgnoreAllocationMethods = view.AllocationHelper.GetSelectedValues();
        }

        /// <summary>
        /// Returns null only for a Project destination when the session is in no open project.
        /// </summary>
        private IgnoreRuleDestinationItem CreateDestinationItem(IgnoreRuleDestination destination)
        {
            object dest = GetDestinationObject(destination);
            if (dest == null)
                return null;
            else
            {
                string text = GetTreeItemString(dest);
                return new IgnoreRuleDestinationItem(text, destination, dest);
            }
        }

        private IgnoredIssuesCollection GetDestinationIgnoreList(IgnoreRuleDestinationItem ignoreRuleDestination)
        {
            switch (ignoreRuleDestination.Destination)
            {
                case IgnoreRuleDestination.Global:
                    return AppCore.Instance.DefaultIgnoredIssues;
                case IgnoreRuleDestination.Session:
                    return session.IgnoredIssues;
                case IgnoreRuleDestination.Project:
                    // The project comes from the current editSettings destination, which is the
                    // same item OnFormClosing passes in.
                    return ((ProfilerProject)editSettings.RuleDestination.ActualDestination).IgnoredIssues;
                default:
                    throw new ArgumentException("Invalid IgnoreRuleDestination", "ignoreRuleDestination");
            }
        }

        private object GetDestinationObject(IgnoreRuleDestination destination)
        {
            switch (destination)
            {
                case IgnoreRuleDestination.Global:
                    return AppCore.Instance;

                case IgnoreRuleDestination.Session:
                    return this.session;

                case IgnoreRuleDestination.Project:
                    // When the session is in several projects, the default project destination is
                    // the first one found.
                    if (projectTargets.Count > 0)
                        return projectTargets[0];
                    else
                        return null;

                default:
                    throw new ArgumentException("Invalid destination", "destination");
            }
        }

        /// <summary>
        /// Rebuilds the debug options, the destination list and control states. A single containing
        /// type then forces type-based ignoring on.
        /// </summary>
        private void OnIssueDebugModeChanged(object sender, EventArgs e)
        {
            this.UpdateDebugOptions();
            this.SetupOperations();
            this.UpdateControlStates();
            if (this.containingTypes.Count == 1)
            {
                editSettings.IgnoreForTypes = true;
            }
        }

        static int CompareCallStackFunction(FunctionBase x, FunctionBase y)
        {
            // NB: Invariant culture is important to ensure identical sorting accross platforms
            string xOriginalParamName = GetOriginalParamFunctionDisplayString(x, true);
            string yOriginalParamName = GetOriginalParamFunctionDisplayString(y, true);
            // Orders methods by their full display string, parameter list included.
            return xOriginalParamName.CompareTo(yOriginalParamName);
        }


        #endregion
    }
}
