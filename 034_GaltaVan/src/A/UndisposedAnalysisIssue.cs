/*
 * Turns undisposed-instance issues into found issues and into the text shown to the user; the
 * analyser registers one instance for each category. CreateTypeSummary and CreateTypeFilter build
 * FoundAnalysisIssue objects at summary and filter level, and GetText renders them. For each
 * affected type, GetText calls back into UndisposedAnalyser to describe what disposing it would do
 * and whether that knowledge came from the type itself or from a base type. Only the summary, type
 * and filter levels are supported, and IncludeLevel and GetText agree on that set.
 */
namespace A
{
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    
    internal class UndisposedAnalysisIssue : AnalysisIssue
    {
        internal UndisposedAnalysisIssue(AnalysisIssueId issueId, AnalysisInfoLevel level, int priority, string title, AnalysisIssueDescription description) : 
                base(issueId, level, priority, title, null, description, null, true)
        {
        }

        /// <summary>
        /// Returns null when the collected issue data yields no type links. Otherwise it builds a
        /// summary with a type-less filter definition and a details link keyed by the name
        /// DeltaUndisposedInstancesCount.
        /// </summary>
        internal override FoundAnalysisIssue CreateTypeSummary(CombinedIssueSource source, IList<IssueData> issueData)
        {
            int count;
            var issueLinks = CreateTypeIssueLinks(issueData, out count);
            if (count > 0)
            {
                var definition = CreateFilter(null);
                var link = new UndisposedDetailsLink(definition, "DeltaUndisposedInstancesCount");
                return new FoundAnalysisIssue(IssueDetailsLevel.Summary, definition, this, source, link, issueLinks, count, null);
            }
            return null;
        }

        /// <summary>
        /// Handles only undisposed-instance filters aimed at this issue or at no particular issue
        /// (IssueId Empty); any other filter is passed to the base implementation. Returns null
        /// when the filter leaves nothing to report.
        /// </summary>
        internal override FoundAnalysisIssue CreateTypeFilter(ITypeInstancesFilter filter, GaltaVan.Metadata.Managed.ManagedType type, IList<IssueData> issueData, ProfilerComparison comparison, GaltaVan.Threading.OpInfoToken opInfo)
        {
            if (filter.Definition is UndisposedInstancesFilterDefinition undisposedInstancesFilterDefinition && (undisposedInstancesFilterDefinition.IssueId == AnalysisIssueId.Empty || undisposedInstancesFilterDefinition.IssueId == IssueId))
            {
                CombinedIssueSourceBuilder collector = new CombinedIssueSourceBuilder(comparison, 100);
                IEnumerable<IssueLink> enumerable = CollectIssueLinks(issueData, filter, comparison, collector);
                if (enumerable != null)
                {
                    // Narrows the incoming filter to this issue and type by combining it with a
                    // new definition. A single-type result shows no further type links and counts
                    // as one. Otherwise duplicate link sets are merged, and their count decides
                    // whether anything is reported.
                    TypeInstancesFilterDefinition definition = TypeInstancesFilterDefinition.Combine(CreateFilter(new PersistableType(comparison, type)), filter.Definition);
                    ReadOnlyCollection<IssueLink> issueLinks;
                    int count;
                    if (definition.IsSingleType)
                    {
                        issueLinks = GaltaVan.Collections.ArrayUtilities<IssueLink>.EmptyCollection;
                        count = 1;
                    }
                    else
                    {
                        issueLinks = MergeDuplicateSets(new List<IssueLink>(enumerable), out count);
                    }
                    if (count > 0)
                    {
                        return new FoundAnalysisIssue(IssueDetailsLevel.Filter, definition, this, collector.Build(), CreateFilterLink(filter, definition), issueLinks, count, null);
                    }
                }
                return null;
            }
            return base.CreateTypeFilter(filter, type, issueData, comparison, opInfo);
        }

        /// <summary>
        /// Gathers the distinct links of every entry whose type the filter does not exclude. The
        /// dictionary keys act as a set, so a link shared by several entries appears once, as far
        /// as IssueLink equality allows. Each element of issueData must be a
        /// FilterAnalysisIssueData, because the foreach casts it. Excluded entries add nothing to
        /// the collector either, so the built issue source covers only the included types.
        /// </summary>
        private IEnumerable<IssueLink> CollectIssueLinks(IEnumerable<IssueData> issueData, ITypeInstancesFilter filter, ProfilerComparison comparison, CombinedIssueSourceBuilder collector)
        {
            Dictionary<IssueLink, bool> dictionary = new Dictionary<IssueLink, bool>();
            foreach (FilterAnalysisIssueData current in issueData)
            {
                if (!filter.IsTypeExcluded(current.Type))
                {
                    if (current.Links != null)
                    {
                        foreach (IssueLink link in current.Links)
                        {
                            dictionary[link] = true;
                        }
                    }
                    collector.Append(current.Type);
                    collector.Append(current.Source);
                }
            }
            return dictionary.Keys;
        }

