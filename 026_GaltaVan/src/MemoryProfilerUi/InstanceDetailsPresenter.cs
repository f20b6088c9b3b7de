/*
 * Reacts to focus changes in a reference graph by turning the focused node into a type instance
 * and showing its summary in the view's info bar. A node that carries a single instance yields
 * that instance. A root node yields the instance of its GC handle when the root is a
 * GCHandleRootReferrer. When no instance is found, both view texts are cleared. Separately, the
 * reference info that the format service returns for the node is passed to ResultWriter.WW, or
 * null when there is none.
 */
using System.Globalization;
using G;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace MemoryProfilerUi
{
    public class InstanceDetailsPresenter : PresenterBase2
    {
        internal InstanceView View
        {
            get { return (InstanceView) X; }
        }

        protected override void OnSelectionChanged(GraphElement focusedItem, GraphElement prevItem)
        {
            // If focusedItem is null, or y() is not a GraphNode<TypeInstanceId>, node is null;
            // neither branch below matches, so the view is cleared.
            GraphNode<TypeInstanceId> node = focusedItem != null ? focusedItem.y() as GraphNode<TypeInstanceId> : null;

            TypeInstance instance = null;
            if (node is IInstancesNode)
            {
                IInstancesNode instanceNode = (IInstancesNode)node;
                instance = ProfilerData.GetTypeInstance(instanceNode.SingleInstance);
            } else if (node is RootGraphNode<TypeInstanceId>)
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)node;
                // Roots other than GC handle roots leave instance null, and the info bar is then
                // emptied.
                GCHandleRootReferrer gcRoot = rootNode.Root as GCHandleRootReferrer;
                if (gcRoot != null)
                {
                    instance = ProfilerData.GetTypeInstance(gcRoot.GcHandleInstanceId);
                }
            }

            FormatService formatService = (FormatService)this.i;
            // Ud is called even when node is null; a null result makes ResultWriter.WW receive
            // null below.
            ReferenceInfo referenceInfo = formatService.Ud(node);

            if (instance != null)
            {
                ((IInfoBarView)View).q = GetInitialInstanceText(instance);
                View.A = GetInstanceTypeText(instance);
            } else
            {
                ((IInfoBarView)View).q = FormattedText.Empty; 
                View.A = FormattedText.Empty;
            }

            if (referenceInfo != null)
            {
                ResultWriter.WW(referenceInfo.e);
            } else 
            {
                ResultWriter.WW(null);
            }
        }

        private FormattedText GetInstanceTypeText(TypeInstance instance)
        {
            if (instance != null)
            {
                ManagedType type = instance.ManagedType;
                return FormatService.s(type, E, false, this.i.C);
            }
            else
            {
                return FormattedText.Empty; 
            }
        }

        private FormattedText GetInitialInstanceText(TypeInstance instance)
        {
            if (instance != null)
            {
                ManagedType type = instance.ManagedType;
                bool isGCHandle = type.IsGCHandlePseudoType;

                string msg;
                // With a format that has only {0}, string.Format ignores the extra age argument.
                // For example, a Size of 12345 under an English culture gives "Instance bytes:
                // 12,345".
                if (E.IsAttached)
                    msg = "Instance bytes: {0:N0}";
                else
                    msg = "Instance bytes: {0:N0}; Age: {1}";

                CultureInfo culture = Localization.C;
                // The age is measured against the GC count of the instance's own runtime.
                int gcCount = ProfilerData.GetGcCount(instance.Runtime);
                string text = string.Format(culture, msg, instance.Size, instance.GetAge(gcCount));
                
                if (isGCHandle)
                {
                    GCHandleRootReferrer gcRoot = ProfilerData.GetRootFromGCHandle(instance.InstanceId);
                    RootFlags rootFlags; 
                    // If no root is found for the handle, the flag text falls back to Pinned.
                    if (gcRoot != null)
                    {
                        rootFlags = gcRoot.RootFlags; 
                    } else
                    {
                        rootFlags = RootFlags.Pinned; 
                    }

                    // Prefixes the flag text, giving "<flags> GCHandle; Instance bytes: ..." for
                    // GC handle pseudo instances.
                    text = RootReferrer.GetRootFlagsText(Localization.R, rootFlags, true) + " GCHandle; " + text; 
                }

                HtmlFormatter builder = new HtmlFormatter();

                // Icons are written before the text in the order new, disposed, leak; the new icon
                // appears only when the comparison has new and removed data.
                if (ProfilerData.HasNewAndRemovedData && instance.IsNew)
                    builder.e("NewInstance.png", "New instance");
                if (instance.IsDisposed)
                    builder.e("DisposedInstance.png", "Disposed instance");
                if (instance.IsMemoryLeak)
                    builder.e("MemLeak.png", "Memory leak instance"); 
                
                builder.FF(text);

                // The result is marked as HTML so the view renders the icons and the text
                // together.
                return new FormattedText(builder.ToString(), TextFormat.HtmlText);  
            }
            else
            {
                return FormattedText.Empty; 
            }
        }
    }
}
