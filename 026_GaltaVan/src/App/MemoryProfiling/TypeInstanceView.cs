/*
 * Shows a memory graph view that, when the selected tree node is an instances node, passes its
 * single instance to the lifetime root path form, and disposes that form before the base view.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;

using NodeId = GaltaVan.Profiler.Memory.TypeInstanceId;
using GraphNode = GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory;
using n;

namespace App.MemoryProfiling
{
	public partial class TypeInstanceView : GraphViewBase
	{
		internal ProfilerSession Host
		{
			// The cast throws if Owner is set to something other than a ProfilerSession.
			get { return (ProfilerSession)this.Owner; }
		}

		protected override void OnSelectionChanged( ObjectTreeNode newNode, ObjectTreeNode oldNode )
		{
			// A null new node, or one whose graph node is not a GraphNode, yields null, and the
			// else branch then clears the form.
			GraphNode targetGraphNode = newNode != null ? newNode.GetGraphNode() as GraphNode : null;

			if (targetGraphNode is IInstancesNode)
			{
				IInstancesNode instancesNode = (IInstancesNode)targetGraphNode;
				TypeInstance instance = base.Graph.GetTypeInstance( instancesNode.SingleInstance );
				lifetimeRootPathForm.MemoryTypeInstance = instance;
			}
			else
				lifetimeRootPathForm.MemoryTypeInstance = null;
		}

		public override void Dispose()
		{
			lifetimeRootPathForm.Dispose();

			base.Dispose();
		}
	}
}
