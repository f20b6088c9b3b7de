/*
 * Fills the instance details panel for the selected graph node. The panel shows a rich-text header
 * (instance size, optional age, GC handle strength, and new, disposed or leak markers), a type
 * tooltip, and the node's analysis issues. An instances node resolves to its single instance and a
 * GC handle root resolves to the handle's instance; any other node yields no instance. The issues
 * are fetched from the parent InstanceRootGraphView for every selection, including a null node.
 * They are passed to an issue list presenter built in the constructor.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;
using System;
using GaltaVan.Presenters;

namespace ProfilerUi
{
    public class InstanceInfoPresenter : FormatterBase
    {
        private AnalysisIssueList2 graphAnalysisIssuesListPresenter;

        internal InstanceInfoPresenter(
            GraphViewBase<TypeInstanceId> parent,
            InstancePresenterSettings settings)
            : base(parent, settings)
        {
            graphAnalysisIssuesListPresenter = new AnalysisIssueList2(((BrowserBase)parent).MainPresenter, new ResultSource(((BrowserBase)parent).MainPresenter), settings);
        }

        #region Internals

        internal InstancePresenterSettings InstanceSettings
        {
            get { return (InstancePresenterSettings)ViewSettings; }
        }

        protected override void OnSelectionChanged(GraphElement childNode, GraphElement parentNode)
        {
            // A null child element, or a node that is not a TypeInstanceId graph node, leaves node
            // null and typeInstance null.
            GraphNode<TypeInstanceId> node = childNode != null ? (childNode.GetGraphNode()) as GraphNode<TypeInstanceId> : null;

            TypeInstance typeInstance = null ;

            if (node is IInstancesNode)
            {
                IInstancesNode instancesNode = (IInstancesNode)node;
                typeInstance = Profiler.GetTypeInstance(instancesNode.SingleInstance);
            }
            else if (node is RootGraphNode<TypeInstanceId>)
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)node;
                GCHandleRootReferrer gcHandleRoot = rootNode.Root as GCHandleRootReferrer;
                if (gcHandleRoot != null)
                {
                    typeInstance = Profiler.GetTypeInstance(gcHandleRoot.GcHandleInstanceId);
                }
            }

            InstanceRootGraphView m = (InstanceRootGraphView)Parent;

            // Issues are looked up even when no instance was resolved, so the issue list follows
            // every selection change.
            AnalysisIssueList issuesCreaor = m.GetAnalysisIssues(node);

            if (typeInstance != null)
            {
                InstanceSettings.InstanceInfo = FormatInstanceHeader(typeInstance);
                InstanceSettings.TypeInfo =  FormatInstanceTypeHeader(typeInstance);
            }
            else
            {
                // Only InstanceInfo is cleared here; TypeInfo keeps the last type shown.
                InstanceSettings.InstanceInfo = FormattedText.Empty;
            }

            if (issuesCreaor != null)
            {
                graphAnalysisIssuesListPresenter.Update(issuesCreaor.Issues);
            }
            else
            {
                graphAnalysisIssuesListPresenter.Update(null);
            }
        }

        /// <summary>
        /// Uses the shared type tooltip builder with false as its third argument, where
        /// RootTypePresenter passes true.
        /// </summary>
        private FormattedText FormatInstanceTypeHeader(TypeInstance typeInstance)
        {
            if (typeInstance != null)
            {
                ManagedType managedType = typeInstance.ManagedType;
                return InstanceRootGraphView.BuildTypeTooltip(managedType, MainPresenter, false, Parent.NameProvider);
            }
            return FormattedText.Empty;
        }

        private FormattedText FormatInstanceHeader(TypeInstance typeInstance)
        {
            if (typeInstance != null)
            {
                bool isGCHandle = typeInstance.ManagedType.IsGCHandlePseudoType;

                string infoMsg;
                // While attached to a live process, the age is left out of the text. string.Format
                // ignores the unused second argument, so the age is still computed in both cases.
                if (MainPresenter.IsAttached)
                    infoMsg = "Instance bytes: {0:N0}";
                else
                    infoMsg = "Instance bytes: {0:N0}; Age: {1}";

                // The age is derived from the GC count of the runtime the instance belongs to.
                int gcCount = Profiler.GetGcCount(typeInstance.Runtime);
                string text = string.Format(CultureHelper.FormatCulture, infoMsg, typeInstance.Size, typeInstance.GetAge(gcCount));

                if (isGCHandle)
                {
                    GCHandleRootReferrer rootGcHandle = Profiler.GetRootFromGCHandle(typeInstance.InstanceId);
                    RootFlags rootFlags;

                    // When no root is found for the handle, it is described as strong.
                    if (rootGcHandle != null)
                        rootFlags = rootGcHandle.RootFlags;
                    else
                        rootFlags = RootFlags.IsStrong;

                    // The flags text and "GCHandle;" go in front of the size and age text, so a
                    // handle's header starts with its strength.
                    text = RootReferrer.GetRootFlagsText(CultureHelper.UICulture, rootFlags, true) + " GCHandle; " + text;
                }

                FormattedTextWriter str = new FormattedTextWriter();

                // The new-instance marker is shown only when the comparison has new and removed
                // data and the instance is new. The markers are added before the text, in the
                // order new, disposed, leak.
                if (Profiler.HasNewAndRemovedData && typeInstance.IsNew)
                    str.AddImageLink("NewInstance.png", "New instance");

                if (typeInstance.IsDisposed)
                    str.AddImageLink("DisposedInstance.png", "Disposed instance");

                if (typeInstance.IsMemoryLeak)
                    str.AddImageLink("MemLeak.png", "Memory leak instance");

                str.Append(text);

                return new FormattedText(str.ToString(), TextFormat.RichText);
            }
            return FormattedText.Empty;
        }

        #endregion
    }
}