        /// <summary>
        /// Summary level gives a plain sentence with the type count. Type and filter level give an
        /// HTML sentence built from the description's plural text plus optional details about what
        /// disposing would do. Any other level throws ArgumentException.
        /// </summary>
        public override GaltaVan.Presenters.FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, GaltaVan.Presenters.LinkMapper linkMapper, CultureInfo formatProvider)
        {
            IssueDetailsLevel detailsLevel = foundIssue.DetailsLevel;
            int count = foundIssue.Count;
            CombinedIssueSource issueSource = foundIssue.IssueSource;
            string text;
            switch (detailsLevel)
            {
                case IssueDetailsLevel.Summary:
                    {
                        if (count == 1)
                        {
                            return GaltaVan.Presenters.FormattedText.FromPlain("One type has instances that have been garbage collected without being properly disposed. \r\nInvestigate the type below for more information.");
                        }
                        string format = "{0} types have instances that have been garbage collected without being properly disposed. \r\nInvestigate the types below for more information.";
                        object[] args = new object[]
                        {
                            count
                        };
                        return GaltaVan.Presenters.FormattedText.FromPlain(string.Format(formatProvider, format, args));
                    }
                case IssueDetailsLevel.Type:
                case IssueDetailsLevel.Filter:
                    {
                        string levelText = (detailsLevel == IssueDetailsLevel.Type) ? "type" : "filter";
                        string details = "";
                        // With one type, the details name a base type only when the catalog entry
                        // came from one. No details are written when the type has no actions.
                        if (issueSource.Types.Count == 1)
                        {
                            GaltaVan.Metadata.Managed.ManagedType type = issueSource.Types[0];
                            GaltaVan.Metadata.Managed.ManagedType inheritedFrom;
                            string actions = UndisposedAnalyser.GetActionsText(UndisposedAnalyser.GetDisposableTypeInfo(comparison.PrimaryProcess, type, out inheritedFrom), linkMapper);
                            if (actions.Length > 0)
                            {
                                // inheritedFrom is the type itself when its own catalog entry was
                                // the first match; otherwise the text names the base type the info
                                // came from.
                                if (inheritedFrom != type)
                                {
                                    string format2;
                                    if (detailsLevel == IssueDetailsLevel.Type)
                                    {
                                        format2 = "Based on inherited information from <i>{0}</i>, disposing instances of this type will {1}.";
                                    }
                                    else
                                    {
                                        format2 = "Based on inherited information from <i>{0}</i>, disposing these instances will {1}.";
                                    }
                                    string[] args2 = new string[]
                                    {
                                    GaltaVan.Presenters.FormattedText.HtmlEncode(inheritedFrom.ToString(GaltaVan.Metadata.SyntaxLanguage.CSharp, GaltaVan.Metadata.Managed.TypeNameOptions.IncludeNamespaceAndName), false),
                                    actions
                                    };
                                    details = string.Format(formatProvider, format2, args2);
                                }
                                else
                                {
                                    string format3;
                                    if (detailsLevel == IssueDetailsLevel.Type)
                                    {
                                        format3 = "Disposing instances of this type will {0}.";
                                    }
                                    else
                                    {
                                        format3 = "Disposing these instances will {0}.";
                                    }
                                    object[] args3 = new string[]
                                    {
                                    actions
                                    };
                                    details = string.Format(formatProvider, format3, args3);
                                }
                            }
                        }
                        else
                        {
                            // With several types, actions are stated only if every type yields the
                            // same action text, and a base type is named only if every type drew
                            // its info from that same one. anyInherited and allInherited record
                            // whether some or all types relied on a base type. Example: T1 and T2
                            // both inheriting the same actions from B gives "Based on inherited
                            // information from B". If T1 has its own entry instead, inheritedFrom
                            // becomes null and the unnamed "partially inherited information"
                            // wording is used.
                            bool anyInherited = false;
                            bool allInherited = true;
                            GaltaVan.Metadata.Managed.ManagedType inheritedFrom = null;
                            string commonActions = null;
                            bool first = true;
                            foreach (GaltaVan.Metadata.Managed.ManagedType type in issueSource.Types)
                            {
                                GaltaVan.Metadata.Managed.ManagedType typeInheritedFrom;
                                string actions = UndisposedAnalyser.GetActionsText(UndisposedAnalyser.GetDisposableTypeInfo(comparison.PrimaryProcess, type, out typeInheritedFrom), linkMapper);
                                if (first)
                                {
                                    commonActions = actions;
                                    inheritedFrom = typeInheritedFrom;
                                    first = false;
                                }
                                else
                                {
                                    // String inequality compares contents, so identical action
                                    // texts from different types keep commonActions. Once it is
                                    // null it stays null.
                                    if (commonActions != actions)
                                    {
                                        commonActions = null;
                                    }
                                    if (inheritedFrom != typeInheritedFrom)
                                    {
                                        inheritedFrom = null;
                                    }
                                }
                                // A type with no catalog entry has a null typeInheritedFrom and so
                                // counts as inherited here. Its empty action text still keeps any
                                // details from being written.
                                if (type != typeInheritedFrom)
                                {
                                    anyInherited = true;
                                }
                                else
                                {
                                    allInherited = false;
                                }
                            }
                            // Empty or mismatched action texts leave details empty, so only the
                            // base description is shown.
                            if (!string.IsNullOrEmpty(commonActions))
                            {
                                if (inheritedFrom != null)
                                {
                                    if (allInherited)
                                    {
                                        string format4 = "Based on inherited information from <i>{0}</i>, disposing the instances will {1}.";
                                        object[] args4 = new string[]
                                        {
                                        GaltaVan.Presenters.FormattedText.HtmlEncode(inheritedFrom.ToString(GaltaVan.Metadata.SyntaxLanguage.CSharp, GaltaVan.Metadata.Managed.TypeNameOptions.IncludeNamespaceAndName), false),
                                        commonActions
                                        };
                                        details = string.Format(formatProvider, format4, args4);
                                    }
                                    else if (anyInherited)
                                    {
                                        string format5 = "Based on partially inherited information from <i>{0}</i>, disposing the instances will {1}.";
                                        string[] args5 = new string[]
                                        {
                                        GaltaVan.Presenters.FormattedText.HtmlEncode(inheritedFrom.ToString(GaltaVan.Metadata.SyntaxLanguage.CSharp, GaltaVan.Metadata.Managed.TypeNameOptions.IncludeNamespaceAndName), false),
                                        commonActions
                                        };
                                        details = string.Format(formatProvider, format5, args5);
                                    }
                                    else
                                    {
                                        string format6 = "Disposing the instances will {0}.";
                                        string[] args6 = new string[]
                                        {
                                        commonActions
                                        };
                                        details = string.Format(formatProvider, format6, args6);
                                    }
                                }
                                else if (allInherited)
                                {
                                    string format7 = "Based on inherited information, disposing the instances will {0}.";
                                    string[] args7 = new string[]
                                    {
                                    commonActions
                                    };
                                    details = string.Format(formatProvider, format7, args7);
                                }
                                else if (anyInherited)
                                {
                                    string format8 = "Based on partially inherited information, disposing the instances will {0}.";
                                    string[] args8 = new string[]
                                    {
                                    commonActions
                                    };
                                    details = string.Format(formatProvider, format8, args8);
                                }
                                else
                                {
                                    string format9 = "Disposing the instances will {0}.";
                                    string[] args9 = new string[]
                                    {
                                    commonActions
                                    };
                                    details = string.Format(formatProvider, format9, args9);
                                }
                            }
                        }
                        // The plural description is HTML-encoded before formatting so that
                        // details, which may already hold HTML links and <i> tags around encoded
                        // type names, are inserted unchanged.
                        text = string.Format(formatProvider, GaltaVan.Presenters.FormattedText.HtmlEncode(TypeIssueDescription.PluralText, false), new object[]
                        {
                        levelText,
                        details
                        });
                        // Only the filter level invites the user to investigate the listed types,
                        // worded by how many links the found issue carries. When there are no
                        // links, nothing is appended.
                        if (detailsLevel == IssueDetailsLevel.Filter)
                        {
                            if (foundIssue.IssueLinks.Count == 1)
                            {
                                text += "<br />Investigate the type below for more information.";
                            }
                            else if (foundIssue.IssueLinks.Count > 1)
                            {
                                text += "<br />Investigate the types below for more information.";
                            }
                        }
                        return GaltaVan.Presenters.FormattedText.FromHtml(text);
                    }
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Must stay in step with GetText, which throws for any level not listed here.
        /// </summary>
        public override bool IncludeLevel(IssueDetailsLevel level)
        {
            return level == IssueDetailsLevel.Summary || level == IssueDetailsLevel.Type || level == IssueDetailsLevel.Filter;
        }

        /// <summary>
        /// Called with null for the summary and with a concrete type when narrowing a filter.
        /// </summary>
        public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
        {
            return new UndisposedInstancesFilterDefinition(this, type);
        }
    }
}
