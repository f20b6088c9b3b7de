/*
 * Finds the one field through which a set of instances refers to a target, for a graph edge
 * between two nodes. The public entry point picks a search from the node kinds. For an
 * instances-to-resource edge it scans each instance's wrapped resources. For an
 * instances-to-instances edge it enumerates reference fields through the profiler comparison.
 * Every matching reference goes through AddCommonField, and a mismatch clears the running field
 * while the count keeps growing. Fields that differ only by array index are merged, and their
 * indices are stripped at the end.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class InstanceGraphPresenterHelper 
    {
        /// <summary>
        /// Resolves instance ids to TypeInstance objects and builds the instance set used as lookup
        /// targets.
        /// </summary>
        private readonly ProfilerComparison comparison;
        /// <summary>
        /// Taken from collapsedRootGraph in the constructor; used to find the root-graph edge
        /// between two precise nodes when references are filtered by path type.
        /// </summary>
        private readonly RootGraph<TypeInstanceId> rootGraph;
        private readonly CollapsedRootGraph<TypeInstanceId> collapsedRootGraph;
        private static readonly ILogger s_logger = LoggerManager.GetLogger(typeof(InstanceGraphPresenterHelper).FullName);
        private const string NullTypeName = "";

        /// <summary>
        /// Highest NonShortestPathLevel that MatchesPathType accepts for a non-shortest-path edge.
        /// </summary>
        private int maxNonShortestPathLevel;

        /// <summary>
        /// Flag set of edge kinds that MatchesPathType accepts; any shared flag of ShortestPath or
        /// Weak is enough.
        /// </summary>
        private GraphElementType pathType = GraphElementType.ShortestPath;

        public InstanceGraphPresenterHelper(ProfilerComparison comparison, CollapsedRootGraph<TypeInstanceId> collapsedRootGraph)
        {
            this.comparison = comparison;
            this.collapsedRootGraph = collapsedRootGraph;
            this.rootGraph = this.collapsedRootGraph.RootGraph;
        }

        /// <summary>
        /// Port the node and attempt to find a non-ambiguous common field.
        /// </summary>
        public StructuredField GetCommonReferenceField(GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId> toNode, bool useRawData, out int? nReferences, OpInfoToken opInfo = default(OpInfoToken))
        {
            // First not precise IInstancesNode -> precise ResourceInstanceId
            IInstancesNode fromInstancesNode = fromNode as IInstancesNode;
            // The resource search is used only when the target is a precise node whose ItemId is a
            // resource; other precise targets fall through to the instances check.
            ItemGraphNode<TypeInstanceId> preciseNode = toNode as ItemGraphNode<TypeInstanceId>;
            if (fromInstancesNode != null
                && preciseNode != null
                && preciseNode.ItemId.IsResource)
            {
                // Every source instance is scanned for wrapped resources equal to this one
                // resource id.
                return GetCommonReferenceField(fromInstancesNode.Instances, preciseNode.ItemId.GetResourceAddressId(), out nReferences);
            }

            // Then not precise IInstancesNode -> not precise IInstancesNode
            IInstancesNode toInstancesNode = toNode as IInstancesNode;
            if (fromInstancesNode != null && toInstancesNode != null)
            {
                // useShortestPath is false here, so every enumerated reference counts and no
                // root-graph edge filtering happens.
                return GetCommonReferenceField(
                    fromInstancesNode.Instances,
                    toInstancesNode.Instances,
                    useRawData, false, out nReferences, opInfo: opInfo);
            }

            // Any other pair of node kinds has no common field and no reference count.
            nReferences = null;
            return null;
        }

        /// <summary>
        /// Counts references from the given instances to one resource and returns their shared
        /// field, or null if the fields disagree.
        /// </summary>
        private StructuredField GetCommonReferenceField(IEnumerable<TypeInstanceId> typeInstanceIds, ResourceInstanceId resourceId, out int? nReferences)
        {
            ProfilerComparison comparison = this.comparison;

            // The count keeps growing after a mismatch has cleared commonField, so it always
            // reports every matching reference.
            nReferences = 0;

            StructuredField commonField = null;
            bool fieldFound = false;
            bool hasArrayIndices = false;

            foreach (TypeInstanceId typeInstanceId in typeInstanceIds)
            {
                TypeInstance instance = comparison.GetTypeInstance(typeInstanceId);

                ResourceInstanceAndField[] wrappedResInstances = instance.GetWrappedResourceInstances(int.MaxValue, out bool fullyReduced);
                int fromCount = wrappedResInstances.Length;
                if (fromCount > 0)
                {
                    foreach (ResourceInstanceAndField toInstance in wrappedResInstances)
                    {
                        if (toInstance.InstanceId == resourceId)
                        {
                            // The first match fixes the candidate even when its Field is null; a
                            // null candidate then stays null.
                            if (!fieldFound)
                            {
                                commonField = toInstance.Field;
                                fieldFound = true;
                            }
                            else if (commonField != null && !AddCommonField(commonField, toInstance.Field, ref hasArrayIndices))
                            {
                                // Once cleared, commonField stays null for the rest of the scan
                                // because the else-if first requires a non-null commonField.
                                commonField = null;
                            }

                            nReferences += 1;
                        }
                    }
                }
            }

            // Fields that matched only when indices were ignored, such as items[0] and items[3],
            // collapse to one field without the index.
            if (commonField != null && hasArrayIndices)
            {
                commonField = commonField.RemoveArrayIndices();
            }

            return commonField;
        }

        /// <summary>
        /// Folds every reference field from the source instances into the target set into one
        /// common field. When useShortestPath is set, it only counts references whose root-graph
        /// edge passes MatchesPathType.
        /// </summary>
        private StructuredField GetCommonReferenceField(IEnumerable<TypeInstanceId> fromInstanceIds, ICollection<TypeInstanceId> toInstanceIds, bool useRawData, bool useShortestPath, out int? nReferences, OpInfoToken opInfo = default(OpInfoToken))
        {
            ProfilerComparison comparison = this.comparison;

            nReferences = 0;

            StructuredField commonField = null;
            bool fieldFound = false;
            bool hasArrayIndices = false;

            ItemGraphNode<TypeInstanceId> fromPreciseNode = null;
            foreach (TypeInstanceId fromInstanceId in fromInstanceIds)
            {
                TypeInstance fromInst = comparison.GetTypeInstance(fromInstanceId);
                if (useShortestPath)
                {
                    // The precise source node is looked up only when filtering is on, because the
                    // edge key below needs it.
                    fromPreciseNode = rootGraph[fromInstanceId];
                }

                foreach (TypeInstanceAndField fromInstance in fromInst.EnumReferenceFieldsTo(toInstanceIds, true, useRawData))
                {
                    // Cancellation is checked once per enumerated reference, so a long enumeration
                    // can be stopped part way.
                    opInfo.CheckCancelled();
                    
                    if (useShortestPath)
                    {
                        ItemGraphNode<TypeInstanceId> toNode = rootGraph[fromInstance.ToInstanceId];
                        // A target that is not in the root graph is counted without edge
                        // filtering.
                        if (toNode != null)
                        {
                            var edgeKey = new GraphEdgeKey<TypeInstanceId>(fromPreciseNode, toNode);
                            GraphEdgeData<TypeInstanceId> edgeData = rootGraph.GetEdgeData(edgeKey);

                            // Skipped references change neither the common field nor nReferences.
                            if (edgeData == null || !this.MatchesPathType(new GraphEdge<TypeInstanceId>(fromPreciseNode, toNode, edgeData)))
                            {
                                continue;
                            }
                        }
                    }

                    if (!fieldFound)
                    {
                        commonField = fromInstance.Field;
                        fieldFound = true;
                    }
                    else if (commonField != null && !AddCommonField(commonField, fromInstance.Field, ref hasArrayIndices))
                    {
                        commonField = null;
                    }

                    nReferences += 1;
                }
            }
            if (commonField != null && hasArrayIndices)
            {
                commonField = commonField.RemoveArrayIndices();
            }

            return commonField;
        }

        private StructuredField GetCommonReferenceField(IEnumerable<TypeInstanceId> fromInstanceIds, IEnumerable<TypeInstanceId> toInstanceIds, bool useRawData, bool useShortestPath, out int? nReferences, OpInfoToken opInfo = default(OpInfoToken))
        {
            // The targets are first turned into an instance set by the comparison, so
            // EnumReferenceFieldsTo gets a collection to test membership against.
            return GetCommonReferenceField(fromInstanceIds, (ICollection<TypeInstanceId>)comparison.CreateInstanceSet(toInstanceIds), useRawData, useShortestPath, out nReferences, opInfo);
        }

        /// <summary>
        /// Returns true when fieldToCompare agrees with the running commonField, either exactly or
        /// ignoring array indices. Sets hasArrayIndices in the second case.
        /// </summary>
        private static bool AddCommonField(StructuredField commonField, StructuredField fieldToCompare, ref bool hasArrayIndices)
        {
            if (commonField == null || fieldToCompare == null)
            {
                // If either field is null, they agree only when both are null.
                return commonField == fieldToCompare;
            }

            // After indices have once differed, exact equality is skipped and every later field is
            // compared with indices ignored.
            if (!hasArrayIndices && commonField.Equals(fieldToCompare))
            {
                // No need to hasArrayIndices
                return true;
            }

            // Matching only when ignoring indices marks the result for index removal by the
            // caller.
            if (commonField.EqualsIgnoreIndex(fieldToCompare))
            {
                hasArrayIndices = true;
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Builds array rank brackets, for example rank 3 gives "[,,]", and rank 1 or lower gives
        /// "[]".
        /// </summary>
        private static string ArrayToString(SyntaxLanguage language, int rank)
        {
            string openBracket = "[";
            string closeBracket = "]";
            if (rank > 1)
            {
                return openBracket + new string(',', rank - 1) + closeBracket;
            }

            return openBracket + closeBracket;
        }

        /// <summary>
        /// An edge matches when it shares the ShortestPath or Weak flag with pathType, or when both
        /// carry NonShortestPath and the edge level is within maxNonShortestPathLevel.
        /// </summary>
        private bool MatchesPathType(GraphEdge<TypeInstanceId> edge)
        {
            // Fill in shortest path types that match the pathType
            GraphElementType pathType = this.pathType;
            var edgeType = edge.EdgeType;

            if (0 != (edgeType & GraphElementType.ShortestPath) && 0 != (pathType & GraphElementType.ShortestPath))
            {
                return true;
            }

            if (0 != (edgeType & GraphElementType.Weak) && 0 != (pathType & GraphElementType.Weak))
            {
                return true;
            }

            // Example: with pathType NonShortestPath and maxNonShortestPathLevel 2, an edge at
            // level 3 is rejected and one at level 2 is accepted.
            return 0 != (edgeType & GraphElementType.NonShortestPath) 
                && 0 != (pathType & GraphElementType.NonShortestPath)
                && edge.NonShortestPathLevel <= maxNonShortestPathLevel;
        }
    }
}
