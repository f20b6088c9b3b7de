/*
 * Shows, for a selected edge in the instance graph, text listing the references that run from the
 * source node to the target node's instances. When the active element changes, any pending lookup
 * is cancelled and a new read task is started. That task builds the text on the thread pool: first
 * the root references, when the source is a root or a collapsed group of roots, then the field
 * references, sorted by target instance. A completed result replaces the header text only if its
 * operation was not cancelled, so a slow lookup cannot overwrite the text for a newer selection.
 */
namespace GaltaVan.NetMemProfiler.Visualization {
    public class InstanceEdgeInfoPage : GraphElementInfoPage {
        /// <summary>
        /// Operation still computing the text for the current edge; it is null when none is
        /// pending, and is kept so a later selection change can cancel it.
        /// </summary>
        private GaltaVan.Threading.AsyncOp elementIssuesOp;

        /// <summary>
        /// Cap on the lines listed per section; it is applied separately to the root references and
        /// to the field references.
        /// </summary>
        private int m_maxEdgeFields = 50;

        internal InstanceEdgeInfoPage(InstanceGraphPresenter graphPresenter) : base(graphPresenter) {
        }

        internal InstanceGraphPresenter GraphPresenter => (InstanceGraphPresenter)base.GraphPresenter;

        protected override void OnActiveElementChanged(VisualGraphElement newElement, VisualGraphElement oldElement) {
            // Cancel first so the callback of the old lookup sees IsCanceled and leaves the header
            // alone.
            if (elementIssuesOp != null) {
                elementIssuesOp.Cancel();
                elementIssuesOp = null;
            }

            if (newElement is VisualEdge edge) {
                var fromNode = edge.FromNode.Data as GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;
                var toNode = edge.ToNode.Data as GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;
                if (fromNode != null && toNode != null) {
                    InfoAndIssues.HeaderText = GaltaVan.Presenters.FormattedText.FromPlain("Retrieving info...");
                    // The text is built inside a read task of the comparison, and the returned
                    // operation is the handle that allows cancelling it.
                    var elementIssuesAsyncOp = Comparison.ExecuteReadTask(opInfo => GetFieldsTextAsync(fromNode, toNode, opInfo));
                    elementIssuesOp = elementIssuesAsyncOp;
                    elementIssuesAsyncOp.GetResult(res => {
                        if (!res.IsCanceled) {
                            // Clearing the field marks that nothing is pending, so the next
                            // selection change does not cancel an operation that has already
                            // finished.
                            elementIssuesOp = null;
                            if (res.HasResult) {
                                InfoAndIssues.HeaderText = res.Result;
                            }
                        }
                    });
                }
            } else {
                InfoAndIssues.HeaderText = GaltaVan.Presenters.FormattedText.Empty;
            }
        }

        public int MaxEdgeFields {
            get { return m_maxEdgeFields; }
            set { m_maxEdgeFields = value; }
        }

