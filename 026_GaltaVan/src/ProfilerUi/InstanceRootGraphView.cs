/*
 * Main part of the instance root graph view: it constructs the view and registers chart record
 * types once through a static constructor. It provides static helpers that format type names, root
 * referrers and HTML type tooltips, and it answers analysis-issue questions for graph nodes.
 * AnalysisIssueCache, built from one AnalysisResult, records per-node issue levels each time a
 * graph is collapsed. It also looks up issue lists for single instances and combined nodes on
 * demand, storing each answer for reuse. Readers copy the analysisIssueCache field into a local
 * first, so a cache swapped in by LoadAnalysisInfo mid-call does not mix two caches.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

    using GaltaVan;
    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.Application;
    using GaltaVan.Profiler;
    using GaltaVan.Presenters;
    using GaltaVan.Application.NetMemProfiler;
    using GaltaVan.Threading;
    using GaltaVan.Drawing;

    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Drawing.Layouts;
    using GaltaVan.UI.Layouts;

    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Profiler.Memory.Graph;

namespace ProfilerUi
{
public partial class InstanceRootGraphView : GraphViewBase<TypeInstanceId>
{
    /// <summary>
    /// Runs once before the type is first used, so the record types are registered a single time no
    /// matter how many views are created.
    /// </summary>
    static InstanceRootGraphView()
    {
        RegisterRecordTypes();
    }

    public InstanceRootGraphView( 
        IMainPresenter presenter,
        ContentSource contentSource,
        ElementSource elementSource,
        ProcessingHost.DetailsSource detailsSource
        ) 
        : base(presenter, contentSource, elementSource, detailsSource)
    {
    }

    private static void RegisterRecordTypes()
    {
        ChartHost.RegisterRecordType( typeof( InstanceSetRecord ) );
        ChartHost.RegisterRecordType( typeof( RootReferrerRecord ) );
        ChartHost.RegisterInstanceRecordType( typeof( TypeInstanceRecord ) );
    }

    /// <summary>
    /// Either node being null gives an empty array; otherwise current is wrapped as the only target
    /// node for the path search.
    /// </summary>
    public TypeInstanceAndField[] GetFieldsBetween(
        GraphNode<TypeInstanceId> path, GraphNode<TypeInstanceId> current, bool excludeExtraReferences)
    {
        if( path != null && current != null )
        {
            TypeInstanceAndField[] foundReferences = GetPathReferencesInternal(
                path, new GraphNode<TypeInstanceId>[] { current }, excludeExtraReferences);
            return foundReferences; 
        } else
        {
            return ArrayUtilities<TypeInstanceAndField>.Empty;
        }
    }

    /// <summary>
    /// Both groups are cast to GraphElement, which throws for other kinds; graph items that are not
    /// GraphNode&lt;TypeInstanceId&gt; become null and so give an empty array.
    /// </summary>
    public TypeInstanceAndField[] GetFieldsBetween(
        ElementGroup path, ElementGroup current, bool excludeExtraReferences)
    {
        return GetFieldsBetween(
            ((GraphElement)path).GetGraphItem() as GraphNode<TypeInstanceId>, 
            ((GraphElement)current).GetGraphItem() as GraphNode<TypeInstanceId>, 
            excludeExtraReferences);
    }

    /// <summary>
    /// Unlike GetDerivedFromName, this also shows member class namespaces; a null type gives an
    /// empty string.
    /// </summary>
    internal static string GetFullTypeName( ManagedType type, NameProvider nameProvider )
    {
        if( type == null )
            return string.Empty;
        else
            return nameProvider.GetName( type, 
                TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowGlobalNamespace | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowMemberClassNamespaces);
    }

    /// <summary>
    /// Static roots show the field name and type. GCHandle roots return early with the handle id
    /// and flags, no type. Method roots show the function, with its return type in SingleLine style
    /// and its parameter names otherwise. Any other root kind shows its Text. Example: a GCHandle
    /// with no flags text gives "id - &lt;GCHandle&gt;", or "id", a line break and
    /// "&lt;GCHandle&gt;" in Compact style.
    /// </summary>
    internal static string DescribeRootReferrer( RootReferrer rootRef, 
        DisplayStyles options, NameProvider nameProvider )
    {
        string rootName;
        ManagedType rootType;
        switch( rootRef.RootType )
        {
            case RootType.Static:
                {
                    StaticRootReferrer staticRef = (StaticRootReferrer)rootRef;
                    rootName = staticRef.Field.Name;
                    rootType = staticRef.Type;
                    break;
                }
            case RootType.GCHandle:
                {
                    GCHandleRootReferrer gcHandleRef = (GCHandleRootReferrer)rootRef;
                    string gcHandleIdText = gcHandleRef.GcHandleInstanceId.ToString( string.Empty, CultureHelper.FormatCulture );
                    string gcHandleFlagsText = RootReferrer.GetRootFlagsText( CultureHelper.UICulture, gcHandleRef.RootFlags, false );
                    string rootFlagsName;
                    if( gcHandleFlagsText.Length > 0 )
                        rootFlagsName = string.Format( CultureHelper.FormatCulture, "<{0} GCHandle>", gcHandleFlagsText );
                    else
                        rootFlagsName = "<GCHandle>";
                    // The GCHandle case builds its own result and returns here, so it never
                    // reaches the name-and-type formatting after the switch.
                    if( options == DisplayStyles.Compact )
                        return gcHandleIdText + "\r\n" + rootFlagsName;
                    else
                        return gcHandleIdText + " - " + rootFlagsName;
                }
            case RootType.FunctionVisited:
            case RootType.FunctionReferrer:
            case RootType.FunctionLocal:
                {
                    MethodRootReferrer methodRef = (MethodRootReferrer)rootRef;
                    FunctionStringOptions options2;
                    if( options == DisplayStyles.SingleLine )
                        options2 = FunctionStringOptions.ShowReturnType;
                    else
                        options2 = FunctionStringOptions.ShowParameterNames;

                    rootName = methodRef.Function.ToString( 
                        CultureHelper.FormatCulture, options2, SyntaxLanguage.CSharp );
                    rootType = methodRef.Type;
                    break;
                }
            default:
                return rootRef.Text;
        }

        if( options == DisplayStyles.Compact )
        {
            string rootTypeName = GetDerivedFromName( rootType, nameProvider );
            return rootName + "\r\n" + rootTypeName;
        } else
        {
            string rootTypeName = GetDerivedFromName( rootType, nameProvider );
            return rootName + " - " + rootTypeName;
        }
    }

    /// <summary>
    /// Shorter name than GetFullTypeName: member class namespaces are left out.
    /// </summary>
    internal static string GetDerivedFromName( ManagedType type, NameProvider nameProvider )
    {
        if( type == null )
        {
            return string.Empty;
        }
        return nameProvider.GetName( type,
            TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowGlobalNamespace | TypeNameOptions.ShowMemberClasses);
    }

    internal static FormattedText BuildTypeTooltip( ManagedType type, ProfilerSession session, bool includeType, 
        NameProvider nameProvider )
    {
        FormattedTextWriter detailsText = new FormattedTextWriter();

        if( includeType )
        {
            detailsText.AppendFixed( "<span style=\"white-space:nowrap\">Type: " );
            detailsText.AppendEncoded( GetFullTypeName( type, nameProvider ) );
            detailsText.AppendFixed( "<br /></span>" );
        }

        String assemblyName = "<Unknown>";
        if( type.Assembly != null && !String.IsNullOrEmpty( type.Assembly.FullName ) )
        {
            try
            {
                AssemblyName name = new AssemblyName( type.Assembly.FullName );

                assemblyName = name.Name;
                // new Version() is 0.0, so a zero version is left off the assembly text.
                if( name.Version != new Version() )
                    assemblyName += ", v" + name.Version.ToString();
            }
            catch( Exception )
            {
                //problem parsing full assembly name
            }
        }
        detailsText.AppendFixed( "<span style=\"white-space:nowrap\">Assembly: " );
        detailsText.AppendEncoded( assemblyName );
        detailsText.AppendFixed( "<br /></span>" );

        detailsText.AppendFixed( "<span style=\"white-space:nowrap\">Derived from: " );
        detailsText.AppendEncoded( NameFormatter.GetTypeDetail( type, session ) );
        detailsText.AppendFixed( "</span>" );

        return FormattedText.FromHtml( detailsText.ToString() );
    }

#region Analysis

    /// <summary>
    /// Replaced or set to null by LoadAnalysisInfo; null means no analysis results, and every
    /// analysis lookup then returns null.
    /// </summary>
    AnalysisIssueCache analysisIssueCache;

    /// <summary>
    /// After the base collapse, the new graph's per-node issue levels are added to the current
    /// cache, if one exists.
    /// </summary>
    protected override void OnGraphCollapsed( CollapsedRootGraph<TypeInstanceId> graph, AsyncWorkerBase worker )
    {
        base.OnGraphCollapsed( graph, worker );

        AnalysisIssueCache storedAnalysisInfo = analysisIssueCache;
        if( storedAnalysisInfo != null )
        {
            storedAnalysisInfo.AddCollapsedInstanceIssues( (CollapsedInstanceRootGraph)graph );
        }
    }

    internal AnalysisInfoLevel? GetAnalysisInfoLevel( GraphNode<TypeInstanceId> node )
    {
        AnalysisIssueCache storedAnalysisInfo = analysisIssueCache;
        if( storedAnalysisInfo != null )
        {
            return storedAnalysisInfo.GetInstanceIssueLevel( node );
        } else
        {
            return null;
        }
    }

    internal AnalysisIssueList GetAnalysisIssues( GraphNode<TypeInstanceId> node )
    {
        AnalysisIssueCache storedAnalysisInfo = analysisIssueCache;
        if( storedAnalysisInfo != null )
        {
            return storedAnalysisInfo.GetNodeIssues( node );
        } else
        {
            return null;
        }
    }

    /// <summary>
    /// Wraps a graph node as an instance filter: an instance is included only if the node contains
    /// it. Every type check returns false and the call-stack flags are the default.
    /// GetCombinedNodeIssues uses it to ask the analysis result for issues among a node's
    /// instances.
    /// </summary>
    private sealed class InstancesNodeFilter : ITypeInstancesFilter
    {
        private readonly IInstancesNode node;

        internal InstancesNodeFilter( IInstancesNode node )
        {
            this.node = node;
        }

        public TypeInstancesFilterDefinition Definition
        {
            get { return null; }
        }

        public bool IsInstanceIncluded( TypeInstanceId instanceId, ManagedType type, CallStack callStack, int size )
        {
            return node.ContainsInstance( instanceId );
        }

        public bool IncludesAllInstances
        {
            get { return true; }
        }

        public bool IsTypeIncluded( ManagedType type )
        {
            return false;
        }

        public bool HasTypeExclusions
        {
            get { return false; }
        }

        public bool IsTypeExcluded( ManagedType type )
        {
            return false;
        }

        public PartialTypeCallStackFlags IsAllocationIncluded( ManagedType type, CallStack callStack, PartialTypeCallStackInfo callStackInfo )
        {
            return default( PartialTypeCallStackFlags );
        }

        public PartialTypeCallStackFlags DefaultCallStackFlags
        {
            get { return default( PartialTypeCallStackFlags ); }
        }
    }

    /// <summary>
    /// Cache of analysis answers for one AnalysisResult. Node levels are filled in by collapse;
    /// issue lists are filled in on first lookup. Each dictionary is locked on itself for every
    /// read and write.
    /// </summary>
    private sealed class AnalysisIssueCache
    {
        private readonly Dictionary<TypeInstanceId, AnalysisIssueList> instanceIssues;
        private readonly Dictionary<CombinedGraphNode<TypeInstanceId>, AnalysisIssueList> combinedNodeIssues;
        private readonly IDictionary<GraphNode<TypeInstanceId>, AnalysisInfoLevel> nodeIssueLevels;
        private readonly AnalysisResult analysisResult;

        internal AnalysisIssueCache( AnalysisResult analysisResult )
        {
            instanceIssues = new Dictionary<TypeInstanceId, AnalysisIssueList>();
            combinedNodeIssues = new Dictionary<CombinedGraphNode<TypeInstanceId>, AnalysisIssueList>();
            nodeIssueLevels = new Dictionary<GraphNode<TypeInstanceId>, AnalysisInfoLevel>();
            this.analysisResult = analysisResult;
        }

        internal void AddCollapsedInstanceIssues( CollapsedInstanceRootGraph graph )
        {
            // Asks the analysis result for issue levels keyed by graph node, mapping each instance
            // id to its node through the collapsed graph's indexer.
            IDictionary<GraphNode<TypeInstanceId>, AnalysisInfoLevel> levels = analysisResult.GetInstancesIssueLevels<GraphNode<TypeInstanceId>>(
                new InstanceKeyProvider<GraphNode<TypeInstanceId>>( id => ( (CollapsedRootGraph<TypeInstanceId>)graph )[id] ) );

            // Entries are overwritten for nodes that appear again and are never removed, so levels
            // from earlier collapses stay until the cache is replaced.
            lock( nodeIssueLevels )
            {
                foreach( KeyValuePair<GraphNode<TypeInstanceId>, AnalysisInfoLevel> pair in levels )
                {
                    nodeIssueLevels[pair.Key] = pair.Value;
                }
            }
        }

        internal AnalysisInfoLevel? GetInstanceIssueLevel( GraphNode<TypeInstanceId> node )
        {
            lock( nodeIssueLevels )
            {
                AnalysisInfoLevel level;
                if( nodeIssueLevels.TryGetValue( node, out level ) )
                    return level;
            }
            return null;
        }

        internal AnalysisIssueList GetNodeIssues( GraphNode<TypeInstanceId> node )
        {
            // Single-instance nodes are looked up by instance id, combined nodes by the node
            // itself; any other node kind has no issue list.
            InstanceGraphNode instanceNode = node as InstanceGraphNode;
            if( instanceNode != null )
            {
                return GetInstanceIssues( instanceNode.ItemId );
            }

            CombinedGraphNode<TypeInstanceId> combinedNode = node as CombinedGraphNode<TypeInstanceId>;
            if( combinedNode != null )
            {
                return GetCombinedNodeIssues( combinedNode );
            }

            return null;
        }

        /// <summary>
        /// The cache is checked under the lock, but issues are computed outside it. The lock is
        /// taken again before storing, and if another thread stored a value first, that value wins.
        /// A null list is stored too, so instances without issues are not queried again. When
        /// analysisResult is null, nothing is stored.
        /// </summary>
        private AnalysisIssueList GetInstanceIssues( TypeInstanceId instanceId )
        {
            AnalysisIssueList issues = null;
            AnalysisIssueList cachedIssues;
            bool isCached;
            lock( instanceIssues )
            {
                isCached = instanceIssues.TryGetValue( instanceId, out cachedIssues );
            }

            if( isCached )
            {
                issues = cachedIssues;
            } else
            {
                AnalysisResult result = analysisResult;
                if( result != null )
                {
                    FoundAnalysisIssue[] foundIssues = result.GetInstanceIssues( instanceId );
                    if( foundIssues != null && foundIssues.Length > 0 )
                    {
                        issues = new AnalysisIssueList( foundIssues );
                    }

                    lock( instanceIssues )
                    {
                        if( instanceIssues.TryGetValue( instanceId, out cachedIssues ) )
                            issues = cachedIssues;
                        else
                            instanceIssues.Add( instanceId, issues );
                    }
                }
            }

            return issues;
        }

        /// <summary>
        /// Same check, compute and re-check pattern as GetInstanceIssues, keyed by the combined
        /// node. A node that is not an IInstancesNode returns null and nothing is cached for it.
        /// </summary>
        private AnalysisIssueList GetCombinedNodeIssues( CombinedGraphNode<TypeInstanceId> node )
        {
            IInstancesNode instancesNode = node as IInstancesNode;
            if( instancesNode == null )
            {
                return null;
            }

            AnalysisIssueList issues = null;
            AnalysisIssueList cachedIssues;
            bool isCached;
            lock( combinedNodeIssues )
            {
                isCached = combinedNodeIssues.TryGetValue( node, out cachedIssues );
            }

            if( isCached )
            {
                issues = cachedIssues;
            } else
            {
                AnalysisResult result = analysisResult;
                if( result != null )
                {
                    FoundAnalysisIssue[] foundIssues = result.GetFilterIssues( new InstancesNodeFilter( instancesNode ) );
                    if( foundIssues != null && foundIssues.Length > 0 )
                    {
                        issues = new AnalysisIssueList( foundIssues );
                    }

                    lock( combinedNodeIssues )
                    {
                        if( combinedNodeIssues.TryGetValue( node, out cachedIssues ) )
                            issues = cachedIssues;
                        else
                            combinedNodeIssues.Add( node, issues );
                    }
                }
            }

            return issues;
        }
    }
    #endregion
}
}
