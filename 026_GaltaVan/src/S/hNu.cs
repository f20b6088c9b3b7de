/*
 * Turns selections made in three sources (V, ahx and y) into node selections on the graph held by
 * ahw, and can save a snapshot of its state. Each refresh first checks through HN that an instance
 * N and ahw exist and that the source's rM() is true, then asks IJ whether the graph can be used.
 * If it cannot, the refresh records a pending request (H, aif or x), and IJ subscribes once to a
 * completion event. When that event fires, vr or vD unsubscribes and IT replays the requests still
 * pending. Once the graph is ready, IH builds a sub-graph for ahw.lg, and IF and IR map selected
 * items to single nodes for ahw.Nz, falling back to one node through Hx or HH.
 */
namespace S {
    using u;
    using GaltaVan;
    using GaltaVan.Collections;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Graph;
    using GaltaVan.Threading;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public partial class hNu : hhw, iY, Bc, IDisposable {

        /// <summary>
        /// Saved state returned by rG; H reports true when no instance was captured in I.
        /// </summary>
        private sealed class StateImpl : BX {
            public override bool H {
                get {
                    return this.I == null;
                }
            }

            internal StateImpl() {
            }
        }

        /// <summary>
        /// Shared logger that receives the R and t stopwatch reports in Dispose.
        /// </summary>
        private static readonly Logger O = LoggerManager.GetLogger("$Performance.TypeInstanceDetailsPresenter");

        public event EventHandler k {
            // Adds without a lock: combines against a snapshot of aic and retries when another
            // thread changed the field between the read and the CompareExchange.
            add {
                EventHandler handler;
                EventHandler currentHandler = this.aic;
                do {
                    handler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(handler, value);
                    currentHandler = Interlocked.CompareExchange<EventHandler>(ref this.aic, newHandler, handler);
                } while (currentHandler != handler);
            }
            // Same retry loop as add; if value was never added, Delegate.Remove leaves the
            // invocation list unchanged.
            remove {
                EventHandler handler;
                EventHandler currentHandler = this.aic;
                do {
                    handler = currentHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(handler, value);
                    currentHandler = Interlocked.CompareExchange<EventHandler>(ref this.aic, newHandler, handler);
                } while (currentHandler != handler);
            }
        }

        /// <summary>
        /// Backs r with field aid using the same compare-and-swap loop as k; HQ raises it.
        /// </summary>
        public event iK r {
            add {
                iK handler;
                iK currentHandler = this.aid;
                do {
                    handler = currentHandler;
                    iK newHandler = (iK)Delegate.Combine(handler, value);
                    currentHandler = Interlocked.CompareExchange<iK>(ref this.aid, newHandler, handler);
                } while (currentHandler != handler);
            }
            remove {
                iK handler;
                iK currentHandler = this.aid;
                do {
                    handler = currentHandler;
                    iK newHandler = (iK)Delegate.Remove(handler, value);
                    currentHandler = Interlocked.CompareExchange<iK>(ref this.aid, newHandler, handler);
                } while (currentHandler != handler);
            }
        }

        private void vv(object b, EventArgs e) {
            IR();
        }

        private void vl(object b, EventArgs e) {
            IF();
        }

        /// <summary>
        /// Same refresh as vl, but timed with stopwatch t, whose totals Dispose reports.
        /// </summary>
        private void vh(object b, EventArgs e) {
            using (StopwatchEx.ActiveStopwatch active = this.t.Start()) {
                IF();
            }
        }

        private void vY(object b, hYP e) {
            // Rebuilds only when the lowest bit of e.C is set; other changes are ignored.
            if (((int)e.C & 1) != 0) {
                IH();
            }
        }

        private void ve(object b, EventArgs e) {
            IH();
        }

        /// <summary>
        /// Returns true when the graph may be used now. While the hoS view of ahw reports G, or its
        /// l operation's gI() is true, it returns false after subscribing vD or vr; the flags i and
        /// aie keep each subscription to one at a time. A null ahw counts as ready, though callers
        /// reach here only after HN has checked it.
        /// </summary>
        private bool IJ() {
            if (ahw != null) {
                Q.XW op = ((hMJ)ahw).l;

                if (((hoS<TypeInstanceId>)ahw).G) {
                    if (!this.i) {
                        this.ahw.y += new EventHandler(this.vD);
                        this.i = true;
                    }

                    return false;
                } else if (op.gI()) {
                    if (!this.aie) {
                        op.HH(new EventHandler(this.vr));
                        this.aie = true;
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shared precondition for IH, IF and IR: an instance N, a graph holder ahw and a true rM()
        /// from the given source.
        /// </summary>
        private bool HN(Bc b) {
            return this.N != null && this.ahw != null && b.rM();
        }

        private void IH() {
            if (HN(this.V)) {
                // Not ready: H remembers the rebuild so that IT can run it after the completion
                // event.
                if (!IJ()) {
                    this.H = true;
                    return;
                } else {
                    this.H = false;
                }

                hbq<TypeInstanceId> selectedInstance = this.V.SelectedEntry;

                if (selectedInstance != null) {
                    CollapsedRootGraph<TypeInstanceId> nc = this.V.N;
                    RootGraph<TypeInstanceId> rootGraph = this.ahw.W;
                    CollapsedRootGraph<TypeInstanceId> scollapsedRootGraph = this.ahw.N;
                    // Needs the collapsed graph and the lowest bit of the root graph's Contents;
                    // otherwise nothing is sent to lg.
                    if ((scollapsedRootGraph == null || ((int)rootGraph.Contents & 1) == 0))
                        return;

                    // Build up graph of shortest root paths from all instances of the
                    // selected type.
                    var subRoot = new SubRootGraph<TypeInstanceId>();

                    // Prime the pipeline
                    var siblings = new List<GraphNode<TypeInstanceId>>();
                    // siblings holds the matching nodes of the previous entry in S, and dependents
                    // holds those of the current entry; edges are only added from a current node
                    // to a node of the previous entry.
                    var dependents = new List<GraphNode<TypeInstanceId>>();
                    foreach (hbM<TypeInstanceId> instance in selectedInstance.S) {
                        foreach (GraphNodeId nodeId in instance.h) {
                            var node = nc.GetNode(nodeId);
                            var matchingNode = rootGraph.GetMatchingNode(node);
                            if (matchingNode != null) {
                                dependents.Add(matchingNode);

                                subRoot.AddNode(matchingNode);
                                if (siblings != null) {
                                    foreach (GraphNodeId refNodeId in matchingNode.References) {
                                        GraphNode<TypeInstanceId> refNode = scollapsedRootGraph.GetNode(refNodeId);
                                        if (siblings.Contains(refNode)) {
                                            GraphEdgeKey<TypeInstanceId> edgeKey = new GraphEdgeKey<TypeInstanceId>(matchingNode, refNode);
                                            GraphEdgeData<TypeInstanceId> edgeData = rootGraph.GetEdgeData(edgeKey);
                                            // Only shortest-root-path edges are kept. For entries
                                            // [a1] then [b1, b2], the first pass adds a1 with no
                                            // edges because siblings is empty. The second pass
                                            // adds b1 and b2, plus an edge b1→a1 only if b1
                                            // references a1 and that edge's data is marked
                                            // shortest.
                                            if ((edgeData != null) && edgeData.IsShortestRootPathEdge) {
                                                subRoot.AddEdge(new GraphEdge<TypeInstanceId>(matchingNode, refNode, edgeData));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Switch the items in the two siblings and dependents lists to prepare
                        // the next iteration
                        var tmp = siblings;
                        // After the swap, dependents holds the older list, so Clear must come
                        // after the swap; clearing first would empty the new siblings.
                        siblings = dependents;
                        dependents = tmp;
                        dependents.Clear();
                    }
                    // Called even when no node matched, in which case the sub-graph is empty.
                    this.ahw.lg(subRoot);
                }
            }
        }

        private void IF() {
            if (HN(this.ahx)) {
                if (!IJ()) {
                    // Records which instance was current, so that IT replays only if N is
                    // unchanged.
                    this.aif = this.a;
                    return;
                } else {
                    this.aif = null;
                }

                // Mapping is timed with stopwatch R.
                using (R.Start()) {
                    var refItems = this.ahx.fs();
                    List<GraphNode<TypeInstanceId>> selectedNodes = new List<GraphNode<TypeInstanceId>>();
                    _ = ahw.W;
                    CollapsedRootGraph<TypeInstanceId> scollapsedRootGraph = ahw.N;
                    if ((scollapsedRootGraph == null))
                        return;
                    foreach (hNq refItem in refItems) {
                        if ((refItem.V != null)) {
                            GraphNode<TypeInstanceId> node = scollapsedRootGraph[refItem.V.InstanceId];
                            // Uses only nodes accepted by ahw.lD and only combined nodes; the
                            // single node for this instance id is what gets selected.
                            if (ahw.lD(node)) {
                                CombinedGraphNode<TypeInstanceId> cgn = node as CombinedGraphNode<TypeInstanceId>;
                                if (cgn != null) {
                                    SingleGraphNode<TypeInstanceId> ns = cgn.LookupSingleNode(refItem.V.InstanceId);
                                    selectedNodes.Add(ns);
                                }
                            }
                        }

                    }
                    if (selectedNodes.Count > 0) {
                        // With any match, selects them through Nz; otherwise falls back to showing
                        // ahx.T's instance through Hx.
                        ahw.Nz(selectedNodes, false);
                    } else {
                        var mete = ahx.T;
                        if ((mete != null)) {
                            this.Hx(mete.V);
                        }
                    }
                }
            }
        }

        private void IR() {
            if (HN(this.y)) {
                if (!IJ()) {
                    this.x = this.a;
                    return;
                } else {
                    this.x = null;
                }

                hNo[] refItems = this.y.bA();

                var selectedNodes = new List<GraphNode<TypeInstanceId>>();
                _ = ahw.W;
                CollapsedRootGraph<TypeInstanceId> scollapsedRootGraph = ahw.N;
                if ((scollapsedRootGraph == null))
                    return;
                foreach (hNo refItem in refItems) {
                    if ((refItem.y != null)) {
                        GraphNode<TypeInstanceId> node = scollapsedRootGraph[refItem.y.InstanceId];

                        // Unlike IF, nodes are not filtered through lD here.
                        var cgn = node as CombinedGraphNode<TypeInstanceId>;
                        if (cgn != null) {
                            SingleGraphNode<TypeInstanceId> ns = cgn.LookupSingleNode(refItem.y.InstanceId);
                            selectedNodes.Add(ns);
                        }
                    }
                }
                if (selectedNodes.Count > 0) {
                    ahw.Nz(selectedNodes, false);
                } else {
                    // Fallback prefers the instance y and uses the root referrer D only when no
                    // instance is set.
                    hNo node = this.y.r;
                    if (node != null) {
                        if (node.y != null)
                            this.Hx(node.y);
                        else if (node.D != null)
                            this.HH(node.D);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the node for a root referrer and passes it to yH only when ahw.lX reports false
        /// for it; a null referrer, a missing graph or a missing node does nothing.
        /// </summary>
        private void HH(RootReferrer rootReferrer) {
            CollapsedRootGraph<TypeInstanceId> scollapsedRootGraph = ahw.N;
            if ((rootReferrer != null) && (scollapsedRootGraph != null)) {
                GraphNode<TypeInstanceId> node = scollapsedRootGraph[rootReferrer];
                if ((node != null) && !this.ahw.lX(node))
                    this.ahw.yH(new GraphNode<TypeInstanceId>[] { node }, null);
            }
        }

        /// <summary>
        /// Same as HH, but the node is looked up by instance id.
        /// </summary>
        private void Hx(TypeInstance typeInstance) {
            CollapsedRootGraph<TypeInstanceId> scollapsedRootGraph = ahw.N;
            if ((typeInstance != null) && (scollapsedRootGraph != null)) {
                GraphNode<TypeInstanceId> node = scollapsedRootGraph[typeInstance.InstanceId];
                if ((node != null) && !this.ahw.lX(node))
                    this.ahw.yH(new GraphNode<TypeInstanceId>[] { node }, null);
            }
        }

        /// <summary>
        /// One-shot: clears aie and unsubscribes so that a later IJ can subscribe again, then
        /// replays pending work.
        /// </summary>
        private void vr(object b, EventArgs e) {
            this.aie = false;
            ((hMJ)ahw).l.HB(new EventHandler(this.vr));
            IT();
        }

        /// <summary>
        /// One-shot counterpart of vr for ahw's y event, clearing flag i.
        /// </summary>
        private void vD(object b, EventArgs e) {
            this.i = false;
            this.ahw.y -= new EventHandler(this.vD);
            IT();
        }

        /// <summary>
        /// Each flag is cleared before its method runs, because that method may set it again if the
        /// graph is still not ready. Requests from IF and IR replay only when the recorded instance
        /// is still N; otherwise they stay set and are not run.
        /// </summary>
        private void IT() {
            if (this.H) {
                this.H = false;
                IH();
            }

            if (this.aif == this.N) {
                this.aif = null;
                IF();
            }

            if (this.x == this.N) {
                this.x = null;
                IR();
            }
        }

        /// <summary>
        /// Snapshot holding the current instance, q, V's selected index and the nested states of y
        /// and ahx.
        /// </summary>
        public override BX rG() {
            return new StateImpl() { I = a, A = q, o = this.V.SelectedIndex, x = this.y.rG(), p = ahx.rG(), U = W.p.kr.Oj() };
        }

        private void HQ(iq e) {
            // Raises r only when a handler is attached.
            if (this.aid != null)
                this.aid(this, e);
        }

        /// <summary>
        /// On a result, clears aib, stores N's entry from the dictionary in aia, passes ahz to
        /// ahw.Hq and calls Is; without a result nothing changes.
        /// </summary>
        private void vc(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e) {
            if (e.HasResult) {
                this.aib = null;
                this.aia = e.Result[this.N.InstanceId];
                if (ahw != null)
                    ahw.Hq(this.N.InstanceId, this.ahz);
                Is();
            }
        }

        /// <summary>
        /// Q is cancelled if present; otherwise M is disposed. M is cleared either way, and aib is
        /// cancelled and cleared.
        /// </summary>
        private void In() {
            if (this.Q != null) {
                this.Q.Cancel();
                this.Q = null;
            } else if (this.M != null)
                this.M.Dispose();
            this.M = null;
            if (this.aib != null) {
                this.aib.Cancel();
                this.aib = null;
            }

        }

        private void HD(EventArgs e) {
            // Raises k only when a handler is attached.
            if (this.aic != null) {
                this.aic(this, e);
            }
        }

        public TypeInstance a {
            get {
                return N;
            }
            // Setting goes through bS with a null second argument.
            set {
                bS(value, null);
            }
        }
        public GaltaVan.Profiler.Memory.TypeInstanceId s {
            get {
                // Returns TypeInstanceId.Empty when no instance is set.
                if (N == null)
                    return TypeInstanceId.Empty;
                else
                    return N.InstanceId;
            }
        }

        public iX q {
            get {
                return this.ahv;
            }
        }

        public ManagedType l {
            get {
                return this.ahu;
            }
        }

        /// <summary>
        /// Base disposal runs first, then the owned parts; In then cancels pending operations, and
        /// the R and t totals are logged last.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            this.ahy.Dispose();
            this.j.Dispose();
            if (ahw != null)
                ahw.Dispose();
            this.ahx.Dispose();
            this.y.Dispose();

            this.In();

            this.R.Report(O);
            this.t.Report(O);
        }

    }
}
