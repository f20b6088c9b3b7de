/*
 * Part of the instance root graph view that keeps the selected and target instances, builds edge
 * labels and node text for the collapsed graph, and works out in the background which instances
 * the graph's nodes hold. LaunchCalculateHeldInstances cancels any running calculation and
 * captures the comparison, the graph and prevGraphState. It then runs DoCalculateHeldInstances
 * under the comparison's read lock. The completion callback keeps a result only if its operation
 * is still the current one and the result is a different object, then turns it into related
 * instance sets and refreshes. Those sets wait in relatedInstancesSets until
 * ApplyPendingRelatedSets hands them to the collapsed graph and clears the field, which is what
 * HasPendingRelatedInstances reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

    using GaltaVan;
    using GaltaVan.Diagnostics;
    using GaltaVan.Application;
    using GaltaVan.Collections;
    using GaltaVan.Collections.Generic;
    using GaltaVan.Profiler;
    using GaltaVan.Presenters;
    using GaltaVan.Application.NetMemProfiler;
    using GaltaVan.Threading;
    using GaltaVan.Drawing;

    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Profiler.Memory.Graph;
    using GaltaVan.Drawing.Layouts;
    using GaltaVan.UI.Layouts;
namespace ProfilerUi
{
public partial class InstanceRootGraphView 
{
    TypeInstanceId selectedInstance;
    ICollection<TypeInstanceId> selectedInstances;
    TypeInstanceId targetInstance;
    ICollection<TypeInstanceId> targetInstances;

    /// <summary>
    /// Last result of the held-instances calculation. It is passed to the next run as a baseline so
    /// origin nodes whose keys are unchanged reuse their sets. It is replaced only when a run
    /// returns a different object.
    /// </summary>
    HeldInstancesResult prevGraphState;
    /// <summary>
    /// Sets waiting to be applied to the collapsed graph; non-null means HasPendingRelatedInstances
    /// is true, and ApplyPendingRelatedSets sets it back to null after applying.
    /// </summary>
    ICollection<RelatedInstancesSet> relatedInstancesSets;
    /// <summary>
    /// Element type handed to AssignRelatedInstancesSets with the pending sets; the completion
    /// callback sets it to Referrers.
    /// </summary>
    GraphElementType relatedInstanceElement;

    /// <summary>
    /// Both fields are assigned before RebuildInstanceGraph runs, so the rebuild sees the new
    /// instance and collection together.
    /// </summary>
    internal void SetSelectedInstances( TypeInstanceId instanceId, ICollection<TypeInstanceId> instances )
    {
        selectedInstance = instanceId;
        selectedInstances = instances;
        RebuildInstanceGraph();
    }

    /// <summary>
    /// Same pattern as SetSelectedInstances: store the target instance and collection, then
    /// rebuild.
    /// </summary>
    internal void SetTargetInstances( TypeInstanceId instanceId, ICollection<TypeInstanceId> instances )
    {
        targetInstance = instanceId;
        targetInstances = instances;
        RebuildInstanceGraph();
    }

    /// <summary>
    /// Reloads the analysis issue cache first, then calls RetrieveRelatedInstancesSets.
    /// </summary>
    protected internal override void RefreshAnalysisState()
    {
        LoadAnalysisInfo();
        RetrieveRelatedInstancesSets();
    }

    /// <summary>
    /// Each call builds a new cache, dropping every issue list and level cached so far. With no
    /// analysis results the cache becomes null, and GetAnalysisInfoLevel and GetAnalysisIssues then
    /// return null.
    /// </summary>
    private void LoadAnalysisInfo()
    {
        AnalysisResult analysisResult = ProfilerCommandControl.Results;

        if( analysisResult != null )
        {
            analysisIssueCache = new AnalysisIssueCache( analysisResult );
        }
        else
        {
            analysisIssueCache = null;
        }
    }

    /// <summary>
    /// Edges from a root node take their label from the root: a static root gives its field name. A
    /// GCHandle root gives the flags text plus "GCHandle reference" in SingleLine style and an
    /// empty string otherwise. Other root kinds get an empty label. Ordinary edges use their edge
    /// data: for example, common field F with 3 references gives "F\r\n(3 references)" in Compact
    /// style and "F (3 references)" otherwise. No field and 1 reference gives "(1 references)".
    /// </summary>
    protected internal override string GetEdgeLabel( CollapsedRootGraph<TypeInstanceId> graph,
        GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId> toNode, DisplayStyles options )
    {
        RootGraphNode<TypeInstanceId> rootNode = fromNode as RootGraphNode<TypeInstanceId>;
        if( rootNode != null )
        {
            // A RootGraphNode without a Root is treated as a broken graph and throws rather than
            // producing a label.
            if( rootNode.Root == null )
                throw new InvalidOperationException( "Root node is missing root" );

            StaticRootReferrer staticRef = rootNode.Root as StaticRootReferrer;
            if( staticRef != null )
            {
                if( staticRef.Field == null )
                    throw new InvalidOperationException( "Static root is missing field" );
                return staticRef.Field.Name;
            }

            GCHandleRootReferrer gcHandleRef = rootNode.Root as GCHandleRootReferrer;
            if( gcHandleRef != null )
            {
                if( options == DisplayStyles.SingleLine )
                {
                    string flagsText = RootReferrer.GetRootFlagsText( CultureHelper.UICulture, gcHandleRef.RootFlags, false );
                    if( flagsText.Length > 0 )
                        return flagsText + " GCHandle reference";
                    return "GCHandle reference";
                }
                return string.Empty;
            }
        } else if( fromNode != null && toNode != null )
        {
            // The direct cast throws if the edge data is some other type; missing edge data yields
            // an empty label.
            InstanceGraphEdgeData edgeData = (InstanceGraphEdgeData)graph.GetEdgeData( new GraphEdgeKey<TypeInstanceId>( fromNode, toNode ) );
            if( edgeData != null )
            {
                int? referencesCount = edgeData.ReferencesCount;
                StructuredField commonField = edgeData.CommonField;
                string label = string.Empty;
                if( commonField != null )
                {
                    label = NameFormatter.GetFieldText( typeMetadataContext, commonField, false );
                    // referencesCount is nullable, so a null count fails this test and the label
                    // is just the field text.
                    if( referencesCount > 1 )
                    {
                        if( options == DisplayStyles.Compact )
                            label += "\r\n";
                        else
                            label += " ";
                        label += string.Format( CultureHelper.FormatCulture, "({0:N0} references)", referencesCount.Value );
                    }
                } else if( referencesCount > 0 )
                {
                    label = string.Format( CultureHelper.FormatCulture, "({0:N0} references)", referencesCount.Value );
                }
                return label;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Labels an edge "Property" when the innermost part of its common field is a pseudo field;
    /// edges with no data or no common field get no kind label.
    /// </summary>
    protected internal override GraphNodeLabel GetEdgeKind( CollapsedRootGraph<TypeInstanceId> graph,
        GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId> toNode )
    {
        InstanceGraphEdgeData edgeData = (InstanceGraphEdgeData)graph.GetEdgeData( new GraphEdgeKey<TypeInstanceId>( fromNode, toNode ) );
        if( edgeData != null )
        {
            StructuredField commonField = edgeData.CommonField;
            if( commonField != null && commonField.MostNestedField.IsPseudoField )
            {
                return new GraphNodeLabel( "Property" );
            }
        }
        return null;
    }

    protected override bool HasPendingRelatedInstances
    {
        get { return relatedInstancesSets != null; }
    }

    /// <summary>
    /// The calculation currently in flight; the completion callback compares against it so results
    /// from cancelled or superseded runs are dropped.
    /// </summary>
    AsyncOp calculateRelatedInstancesOp;

    private void LaunchCalculateHeldInstances()
    {

        if( calculateRelatedInstancesOp != null )
        {
            //cancel any current calculation
            calculateRelatedInstancesOp.Cancel();
            calculateRelatedInstancesOp = null;
        }

        // With no root instances nothing is launched, and prevGraphState and the pending sets are
        // left as they are.
        if( rootInstances.Count > 0 )
        {
            // Copies into locals so the worker and callback use the values from launch time even
            // if the fields are replaced while the calculation runs.
            ProfilerComparison comparison = comparisonSession;
            CollapsedRootGraph<TypeInstanceId> currentGraph = graph;
            HeldInstancesResult prevState = prevGraphState;

            calculateRelatedInstancesOp = comparison.ExecuteAsync<HeldInstancesResult>(
                null,
                worker => DoCalculateHeldInstances( comparison, currentGraph, prevState, worker ),
                op =>
                {
                    // Reference comparison: if a newer launch has replaced the field, this
                    // callback does nothing.
                    if( (object)op == calculateRelatedInstancesOp )
                    {
                        calculateRelatedInstancesOp = null;
                        // A result identical to prevState means no origin node changed, so nothing
                        // is refreshed. A null result (graph not collapsed into nodes and edges)
                        // clears prevGraphState without producing any sets.
                        if( op.HasResult && op.Result != prevState )
                        {
                            prevGraphState = op.Result;
                            if( prevGraphState != null )
                            {
                                relatedInstancesSets = CalculateRelatedInstanceTypes( prevGraphState );
                                relatedInstanceElement = GraphElementType.Referrers;
                                RefreshInstanceGraph();
                            }
                        }
                    }
                } );
        }
    }

    /// <summary>
    /// mainInstances holds what the root instances hold. nodeInstances maps each origin node key to
    /// what that node holds, or to null when all its instances were already in the main set.
    /// NonOwnedHeldInstances is the main set with every node's held set removed.
    /// </summary>
    private sealed class HeldInstancesResult
    {
        internal readonly InstanceSet mainInstances;
        internal readonly InstanceSet NonOwnedHeldInstances;
        internal readonly Dictionary<object, InstanceSet> nodeInstances;

        internal HeldInstancesResult(
            InstanceSet mainInstances,
            InstanceSet heldInstances,
            Dictionary<object, InstanceSet> nodeInstances )
        {
            this.mainInstances = mainInstances;
            NonOwnedHeldInstances = heldInstances;
            this.nodeInstances = nodeInstances;
        }
    }

    /// <summary>
    /// The main held set is reused from the previous state or computed from rootInstances. Each
    /// origin node either reuses its previous set, matched by NodeKey, or has one computed from its
    /// instances that are not already in the main set. Every node set is then removed from
    /// excludingSet. Returning the previous object itself tells the caller that nothing changed.
    /// </summary>
    private HeldInstancesResult DoCalculateHeldInstances(
        ProfilerComparison comparison,
        CollapsedRootGraph<TypeInstanceId> graph, HeldInstancesResult prevGraphState,
        AsyncWorkerBase worker )
    {
        GraphElementType collapsedContents = graph.CollapsedContents;
        // Both GraphNodes and Edges must be among the collapsed contents; otherwise no calculation
        // is done and null is returned.
        if( ( collapsedContents & GraphElementType.GraphNodes ) == 0
            || ( collapsedContents & GraphElementType.Edges ) == 0 )
        {
            return null;
        }


        // The read lock spans the whole calculation, and the finally block releases it even when
        // the worker throws or is cancelled.
        comparison.EnterRead();
        try
        {
            ComparisonHelpers.HeldInstancesCalculator calculator = new GaltaVan.Profiler.Memory.ComparisonHelpers.HeldInstancesCalculator(comparison, worker);

            // Reused main sets are carried unchanged into the new result as well.
            InstanceSet mainHeldInstances = prevGraphState != null ? prevGraphState.mainInstances : null;
            if( mainHeldInstances == null )
            {
                mainHeldInstances = comparison.CreateInstanceSet();
                calculator.CalculateHeldInstances(rootInstances, mainHeldInstances, false);
            }
            
            // excludingSet is built from mainHeldInstances and ends up as the new result's
            // NonOwnedHeldInstances once the node sets have been subtracted.
            InstanceSet excludingSet = comparison.CreateInstanceSet(mainHeldInstances);

            Dictionary<object, InstanceSet> nodeInstances = new Dictionary<object, InstanceSet>();

            Dictionary<object, InstanceSet> prevInstances = null;
            if( prevGraphState != null )
            {
                // Works on a new dictionary, so removing matched keys leaves prevGraphState's map
                // untouched. Keys still left after the loop belong to nodes that are no longer in
                // the graph.
                prevInstances = new Dictionary<object, InstanceSet>( prevGraphState.nodeInstances );
            }

            bool changed = false;
            List<TypeInstanceId> referrers = new List<TypeInstanceId>();
            foreach( GraphNode<TypeInstanceId> node in graph.AllItemNodes )
            {
                // Only origin nodes get held sets; other nodes are skipped entirely.
                if( node.IsOrigin )
                {
                    InstanceSet prevNodeInstances = null;
                    bool foundPrevInstances = false;
                    if( prevInstances != null )
                    {
                        foundPrevInstances = prevInstances.TryGetValue( node.NodeKey, out prevNodeInstances );
                        if( foundPrevInstances )
                            prevInstances.Remove( node.NodeKey );
                    }
                    // A node with no previous entry is new, which marks the result as changed and
                    // forces a calculation for it.
                    if( !foundPrevInstances )
                    {
                        changed = true;
                        
                        InstanceCollapsedGraphNode collapsedNode = node as InstanceCollapsedGraphNode;
                        if( collapsedNode != null )
                        {
                            foreach( TypeInstanceId id in collapsedNode.Instances )
                            {
                                // Instances already held by the root instances are left out, so
                                // the node's set holds only what it adds beyond the main set.
                                if( !mainHeldInstances.Contains( id ) )
                                {
                                    referrers.Add( id );
                                }
                            }
                        } else
                        {
                            // Any origin node that is not a collapsed node must be an
                            // InstanceGraphNode; the cast throws otherwise.
                            InstanceGraphNode instanceNode = (InstanceGraphNode)node;
                            if( !mainHeldInstances.Contains( instanceNode.SingleInstance ) )
                            {
                                referrers.Add( instanceNode.SingleInstance );
                            }
                        }


                        // If every instance was filtered out, prevNodeInstances stays null and
                        // null is stored for this node.
                        if( referrers.Count > 0 )
                        {
                            prevNodeInstances = comparison.CreateInstanceSet();
                            calculator.CalculateHeldInstances( referrers, prevNodeInstances, false );
                        }

                        // The list is reused for the next node, so it must be emptied here.
                        referrers.Clear();
                    }

                    if( prevNodeInstances != null )
                    {
                        excludingSet.ExceptWith( prevNodeInstances );
                    }
                    // Dictionary.Add throws if two origin nodes share a NodeKey.
                    nodeInstances.Add( node.NodeKey, prevNodeInstances );
                }
            }
            // Example: previous nodes A and B, graph still has A and B. Both are found and
            // removed, nothing changed, so the old state is returned. If the graph has only A, B
            // is left over and a new result is built. If C was added, changed is true.
            if( !changed && prevInstances != null && prevInstances.Count == 0 )
                return prevGraphState;
            else
                return new HeldInstancesResult( mainHeldInstances, excludingSet, nodeInstances );
        }
        finally
        {
            comparison.LeaveRead();
        }
    }

    /// <summary>
    /// Walks the visible edges between the node and its reference nodes, summing their
    /// ReferencesCount and narrowing their fields to one shared field. Example: fields a[0] then
    /// a[1] differ, so sameTypeHierarchy becomes false. They still match when the index is ignored,
    /// so the result is a with array indices removed. A field b instead makes the result null, and
    /// it stays null. Non-instance nodes give a null field and a count of 0.
    /// </summary>
    private StructuredField GetCommonEdgesField( 
        CollapsedRootGraph<TypeInstanceId> graph, GraphNode<TypeInstanceId> node,
        bool excludeExtraReferences, out int? edgeCount )
    {
        if( node == null )
        {
            edgeCount = null;
            return null;
        }

        StructuredField commonField = null;
        bool commonFieldInitialized = false;
        bool sameTypeHierarchy = true;
        // Nullable sum: one edge with a null ReferencesCount makes the total null, and it stays
        // null through later additions.
        int? commonEdgeCount = 0;

        IInstancesNode instanceNode = node as IInstancesNode;
        if( instanceNode != null )
        {
            //Determine if all references to the root instances are the same field
            ICollection<GraphNode<TypeInstanceId>> referenceNodes = graph.GetReferenceNodes( node );
            if( referenceNodes != null )
            {
                foreach( GraphNode<TypeInstanceId> prevNode in referenceNodes )
                {
                    GraphEdgeKey<TypeInstanceId> key = new GraphEdgeKey<TypeInstanceId>( node, prevNode );
                    if( IsEdgeVisible( graph, key ) )
                    {
                        InstanceGraphEdgeData edgeData = graph.GetEdgeData( key ) as InstanceGraphEdgeData;
                        commonEdgeCount += edgeData.ReferencesCount;
                        if( !commonFieldInitialized )
                        {
                            // The first visible edge's field seeds the comparison, even when it is
                            // null; a null seed is never replaced.
                            commonField = edgeData.CommonField;
                            commonFieldInitialized = true;
                        } else
                        {
                            if( commonField != null )
                            {
                                if( sameTypeHierarchy && !commonField.Equals( edgeData.CommonField ) )
                                    sameTypeHierarchy = false;

                                if( !sameTypeHierarchy && !commonField.EqualsIgnoreIndex( edgeData.CommonField ) )
                                {
                                    commonField = null;
                                }
                            }
                        }
                    }
                }
            }
        }

        if( commonField != null && !sameTypeHierarchy )
        {
            commonField = commonField.RemoveArrayIndices();
        }

        edgeCount = commonEdgeCount;
        return commonField;
    }

    /// <summary>
    /// Builds one Referrers set for each origin node whose held set is non-empty, plus one for the
    /// non-owned remainder when that is non-empty; null and empty sets are skipped.
    /// </summary>
    private static ICollection<RelatedInstancesSet> CalculateRelatedInstanceTypes( HeldInstancesResult results )
    {
        List<RelatedInstancesSet> relatedInstances = new List<RelatedInstancesSet>();
        foreach( InstanceSet set in results.nodeInstances.Values )
        {
            if( set != null && set.Count > 0 )
            {
                relatedInstances.Add( new RelatedInstancesSet() { ElementType = GraphElementType.Referrers, Set = set } );
            }
        }

        if( results.NonOwnedHeldInstances != null && results.NonOwnedHeldInstances.Count > 0 )
        {
            relatedInstances.Add( new RelatedInstancesSet() { ElementType = GraphElementType.Referrers, Set = results.NonOwnedHeldInstances } );
        }

        return relatedInstances;
    }

    /// <summary>
    /// Sorts edge sources by membership. An id in modifiable and visible is owned; in modifiable
    /// only it is missing-owned. In visible only it is missing-non-owned; in neither it is
    /// missing-missing. Ids only in modifiable are not-owned. Example: all {1,2,3}, visible {1,3},
    /// modifiable {1,2,4}: 1 owned, 2 missing-owned, 3 missing-non-owned, 4 not-owned. Empty groups
    /// produce no set.
    /// </summary>
    private ICollection<RelatedInstancesSet> CalculateRelatedInstances( 
        TypeInstanceId nodeId, ICollection<TypeInstanceId> visibleNodeEdgeSources, 
        ICollection<TypeInstanceId> allNodeEdgeSources, ICollection<TypeInstanceId> modifiableNodeEdgeSources )
    {
        ProfilerComparison session = comparisonSession;
        InstanceSet ownedHeldInstances = session.CreateInstanceSet();
        InstanceSet notOwnedHeldInstances = session.CreateInstanceSet();
        InstanceSet missingOwnedHeldInstances = session.CreateInstanceSet();
        InstanceSet missingMissingHeldInstances = session.CreateInstanceSet();
        InstanceSet missingNonOwnedHeldInstances = session.CreateInstanceSet();
        foreach( TypeInstanceId id in allNodeEdgeSources )
        {
            // nodeId is skipped only here; the second loop can still put it in the not-owned set
            // if it is modifiable but absent from allNodeEdgeSources.
            if( id == nodeId )
                continue;
            if( modifiableNodeEdgeSources.Contains( id ) )
            {
                if( visibleNodeEdgeSources.Contains( id ) )
                {
                    ownedHeldInstances.Add( id );
                }
                else
                {
                    missingOwnedHeldInstances.Add( id );
                }
            } else
            {
                if( visibleNodeEdgeSources.Contains( id ) )
                {
                    missingNonOwnedHeldInstances.Add( id );
                }
                else
                {
                    missingMissingHeldInstances.Add( id );
                }
            }
        }

        foreach( TypeInstanceId id in modifiableNodeEdgeSources )
        {
            if( !allNodeEdgeSources.Contains( id ) )
            {
                notOwnedHeldInstances.Add( id );
            }
        }

        List<RelatedInstancesSet> relatedInstances = new List<RelatedInstancesSet>();
        if( ownedHeldInstances.Count > 0 )
        {
            relatedInstances.Add(
                new RelatedInstancesSet() { ElementType = GraphElementType.Instances | GraphElementType.Referrers, Set = ownedHeldInstances } );
        }

        if( missingNonOwnedHeldInstances.Count > 0 )
        {
            relatedInstances.Add(
                new RelatedInstancesSet() { ElementType = GraphElementType.Referrers, Set = missingNonOwnedHeldInstances } );
        }

        if( missingOwnedHeldInstances.Count > 0 )
        {
            relatedInstances.Add(
                new RelatedInstancesSet() { ElementType = GraphElementType.Instances | GraphElementType.MissingInstances, Set = missingOwnedHeldInstances } );
        }

        if( missingMissingHeldInstances.Count > 0 )
        {
            relatedInstances.Add(
                new RelatedInstancesSet() { ElementType = GraphElementType.MissingInstances, Set = missingMissingHeldInstances } );
        }

        if( notOwnedHeldInstances.Count > 0 )
        {
            relatedInstances.Add(
                new RelatedInstancesSet() { ElementType = GraphElementType.Instances, Set = notOwnedHeldInstances } );
        }

        return relatedInstances;
    }

    /// <summary>
    /// Runs the next level of non-shortest root paths asynchronously; the description counts from
    /// one, so HotPathLevel 0 shows "level 1".
    /// </summary>
    protected override AsyncOp ExecuteRootPathSearch( RootGraph<TypeInstanceId> graph )
    {
        RootGraphBuilder builder = new RootGraphBuilder( comparisonSession, profilerEvaluator, (InstanceRootGraph)graph );
        string opDesc = String.Format( CultureHelper.FormatCulture, "Retrieving root path hot references - level {0}", graph.HotPathLevel + 1 );
        return comparisonSession.ExecuteAsync(
            new OperationInfo( opDesc ),
            builder.AddNextLevelNonShortestPaths );

    }

    #region Collapsing
    /// <summary>
    /// Collapse limits are fixed here: root nodes collapse, root paths are kept up to height 40 and
    /// layers up to 12 nodes wide.
    /// </summary>
    protected override CollapsedRootGraph<TypeInstanceId> CreateCollapsedGraph( RootGraph<TypeInstanceId> graph )
    {
        return new CollapsedInstanceRootGraph( comparisonSession, (InstanceRootGraph)graph,
            new CollapseSettings() { CollapseRootNodes = true, MaxShortestRootPathHeight = 40, MaxLayerWidth = 12 } );
    }
    #endregion

    protected override RootGraph<TypeInstanceId> CreateRootGraph( TypeInstanceId rootInstance, Object focusedRowId )
    {
        return new InstanceRootGraph( rootInstance, focusedRowId );
    }

    /// <summary>
    /// A node with both static fields and methods is labelled "Field", since static fields are
    /// checked first.
    /// </summary>
    protected override GraphNodeLabel GetCollapsedNodeKind( RootCollapsedGraphNode<TypeInstanceId> node )
    {
        if( node.StaticFieldsCount > 0 )
            return new GraphNodeLabel( "Field" );
        else if( node.MethodsCount > 0 )
            return new GraphNodeLabel( "Method" );
        else
            return null;
    }

    /// <summary>
    /// A single type shows that type's name, with member class namespaces outside Compact style.
    /// Compact style with several types returns early with a per-type breakdown and no size. Other
    /// styles show "N types". Example, Compact with A:5, B:3, C:1, D:1 (10 instances): "5 instances
    /// (A)\r\n3 instances (B)\r\n+ 2 instances (2 types)".
    /// </summary>
    protected override string GetCombinedNodeText( CombinedGraphNode<TypeInstanceId> node, DisplayStyles options )
    {
        IInstancesNode instancesNode = (IInstancesNode)node;
        System.Collections.Generic.IDictionary<ManagedType, CollapsedInstancesData> counts = 
            instancesNode.GetCollapsedTypes( comparisonSession );

        int actualCount = instancesNode.InstancesCount;
        long? actualSize = instancesNode.BytesCount;
        string instancesText = string.Format( CultureHelper.FormatCulture, "{0:N0} instances", actualCount );
        string sizeText = actualSize != null ? string.Format( CultureHelper.FormatCulture, "{0:N0} bytes", actualSize ) : string.Empty;

        string typesText;
        
        if( counts.Count == 1 )
        {
            IEnumerator<ManagedType> instancesEnum = counts.Keys.GetEnumerator();
            instancesEnum.MoveNext();
            ManagedType firstType = instancesEnum.Current;
            
            if( options == DisplayStyles.Compact )
                typesText = typeMetadataContext.GetName( firstType, 
                    TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace );
            else
                typesText = typeMetadataContext.GetName( firstType,
                    TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace | TypeNameOptions.ShowMemberClassNamespaces );

        } else if( options == DisplayStyles.Compact )
        {
            KeyValuePair<ManagedType, CollapsedInstancesData>[] countList = Helpers.CollectionHelpers.ToArray( counts );
            Array.Sort( countList, delegate(
                KeyValuePair<ManagedType, CollapsedInstancesData> pair1, KeyValuePair<ManagedType, CollapsedInstancesData> pair2 )
                {
                    // Negating the comparison sorts by descending instance count; equal counts
                    // fall back to comparing the type names.
                    int cmp = -pair1.Value.InstancesCount.CompareTo( pair2.Value.InstancesCount );
                    if( cmp == 0 )
                    {
                        NameProvider nameProvider = typeMetadataContext;
                        string text1 = nameProvider.GetName( pair1.Key,
                            TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace );
                        string text2 = nameProvider.GetName( pair2.Key,
                            TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace );

                        cmp = text1.CompareTo( text2 );
                    }
                    return cmp;
                } );

            ManagedType countType1 = countList[0].Key;
            int count1 = countList[0].Value.InstancesCount;
            ManagedType countType2 = countList[1].Key;
            int count2 =  countList[1].Value.InstancesCount;
            
            if( count1 > 1 )
                typesText = string.Format( CultureHelper.FormatCulture, "{0:N0} instances ({1})", count1, typeMetadataContext.GetName( countType1,
                    TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace ) );
            else  
                typesText = string.Format( CultureHelper.FormatCulture, "1 instance ({0})", typeMetadataContext.GetName( countType1,
                    TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace ) );

            if( count2 > 1 )
                typesText += string.Format( CultureHelper.FormatCulture, "\r\n{0:N0} instances ({1})", count2, typeMetadataContext.GetName( countType2,
                    TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace ) );
            else
                typesText += string.Format( CultureHelper.FormatCulture, "\r\n1 instance ({0})", typeMetadataContext.GetName( countType2,
                    TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace ) );
            // Exactly three types lists the third one too; four or more summarises the rest as the
            // remaining instance count and the number of types past the first two.
            if( counts.Count == 3 )
            {
                ManagedType countType3 = countList[2].Key;
                int count3 = countList[2].Value.InstancesCount;
                if( count3 > 1 )
                    typesText += string.Format( CultureHelper.FormatCulture, "\r\n{0:N0} instances ({1})", count3, typeMetadataContext.GetName( countType3,
                        TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace ) );
                else
                    typesText += string.Format( CultureHelper.FormatCulture, "\r\n1 instance ({0})", typeMetadataContext.GetName( countType3,
                        TypeNameOptions.AbbreviateAssemblyNames | TypeNameOptions.ShowMemberClasses | TypeNameOptions.ShowGlobalNamespace ) );
            }
            else if( counts.Count > 3 )
                typesText += string.Format( CultureHelper.FormatCulture, "\r\n+ {0:N0} instances ({1:N0} types)", actualCount - count1 - count2, counts.Count - 2 );
           
            return typesText;
        } else
        {
            typesText = string.Format( CultureHelper.FormatCulture, "{0:N0} types", counts.Keys.Count );
        }

        // Compact style reaches this point only with a single type, since the several-types branch
        // has already returned. Referrer or missing-instance nodes off the root path then show the
        // byte size instead of the type name when a size is known.
        if( ( node.NodeType & ( GraphElementType.Referrers | GraphElementType.MissingInstances ) ) != 0 && !node.IsRootPathNode
            && options == DisplayStyles.Compact && !String.IsNullOrEmpty( sizeText ) )
            return instancesText + "\r\n" + sizeText;
        else if( options == DisplayStyles.Compact )
            return instancesText + "\r\n" + typesText;
        else
            return instancesText + " - " + typesText;
    }

    /// <summary>
    /// One line per non-zero root category in a fixed order, with a line break inserted only once
    /// text exists. Example: 2 static fields and 3 GC handles gives "2 static fields", a newline,
    /// then "3 GC handles". With every count zero the text is empty.
    /// </summary>
    protected override string GetCollapsedNodeText( RootCollapsedGraphNode<TypeInstanceId> node, DisplayStyles options )
    {
        StringBuilder text = new StringBuilder();
        if( node.StaticFieldsCount > 0 )
        {
            text.AppendFormat( CultureHelper.FormatCulture, "{0:N0} static fields", node.StaticFieldsCount );
        }

        if( node.MethodsCount > 0 )
        {
            if( text.Length > 0 )
                text.Append( Environment.NewLine );
            text.AppendFormat( CultureHelper.FormatCulture, "{0:N0} stack frames", node.MethodsCount );
        }

        if( node.GcHandlesCount > 0 )
        {
            if( text.Length > 0 )
                text.Append( Environment.NewLine );
            text.AppendFormat( CultureHelper.FormatCulture, "{0:N0} GC handles", node.GcHandlesCount );
        }

        if( node.RefCountedGcHandlesCount > 0 )
        {
            if( text.Length > 0 )
                text.Append( Environment.NewLine );
            text.AppendFormat( CultureHelper.FormatCulture, "{0:N0} RefCounted GC handles", node.RefCountedGcHandlesCount );
        }

        if( node.WeakGcHandlesCount > 0 )
        {
            if( text.Length > 0 )
                text.Append( Environment.NewLine );
            text.AppendFormat( CultureHelper.FormatCulture, "{0:N0} weak GC handles", node.WeakGcHandlesCount );
        }

        if( node.FinalizerQueuesCount > 0 )
        {
            if( text.Length > 0 )
                text.Append( Environment.NewLine );
            // The finalizer queue entry is fixed text; its count is not shown.
            text.Append( "<Finalizer queue>" );
        }

        if( node.OtherRootsCount > 0 )
        {
            if( text.Length > 0 )
                text.Append( Environment.NewLine );
            text.AppendFormat( CultureHelper.FormatCulture, "{0:N0} unidentified roots", node.OtherRootsCount );
        }

        return text.ToString();
    }

    /// <summary>
    /// Static roots are labelled "Field" and method roots "Method"; every other root kind gets no
    /// label.
    /// </summary>
    protected override GraphNodeLabel GetRootNodeKind( RootGraphNode<TypeInstanceId> node )
    {
        RootReferrer rootRef = node.Root;
        if( rootRef.RootType == RootType.Static )
        {
            return new GraphNodeLabel( "Field" );
        } else if( rootRef.IsMethodRoot )
        {
            return new GraphNodeLabel( "Method" );
        } else
        {
            return null;
        }
    }

    /// <summary>
    /// Only identified root referrers are returned for the instance.
    /// </summary>
    protected override RootReferrer[] GetRootReferrers( TypeInstanceId instanceId )
    {
        TypeInstance instance = comparisonSession.GetTypeInstance( instanceId );
        return instance.GetIdentifiedRootReferrers();
    }

    /// <summary>
    /// The label is the display name of the node's analysis level; with no cache or no recorded
    /// level there is no label.
    /// </summary>
    protected override GraphNodeLabel GetCombinedNodeAnalysisKind( CombinedGraphNode<TypeInstanceId> node )
    {
        AnalysisInfoLevel? issueLevel = GetAnalysisInfoLevel( node );
        if( issueLevel != null )
            return new GraphNodeLabel( AnalysisLevelNames.GetName( issueLevel.Value ) );
        else
            return null;
    }

    protected override GraphNodeLabel GetNodeAnalysisKind( GraphNode<TypeInstanceId> node )
    {
        AnalysisInfoLevel? issueLevel = GetAnalysisInfoLevel( node );
        if( issueLevel != null )
            return new GraphNodeLabel( AnalysisLevelNames.GetName( issueLevel.Value ) );
        else
            return null;
    }

    protected override void UpdateCollapsedContents( CollapsedRootGraph<TypeInstanceId> graph )
    {
    }

    /// <summary>
    /// Pending sets are applied once and the field is cleared, so a later collapse does not reapply
    /// them; the base implementation then runs in every case.
    /// </summary>
    protected override void ApplyPendingRelatedSets( CollapsedRootGraph<TypeInstanceId> graph, int level, GraphElementType collapsed, AsyncWorkerBase worker )
    {
        if( relatedInstancesSets != null )
        {
            ( (CollapsedInstanceRootGraph)graph ).AssignRelatedInstancesSets( relatedInstancesSets, relatedInstanceElement );
            relatedInstancesSets = null;
        }

        base.ApplyPendingRelatedSets( graph, level, collapsed, worker );
    }
}
}
