/*
 * Turns analysis issue links into display text and handles clicks on them, using the main
 * presenter's name provider, comparison and detail views. GetIssueLinkInformation picks the text
 * by testing the link's runtime type in a fixed order, so the more specific checks (binding links,
 * undisposed and duplicates type links) come before the general ones. Binding links are built as
 * formatted text with embedded links, including an optional "Expand path" link whose tag carries a
 * ReferencesPathLink. HandleIssueLinkClick dispatches by the same kind of type test, opening
 * instance, type or filter details and, for a ReferencesPathLink, expanding a path in the
 * referrers or references view.
 */
using System;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class StdIssueLinkHandler : IAnalysisIssueLinkHandler
    {
        /// <summary>
        /// Full type names longer than this many characters are replaced by the nested name. For
        /// example, a 30-character full name falls back to the nested name, while a 24-character
        /// one is kept.
        /// </summary>
        const int MaxFullTypeNameLength = 24;

        /// <summary>
        /// Source of the name provider, the comparison data and every detail view opened by clicks.
        /// HandleIssueLinkClick does nothing while it is null, but GetIssueLinkInformation reads
        /// its NameProvider on every non-details path.
        /// </summary>
        IProfilerMainPresenter m_mainPresenter;

        public StdIssueLinkHandler(IProfilerMainPresenter mainPresenter)
        {
            m_mainPresenter = mainPresenter;
        }

        /// <summary>
        /// Returns the caption, plus optional trailing detail text, for one link. When
        /// isDetailsLink is set, every link except potential-duplicate and memory-assertion links
        /// gets the generic "Show details" caption; otherwise the text depends on the link's type.
        /// </summary>
        public virtual IssueLinkInformation GetIssueLinkInformation(IssueLinkTag issueLinkTag, bool isDetailsLink, IFormatProvider formatProvider)
        {
            var issueLink = issueLinkTag.IssueLink;
            // Read up front because undisposed type links switch to a fixed allocations caption
            // when the issue is shown at stack detail level.
            var issueDetailsLevel = issueLinkTag.BaseIssue.DetailsLevel;
            if (isDetailsLink && !(issueLink is PotentialDuplicateIssueLink) && !(issueLink is MemoryAssertionIssueLink))
            {
                return new IssueLinkInformation("Show details");
            }
            else
            {
                var nameProvider = m_mainPresenter.NameProvider;
                // Binding target and source links reach this branch as instance links and get
                // their own formatted text. Any other instance link shows its id.
                if (issueLink is InstanceIssueLink)
                {
                    if (issueLink is BindingTargetIssueLink)
                    {
                        return CreateBindingTargetLinkInformation((BindingTargetIssueLink)issueLink, issueLinkTag);
                    }
                    else if (issueLink is BindingSourceIssueLink)
                    {
                        return CreateBindingSourceLinkInformation((BindingSourceIssueLink)issueLink, issueLinkTag);
                    }
                    else
                    {
                        var il = (InstanceIssueLink)issueLink;
                        var instId = il.InstanceId;
                        // The instance is looked up in the comparison to get its managed type and
                        // whether it is new.
                        var inst = m_mainPresenter.Comparison.GetTypeInstance(instId);
                        // With IncludeType, the type name follows the id in braces. A new instance
                        // of Foo gives the id plus "* {Foo}", and an existing one gives the id
                        // plus " {Foo}".
                        if (il.IncludeType)
                        {
                            var typeName = nameProvider.GetFullName(inst.ManagedType);
                            // Same length rule as elsewhere: a full name over 24 characters is
                            // swapped for the nested name.
                            if (typeName.Length > MaxFullTypeNameLength)
                            {
                                typeName = nameProvider.GetNestedName(inst.ManagedType);
                            }
                            if (inst.IsNew)
                            {
                                return new IssueLinkInformation(instId.ToString("", formatProvider),
                                    string.Format("* {{{0}}}", typeName));
                            }
                            else
                            {
                                return new IssueLinkInformation(instId.ToString("", formatProvider),
                                    string.Format(" {{{0}}}", typeName));
                            }
                        }
                        else
                        {
                            // Without the type, only new instances get a "*" suffix; existing ones
                            // pass null as the detail text.
                            return new IssueLinkInformation(instId.ToString("", formatProvider), inst.IsNew ?
                                "*" : null);
                        }
                    }
                }
                else if (issueLink is TypeIssueLink)
                {
                    var typeIssueLink = (TypeIssueLink)issueLink;
                    string typeName;
                    // A type link with no type shows an empty name rather than calling the name
                    // provider.
                    if (typeIssueLink.Type != null)
                    {
                        typeName = nameProvider.GetFullName(typeIssueLink.Type);
                        if (typeName.Length > MaxFullTypeNameLength)
                        {
                            typeName = nameProvider.GetNestedName(typeIssueLink.Type);
                        }
                    }
                    else
                    {
                        typeName = "";
                    }

                    if (issueLink is UndisposedTypeIssueLink)
                    {
                        var uil = (UndisposedTypeIssueLink)typeIssueLink;
                        // At stack detail level, the type name is replaced entirely by a fixed
                        // allocations caption.
                        if (issueDetailsLevel == IssueDetailsLevel.Stacks)
                        {
                            return new IssueLinkInformation("Show undisposed instance allocations", true);
                        }
                        else if (uil.UndisposedInfoType != null && typeIssueLink.Type != uil.UndisposedInfoType)
                        {
                            // " (inherited)" marks a link whose own type differs from the type
                            // that carries the undisposed information.
                            return new IssueLinkInformation(typeName, " (inherited)");
                        }
                        else
                        {
                            return new IssueLinkInformation(typeName);
                        }
                    }
                    else if (issueLink is DuplicatesTypeIssueLink)
                    {
                        var il = (DuplicatesTypeIssueLink)issueLink;
                        string detailsText;
                        // There are four captions: byte totals or instance totals, each with a
                        // singular form for exactly one set. The singular formats reference only
                        // argument 1, so the set count passed as argument 0 is not printed. For
                        // example, 3 sets and 4096 bytes give " (3 sets, 4,096 duplicated bytes)"
                        // under a culture with comma grouping.
                        if (il.HasAdditionalInstancesCount)
                        {
                            if (il.Sets.Count != 1)
                            {
                                detailsText = string.Format(formatProvider, " ({0:N0} sets, {1:N0} duplicated bytes)",
                                    il.Sets.Count, il.DuplicatedBytesCount);
                            }
                            else
                            {
                                detailsText = string.Format(formatProvider, " (one set, {1:N0} duplicated bytes)",
                                    il.Sets.Count, il.DuplicatedBytesCount);
                            }
                        }
                        else
                        {
                            if (il.Sets.Count != 1)
                            {
                                detailsText = string.Format(formatProvider, " ({0:N0} sets, {1:N0} instances)",
                                    il.Sets.Count, il.TotalInstancesCount);
                            }
                            else
                            {
                                detailsText = string.Format(formatProvider, " (one set, {1:N0} instances)",
                                    il.Sets.Count, il.TotalInstancesCount);
                            }
                        }
                        // The type name is the clickable caption and the counts are the trailing
                        // detail text.
                        return new IssueLinkInformation(typeName, detailsText);
                    }
                    else
                    {
                        return new IssueLinkInformation(typeName);
                    }
                }
                else if (issueLink is MemoryLeakInstanceIssueLink)
                {
                    // These link kinds carry fixed captions, except the undisposed info link,
                    // which shows its own Text.
                    return new IssueLinkInformation("Show memory leak information");
                }
                else if (issueLink is MemoryAssertionIssueLink)
                {
                    return new IssueLinkInformation("Show failed memory assertions");
                }
                else if (issueLink is UndisposedInfoIssueLink)
                {
                    var undisposedInfoIssueLink = (UndisposedInfoIssueLink)issueLink;
                    return new IssueLinkInformation(undisposedInfoIssueLink.Text);
                }
                else if (issueLink is IgnoreIssueLink)
                {
                    return new IssueLinkInformation("Ignore...");
                }
                else if (issueLink is DuplicateSetIssueLink)
                {
                    var setIssueLink = (DuplicateSetIssueLink)issueLink;
                    var instSet = setIssueLink.InstancesSet;
                    var size = instSet.DuplicatedSize;
                    // With IncludeType, the nested type name is the caption and the counts are the
                    // detail text; without it, the instance count becomes the caption.
                    // DuplicatedSize is nullable, and when it is null the byte count is left out.
                    // These strings use ProfilerCultureInfo.CurrentCulture, not the formatProvider
                    // argument.
                    if (setIssueLink.IncludeType)
                    {
                        if (size != null)
                        {
                            return new IssueLinkInformation(
                                string.Format(ProfilerCultureInfo.CurrentCulture, "{0}",
                                nameProvider.GetNestedName(instSet.Type)),
                                string.Format(ProfilerCultureInfo.CurrentCulture, " ({0:N0} instances, {1:N0} duplicated bytes)",
                                instSet.Instances.Count, size.Value.BytesCount));
                        }
                        else
                        {
                            return new IssueLinkInformation(
                                string.Format(ProfilerCultureInfo.CurrentCulture, "{0}",
                                nameProvider.GetNestedName(instSet.Type)),
                                string.Format(ProfilerCultureInfo.CurrentCulture, " ({0:N0} instances)",
                                instSet.Instances.Count));
                        }

                    }
                    else if (size != null)
                    {
                        // The format has only {0}, so the type name passed as the second argument
                        // does not appear in the caption.
                        return new IssueLinkInformation(string.Format(ProfilerCultureInfo.CurrentCulture, "{0:N0} instances",
                            instSet.Instances.Count, nameProvider.GetNestedName(instSet.Type)),
                            string.Format(ProfilerCultureInfo.CurrentCulture, " ({0:N0} duplicated bytes)",
                            size.Value.BytesCount));
                    }
                    else
                    {
                        return new IssueLinkInformation(string.Format(ProfilerCultureInfo.CurrentCulture, "{0:N0} instances",
                            instSet.Instances.Count, nameProvider.GetNestedName(instSet.Type)), null);
                    }
                }
                else if (issueLink is PotentialDuplicateIssueLink)
                {
                    var potentialDuplicateIssueLink = (PotentialDuplicateIssueLink)issueLink;
                    return new IssueLinkInformation("Detect duplicates");
                }
                else if (issueLink is IssueDetailsLink)
                {
                    // A details link without a filter definition falls back to the generic details
                    // text.
                    return new IssueLinkInformation(((IssueDetailsLink)issueLink).FilterDefinition?.Name ?? "Show details");
                }
                else
                {
                    // Any link type not matched above gets a placeholder caption.
                    return new IssueLinkInformation("<Unknown issue>");
                }
            }
        }

        /// <summary>
        /// Builds "Target: &lt;id link&gt; {Type}" for a binding source link. The id link reuses
        /// the incoming tag, so clicking it goes through HandleIssueLinkClick's instance branch.
        /// </summary>
        private IssueLinkInformation CreateBindingSourceLinkInformation(BindingSourceIssueLink link, IssueLinkTag linkTag)
        {
            var formattedTextBuilder = new FormattedTextBuilder();
            formattedTextBuilder.AppendPlain("Target: ");
            formattedTextBuilder.AppendLink(
                link.InstanceId.ToString("", ProfilerCultureInfo.CurrentCulture),
                linkTag);

            var nameProvider = m_mainPresenter.NameProvider;
            var targetInstance = m_mainPresenter.Comparison.GetTypeInstance(link.InstanceId);
            var typeName = nameProvider.GetFullName(targetInstance.ManagedType);
            if (typeName.Length > MaxFullTypeNameLength)
            {
                typeName = nameProvider.GetNestedName(targetInstance.ManagedType);
            }
            formattedTextBuilder.AppendPlain(string.Format(" {{{0}}}", typeName));

            // "Expand path" is added only when the link can expand and the issue source has
            // exactly one instance. Its new tag holds a ReferencesPathLink from that instance to
            // the target in the Reference direction, which HandleReferencesPathLink follows on
            // click.
            if (link.CanExpand)
            {

                var sourceInstances = linkTag.m_foundIsse.IssueSource.TypeInstanceIds;
                if (sourceInstances.Count == 1)
                {
                    formattedTextBuilder.AppendPlain(" (");
                    formattedTextBuilder.AppendLink(
                        "Expand path",
                        new IssueLinkTag(
                            linkTag.m_foundIsse,
                            new ReferencesPathLink(
                                sourceInstances[0],
                                link.InstanceId,
                                ReferencesPathDirection.Reference),
                                                        null));
                    formattedTextBuilder.AppendPlain(")");
                }
            }

            return new IssueLinkInformation(formattedTextBuilder.ToFormattedText(), true);
        }

        /// <summary>
        /// Builds "Target property: &lt;bold property&gt; (Source: &lt;id link&gt;, Path: "..." )".
        /// A null or empty property or path is shown as "&lt;Unknown&gt;".
        /// </summary>
        private IssueLinkInformation CreateBindingTargetLinkInformation(BindingTargetIssueLink link, IssueLinkTag linkTag)
        {
            var formattedTextBuilder = new FormattedTextBuilder();

            string property = !string.IsNullOrEmpty(link.Property) ? link.Property : "<Unknown>";
            string path = !string.IsNullOrEmpty(link.Path) ? link.Path : "<Unknown>";
            formattedTextBuilder.AppendPlain($"Target property: ");
            formattedTextBuilder.BeginBold();
            formattedTextBuilder.AppendPlain(property);
            formattedTextBuilder.EndFormat();
            formattedTextBuilder.AppendPlain((" (Source: "));
            formattedTextBuilder.AppendLink(
                link.SourceInstance.ToString("", ProfilerCultureInfo.CurrentCulture), linkTag);
            formattedTextBuilder.AppendPlain((string.Format(", Path: \"{0}\" ", path)));
            formattedTextBuilder.AppendPlain(")");

            // Mirrors the source case, but the path runs from the single issue source instance to
            // the binding's source instance in the Referrer direction.
            if (link.CanExpand)
            {
                var currentInstances = linkTag.m_foundIsse.IssueSource.TypeInstanceIds;
                if (currentInstances.Count == 1)
                {
                    formattedTextBuilder.AppendPlain(" (");
                    formattedTextBuilder.AppendLink(
                        "Expand path",
                        new IssueLinkTag(
                            linkTag.m_foundIsse,
                            new ReferencesPathLink(
                                currentInstances[0],
                                link.SourceInstance,
                                ReferencesPathDirection.Referrer),
                                                        null));
                    formattedTextBuilder.AppendPlain(")");
                }
            }
            return new IssueLinkInformation(formattedTextBuilder.ToFormattedText(), true);
        }

        /// <summary>
        /// Dispatches a click by the link's runtime type, testing ReferencesPathLink first; binding
        /// links fall into the instance branch. Nothing happens without a main presenter or for
        /// link kinds not listed.
        /// </summary>
        public virtual void HandleIssueLinkClick(IssueLinkTag e)
        {
            if (m_mainPresenter != null)
            {
                var issueLink = e.IssueLink;

                if (e.IssueLink is ReferencesPathLink)
                {
                    HandleReferencesPathLink((ReferencesPathLink)e.IssueLink);
                }
                else if (e.IssueLink is InstanceIssueLink)
                {
                    TypeInstanceId instanceId = ((InstanceIssueLink)e.IssueLink).InstanceId;
                    // Every instance link in the same group is collected, so the details view
                    // receives the whole list alongside the clicked id.
                    var allInstanceIds = new System.Collections.Generic.List<TypeInstanceId>();
                    foreach (var l in e.AllLinks)
                    {
                        if (l is InstanceIssueLink)
                        {
                            allInstanceIds.Add(((InstanceIssueLink)l).InstanceId);
                        }
                    }

                    m_mainPresenter.ShowTypeInstanceDetails(instanceId,
                        new TypeInstanceIdCollection(allInstanceIds), true, true);
                }
                else if (e.IssueLink is TypeIssueLink)
                {
                    ManagedType managedType = ((TypeIssueLink)e.IssueLink).Type;
                    AsyncOp op = null;

                    var baseIssue = e.BaseIssue;
                    // When the base issue has a filter, each type link becomes that filter
                    // combined with a single-type filter, and the clicked type's combined filter
                    // is shown first. Otherwise, plain type details are shown with all linked
                    // types.
                    if (baseIssue != null && baseIssue.FilterDefinition != null)
                    {
                        var typeFilters = new System.Collections.Generic.List<TypeInstancesFilterDefinition>();
                        var comp = m_mainPresenter.Comparison;
                        foreach (var l in e.AllLinks)
                        {
                            if (l is TypeIssueLink tl)
                            {
                                var typeFilterDef = new SingleTypeInstancesFilterDefinition(new PersistableType(comp, tl.Type));
                                var combinedDef = TypeInstancesFilterDefinition.Combine(baseIssue.FilterDefinition, typeFilterDef);
                                typeFilters.Add(combinedDef);
                            }
                        }

                        var clickedTypeFilterDef = new SingleTypeInstancesFilterDefinition(new PersistableType(comp, managedType));
                        var clickedCombinedDef = TypeInstancesFilterDefinition.Combine(baseIssue.FilterDefinition, clickedTypeFilterDef);
                        op = m_mainPresenter.ShowFilterDetails(clickedCombinedDef, typeFilters, true, true);
                    }
                    else
                    {
                        var types = new System.Collections.Generic.List<ManagedType>();
                        foreach (var l in e.AllLinks)
                        {
                            if (l is TypeIssueLink tl)
                            {
                                types.Add(tl.Type);
                            }
                        }

                        m_mainPresenter.ShowTypeDetails(managedType,
                            types, true, true);
                    }

                    // For undisposed type links, the call stacks browser is activated and sorted
                    // by the link's field. When a filter view was opened, the browser is touched
                    // only after its AsyncOp reports a result. The ShowTypeDetails branch never
                    // assigns op, so there the browser is set at once.
                    var callStackLink = e.IssueLink as UndisposedTypeIssueLink;
                    if (callStackLink != null)
                    {
                        var callStacksBrowser = m_mainPresenter.TypeDetailsPresenter.CallStacksBrowser;
                        if (op != null)
                        {
                            op.GetResult(res =>
                            {
                                if (res.HasResult)
                                {
                                    callStacksBrowser.Activate();
                                    callStacksBrowser.CurrentSortField = callStackLink.SortField;
                                }
                            });
                        }
                        else
                        {
                            callStacksBrowser.Activate();
                            callStacksBrowser.CurrentSortField = callStackLink.SortField;
                        }
                    }
                }
                else if (e.IssueLink is PotentialDuplicateIssueLink)
                {
                    var potentialDuplicateIssueLink = (PotentialDuplicateIssueLink)e.IssueLink;
                    // The link's types are handed to full duplicate analysis.
                    m_mainPresenter.AnalyseFullDuplicates(potentialDuplicateIssueLink.Types);
                }
                else if (e.IssueLink is MemoryLeakInstanceIssueLink)
                {
                    var memoryLeakLink = (MemoryLeakInstanceIssueLink)e.IssueLink;
                    var typeInstanceId = memoryLeakLink.InstanceId;

                    // Instance details are opened before the memory leak information for the same
                    // id.
                    m_mainPresenter.ShowTypeInstanceDetails(typeInstanceId, true, true);
                    m_mainPresenter.ShowMemoryLeakInformation(typeInstanceId);
                }
                else if (e.IssueLink is MemoryAssertionIssueLink)
                {
                    var memoryAssertions = ((MemoryAssertionIssueLink)issueLink).MemAssertions;
                    m_mainPresenter.ShowMemoryAssertions(memoryAssertions);
                }
                else if (e.IssueLink is UndisposedInfoIssueLink)
                {
                    var undisposedInfoIsse = (UndisposedInfoIssueLink)e.IssueLink;

                    // Help is shown only when the application has a help provider; otherwise the
                    // click has no effect.
                    if (m_mainPresenter.Application.HelpProvider != null)
                    {
                        m_mainPresenter.Application.HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.DisposableTypesClassification");
                    }
                }
                else if (e.IssueLink is IgnoreIssueLink)
                {
                    var ignoreIsse = (IgnoreIssueLink)e.IssueLink;

                    m_mainPresenter.EditIgnoredIssue(ignoreIsse.Issue);
                }
                else if (e.IssueLink is IssueDetailsLink)
                {
                    var detailsIsse = (IssueDetailsLink)e.IssueLink;
                    TypeInstancesFilterDefinition filterDef = detailsIsse.FilterDefinition;
                    // A details link without a filter does nothing on click. For undisposed
                    // details links, the same call-stack activation sequence as for type links
                    // follows.
                    if (filterDef != null)
                    {
                        var op = m_mainPresenter.ShowFilterDetails(filterDef, true, true);
                        var callStackLink = detailsIsse as UndisposedDetailsLink;
                        if (callStackLink != null)
                        {
                            var callStacksBrowser = m_mainPresenter.TypeDetailsPresenter.CallStacksBrowser;
                            if (op != null)
                            {
                                op.GetResult(res =>
                                {
                                    if (res.HasResult)
                                    {
                                        callStacksBrowser.Activate();
                                        callStacksBrowser.CurrentSortField = callStackLink.SortField;
                                    }
                                });
                            }
                            else
                            {
                                callStacksBrowser.Activate();
                                callStacksBrowser.CurrentSortField = callStackLink.SortField;
                            }
                        }
                    }
                }
                else if (e.IssueLink is DuplicateSetIssueLink)
                {
                    var setIssueLink = (DuplicateSetIssueLink)e.IssueLink;
                    var instSet = setIssueLink.InstancesSet;

                    // Each duplicate set becomes a filter on the comparison's primary snapshot.
                    // The clicked set is shown, and every set in the group is passed as the filter
                    // list.
                    var mainTypeFilterDef = new DuplicateInstancesSetFilterDefinition(
                        instSet, m_mainPresenter.Comparison.PrimarySnapshot, ProfilerCultureInfo.CurrentCulture);

                    var typeFilters = new System.Collections.Generic.List<TypeInstancesFilterDefinition>();
                    foreach (var l in e.AllLinks)
                    {
                        if (l is DuplicateSetIssueLink tl)
                        {
                            typeFilters.Add(new DuplicateInstancesSetFilterDefinition(tl.InstancesSet, m_mainPresenter.Comparison.PrimarySnapshot,
                                ProfilerCultureInfo.CurrentCulture));
                        }
                    }

                    m_mainPresenter.ShowFilterDetails(mainTypeFilterDef, typeFilters, true, true);
                }
            }
        }

        /// <summary>
        /// Opens details for the path's start instance, then expands the path only if the details
        /// presenter exists and its selected instance is that start instance. If the selection did
        /// not move there, nothing is expanded.
        /// </summary>
        private void HandleReferencesPathLink(ReferencesPathLink referencesPathLink)
        {
            var fromInstance = referencesPathLink.FromInstance;
            m_mainPresenter.ShowTypeInstanceDetails(fromInstance, true, true);
            var instDetails = m_mainPresenter.TypeInstanceDetailsPresenter;

            if (referencesPathLink.Direction == ReferencesPathDirection.Referrer)
            {
                var referrersPresenter = instDetails?.ReferrersPresenter;
                if (referrersPresenter != null && instDetails.SelectedInstance?.InstanceId == fromInstance)
                {
                    referrersPresenter.Activate();
                    // The returned task is discarded, so the expansion is not awaited here.
                    _ = referrersPresenter.ExpandPathAsync(fromInstance, referencesPathLink.ToInstance);
                }
            }
            else if (referencesPathLink.Direction == ReferencesPathDirection.Reference)
            {
                // Same check for the Reference direction, using the references view instead of the
                // referrers view.
                var refPresenter = instDetails?.ReferencesPresenter;
                if (refPresenter != null && instDetails.SelectedInstance?.InstanceId == fromInstance)
                {
                    refPresenter.Activate();
                    _ = refPresenter.ExpandPathAsync(fromInstance, referencesPathLink.ToInstance);
                }
            }
        }
    }
}
