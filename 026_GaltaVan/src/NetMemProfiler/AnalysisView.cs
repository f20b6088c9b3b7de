/*
 * Turns analysis issue links into display text and handles clicks on them by opening the matching
 * view on the main window. It also sorts found issues for display and works out their highest
 * level and priority. GetLinkText tests the link's type in a fixed order and builds a main text
 * plus an optional suffix. ProcessLinkClicked does the same kind of dispatch, but first gathers
 * every link of the clicked kind from the event's link collection, so the opened view covers the
 * whole selection. Both methods resolve names and instances through the window's current name
 * provider and comparison.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using DevExpress.XtraEditors;

namespace NetMemProfiler
{
    using FoundAnalysisIssue = GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue;

    /// <summary>
    /// Formats and handles issue links for the window passed in at construction. Every branch reads
    /// the window's current comparison or name provider, so a comparison must be loaded when a link
    /// is shown or clicked.
    /// </summary>
    public class AnalysisIssueLinkFormatter : IssueLinkFormatter
    {
        /// <summary>
        /// The maximum number of characters in a type name.
        /// </summary>
        /// <remarks>If a type name is longer than <see cref="MaxTypeNameLength"/> characters, then
        /// nested type name is used.
        /// </remarks>
        private const int MaxTypeNameLength = 24;
        /// <summary>
        /// The compare window.
        /// </summary>
        private MainForm m_Window;

        public AnalysisIssueLinkFormatter(MainForm window)
        {
            // GetLinkText uses this window without a null check, while ProcessLinkClicked returns
            // early when it is null.
            m_Window = window;
        }

        public virtual IssueLinkText GetLinkText(IssueDetailsLevel detailsLevel, IssueLink link, bool onlyNameText, IFormatProvider formatProvider)
        {
            // When only the name text is wanted, every link except a potential-duplicate link
            // collapses to a generic label. Potential-duplicate links fall through to their own
            // "Detect duplicates" text.
            if (onlyNameText)
            {
                if (!(link is PotentialDuplicateIssueLink))
                    return new IssueLinkText("Show details");
            }

            // Fetched once and shared by every branch that needs a type name.
            NameProvider nameProvider = m_Window.CurrNameProvider();

            // For an instance link, the main text is the instance id. The suffix marks new
            // instances with an asterisk and can also append the type name in braces.
            if (link is InstanceIssueLink)
            {
                InstanceIssueLink instanceLink = (InstanceIssueLink)link;
                TypeInstanceId instanceId = instanceLink.InstanceId;
                TypeInstance instance = m_Window.CurrComparison().GetTypeInstance(instanceId);

                if (instanceLink.IncludeType)
                {
                    string typeName = nameProvider.GetFullName(instance.ManagedType);
                    // For example, a 30-character full name exceeds the 24-character limit and is
                    // replaced by the nested name. A name of exactly 24 characters is kept.
                    if (typeName.Length > MaxTypeNameLength)
                        typeName = nameProvider.GetNestedName(instance.ManagedType);


                    // Doubled braces in the format produce literal braces, so a new instance of
                    // type Foo gets the suffix "* {Foo}" and an existing one gets " {Foo}".
                    if (instance.IsNew)
                        return new IssueLinkText(instanceId.ToString("", formatProvider), string.Format("* {{{0}}}", typeName));

                    return new IssueLinkText(instanceId.ToString("", formatProvider), String.Format(" {{{0}}}", typeName));
                }

                // Without the type, the suffix is "*" for new instances and null otherwise.
                return new IssueLinkText(instanceId.ToString("", formatProvider), instance.IsNew ? "*" : null);
            }

            // For a type link, the type name is shortened by the same rule as instance links, and
            // a null type gives an empty name.
            if (link is TypeIssueLink)
            {
                TypeIssueLink typeLink = (TypeIssueLink)link;

                string typeName;
                if (typeLink.Type != null)
                {
                    typeName = nameProvider.GetFullName(typeLink.Type);

                    if (typeName.Length > MaxTypeNameLength)
                        typeName = nameProvider.GetNestedName(typeLink.Type);
                }
                else
                    typeName = "";

                // Undisposed and duplicate type links are checked before the plain type-link
                // fallback. Any other type link shows just its name.
                if (link is UndisposedTypeIssueLink)
                {
                    UndisposedTypeIssueLink undisposedLink = (UndisposedTypeIssueLink)typeLink;

                    // At the type-summary detail level, the type name is replaced by a fixed
                    // action label built with the extra true argument.
                    if (detailsLevel == IssueDetailsLevel.TypeSummary)
                        return new IssueLinkText("Show undisposed instance allocations", true);

                    // The "(inherited)" suffix appears only when the undisposed information
                    // belongs to a different type than the linked one.
                    if (undisposedLink.UndisposedInfoType != null && typeLink.Type != undisposedLink.UndisposedInfoType)
                        return new IssueLinkText(typeName, " (inherited)");

                    return new IssueLinkText(typeName);
                }
                else if (link is DuplicatesTypeIssueLink)
                {
                    DuplicatesTypeIssueLink dupTypeLink = (DuplicatesTypeIssueLink)link;

                    string description;
                    // Four wordings are possible. Having an additional-instances count selects
                    // duplicated bytes over total instances, and a set count of exactly one
                    // selects the "one set" form. The singular strings skip argument {0} and print
                    // only {1}. For example, 3 sets and 1200 bytes give " (3 sets, 1,200
                    // duplicated bytes)" under an English culture.
                    if (dupTypeLink.HasAdditionalInstancesCount)
                        if (dupTypeLink.Sets.Count != 1)
                            description = string.Format(formatProvider, " ({0:N0} sets, {1:N0} duplicated bytes)",
                                    dupTypeLink.Sets.Count, dupTypeLink.DuplicatedBytesCount);
                        else
                            description = string.Format(formatProvider, " (one set, {1:N0} duplicated bytes)",
                                    dupTypeLink.Sets.Count, dupTypeLink.DuplicatedBytesCount);
                    else
                        if (dupTypeLink.Sets.Count != 1)
                            description = string.Format(formatProvider, " ({0:N0} sets, {1:N0} instances)",
                                dupTypeLink.Sets.Count, dupTypeLink.TotalInstancesCount);
                        else
                            description = string.Format(formatProvider, " (one set, {1:N0} instances)",
                                    dupTypeLink.Sets.Count, dupTypeLink.TotalInstancesCount);

                    return new IssueLinkText(typeName, description);
                }

                return new IssueLinkText(typeName);
            }
            else if (link is MemoryLeakInstanceIssueLink)
                return new IssueLinkText("Show memory leak information");
            else if (link is UndisposedInfoIssueLink)
                return new IssueLinkText(((UndisposedInfoIssueLink)link).Text);
            else if (link is IgnoredIssueLink)
                return new IssueLinkText("Ignore...");
            else if (link is DuplicateSetIssueLink)
            {
                // For a duplicate-set link, the duplicated byte count is shown only when the set's
                // DuplicatedSize has a value.
                DuplicateSetIssueLink detailsLinkForSet = (DuplicateSetIssueLink)link;

                DuplicateInstancesSet dupInstancesSet = detailsLinkForSet.InstancesSet;
                ExtendedSize? duplicatedSize = dupInstancesSet.DuplicatedSize;

                // With the type included, the nested type name becomes the main text and the
                // counts go into the suffix.
                if (detailsLinkForSet.IncludeType)
                {
                    string description;
                    if (duplicatedSize != null)
                        description = string.Format(CultureInfo.CurrentCulture, "{0}",
                            nameProvider.GetNestedName(dupInstancesSet.Type));
                    else
                        description = string.Format(CultureInfo.CurrentCulture, "{0}",
                            nameProvider.GetNestedName(dupInstancesSet.Type));
                    // For example, 5 instances and 640 bytes give the suffix " (5 instances, 640
                    // duplicated bytes)", formatted with the current culture rather than the
                    // passed provider.
                    if (duplicatedSize != null)
                        return new IssueLinkText(description, string.Format(CultureInfo.CurrentCulture, " ({0:N0} instances, {1:N0} duplicated bytes)",
                            dupInstancesSet.Instances.Count, duplicatedSize.Value.BytesCount));
                    else
                        return new IssueLinkText(description, string.Format(CultureInfo.CurrentCulture, " ({0:N0} instances)",
                            dupInstancesSet.Instances.Count));
                }
                else
                {
                    // Without the type, the main text is only the instance count, because the
                    // format string references just argument {0}.
                    if (duplicatedSize != null)
                        return new IssueLinkText(string.Format(CultureInfo.CurrentCulture, "{0:N0} instances",
                            dupInstancesSet.Instances.Count, nameProvider.GetNestedName(dupInstancesSet.Type)),
                            string.Format(CultureInfo.CurrentCulture, " ({0:N0} duplicated bytes)", duplicatedSize.Value.BytesCount));
                    else
                        return new IssueLinkText(string.Format(CultureInfo.CurrentCulture, "{0:N0} instances",
                            dupInstancesSet.Instances.Count, nameProvider.GetNestedName(dupInstancesSet.Type)), null);
                }
            }
            else if (link is PotentialDuplicateIssueLink)
            {
                PotentialDuplicateIssueLink potentialIssue = (PotentialDuplicateIssueLink)link;
                string text = "Detect duplicates";
                return new IssueLinkText(text);
            }
            else if (link is IssueDetailsLink)
            {
                IssueDetailsLink detailLink = (IssueDetailsLink)link;
                // The filter's name is used when both the filter and its name are non-null;
                // otherwise the generic label is shown.
                return new IssueLinkText(detailLink.FilterDefinition?.Name ?? "Show details");
            }

            // Reached by any link kind not matched above.
            return new IssueLinkText("<Unknown issue>");
        }

        /// <summary>
        /// Dispatches on the clicked link's runtime type. Instance, type and duplicate-set clicks
        /// gather all links of the same kind from e.LinkCollection and pass them along with the
        /// clicked one.
        /// </summary>
        public virtual void ProcessLinkClicked(IssueLinkClickedEventArgs e)
        {
            if (m_Window == null)
                return;

            object clickedItem = e.ClickedLink;
            if (clickedItem is InstanceIssueLink)
            {
                TypeInstanceId instanceId = ((InstanceIssueLink)clickedItem).InstanceId;

                // Collects the ids of all instance links in the collection, including the clicked
                // one, as the linked set for the call-stack view.
                List<TypeInstanceId> linkedInstances = new List<TypeInstanceId>();
                foreach (GaltaVan.Profiler.Memory.Analysis.IssueLink link in e.LinkCollection)
                {
                    if (link is InstanceIssueLink)
                        linkedInstances.Add(((InstanceIssueLink)link).InstanceId);
                }

                // Always show new instances here
                m_Window.ShowCallStacksForInstance(instanceId, new TypeInstanceIdCollection(linkedInstances), true, true);
            }
            else if (clickedItem is TypeIssueLink)
            {
                TypeIssueLink detailLink = (TypeIssueLink)clickedItem;
                ManagedType containingType = detailLink.Type;

                AsyncOp instanceSetCallStacks = null;
                FoundAnalysisIssue foundIssue = e.FoundIssue;
                // When the issue carries a filter definition, each type is combined with that
                // filter, so the call stacks shown are limited to the issue's instances of that
                // type. Without a filter, the code falls back to plain per-type instance listing,
                // and no async operation is returned.
                if (foundIssue != null && foundIssue.FilterDefinition != null)
                {
                    List<TypeInstancesFilterDefinition> additionalFilters = new List<TypeInstancesFilterDefinition>();
                    ProfilerComparison comparison = m_Window.CurrComparison();
                    foreach (IssueLink link in e.LinkCollection)
                    {
                        TypeIssueLink typeLink = link as TypeIssueLink;
                        if (typeLink != null)
                        {
                            SingleTypeInstancesFilterDefinition addFilter = new SingleTypeInstancesFilterDefinition(
                                new PersistableType(comparison, typeLink.Type));
                            TypeInstancesFilterDefinition filter = TypeInstancesFilterDefinition.Combine(foundIssue.FilterDefinition, addFilter);
                            additionalFilters.Add(filter);
                        }
                    }

                    SingleTypeInstancesFilterDefinition mainFilter = new SingleTypeInstancesFilterDefinition(
                        new PersistableType(comparison, containingType));

                    TypeInstancesFilterDefinition comparisonFilter = TypeInstancesFilterDefinition.Combine(foundIssue.FilterDefinition, mainFilter);

                    // The returned operation is kept so the undisposed-link handling below can
                    // wait for the call stacks to load.
                    instanceSetCallStacks = m_Window.ShowCallStacksForInstanceSet(comparisonFilter, additionalFilters, true, true);
                }
                else
                {
                    // Merge multiple type nodes into single action.
                    List<ManagedType> containedTypes = new List<ManagedType>();
                    foreach (GaltaVan.Profiler.Memory.Analysis.IssueLink link in e.LinkCollection)
                    {
                        if (link is TypeIssueLink)
                            containedTypes.Add(((TypeIssueLink)link).Type);
                    }

                    m_Window.ShowInstancesForType(containingType, containedTypes, true, true);
                }

                // For undisposed type links, the call-stacks view is refreshed and sorted by the
                // link's sort field. If an async load was started, this waits until it completes
                // with a result, so the sort is applied to the loaded data. Otherwise it happens
                // at once.
                UndisposedTypeIssueLink undisposedIssue = clickedItem as UndisposedTypeIssueLink;
                if (undisposedIssue != null)
                {
                    OperationCompletedEventHandler completedHandler = null;

                    BasicDocumentWindow<ComparedInstanceSetCallStack> view = this.m_Window.ViewsFactory().GetInstanceSetCallStacksView();
                    if (instanceSetCallStacks != null)
                    {
                        instanceSetCallStacks.Completed += completedHandler = (sender, args) =>
                        {
                            if (args.HasResult)
                            {
                                view.refreshView();
                                view.CurrentSortField = undisposedIssue.SortField;
                            }
                        };
                    }
                    else
                    {
                        view.refreshView();
                        view.CurrentSortField = undisposedIssue.SortField;
                    }
                }
            }
            else if (clickedItem is PotentialDuplicateIssueLink)
            {
                m_Window.ShowPotentialDuplicatesForTypes(((PotentialDuplicateIssueLink)clickedItem).Types);
            }
            else if (clickedItem is MemoryLeakInstanceIssueLink)
            {
                TypeInstanceId instanceId = ((MemoryLeakInstanceIssueLink)clickedItem).InstanceId;
                // Clears the selection for the instance before its memory leak information is
                // shown.
                this.m_Window.ClearSelectionForInstance(instanceId, true, true);
                this.m_Window.ShowMemoryLeakInformationForInstance(instanceId);
            }
            else if (clickedItem is UndisposedInfoIssueLink)
            {
                // The help topic opens only when the main UI has a help provider; otherwise the
                // click does nothing.
                if (this.m_Window.MainUI().HelpProvider != null)
                {
                    UndisposedInfoIssueLink issueLink = (UndisposedInfoIssueLink)clickedItem;
                    this.m_Window.MainUI().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.DisposableTypesClassification");
                }
            }
            else if (clickedItem is IgnoredIssueLink)
            {
                IgnoredIssueLink ignoredLink = (IgnoredIssueLink)clickedItem;
                // Passes the ignored link's data to the window to show as the focused ignored
                // item.
                m_Window.ShowIgnoredFocusedItem(ignoredLink.Data);
            }
            else if (clickedItem is IssueDetailsLink)
            {
                IssueDetailsLink detailLink = (IssueDetailsLink)clickedItem;
                TypeInstancesFilterDefinition filterDefinition = detailLink.FilterDefinition;
                // A details link without a filter definition does nothing when clicked.
                if (filterDefinition != null)
                {
                    AsyncOp instanceSetCallStacks =
                        m_Window.ShowCallStacksForInstanceSet(filterDefinition, true, true);

                    // Same deferred refresh-and-sort as for undisposed type links, applied here to
                    // the details link's sort field.
                    UndisposedDetailsLink undisposedIssue = detailLink as UndisposedDetailsLink;
                    if (undisposedIssue != null)
                    {
                        OperationCompletedEventHandler completedHandler = null;

                        BasicDocumentWindow<ComparedInstanceSetCallStack> view = this.m_Window.ViewsFactory().GetInstanceSetCallStacksView();
                        if (instanceSetCallStacks != null)
                        {
                            instanceSetCallStacks.Completed += completedHandler = (sender, args) =>
                            {
                                if (args.HasResult)
                                {
                                    view.refreshView();
                                    view.CurrentSortField = undisposedIssue.SortField;
                                }
                            };
                        }
                        else
                        {
                            view.refreshView();
                            view.CurrentSortField = undisposedIssue.SortField;
                        }
                    }
                }
            }
            else if (clickedItem is DuplicateSetIssueLink)
            {
                DuplicateSetIssueLink detailLinkForSet = (DuplicateSetIssueLink)clickedItem;

                // Find all selected instance sets
                List<TypeInstancesFilterDefinition> additionalDefinitions = new List<TypeInstancesFilterDefinition>();
                // Each selected duplicate set becomes a filter against the primary snapshot. The
                // clicked set's own filter, built below, is passed as the main one.
                foreach (GaltaVan.Profiler.Memory.Analysis.IssueLink link in e.LinkCollection)
                {
                    DuplicateSetIssueLink dupSetLink = link as DuplicateSetIssueLink;
                    if (dupSetLink != null)
                        additionalDefinitions.Add(new DuplicateInstancesSetFilterDefinition(dupSetLink.InstancesSet,
                            m_Window.CurrComparison().PrimarySnapshot, CultureInfo.CurrentCulture));
                }

                DuplicateInstancesSetFilterDefinition filter =
                    new DuplicateInstancesSetFilterDefinition(detailLinkForSet.InstancesSet,
                    m_Window.CurrComparison().PrimarySnapshot, CultureInfo.CurrentCulture);
                this.m_Window.ShowCallStacksForInstanceSet(filter, additionalDefinitions, true, true);
            }
        }
    }

    /// <summary>
    /// Document window that shows found analysis issues in sorted order.
    /// </summary>
    public class AnalysisView : DocumentWindow
    {
        /// <summary>
        /// Copies the issues into a list and sorts it with a negated CompareIssues, so issues that
        /// compare greater come first. A null input returns null, and the caller's array is left in
        /// its original order. List.Sort is not stable, so equal issues may change relative order.
        /// </summary>
        private FoundAnalysisIssue[] SortAnalysisIssues(FoundAnalysisIssue[] analysisIssues)
        {
            if (analysisIssues == null)
                return null;

            List<FoundAnalysisIssue> dataItems = new List<FoundAnalysisIssue>();

            foreach (FoundAnalysisIssue dataItem in analysisIssues)
                dataItems.Add(dataItem);

            dataItems.Sort(delegate(FoundAnalysisIssue foundIssue1, FoundAnalysisIssue foundIssue2)
            {
                return -AnalysisIssue.CompareIssues(
                    foundIssue1.Issue, foundIssue2.Issue);
            });

            return dataItems.ToArray();
        }

        public AnalysisView(MainForm window, IssueLinkFormatter formatter, IComparisonController controller)
            : base(window, formatter, controller)
        {
        }

        /// <summary>
        /// Sorts the issues, then hands them to the issue view together with the controller's
        /// issues result and the formatter.
        /// </summary>
        public void setAnalysisIssues(FoundAnalysisIssue[] analysisIssues)
        {
            FoundAnalysisIssue[] sortedIssues = SortAnalysisIssues(analysisIssues);
            analysisView.SetIssueCollection(sortedIssues, Controller.IssuesResult, formatter);
        }
    }

    /// <summary>
    /// Event data pairing a calculated rectangle with the issues placed in it.
    /// </summary>
    public class AnalysisViewRectangleCalculatedEventArgs : System.EventArgs
    {
        private System.Drawing.Rectangle r = new System.Drawing.Rectangle();
        private System.Collections.ObjectModel.ReadOnlyCollection<FoundAnalysisIssue> issues;
        public AnalysisViewRectangleCalculatedEventArgs(System.Drawing.Rectangle rect, System.Collections.ObjectModel.ReadOnlyCollection<FoundAnalysisIssue> issues)
        {
            this.r = rect;
            this.issues = issues;
        }

        /// <summary>
        /// Get the issues placed in the rectangle.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<FoundAnalysisIssue> Issues
        {
            get { return this.issues; }
        }

        /// <summary>
        /// Get the rectangle where a link is placed.
        /// </summary>
        public System.Drawing.Rectangle Rectangle
        {
            get { return r; }
        }
    }

    /// <summary>
    /// Summarizes a set of found issues as the highest level present and the largest priority among
    /// issues at that level.
    /// </summary>
    sealed class IssuesCounts
    {
        internal AnalysisInfoLevel Level;
        internal int MaxPriority;

        internal FoundAnalysisIssue[] FoundIssues;

        internal IssuesCounts(FoundAnalysisIssue[] foundIssues)
        {
            FoundIssues = foundIssues;

            // A higher level resets MaxPriority to that issue's priority, while an equal level
            // keeps the maximum. For example, issues at (level 1, priority 5), (level 2, priority
            // 1) and (level 2, priority 3) give level 2 and MaxPriority 3. An empty array leaves
            // both fields at their defaults, and a null array throws at the foreach.
            foreach (FoundAnalysisIssue issue in foundIssues)
            {
                if (Level < issue.Level)
                {
                    Level = issue.Level;
                    MaxPriority = issue.Priority;
                }
                else if (Level == issue.Level)
                    MaxPriority = System.Math.Max(
                        MaxPriority, issue.Priority);
            }
        }
    }
}
