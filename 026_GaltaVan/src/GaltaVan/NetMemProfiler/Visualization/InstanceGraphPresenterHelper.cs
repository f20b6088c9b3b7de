/*
 * Finds the one field through which a group of source instances references a group of target
 * instances, and counts those references. The public method takes two graph nodes, unwraps their
 * instance collections and delegates. A private overload turns the targets into an instance set
 * through the comparison. The core overload then walks each source's references into that set. The
 * root graph, taken from the collapsed root graph at construction, is read only when references
 * are filtered by edge content.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using System.Diagnostics;
using GaltaVan.NetMemProfiler.Visualization;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class InstanceGraphPresenterHelper
    {
        private const string NoFieldText = "";

        public InstanceGraphPresenterHelper(ProfilerComparison comparison, CollapsedRootGraph<TypeInstanceId> collapsedRootGraph)
        {
            m_comparison = comparison;
            m_collapsedRootGraph = collapsedRootGraph;
            // Cached so the core overload can look up nodes and edge data without going through
            // the collapsed graph each time.
            m_rootGraph = m_collapsedRootGraph.RootGraph;
        }

        /// <summary>
        /// If either node does not implement IInstancesNode, returns null and sets nReferences to
        /// null instead of 0. Otherwise it passes false for onlyIncludedEdges, so every reference
        /// is counted without edge filtering.
        /// </summary>
        public StructuredField GetCommonReferenceField(GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId> toNode, bool useRawData, out int? nReferences)
        {
            var fromInstancesNode = fromNode as IInstancesNode;
            var toInstancesNode = toNode as IInstancesNode;

            if (fromInstancesNode != null && toInstancesNode != null)
            {
                return GetCommonReferenceField(fromInstancesNode.Instances, toInstancesNode.Instances, useRawData, false, out nReferences);
            }

            nReferences = null;
            return null;
        }



        private StructuredField GetCommonReferenceField(IEnumerable<TypeInstanceId> fromInstances, IEnumerable<TypeInstanceId> toInstances, bool useRawData, bool onlyIncludedEdges, out int? nReferences)
        {
            return GetCommonReferenceField(fromInstances, m_comparison.CreateInstanceSet(toInstances), useRawData, onlyIncludedEdges, out nReferences);
        }
        /// <summary>
        /// The first reference found sets the candidate field. Any later reference through a
        /// different field sets the candidate to null, and it stays null while counting goes on.
        /// Example: references through items[0], items[1] and items[2] give nReferences 3 and the
        /// items field with its indices removed. If no reference is found, the result is null and
        /// the count is 0.
        /// </summary>
        private StructuredField GetCommonReferenceField(IEnumerable<TypeInstanceId> fromInstances, ICollection<TypeInstanceId> toInstances, bool useRawData, bool onlyIncludedEdges, out int? nReferences)
        {
            ProfilerComparison comparison = m_comparison;

            nReferences = 0;

            StructuredField referenceField = null;
            bool referenceFieldSet = false;
            bool hasArrayIndices = false;

            ItemGraphNode<TypeInstanceId> fromNodeStructure = null;

            foreach (TypeInstanceId fromInstance in fromInstances)
            {
                TypeInstance fromTypeInstance = comparison.GetTypeInstance(fromInstance);

                if (onlyIncludedEdges)
                {
                    // Looked up only when filtering, because the edge key needs the source's root
                    // graph node.
                    fromNodeStructure = m_rootGraph[fromInstance];
                }


                foreach (TypeInstanceAndField referenceFromCandidate in fromTypeInstance.EnumReferenceFieldsTo(toInstances, true, useRawData))
                {
                    if (onlyIncludedEdges)
                    {
                        ItemGraphNode<TypeInstanceId> toNode = m_rootGraph[referenceFromCandidate.ToInstanceId];
                        // A target with no root graph node is counted without any edge check.
                        if (toNode != null)
                        {
                            GraphEdgeKey<TypeInstanceId> edgeKey = new GraphEdgeKey<TypeInstanceId>(fromNodeStructure, toNode);
                            var edgeData = m_rootGraph.GetEdgeData(edgeKey);
                            // References whose edge has no data, or whose edge ShouldIncludeEdge
                            // rejects, are skipped and not counted.
                            if (edgeData == null || !ShouldIncludeEdge(new GraphEdge<TypeInstanceId>(fromNodeStructure, toNode, edgeData)))
                            {
                                continue;
                            }
                        }
                    }

                    if (!referenceFieldSet)
                    {
                        referenceField = referenceFromCandidate.Field;
                        referenceFieldSet = true;
                    }
                    else if (referenceField != null)
                    {
                        if (!FieldsEquals(referenceField, referenceFromCandidate.Field, ref hasArrayIndices))
                        {
                            referenceField = null;
                        }
                    }

                    nReferences = nReferences + 1;
                }


            }
            if (referenceField != null)
            {
                // Indices are removed only when some pair of fields matched by ignoring indices,
                // so a single reference keeps its exact index.
                if (hasArrayIndices)
                {
                    referenceField = referenceField.RemoveArrayIndices();
                }
            }

            return referenceField;

        }

        /// <summary>
        /// Two nulls are equal, and one null is not. Once indexMismatch is set, the exact
        /// comparison is skipped. Fields that differ only by array index still match and set
        /// indexMismatch.
        /// </summary>
        private static bool FieldsEquals(StructuredField field1, StructuredField field2, ref bool indexMismatch)
        {
            if (field1 == null || field2 == null)
            {
                return field1 == field2;
            }

            if (!indexMismatch && field1.Equals(field2))
            {
                return true;
            }
            if (field1.EqualsIgnoreIndex(field2))
            {
                indexMismatch = true;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Rank 3 gives "[,,]" (rank minus one commas). Rank 1 or lower gives "[]".
        /// </summary>
        private static string CreateEmptyArrayFieldText(SyntaxLanguage syntaxLanguage, int rank)
        {

            string begin = "[";
            string end = "]";


            if (rank > 1)
            {
                return begin + new string(',', rank - 1) + end;
            }
            else
            {
                return begin + end;
            }

        }

        private ProfilerComparison m_comparison;

        // Represents the complete graph.
        private CollapsedRootGraph<TypeInstanceId> m_collapsedRootGraph;
        private RootGraph<TypeInstanceId> m_rootGraph;

        // Defines which parts of the graph should be included in the edges to instances list.
        private GraphElementType m_includeGraphContents = GraphElementType.InstanceData;
        private int m_wantedHotPathLevel;


        /// <summary>
        /// Tests InstanceData first, then Type, then HotPath, each masked by
        /// m_includeGraphContents. With the default InstanceData, edges that carry only Type or
        /// HotPath bits are rejected.
        /// </summary>
        private bool ShouldIncludeEdge(GraphEdge<TypeInstanceId> edge)
        {

            // We don't add edges that don't match the includeGraphContents

            GraphElementType withThis = m_includeGraphContents;
            GraphElementType edgeType = edge.EdgeType;

            if ((edgeType & GraphElementType.InstanceData & withThis) != GraphElementType.None)
            {
                return true;
            }
            else if ((edgeType & GraphElementType.Type & withThis) != GraphElementType.None)
            {
                return true;
            }
            else if ((edgeType & GraphElementType.HotPath & withThis) != GraphElementType.None)
            {
                // A hot path edge passes only if its non-shortest-path level does not exceed the
                // wanted level.
                return edge.NonShortestPathLevel <= m_wantedHotPathLevel;
            }
            return false;
        }    

        private static GaltaVan.Diagnostics.ILogger dbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger(typeof(InstanceGraphPresenterHelper).FullName);
    }


}