        async System.Threading.Tasks.Task<GaltaVan.Presenters.FormattedText> GetFieldsTextAsync(
                GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> fromNode,
                GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> toNode,
                GaltaVan.Threading.OpInfoToken opInfo) {
            // Only targets that expose an instance set can be matched against references; any
            // other target yields empty text.
            if (toNode is GaltaVan.Profiler.Memory.Graph.IInstancesNode toInstancesNodes) {
                // These values are read on the calling thread and captured before the work moves
                // to the thread pool.
                var comparison =  Comparison;
                var collapsedGraph = GraphPresenter.CollapsedRootGraph;
                var nameProvider = GraphPresenter.NameProvider;

                return await System.Threading.Tasks.Task.Run(() => {
                    int appended = 0;

                    var htmlBuilder = new GaltaVan.Presenters.FormattedTextBuilder();

                    // The target instances are put into a set so that each root reference can be
                    // tested for membership.
                    var toItems = comparison.CreateInstanceSet(toInstancesNodes.Instances);

                    if (fromNode is GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode) {
                       appended += AppendRootFieldsText(comparison, nameProvider, rootGraphNode, toItems, htmlBuilder);
                    } else if (fromNode is GaltaVan.Profiler.Memory.Graph.RootCollapsedGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootCollapsedGraphNode) {

                        var rootGraph = GraphPresenter.CollapsedRootGraph;
                        foreach (var nodeId in rootCollapsedGraphNode.Nodes) {
                            if( rootGraph.GetNode(nodeId) is GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> innerRootGraphNode) {
                                appended += AppendRootFieldsText(comparison, nameProvider, innerRootGraphNode, toItems, htmlBuilder);
                                // The cap is tested only after a whole root has been added, so a
                                // single root can push the count past MaxEdgeFields.
                                if (appended >= MaxEdgeFields)
                                    break;
                            }
                        }
                    }

                    // The count restarts so the field references get their own MaxEdgeFields
                    // lines, independent of how many root lines were written.
                    appended = 0;
                    var edges = InstanceGraphPresenter.GetReferenceFields(collapsedGraph, fromNode, new[] { toNode }, true);
                    // Sorting by target instance keeps the listed order stable across lookups.
                    System.Array.Sort(edges, (x, y) => x.ToInstanceId.CompareTo(y.ToInstanceId));

                    foreach (var edge in edges) {
                        // The separator is written before the cap check, so the "more" note
                        // appears on its own line.
                        if (!htmlBuilder.IsEmpty)
                            htmlBuilder.AppendNewline();
                        if (appended >= MaxEdgeFields) {
                            // With 60 edges and a cap of 50, 50 lines are written and then "(+ 10
                            // more)".
                            htmlBuilder.AppendPlain(string.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, "(+ {0} more)", edges.Length - appended));
                            break;
                        }
                        var fromInstance = Comparison.GetTypeInstance(edge.FromInstanceId);
                        var fromText = fromInstance.InstanceId.ToString("", GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture) +
                                    "." + edge.Field.GetFullName(GaltaVan.Metadata.SyntaxLanguage.CSharp);
                        var fromTypeName = fromInstance.ManagedType.GetBuiltInTypeName(GaltaVan.Metadata.SyntaxLanguage.CSharp);

                        var toInstance = Comparison.GetTypeInstance(edge.ToInstanceId);
                        var toText = toInstance.InstanceId.ToString("", GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture);
                        var toTypeName = toInstance.ManagedType.GetBuiltInTypeName(GaltaVan.Metadata.SyntaxLanguage.CSharp);

                        AppendRefFieldText(htmlBuilder, fromText, fromTypeName, toText, toTypeName);

                        appended++;
                    }

                    return htmlBuilder.ToFormattedText();
                });
            }

            return GaltaVan.Presenters.FormattedText.Empty;
        }

        /// <summary>
        /// Writes one line for each reference of the root whose target is in toItems, and returns
        /// how many lines it wrote.
        /// </summary>
        static int AppendRootFieldsText(GaltaVan.Profiler.Memory.ProfilerComparison comparison, GaltaVan.Metadata.NameProvider nameProvider,
                GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode,
                System.Collections.Generic.ICollection<GaltaVan.Profiler.Memory.TypeInstanceId> toItems,
                GaltaVan.Presenters.FormattedTextBuilder htmlBuilder) {
            int appended = 0;
            var rootReferrer = rootGraphNode.Root;
            foreach (var reference in rootReferrer.GetReferences()) {
                if (toItems.Contains(reference)) {
                    // The path text depends only on the root, so every matching reference from
                    // this root shows the same source name.
                    var pathTexts = GaltaVan.Profiler.Presenters.PresentersCommon.GetRootPathItemTexts(
                        nameProvider, rootReferrer, comparison, true);

                    var instance = comparison.GetTypeInstance(reference);

                    string toText = instance.InstanceId.ToString("", GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture);
                    // Root lines use the short type name, while field lines use the C# built-in
                    // name.
                    string toTypeName = InstanceGraphPresenter.GetShortTypeName(instance.ManagedType, nameProvider);

                    if (!htmlBuilder.IsEmpty) {
                        htmlBuilder.AppendNewline();
                    }

                    AppendRefFieldText(htmlBuilder, pathTexts.FieldName, pathTexts.Name, toText, toTypeName);

                    appended++;
                }
            }

            return appended;
        }

        /// <summary>
        /// Writes one line in the form "source (type) -&gt; target (type)", with both instance
        /// texts in bold.
        /// </summary>
        static void AppendRefFieldText(GaltaVan.Presenters.FormattedTextBuilder htmlBuilder, string fromText, string fromTypeName,
                string toText, string toTypeName) {
            htmlBuilder.BeginBold();
            htmlBuilder.AppendPlain(fromText);
            htmlBuilder.EndFormat();
            htmlBuilder.AppendPlain($" ({fromTypeName}) -> ");
            htmlBuilder.BeginBold();
            htmlBuilder.AppendPlain(toText);
            htmlBuilder.EndFormat();
            htmlBuilder.AppendPlain($" ({toTypeName})");
        }
    }
}
