/*
 * Defines a guide for finding memory leaks and the runner that moves a user through it step by
 * step. The runner first has the user collect a base snapshot and a primary snapshot around a
 * repeated operation. It then leads them through the types, root paths and instances that are new
 * in the comparison. The guide only creates a runner when instance tracking is on, and it sets new
 * sessions to limited tracking. The base class holds the current step. GetStepState decides which
 * steps can be clicked, HandleStepAction carries out a click and moves the step, and
 * OnSnapshotCollected moves the guide on after an asynchronous snapshot.
 */
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using System;
using System.Windows.Media;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using WinFormsMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using FormattedText = GaltaVan.Presenters.FormattedText;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// Profiler guide that assists the user to investigate memory leaks.
    /// </summary>
    internal class MemLeakGuide : ProfilerGuide
    {
        /// <summary>
        /// Passes the title, description and icon shown for the guide, along with the runner type
        /// the base class uses for this guide.
        /// </summary>
        internal MemLeakGuide() : base("Investigate memory leaks",
        "Use this guide to investigate memory leaks in a specific operation, such as opening and closing a document, or requesting an ASP.NET page.",
                Properties.Resources.GuidedProfiling24, typeof(MemLeakGuideRunner), true)
        {
        }

        /// <summary>
        /// Rejects a session only when instance tracking is None, because the guide's investigation
        /// steps rely on knowing which instances are new. Both Limited and any fuller tracking
        /// level pass.
        /// </summary>
        public override bool CanCreateRunner(GaltaVan.Profiler.ActiveSession session, out string errorString)
        {
            if (session.InstanceTracking == Profiler.InstanceTracking.None)
            {
                errorString = "The memory leak investigation guide requires at least limited instance tracking.";
                return false;
            }

            // On success errorString is set to an empty string rather than null, so callers always
            // get a string back.
            errorString = "";
            return true;
        }

        public override void InitSettings(GaltaVan.Profiler.SessionSettings settings)
        {
            // Limited is the lowest level that CanCreateRunner accepts, so sessions set up by this
            // guide always pass that check.
            settings.InstanceTracking = GaltaVan.Profiler.InstanceTracking.Limited;
        }

        /// <summary>
        /// Each ProfilerGuideStep field is compared with == against CurrentStep, and that
        /// comparison drives the step logic. The array order given to InitSteps also decides which
        /// steps count as completed.
        /// </summary>
        internal class MemLeakGuideRunner : ProfilerGuideRunner
        {
            private readonly ProfilerGuideStep m_performInitialOperation;
            private readonly ProfilerGuideStep m_collectBaseSnapshot;
            private readonly ProfilerGuideStep m_repeatOperation;
            private readonly ProfilerGuideStep m_collectComparisonSnapshot;
            private readonly ProfilerGuideStep m_viewTypeWithNewInstances;
            private readonly ProfilerGuideStep m_identifyTypes;
            private readonly ProfilerGuideStep m_showTypeDetailsAndRootPaths;
            private readonly ProfilerGuideStep m_showInstanceDetails;
            private readonly ProfilerGuideStep m_repeatInvestigation;
            private readonly ProfilerGuideStep m_repeatFullInvestigation;
            private readonly ProfilerGuideStep m_restartStep;

            /// <summary>
            /// Casts the presenter kept by the base class to the concrete type. Reading this
            /// property throws InvalidCastException if the runner was built with another
            /// IProfilerMainPresenter implementation.
            /// </summary>
            private ProfilerMainPresenter MainPresenter
            {
                get { return (ProfilerMainPresenter)base.MainPresenter; }
            }

            internal MemLeakGuideRunner(IProfilerGuide guide, IProfilerMainPresenter mainPresenter) : base(guide, mainPresenter)
            {
                m_performInitialOperation = new ProfilerGuideStep("1. Perform initial operation",
                    "Perform the operation you suspect is leaking memory (e.g., open a document, work with it, and then close it). Performing an initial operation will " +
                    "make sure that instances that are only created once (e.g. singleton instances) are not included in the memory leak investigation.",
                    "Click when you have performed the initial operation");

                m_collectBaseSnapshot = new ProfilerGuideStep("2. Collect base snapshot",
                    "The base snapshot will be used as a reference when looking for unexpected new instances that are created by the operation.",
                    "Click to collect base snapshot",
                    WpfResources.CollectSnapshotImageSmall);

                m_repeatOperation = new ProfilerGuideStep("3. Perform operation again",
                    "Perform the operation you suspect is leaking memory again.",
                    "Click when you have performed the operation again");

                m_collectComparisonSnapshot = new ProfilerGuideStep("4. Collect primary snapshot",
                    "The primary snapshot will be used when investigating new instances that might be part of a memory leak.",
                    "Click to collect primary snapshot",
                    WpfResources.CollectSnapshotImageSmall);

                // Clicking this step switches the Types list to the new-instances filter, and that
                // filter is what step 6 relies on.
                m_viewTypeWithNewInstances = new ProfilerGuideStep("5. View types with new instances on the Overview page",
                    "Use the Types list under the Overview page to list types that have new instances, i.e. instances created by the operation but not garbage collected.",
                    "Click to view Types with new instances on the Overview page",
                    WpfResources.GuideShortcutImageSmall);

                // This step has no image. Its action reads the active and selected types from the
                // Types list, so the user must select one first.
                m_identifyTypes = new ProfilerGuideStep("6. Identify and select types which are not expected to have new instances",
                    FormattedText.FromHtml(@"Try to locate a type that has new live instances that should have been collected." +
                    "<br />\r\n" + @"<br />If no memory leak exists, the types shown in the <b>Types</b> list should only be types with short-lived new instances that have not been garbage collected yet." +
                    "<br />\r\n" + @"<br />If a memory leak exists, you should be able to find a type with new instances that should have been garbage collected. For instance, if you have opened and closed a document and a type representing the document has new instances, then there probably is a memory leak. If you have types that have disposed instances, it may also be an indication of a memory leak." +
                    "<br />\r\n" + @"<br />Alternatively, select a Type with a large amount of new instances for investigation."),
                    FormattedText.FromPlain("Click to view details about the selected types"),
                    null);

                m_showTypeDetailsAndRootPaths = new ProfilerGuideStep("7. Investigate root paths",
                    FormattedText.FromHtml("The <b>Shortest root paths</b> provide information about why instances are not garbage collected. It represents a path of referrers from an instance to a root (e.g. a static field). " +
                    "<br />\r\n" + @"<br />Use the browse buttons to locate a root path that that you'd like to investigate further. "),
                    FormattedText.FromPlain("Click to show details of the instances held by the selected root path"),
                    WpfResources.GuideShortcutImageSmall);

                m_showInstanceDetails = new ProfilerGuideStep("8. Determine whether the root path instance is part of a memory leak",
                    FormattedText.FromHtml("The <b>Instance graph</b> and the <b>Allocation call stack</b> will provide information about how the instance is used, why it has not been garbage collected, and how it was created. This information " +
                    "can be used to determine whether the instance is part of a memory leak or not."),
                    FormattedText.Empty,
                    null);

                // Steps 9a and 9b together mark where a loop starts. 9a returns to step 6 through
                // step 5's action, while 9b returns to step 3 and needs a fresh snapshot.
                m_repeatInvestigation = new ProfilerGuideStep("9a. Repeat from step 6 to investigate additional types",
                    "Continue the investigation by selecting another type with new instances.",
                    "Click to view Types with new instances on the Overview page");

                m_repeatFullInvestigation = new ProfilerGuideStep("9b. Repeat from step 3 to verify suspected memory leak",
                    "Repeat the operation and collect another snapshot to see if a suspected memory leak is reproducible.\r\n\r\nAfter the new snapshot, select the same Type and check whether additional new instances have been created.",
                     "Click to repeat the operation and collect a new snapshot");

                m_restartStep = new ProfilerGuideStep("Restart", "Restart the guide from the first step.", "Click to restart the guide");

                // The order here fixes each step's index for GetStepState. With the current step
                // at index 5 (m_identifyTypes), every step before it that has no special rule
                // reports Completed, and every later step reports NotAvailable.
                InitSteps(new ProfilerGuideStep[] {
                    m_performInitialOperation,
                    m_collectBaseSnapshot,
                    m_repeatOperation,
                    m_collectComparisonSnapshot,
                    m_viewTypeWithNewInstances,
                    m_identifyTypes,
                    m_showTypeDetailsAndRootPaths,
                    m_showInstanceDetails,
                    m_repeatInvestigation,
                    m_repeatFullInvestigation,
                    m_restartStep });
            }

            /// <summary>
            /// The rules are checked in order, and the first one that matches wins. A step that
            /// matches none of them falls through to the index comparison at the bottom.
            /// </summary>
            public override GuideStepState GetStepState(ProfilerGuideStep step)
            {
                ProfilerGuideStep currentStep = CurrentStep;
                if (step == currentStep)
                    return GuideStepState.Current;
                else if (step == m_collectBaseSnapshot && currentStep == m_performInitialOperation)
                    return GuideStepState.Available;
                else if (step == m_collectComparisonSnapshot &&
                    (currentStep == m_performInitialOperation || currentStep == m_collectBaseSnapshot || currentStep == m_repeatOperation))
                    return GuideStepState.Available;
                else if (step == m_showInstanceDetails && currentStep == m_showTypeDetailsAndRootPaths)
                    return GuideStepState.Available;
                else if (step == m_viewTypeWithNewInstances && IsInvestigationStep(currentStep))
                    return GuideStepState.Available;
                else if ((step == m_repeatInvestigation || step == m_repeatFullInvestigation))
                {
                    // While either 9a or 9b is current, both report Current, so they appear as one
                    // shared step. If neither is current and the current step is not an
                    // investigation step, the code falls through to the index check.
                    if (currentStep == m_repeatInvestigation || currentStep == m_repeatFullInvestigation)
                        return GuideStepState.Current;
                    else if (IsInvestigationStep(currentStep))
                        return GuideStepState.Available;
                }
                else if (step == m_restartStep)
                    return GuideStepState.Available;

                // Example: current m_showInstanceDetails (index 7) and step m_collectBaseSnapshot
                // (index 1); no rule above matches and 7 > 1, so the result is Completed.
                int currentIndex = AllSteps.IndexOf(currentStep);
                int stepIndex = AllSteps.IndexOf(step);
                if (currentIndex > stepIndex)
                    return GuideStepState.Completed;

                return GuideStepState.NotAvailable;
            }

            /// <summary>
            /// Lists the steps of the investigation loop (5 to 8 and 9a). m_repeatFullInvestigation
            /// is not one of them.
            /// </summary>
            private bool IsInvestigationStep(ProfilerGuideStep step)
            {
                return step == m_identifyTypes || step == m_repeatInvestigation || step == m_showInstanceDetails || step == m_showTypeDetailsAndRootPaths || step == m_viewTypeWithNewInstances;
            }

            /// <summary>
            /// Which snapshot this was is inferred only from the current step. A snapshot taken at
            /// steps 1 or 2 counts as the base, and one taken at steps 3 or 4 counts as the
            /// primary. If the current step is anything else, the step does not change.
            /// </summary>
            protected override void OnSnapshotCollected()
            {
                ProfilerGuideStep currentStep = CurrentStep;
                if (currentStep == m_performInitialOperation || currentStep == m_collectBaseSnapshot)
                    GotoStep(m_repeatOperation);
                else if (currentStep == m_collectComparisonSnapshot || currentStep == m_repeatOperation)
                    GotoStep(m_viewTypeWithNewInstances);
            }

            /// <summary>
            /// A click does nothing unless GetStepState reports the step as Current or Available,
            /// so NotAvailable and Completed steps cannot be clicked.
            /// </summary>
            public override void HandleStepAction(ProfilerGuideStep step)
            {
                GuideStepState state = GetStepState(step);
                if (state == GuideStepState.Current || state == GuideStepState.Available)
                {
                    ProfilerGuideStep currentStep = CurrentStep;
                    if (step == m_performInitialOperation)
                        GotoStep(m_collectBaseSnapshot);
                    else if (step == m_collectBaseSnapshot)
                    {
                        // The step is not changed here. OnSnapshotCollected moves to step 3 once
                        // the snapshot finishes, whether the click came from step 1 or step 2.
                        Application.CollectSnapshotAsync(MainPresenter,
                            Profiler.SnapshotCollection.ManagedMemory);
                    }
                    else if (step == m_repeatOperation)
                        GotoStep(m_collectComparisonSnapshot);
                    else if (step == m_collectComparisonSnapshot)
                    {
                        // Moving to step 4 before the snapshot starts is required. Without it, a
                        // click from step 1 or 2 would leave the current step there, and
                        // OnSnapshotCollected would treat the snapshot as the base and go to step
                        // 3 instead of step 5.
                        GotoStep(m_collectComparisonSnapshot);

                        Application.CollectSnapshotAsync(MainPresenter,
                             Profiler.SnapshotCollection.ManagedMemory);
                    }
                    else if (step == m_viewTypeWithNewInstances)
                    {
                        TypesAndResourcesPresenter typesAndResources = MainPresenter.TypesAndResourcesPresenter;
                        typesAndResources.Activate();
                        // Showing only types with new instances makes the list match what step 6
                        // asks the user to look for.
                        typesAndResources.TypesAndResourcesFilter = ClassFilter.NewInstances;

                        GotoStep(m_identifyTypes);
                    }
                    else if (step == m_identifyTypes)
                    {
                        TypesAndResourcesPresenter typesAndResources = MainPresenter.TypesAndResourcesPresenter;

                        // The 'as' cast gives null both when nothing is active and when the active
                        // item is not a compared type. Either case shows the message box, and the
                        // guide stays on step 6.
                        var currentType = typesAndResources.ActiveItem as Profiler.Memory.ComparedSingleTypeInfo;
                        if (currentType != null)
                        {
                            var selectedItems = typesAndResources.GetSelectedTypes();
                            // The active type becomes the main type in the details view, and every
                            // selected type is passed as well. Each selected item is turned into
                            // its TypeInfo.
                            MainPresenter.ShowTypeDetails(currentType.TypeInfo, Array.ConvertAll(selectedItems, typeInfo => typeInfo.TypeInfo), true, true);

                            var typeDetailsPresenter = MainPresenter.TypeDetailsPresenter;
                            typeDetailsPresenter.InstancesPresenter.IncludeNewInstances = true;
                            // Sorting root paths by the number of new live instances puts the
                            // paths that hold the most new instances first. It also turns on new
                            // instances in the instance list.
                            typeDetailsPresenter.RootPathsBrowser.CurrentSortField = "NewLiveInstancesCount";
                            typeDetailsPresenter.RootPathsBrowser.Activate();

                            GotoStep(m_showTypeDetailsAndRootPaths);
                        }
                        else
                        {
                            WinFormsMessageBox.Show("Select a type to investigate before continuing the guide.", ".NET Memory Profiler",
                            WinFormsMessageBoxButtons.OK, WinFormsMessageBoxIcon.Information);
                        }
                    }
                    else if (step == m_showTypeDetailsAndRootPaths)
                    {
                        var selectedRootPathEntry = MainPresenter.TypeDetailsPresenter.RootPathsBrowser.SelectedEntry;
                        // If no root path is selected, the click does nothing and the guide stays
                        // on step 7.
                        if (selectedRootPathEntry != null)
                        {
                            // The step moves on before the instance list is built. So if the
                            // selected path holds no new instances, the guide still reaches step 8
                            // but no instance details are shown.
                            GotoStep(m_showInstanceDetails);

                            var instances = selectedRootPathEntry.GetInstances();
                            var newInstances = new System.Collections.Generic.List<Profiler.Memory.TypeInstanceId>();
                            foreach (var instance in instances)
                            {
                                // Only instances marked new in the current snapshot comparison are
                                // kept, which matches the filter used on the Types list.
                                if (MainPresenter.Comparison.GetTypeInstance(instance).IsNew)
                                    newInstances.Add(instance);
                            }

                            if (newInstances.Count > 0)
                            {
                                // The first new instance is the one shown, and the whole list of
                                // new instances is passed as the collection to browse.
                                MainPresenter.ShowTypeInstanceDetails(newInstances[0],
                                    new Profiler.Memory.TypeInstanceIdCollection(newInstances), true, true);
                            }
                        }
                    }
                    else if (step == m_showInstanceDetails)
                        GotoStep(m_repeatInvestigation);
                    else if (step == m_repeatInvestigation)
                        HandleStepAction(m_viewTypeWithNewInstances);
                    else if (step == m_repeatFullInvestigation)
                        GotoStep(m_repeatOperation);
                    else if (step == m_restartStep)
                        GotoStep(m_performInitialOperation);
                }
            }

            protected override void OnSessionAssigned()
            {
                // The base handling runs first, then the guide always starts from step 1 for the
                // newly assigned session.
                base.OnSessionAssigned();
                GotoStep(m_performInitialOperation);
            }
        }
    }
}
