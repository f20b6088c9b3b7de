/*
 * Declares what a type-details view exposes: child views and separate progress views for call
 * stacks, root paths, instances, filter comparison and a graph, plus settable messages and flags
 * for visibility and enabled state, and click events that other code can subscribe to.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
	internal interface ITypeDetailsView
	{
		ICallStacksBrowserView CallStacksBrowserView { get; }
		IProgressView CallStacksProgressView { get; }
		string StackUnavailableMessage { get; set; }
		ITypeRootPathsBrowserView RootPathsBrowserView { get; }
		IProgressView RootPathsProgressView { get; }
		string RootPathUnavailableMessage { get; set; }

		/// <summary>
		/// These click events use the plain EventHandler signature, so a handler gets no payload
		/// and must read state such as IsFilter from the view.
		/// </summary>
		event System.EventHandler ShowCallStackDetailsClick;
		event System.EventHandler ShowRootPathDetailsClick;
		event System.EventHandler ShowDerivedClick;
		event System.EventHandler SaveFilterClick;
		event System.EventHandler SyncRootPathClick;
		event System.EventHandler SyncAllocClick;
		bool IsFilter { get; set; }
		bool ShowCallStacks { get; set; }
		bool EnableCallStackDetails { get; set; }
		bool EnableRootPathDetails { get; set; }
		bool GroupByTypeVisible { get; set; }
		bool SyncAllocVisible { get; set; }
		bool SyncRootPathVisible { get; set; }
		IInfoView InfoView { get; }
		ITypeInstancesView InstancesView { get; }
		IGroupedInstancesView GroupedInstancesView { get; }
		/// <summary>
		/// Each activator is exposed next to the view it belongs to.
		/// </summary>
		IViewActivator InstancesViewActivator { get; }
		IAnalysisIssueView IssueView { get; }
		IFieldsView StaticFieldsView { get; }
		IProgressView RetrieveInstancesProgressView { get; }
		IProgressView CompareFilterProgressView { get; }
		GaltaVan.NetMemProfiler.Visualization.IDualGraphView GraphView{get;}
		IViewActivator GraphViewActivator { get; }
		GaltaVan.NetMemProfiler.Visualization.IGraphElementPanelView GraphElementPanelView { get; }
	}
}
