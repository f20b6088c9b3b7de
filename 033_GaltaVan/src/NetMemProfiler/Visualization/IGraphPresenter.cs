namespace GaltaVan.NetMemProfiler.Visualization
{
	using System;
	using System.Collections.Generic;
	using GaltaVan.Profiler.Memory.Graph;

	/// <summary>
	/// A presenter that support being initialized from a selected <see cref="OriginItem"/>
	/// </summary>
	public interface IGraphPresenter<T> where T : notnull, IEquatable<T>
	{
		T OriginItem { get; }

		void ClearHighLights();

		void ResetCollapsedNodes();

		/// <summary>
		/// The nodes passed in get expanded; the flag asks for them to be collapsed instead.
		/// </summary>
		void ExpandNodes(ICollection<GraphNode<T>> expandedNodes, bool collapseExpandedNodes);

		/// <summary>
		/// Check CanUndoExpand or CanRedoExpand before calling the matching method.
		/// </summary>
		void UndoExpand();

		bool CanUndoExpand { get; }

		void RedoExpand();

		bool CanRedoExpand { get; }
	}
}
