/*
 * Builds the detail panel pages for a node selected in an instance graph and fills each page
 * whenever the active graph element changes. InstanceInfoPanelFactory sorts the node into one of
 * four cases: an instances node with a single instance, a root node whose root is a GC handle, any
 * other root node, or a collapsed root node. It returns the pages that fit that case. Each page is
 * created on first use from the factory's GraphPresenter and reused for later selections, and the
 * factory disposes the pages it created. Every page overrides OnActiveElementChanged and writes
 * header text, analysis issues, an allocation call stack or field values into its own view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Chooses which pages to show for a graph node and keeps one instance of each page type per
    /// factory.
    /// </summary>
    class InstanceInfoPanelFactory : GraphElementPanelFactory<TypeInstanceId>
    {
        /// <summary>
        /// Each page field stays null until its property getter first runs, which is why Dispose
        /// checks every field before disposing it.
        /// </summary>
        private InstanceInfoPage m_instanceInfoPage;
        private RootInfoPage m_rootInfoPage;
        private InstanceCallStackPage m_instanceCallStackPage;
        private CollapsedInstancesInfoPage m_collapsedInstancesInfoPage;
        private CollapsedRootInfoPage m_collapsedRootInfoPage;
        private InstanceFieldsPage m_instanceFieldsPage;

        public InstanceInfoPanelFactory()
        {
        }

        /// <summary>
        /// The type checks run in order, so a node is matched by the first node kind it satisfies.
        /// A null or non-GraphNode Data value, or any other node kind, falls through to the null
        /// result.
        /// </summary>
        public override System.Collections.Generic.ICollection<GraphElementPanelPage> GetPanelPages(VisualGraphElement graphElement)
        {
            ProfilerComparison comparison = this.Comparison;
            GraphNode<TypeInstanceId> node = graphElement.Data as GraphNode<TypeInstanceId>;
            if (node is IInstancesNode)
            {
                // A non-empty SingleInstance means the node stands for one concrete instance and
                // gets the per-instance pages. Otherwise the node is a group of instances and gets
                // only the collapsed-instances page.
                if (((IInstancesNode)node).SingleInstance != TypeInstanceId.Empty)
                {
                    List<GraphElementPanelPage> pages = new List<GraphElementPanelPage>();
                    pages.Add(this.InstanceInfoPage);
                    // The call stack page is offered only when the comparison recorded allocation
                    // call stacks, so selecting the same node can show either two or three pages.
                    if (comparison.HasInstanceCallStacks)
                        pages.Add(this.InstanceCallStackPage);
                    pages.Add(this.InstanceFieldsPage);
                    return pages;
                    
                }
                else
                {
                    return new GraphElementPanelPage[] { this.CollapsedInstancesInfoPage };
                }
            }
            else if(node is RootGraphNode<TypeInstanceId>)
            {
                var rootNode = (RootGraphNode<TypeInstanceId>)node;
                List<GraphElementPanelPage> pages = new List<GraphElementPanelPage>();

                // A GC handle root refers to an instance of its own (its GcHandleInstanceId), so
                // it gets the instance info and call stack pages instead of RootInfoPage. It does
                // not get a fields page.
                var referrer = rootNode.Root as GCHandleRootReferrer;
                if (referrer != null)
                {
                    pages.Add(this.InstanceInfoPage);
                    if (comparison.HasInstanceCallStacks)
                        pages.Add(this.InstanceCallStackPage);
                }
                else
                {
                    pages.Add(this.RootInfoPage);
                }
                return pages;
                
            }
            else if (node is RootCollapsedGraphNode<TypeInstanceId>)
            {
                return new GraphElementPanelPage[] { this.CollapsedRootInfoPage };
            }

            return null;
        }

        /// <summary>
        /// Lazy getter: the first call creates the page from the factory's GraphPresenter. Later
        /// calls return the same object, so a page's state carries over between selections.
        /// </summary>
        private InstanceInfoPage InstanceInfoPage
        {
            get
            {
                if (m_instanceInfoPage == null)
                {
                    m_instanceInfoPage = new InstanceInfoPage(this.GraphPresenter);
                }
                return m_instanceInfoPage;
            }
        }


        private InstanceFieldsPage InstanceFieldsPage
        {
            get
            {
                if (m_instanceFieldsPage == null)
                {
                    m_instanceFieldsPage = new InstanceFieldsPage(this.GraphPresenter);
                }
                return m_instanceFieldsPage;
            }
        }

        private RootInfoPage RootInfoPage
        {
            get
            {
                if (m_rootInfoPage == null)
                {
                    m_rootInfoPage = new RootInfoPage(this.GraphPresenter);
                }
                return m_rootInfoPage;
            }
        }

        private InstanceCallStackPage InstanceCallStackPage
        {
            get
            {
                if (m_instanceCallStackPage == null)
                {
                    m_instanceCallStackPage = new InstanceCallStackPage(this.GraphPresenter);
                }
                return m_instanceCallStackPage;
            }
        }

        private CollapsedInstancesInfoPage CollapsedInstancesInfoPage
        {
            get
            {
                if (m_collapsedInstancesInfoPage == null)
                {
                    m_collapsedInstancesInfoPage = new CollapsedInstancesInfoPage(this.GraphPresenter);
                }
                return m_collapsedInstancesInfoPage;
            }
        }
        private CollapsedRootInfoPage CollapsedRootInfoPage
        {
            get
            {
                if (m_collapsedRootInfoPage == null)
                {
                    m_collapsedRootInfoPage = new CollapsedRootInfoPage(this.GraphPresenter);
                }
                return m_collapsedRootInfoPage;
            }
        }

        /// <summary>
        /// Disposes only the pages that were actually created. A page that GetPanelPages never
        /// returned has a null field and is skipped.
        /// </summary>
        public override void Dispose()
        {
            if (m_instanceInfoPage != null)
                m_instanceInfoPage.Dispose();

            if (m_instanceCallStackPage != null)
                m_instanceCallStackPage.Dispose();

            if (m_collapsedInstancesInfoPage != null)
                m_collapsedInstancesInfoPage.Dispose();

            if (m_rootInfoPage != null)
                m_rootInfoPage.Dispose();

            if (m_collapsedRootInfoPage != null)
                m_collapsedRootInfoPage.Dispose();

            if (m_instanceFieldsPage != null)
                m_instanceFieldsPage.Dispose();
        }

    }

    /// <summary>
    /// Base for the pages titled "Info". It holds a header/contents/issues view model and a
    /// presenter that fills the issues part of it.
    /// </summary>
    public abstract class GraphElementInfoPage : GraphPresenterElementPanelPage
    {
        protected GraphElementInfoPage(GraphPresenter<TypeInstanceId> graphPresenter)
            : base(graphPresenter)
        {
            this.Title = "Info";
            this.InfoAndIssues = new AnalysisIssueAndInfoViewModel();
            // The issue presenter is given the same InfoAndIssues object, so issues set through
            // IssuePresenter land in the view model that also holds the header text.
            this.IssuePresenter = new AnalysisIssueStdPresenter(graphPresenter.MainPresenter, 
                new StdIssueLinkHandler(graphPresenter.MainPresenter), this.InfoAndIssues);
        }

        public NetMemProfiler.Presenters.AnalysisIssueStdPresenter IssuePresenter { get; private set; }
        
        public AnalysisIssueAndInfoViewModel InfoAndIssues { get; private set; }

     
    }

    public class InstanceInfoPage : GraphElementInfoPage
    {
        /// <summary>
        /// Tracks the issue load still in progress for the current selection. It is null when no
        /// load is pending.
        /// </summary>
        private OpInfo elementIssuesOp;

        internal InstanceInfoPage(GraphPresenter<TypeInstanceId> graphPresenter)
            : base(graphPresenter)
        {
        }
        /// <summary>
        /// On each selection change, any earlier issue load is cancelled and forgotten first. Then
        /// the info text is set at once, and the issues are filled in after the asynchronous lookup
        /// returns.
        /// </summary>
        protected override async void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement)
        {
            if (this.elementIssuesOp != null)
            {
                this.elementIssuesOp.Cancel();
                this.elementIssuesOp = null;
            }

            // A null newElement gives a null node. Instance then stays null, and
            // GetInstanceInfoText is called with it to produce the text for an empty selection.
            var node = newElement?.Data as GraphNode<TypeInstanceId>;
            TypeInstance instance = null;
            if (node is IInstancesNode)
            {
                var instancesNode = (IInstancesNode)node;
                instance = this.Comparison.GetTypeInstance(instancesNode.SingleInstance);
            }
            else if (node is RootGraphNode<TypeInstanceId>)
            {
                var rootNode = (RootGraphNode<TypeInstanceId>)node;
                var referrer = rootNode.Root as GCHandleRootReferrer;
                if (referrer != null)
                {
                    instance = this.Comparison.GetTypeInstance(referrer.GcHandleInstanceId);
                }
            }

            var presenter = (InstanceGraphPresenter)this.GraphPresenter;

            // The header and contents are written before the await, so the instance text is
            // visible while the issues are still loading.
            var infoText = PresentersCommon.GetInstanceInfoText(instance, null, null, this.Comparison);

            this.InfoAndIssues.HeaderText = infoText.HeaderText;
            this.InfoAndIssues.ContentsText = infoText.ContentsText;

            try
            {
                var opInfo = new OpInfo();
                this.elementIssuesOp = opInfo;
                var cachedElementIssues = await presenter.GetAnalysisIssuesAsync(node, opInfo.Token);

                // If the selection changed during the await, elementIssuesOp was cancelled and
                // replaced or cleared. The identity check then fails and the stale result is
                // dropped without touching the issues.
                if (this.elementIssuesOp == opInfo)
                {
                    this.elementIssuesOp = null;
                    if (cachedElementIssues != null)
                        this.IssuePresenter.SetCurrentIssues(cachedElementIssues.m_issues);
                    else
                        this.IssuePresenter.SetCurrentIssues(null);
                }
                opInfo = null;
            }
            catch (Exception e)
            {
                // Only fatal exceptions are rethrown. Because the method is async void, any other
                // failure is swallowed here and the issue list keeps its previous contents.
                if (ExceptionManager.IsFatalException(e))
                    throw;
            }
        }
    }

    public class RootInfoPage : GraphElementInfoPage
    {
        internal RootInfoPage(GraphPresenter<TypeInstanceId> graphPresenter)
            : base(graphPresenter)
        {
        }
        /// <summary>
        /// Only the header changes here. It becomes the type info of the root, with the root's
        /// Process and the presenter's NameProvider passed to InstanceGraphPresenter.GetTypeInfo.
        /// </summary>
        protected override void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement)
        {
            var node = newElement?.Data as RootGraphNode<TypeInstanceId>;
           

            // When there is no node, or the root has no type, the header is cleared.
            if (node != null && node.Root.Type != null)
            {
                this.InfoAndIssues.HeaderText = InstanceGraphPresenter.GetTypeInfo(node.Root.Type, this.Process, true, this.GraphPresenter.NameProvider);
            }
            else
            {
                this.InfoAndIssues.HeaderText = FormattedText.Empty;
            }

        }
    }
    
    /// <summary>
    /// Summarises the roots merged into a collapsed root node. The roots are grouped by kind into
    /// headed sections of the header text.
    /// </summary>
    public class CollapsedRootInfoPage : GraphElementInfoPage
    {
        /// <summary>
        /// Upper limit on listed roots per section. With 12 static-field roots, for example, 10 are
        /// listed, followed by a single "(...)" line.
        /// </summary>
        const int MaxRootTypeItems = 10;

        internal CollapsedRootInfoPage(GraphPresenter<TypeInstanceId> graphPresenter)
            : base(graphPresenter)
        {
        }

        /// <summary>
        /// Hides the base property and casts it to the generic GraphPresenter, which exposes
        /// CollapsedRootGraph and NameProvider.
        /// </summary>
        internal GraphPresenter<TypeInstanceId> GraphPresenter
        {
            get { return (GraphPresenter<TypeInstanceId>)base.GraphPresenter; }
        }

        protected override void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement)
        {
            var rootCollapsedNode = newElement?.Data as RootCollapsedGraphNode<TypeInstanceId>;

            if (rootCollapsedNode != null)
            {
                var formattedBuilder = new FormattedTextBuilder();

                var staticFields = new StringBuilder();
                int nStaticFieldItems = 0;
                var stackFrames = new StringBuilder();
                int nStackFrameItems = 0;
                var gcHandles = new StringBuilder();
                int nGcHandleItems = 0;
                var weakGcHandles = new StringBuilder();
                int nWeakGcHandleItems = 0;
                var collapsedRootGraph = this.GraphPresenter.CollapsedRootGraph;
                // Each id in the collapsed node is looked up in the collapsed root graph. The cast
                // expects every such node to be a RootGraphNode.
                foreach (var rootId in rootCollapsedNode.Nodes)
                {
                    var root = ((RootGraphNode<TypeInstanceId>)collapsedRootGraph.GetNode(rootId)).Root;
                    // Arguments, locals and methods all go to the stack-frames list. Root types
                    // not listed in the switch add no text here.
                    switch (root.RootType)
                    {
                        case RootType.StaticField:
                            AppendRootText(root, staticFields, ref nStaticFieldItems);
                            break;
                        case RootType.Argument:
                        case RootType.Local:
                        case RootType.Method:
                            AppendRootText(root, stackFrames, ref nStackFrameItems);
                            break;
                        case RootType.GCHandle:
                            // The WeakRef flag splits GC handle roots into separate weak and
                            // strong lists.
                            if ((root.RootFlags & RootFlags.WeakRef) == RootFlags.WeakRef)
                            {
                                AppendRootText(root, weakGcHandles, ref nWeakGcHandleItems);
                            }
                            else
                            {
                                AppendRootText(root, gcHandles, ref nGcHandleItems);
                            }
                            break;
                    }
                }

                formattedBuilder.BeginNoWrap();

                // Records whether a section has already been written, so a blank separator line
                // goes only between sections, never before the first one.
                bool bAddedItem = false;

                

                // Whether a section appears depends on the node's own counters rather than on the
                // text collected above. Each section prints whatever its builder gathered.
                if (rootCollapsedNode.StaticFieldsCount > 0)
                {
                    formattedBuilder.AppendBold("Static fields:");
                    formattedBuilder.AppendNewline();
                    formattedBuilder.AppendPlain(staticFields.ToString());
                    bAddedItem = true;
                }

                if (rootCollapsedNode.MethodsCount > 0)
                {
                    if (bAddedItem)
                        formattedBuilder.AppendNewline();
                    formattedBuilder.AppendBold("Stack frames:");
                    formattedBuilder.AppendNewline();
                    formattedBuilder.AppendPlain(stackFrames.ToString());
                    bAddedItem = true;
                }

                // The strong GC handle section is shown when either plain or ref-counted handle
                // counts are positive, and it lists the text collected in gcHandles.
                if (rootCollapsedNode.GcHandlesCount > 0 || rootCollapsedNode.RefCountedGcHandlesCount > 0)
                {
                    if (bAddedItem)
                        formattedBuilder.AppendNewline();
                    formattedBuilder.AppendBold("GC handles:");
                    formattedBuilder.AppendNewline();
                    formattedBuilder.AppendPlain(gcHandles.ToString());
                    bAddedItem = true;
                }

                if (rootCollapsedNode.WeakGcHandlesCount > 0)
                {
                    if (bAddedItem)
                        formattedBuilder.AppendNewline();
                    formattedBuilder.AppendBold("Weak GC handles:");
                    formattedBuilder.AppendNewline();
                    formattedBuilder.AppendPlain(weakGcHandles.ToString());
                    bAddedItem = true;
                }

                // Finalizer queue and unidentified roots appear as a bold heading only, with no
                // item list under them.
                if (rootCollapsedNode.FinalizerQueuesCount > 0)
                {
                    if (bAddedItem)
                        formattedBuilder.AppendNewline();
                    formattedBuilder.AppendBold("Finalizer queue");
                    bAddedItem = true;
                }

                if (rootCollapsedNode.OtherRootsCount > 0)
                {
                    if (bAddedItem)
                        formattedBuilder.AppendNewline();
                    formattedBuilder.AppendBold("Unidentified roots");
                    bAddedItem = true;
                }

                formattedBuilder.EndFormat();

                this.InfoAndIssues.HeaderText = formattedBuilder.ToFormattedText();
            }
            else
            {
                this.InfoAndIssues.HeaderText = FormattedText.Empty;
            }
        }

        /// <summary>
        /// Appends the display text for one root to a section's builder, with "\r\n" between
        /// entries. Worked case for items 0–9: text is added. At item 10, only "(...)" is added.
        /// From item 11 on, nothing is added. The counter increases on every call, so it ends up
        /// equal to the number of roots of that kind.
        /// </summary>
        void AppendRootText(RootReferrer root, StringBuilder sb, ref int nAddedItems)
        {
            if (nAddedItems < MaxRootTypeItems)
            {
                var rootText = InstanceGraphPresenter.GetRootText(root, GraphLabelPlacement.InHeader, this.GraphPresenter.NameProvider);

                if (sb.Length > 0)
                    sb.Append("\r\n");
                sb.Append(rootText);
            }
            else if (nAddedItems == MaxRootTypeItems)
            {
                sb.Append("\r\n(...)");
            }
            nAddedItems = nAddedItems + 1;
        }
    }

    /// <summary>
    /// Shows the allocation call stack of the selected instance, or of the instance behind a GC
    /// handle root.
    /// </summary>
    public class InstanceCallStackPage : GraphPresenterElementPanelPage
    {
        internal InstanceCallStackPage(GraphPresenter<TypeInstanceId> graphPresenter) : base(graphPresenter)
        {
            this.Title = "Allocation call stack";

            this.CallStack = new CallStackFramesViewModel();
            // The presenter is bound to the comparison and the CallStack view model at
            // construction. Later selections only swap its CallStack.
            this.presenter= new CallStackPresenter(this.Comparison, null, this.CallStack, null);
        }

        public CallStackFramesViewModel CallStack { get; private set; }

        CallStackPresenter presenter;

        protected override void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement)
        {
            var node = newElement?.Data as GraphNode<TypeInstanceId>;
            CallStack callStack = null;
            if (node is IInstancesNode)
            {
                var instancesNode = (IInstancesNode)node;
                // The GetTypeInstance result is used without a null check before reading
                // CallStack.
                callStack = this.Comparison.GetTypeInstance(instancesNode.SingleInstance).CallStack;
            }
            else if (node is RootGraphNode<TypeInstanceId>)
            {
                var rootNode = (RootGraphNode<TypeInstanceId>)node;
                var referrer = rootNode.Root as GCHandleRootReferrer;
                if (referrer != null)
                {
                    callStack = this.Comparison.GetTypeInstance(referrer.GcHandleInstanceId).CallStack;
                }
            }

            // When no instance applies, the presenter's call stack is set to null, which replaces
            // the previous selection's stack.
            presenter.CallStack = callStack != null ? ConstructedCallStack.Create(callStack, int.MaxValue) : null;
        }
    }

    /// <summary>
    /// Shows the field values of the selected single instance through a FieldsPresenter.
    /// </summary>
    public class InstanceFieldsPage : GraphPresenterElementPanelPage
    {
        private NetMemProfiler.Presenters.FieldsPresenter m_fieldsPresenter;

        private FieldsViewModel fields;

        internal InstanceFieldsPage(GraphPresenter<TypeInstanceId> graphPresenter) : base(graphPresenter)
        {
            Title = "Fields";
            
            fields = new FieldsViewModel();
            // The field providers are all IFormattedFieldProvider implementations registered with
            // InstanceFactory.Current at the time the page is constructed.
            m_fieldsPresenter = new FieldsPresenter(
                graphPresenter.MainPresenter, fields, false, GaltaVan.ComponentModel.InstanceFactory.Current.GetList<IFormattedFieldProvider>());
        }

        public GaltaVan.NetMemProfiler.ViewModels.FieldsViewModel Fields
        {
            get { return fields; }
        }
       
        protected override void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement)
        {
            var node = newElement?.Data as GraphNode<TypeInstanceId>;
            // Only instances nodes supply a base instance. Every other selection, including none,
            // sets BaseInstance to null.
            if (node is IInstancesNode)
            {
                var instancesNode = (IInstancesNode)node;
                var instance = this.Comparison.GetTypeInstance(instancesNode.SingleInstance);

                m_fieldsPresenter.BaseInstance = instance;

            }
            else
            {
                m_fieldsPresenter.BaseInstance = null;
            }

        }

        /// <summary>
        /// The fields presenter is disposed before the base page, because the page created that
        /// presenter itself.
        /// </summary>
        public override void Dispose()
        {
            m_fieldsPresenter.Dispose();
            base.Dispose();
        }
    }
}
