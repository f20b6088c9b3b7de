/*
 * Works out whether every reference from one group of instances to another goes through the same
 * field, and counts those references. The public CommonField takes two graph nodes and pulls their
 * instance lists when both are instance nodes. It turns the target list into an instance set
 * through the comparison, then scans each reference field from each source instance into that set.
 * Fields that match only after ignoring array indices still count as common, and the result then
 * has its indices removed. An optional filter, using the root graph taken at construction and
 * ShowEdge, drops references whose edge is absent or hidden.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    using System;
    using System.Collections.Generic;
    using GaltaVan.Profiler.Memory.Graph;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Diagnostics;

    public class InstanceGraphPresenterHelper
    {
        public InstanceGraphPresenterHelper(ProfilerComparison comparison, CollapsedRootGraph<TypeInstanceId> commonTopGraph)
        {
            this.commonTopGraph = commonTopGraph;
            this.comparison = comparison;
            // The root graph is read from the collapsed graph once; edge filtering uses only it.
            this.topGraph = commonTopGraph.RootGraph;
        }

        public StructuredField CommonField(GraphNode<TypeInstanceId> existingNode, GraphNode<TypeInstanceId> newNode, bool removeMismatches, out int? count)
        {
            IInstancesNode existingTypeNode = existingNode as IInstancesNode;
            IInstancesNode newTypeNode = newNode as IInstancesNode;

            // Both nodes must carry instance lists; otherwise count is null rather than 0 and no
            // field is returned.
            if (existingTypeNode != null && newTypeNode != null)
            {
                // The cast selects the overload that builds an instance set from the new node's
                // instances; edge filtering is off on this path.
                return this.CommonField(existingTypeNode.Instances, (IEnumerable<TypeInstanceId>)newTypeNode.Instances, removeMismatches, false, out count);
            }
            else
            {
                count = null;
                return null;
            }
        }

        /// <summary>
        /// Scans references from each existing instance into newAssValues in enumeration order. The
        /// first field becomes the candidate, and any later field that fails EqualFields clears it
        /// for good. count is the number of references scanned after filtering and keeps growing
        /// after the candidate is cleared. Returns null when there are no references, when the
        /// fields disagree, or when the first field is itself null.
        /// </summary>
        private StructuredField CommonField(IEnumerable<TypeInstanceId> existing, ICollection<TypeInstanceId> newAssValues, bool removeMissing, bool removeMismatchingIndices, out int? count)
        {
            ProfilerComparison comparison = this.comparison;
            count = 0;

            StructuredField existingCommonField = null;
            // Becomes true once the first counted reference has supplied the candidate.
            bool first = false;
            // Set by EqualFields when a field matched only after ignoring indices; shared across
            // every comparison in the scan.
            bool hasArrayIndex = false;

            GraphNode<TypeInstanceId> existingTypeNode = null;
            foreach (TypeInstanceId existingInstanceId in existing)
            {
                TypeInstance existingInstance = comparison.GetTypeInstance(existingInstanceId);

                if (removeMismatchingIndices)
                {
                    // Needed only for edge lookups; may be null when the instance has no node in
                    // the root graph.
                    existingTypeNode = this.topGraph[existingInstanceId];
                }
               
                foreach (TypeInstanceAndField realTypeAndField in existingInstance.EnumReferenceFieldsTo(newAssValues, true, removeMissing))
                {
                    if (removeMismatchingIndices)
                    {
                        GraphNode<TypeInstanceId> newTypeNode = this.topGraph[realTypeAndField.ToInstanceId];
                        // References to instances with no node in the root graph are kept without
                        // filtering.
                        if (newTypeNode != null)
                        {
                            GraphEdgeKey<TypeInstanceId> edgeKey = new GraphEdgeKey<TypeInstanceId>(existingTypeNode, newTypeNode);
                            GraphEdgeData<TypeInstanceId> edgeData = this.topGraph.GetEdgeData(edgeKey);
                            if (edgeData == null)
                            {
                                // No edge between the two nodes, so this reference is skipped and
                                // not counted.
                                continue;
                            }

                            GraphEdge<TypeInstanceId> edge = new GraphEdge<TypeInstanceId>(existingTypeNode, newTypeNode, edgeData);
                            if (!this.ShowEdge(edge))
                            {
                                continue;
                            }
                        }
                    }

                    if (!first)
                    {
                        existingCommonField = realTypeAndField.Field;
                        first = true;
                    }
                    else if (existingCommonField != null)
                    {
                        if(!EqualFields(existingCommonField, realTypeAndField.Field, ref hasArrayIndex))
                        {
                           // Once cleared, the else-if guard stops any further comparisons, so the
                           // result stays null.
                           existingCommonField = null; 
                        }
                    }
                    count++;
                }
            }

            if (existingCommonField != null)
            {
                // Example: a first field becomes the candidate, then a second fails Equals but
                // passes EqualsIgnoreIndex. That sets hasArrayIndex, so the candidate is returned
                // with RemoveArrayIndices applied and count is 2.
                if (hasArrayIndex)
                {
                    existingCommonField = existingCommonField.RemoveArrayIndices();
                }
            }
                

            return existingCommonField;
        }

        private StructuredField CommonField(IEnumerable<TypeInstanceId> existing, IEnumerable<TypeInstanceId> newAssValues, bool removeMissing, bool removeMismatchingIndices, out int? count)
        {
            // Converts the sequence into the comparison's instance set so the ICollection overload
            // can receive it.
            return this.CommonField(existing, this.comparison.CreateInstanceSet(newAssValues), removeMissing, removeMismatchingIndices, out count);
        }

        /// <summary>
        /// Determine whether field1 is equal to the partial field2.
        /// 
        /// That is whether field1 is equal to field2 except for field2 beginning with arrayindices.
        /// </summary>
        private static bool EqualFields(StructuredField field1, StructuredField field2, ref bool hasArrayIndex)
        {
            // Two nulls are equal; a single null is not.
            if (field1 == null || field2 == null)
            {
                return field1 == field2;
            }
            else if (!hasArrayIndex && field1.Equals(field2))
            {
                return true;
            }
            else if (field1.EqualsIgnoreIndex(field2))
            {
                hasArrayIndex = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        private static string GetBracketText(SyntaxLanguage language, int dimensionCount)
        {
             string start;
            string end;

             start = "[";
             end = "]";

            // A dimensionCount of 3 gives "[,,]", while 1, 0 or a negative count gives "[]".
            if (dimensionCount > 1)
            {
                return start + new String(',', dimensionCount - 1) + end;
            }
            else
            {
                return start + end;
            }
        }

        private bool ShowEdge(GraphEdge<TypeInstanceId> edge1)
        {
            // An edge passes if it shares the Reference or StaticRoot flag with currentNodeType,
            // or shares ShortestRootPath and passes the level check. With the default mask of
            // Reference, an edge flagged only StaticRoot is hidden.
            GraphElementType nodeType = this.currentNodeType;
            GraphElementType edgeType = edge1.EdgeType;
            if (((edgeType & GraphElementType.Reference) == GraphElementType.Reference) && ((nodeType & GraphElementType.Reference) == GraphElementType.Reference))
            {
                return true;
            }
            else if (((edgeType & GraphElementType.StaticRoot) == GraphElementType.StaticRoot) && ((nodeType & GraphElementType.StaticRoot) == GraphElementType.StaticRoot))
            {
                return true;
            }
            else if (((edgeType & GraphElementType.ShortestRootPath) == GraphElementType.ShortestRootPath) && ((nodeType & GraphElementType.ShortestRootPath) == GraphElementType.ShortestRootPath))
            {
                // Shortest-root-path edges whose NonShortestPathLevel exceeds level are hidden;
                // with level at 0, an edge of level 1 is dropped.
                if (edge1.NonShortestPathLevel > this.level)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        GraphElementType currentNodeType = GraphElementType.Reference;

        /// <summary>
        /// Highest NonShortestPathLevel that ShowEdge lets through; starts at 0.
        /// </summary>
        int level;

        private static ILogger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.InstanceGraphPresenterHelper");
        private CollapsedRootGraph<TypeInstanceId> commonTopGraph;
        private const string notProfiled = "";

        private ProfilerComparison comparison;
        private RootGraph<TypeInstanceId> topGraph;
    }
}
