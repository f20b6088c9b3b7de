/*
 * Fills a details model with text about the instance behind the current graph node, and fills an
 * issues view with that node's analysis issues. The instance is found as in the call-stack
 * presenter: directly for single-instance nodes, and through the handle's own instance for
 * GC-handle root nodes. GetInstanceText formats the size, plus the age unless the session is
 * attached. For GC handle pseudo-instances it puts the handle's flag text first. Status icons go
 * before the text in HTML.
 */
using System.Globalization;

using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace Profiler.Views
{
    public partial class InstanceInfoPresenter : PresenterBase2
    {
        internal DetailsView InstanceModel
        {
            get { return (DetailsView)Model; }
        }

        protected override void UpdatePresentation(GraphEdge2 current, GraphEdge2 previous)
        {
            GraphNode<TypeInstanceId> node = current != null ? current.GetTarget() as GraphNode<TypeInstanceId> : null;
            TypeInstance instance = null;
            if (node is IInstancesNode)
            {
                IInstancesNode instancesNode = (IInstancesNode)node;
                instance = this.Snapshot.GetTypeInstance(instancesNode.SingleInstance);
            }
            else if (node is RootGraphNode<TypeInstanceId>)
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)node;
                GCHandleRootReferrer gcHandleRoot = rootNode.Root as GCHandleRootReferrer;
                if (gcHandleRoot != null)
                {
                    instance = this.Snapshot.GetTypeInstance(gcHandleRoot.GcHandleInstanceId);
                }
            }

            // Graph is cast to InstanceComparisonGraph, so the cast throws for any other graph;
            // issues are requested for node even when it is null or no instance was found.
            InstanceComparisonGraph graph = (InstanceComparisonGraph)Graph;
            AnalysisIssueSet issues = graph.GetAnalysisIssues(node);
            // Details are set only when an instance exists; without one, only Description is
            // cleared.
            if (instance != null)
            {
                InstanceModel.Description = this.GetInstanceText(instance);
                InstanceModel.Details = GetInstanceDetails(instance);
            }
            else
            {
                InstanceModel.Description = FormattedText.Empty;
            }

            // A missing issue set is passed to the issues view as null.
            if (issues != null)
            {
                issuesView.SetIssues(issues.Issues);
                return;
            }
            issuesView.SetIssues(null);
        }

        private FormattedText GetInstanceText(TypeInstance instance)
        {
            if (instance != null)
            {
                string format;
                // While attached, the format has no {1} placeholder, so string.Format ignores the
                // age argument that is still computed below.
                if (Session.IsAttached)
                    format = "Instance bytes: {0:N0}";
                else
                    format = "Instance bytes: {0:N0}; Age: {1}";

                CultureInfo culture = Culture.Current;
                // GetAge receives the GC count the snapshot holds for the instance's own runtime.
                int gcCount = this.Snapshot.GetGcCount(instance.Runtime);
                string text = string.Format(culture, format, instance.Size, instance.GetAge(gcCount));
                if (instance.ManagedType.IsGCHandlePseudoType)
                {
                    GCHandleRootReferrer root = this.Snapshot.GetRootFromGCHandle(instance.InstanceId);
                    RootFlags flags;
                    // When no root is found for a handle pseudo-instance, the flags default to
                    // Weak.
                    if (root != null)
                        flags = root.RootFlags;
                    else
                        flags = RootFlags.Weak;
                    // The flag text is put in front, for example "<flags text> GCHandle; Instance
                    // bytes: 1,024" for a 1024-byte instance in an attached session under an en-US
                    // culture.
                    text = string.Concat(RootReferrer.GetRootFlagsText(Culture.Resources, flags, true), " GCHandle; ", text);
                }

                HtmlWriter writer = new HtmlWriter();
                // The new-instance icon needs snapshot data on new and removed instances; icons
                // appear in the order new, disposed, leak, all before the text.
                if (this.Snapshot.HasNewAndRemovedData && instance.IsNew)
                    writer.AppendImage("NewInstance.png", "New instance");
                if (instance.IsDisposed)
                    writer.AppendImage("DisposedInstance.png", "Disposed instance");
                if (instance.IsMemoryLeak)
                    writer.AppendImage("MemLeak.png", "Memory leak instance");
                writer.AppendText(text);
                return new FormattedText(writer.ToString(), TextFormat.Html);
            }
            return FormattedText.Empty;
        }
    }
}
