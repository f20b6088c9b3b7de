/*
 * Computes a depth for each instance by turning the root-path map into a yFiles graph and running
 * a breadth-first traversal from the root instances. ConvertToYGraph builds the graph and fills a
 * node-to-id map. GetInstanceDepths passes that map and the result dictionary to DepthDictWrapper,
 * so positions the traversal reads or writes for a node land in the result under its instance id.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using yWorks.yFiles.Algorithms;

namespace GaltaVan.Profiler.Memory.Graph
{
	public static class GraphHelper
	{
		public static InstanceDictionary<int> GetInstanceDepths(ProfilerComparison comparison, InstanceSet allInstanceIds, InstanceSet rootInstanceIds, InstanceDictionary<CompactSet<TypeInstanceId>> rootPathInstances)
		{
			InstanceDictionary<int> retDict = comparison.CreateInstanceDictionary<int>();

			InstanceDictionary<int> distDict = comparison.CreateInstanceDictionary<int>();
			Queue<TypeInstanceId> exploreQueue = new Queue<TypeInstanceId>();

			var knownIds = comparison.CreateInstanceSet();
			var RF = comparison.ReferencesFilter;

			Dictionary<Node,TypeInstanceId> reverseIdDict = new Dictionary<Node, TypeInstanceId>();
			
			// reverseIdDict is filled by this call, so it must run before the start nodes are
			// picked below.
			yWorks.yFiles.Algorithms.Graph sg = ConvertToYGraph(rootPathInstances, reverseIdDict);

			DepthDictWrapper wrapper = new DepthDictWrapper(reverseIdDict, retDict);
			BreadthFirstTraversal bt = new BreadthFirstTraversal();
			bt.Direction = EdgeTraversalDirection.Outbound;
			// Only nodes whose instance id is in rootInstanceIds start the traversal, so an empty
			// root set gives no start nodes.
			NodeList startNodes = new NodeList();
			foreach (var kv in reverseIdDict)
			{
				if (rootInstanceIds.Contains(kv.Value))
				{
					startNodes.Add(kv.Key);
				}
			}
			bt.TraverseAll(sg, wrapper, startNodes);
			return retDict;
		}

		/// <summary>
		/// Works in two passes: every node is created first so that the edge pass can look up any
		/// target. Every id in a value set must also be a key, or the lookup throws
		/// KeyNotFoundException.
		/// </summary>
		private static yWorks.yFiles.Algorithms.Graph ConvertToYGraph(InstanceDictionary<CompactSet<TypeInstanceId>> rootPathInstance, Dictionary<Node, TypeInstanceId> dict)
		{
			Dictionary<TypeInstanceId, Node> yNodeDict = new Dictionary<TypeInstanceId, Node>();
			yWorks.yFiles.Algorithms.Graph sg = new yWorks.yFiles.Algorithms.Graph();
			foreach (var kv in rootPathInstance)
			{
				var sNode = sg.CreateNode();
				yNodeDict.Add(kv.Key, sNode);
				dict.Add(sNode, kv.Key);
			}

			foreach (var kv in rootPathInstance)
			{
				var sNode = yNodeDict[kv.Key];
				foreach (TypeInstanceId id in kv.Value)
				{
					var node = yNodeDict[id];
					sg.CreateEdge(sNode, node);
				}
			}

			return sg;
		}

		/// <summary>
		/// Maps the traversal's per-node positions onto instance depths; GetPosition and
		/// SetPosition work, and the other members throw NotSupportedException.
		/// </summary>
		private class DepthDictWrapper : INodeOrderer
		{
			private Dictionary<Node, TypeInstanceId> dict;
			private InstanceDictionary<int> depthDict;

			internal DepthDictWrapper(Dictionary<Node, TypeInstanceId> idDict, InstanceDictionary<int> depthDict)
			{
				this.dict = idDict;
				this.depthDict = depthDict;
			}

			public object Remove(object item)
			{
				throw new NotSupportedException();
			}

			public bool Contains(object node)
			{
				throw new NotSupportedException();
			}

			public double Index(object node)
			{
				throw new NotSupportedException();
			}

			public int GetPosition(object node)
			{
				int depth;
				// TryGetValue leaves depth at 0 when the instance has no entry yet.
				depthDict.TryGetValue(dict[(Node) node], out depth);

				return depth;
			}

			public void Bind(object node, object item)
			{
				throw new NotSupportedException();
			}

			public void Set(object node, bool value)
			{
				throw new NotSupportedException();
			}

			public void SetIndex(object node, double value)
			{
				throw new NotSupportedException();
			}

			public void SetPosition(object node, int value)
			{
				depthDict[dict[(Node)node]] = value;
			}
		}
	}
}
