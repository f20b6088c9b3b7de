/*
 * Formats reference details for the instance root graph view. FormatEdgeText handles a selected
 * graph element: for an edge between two type-instance nodes it assigns the result of u to
 * DetailsView.r, and for any non-edge it assigns empty text. AppendRootReferrers writes one line
 * per instance referenced by a root referrer that is also in a given collection, using
 * AppendReferenceLine for the markup. MaxReferences holds a limit that defaults to 50.
 */
using System;
using GaltaVan;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using System.Collections.Generic;

namespace ProfilerUi {
	public partial class ReferenceTextFormatter : FormatterBase {
		/// <summary>
		/// Set to 50 by the constructor and exposed through MaxReferences.
		/// </summary>
		private int m_TopNeighbours;

		#region Constructors/Destructor

		internal ReferenceTextFormatter( InstanceRootGraphView treeView, InstancePresenterSettings info ) : base( treeView, info ) {
			m_TopNeighbours = 50;
		}

		#endregion

		#region Internal Methods
		/// <summary>
		/// A cast of the base member V; it throws InvalidCastException if V is not an
		/// InstancePresenterSettings.
		/// </summary>
		internal InstancePresenterSettings DetailsView {
			get {
				return ((InstancePresenterSettings)this.V);
			}
		}

		internal InstanceRootGraphView MainPresenter {
			get {
				return ((InstanceRootGraphView)p);
			}
		}

		/// <summary>
		/// A non-edge element clears the text. An edge whose two ends are not both
		/// GraphNode&lt;TypeInstanceId&gt; leaves DetailsView.r unchanged.
		/// </summary>
		protected override void FormatEdgeText( GraphElement ne, GraphElement le ) {
			GraphEdge edge = ne as GraphEdge;
			
			if( edge != null ) {
				GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> childGraphNode = edge.UY().AO() as GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;
				GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> parentGraphNode = edge.Ul().AO() as GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;

				if( childGraphNode != null && parentGraphNode != null ) {
                    DetailsView.r = u( childGraphNode, parentGraphNode );
				}

			} else {
                DetailsView.r = GaltaVan.Presenters.FormattedText.Empty;
			}
		}

		public int MaxReferences {
			get {
				return m_TopNeighbours;
			}
			set {
				m_TopNeighbours = value;
			}
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// Returns the number of lines written: one for each instance referenced by the root that
		/// is also in referringTypeInstances. Instances of the root not in that collection are
		/// skipped.
		/// </summary>
		private int AppendRootReferrers( RootGraphNode<TypeInstanceId> parentGraphNode, ICollection<TypeInstanceId> referringTypeInstances, FormattedTextWriter sb ) {
			int modelNodes = 0;

			RootReferrer rootReferrer = parentGraphNode.Root;

			var referringInstances = rootReferrer.GetReferences();

			foreach( TypeInstanceId referringInstance in referringInstances ) {
				if( referringTypeInstances.Contains( referringInstance ) ) {
					RootPathItemInfo referrerText = NameFormatter.N( MainPresenter.C.x, rootReferrer, l, true );
					TypeInstance typeInstance = l.GetTypeInstance( referringInstance );
					// Formatted with an empty format string and CultureHelper.FormatCulture, so
					// the text does not depend on the current thread culture.
					var instanceId = typeInstance.InstanceId.ToString("", CultureHelper.FormatCulture);
					var managedType = InstanceRootGraphView.GetDerivedFromName( typeInstance.ManagedType, MainPresenter.e );
                AppendReferenceLine( sb, referrerText.N, referrerText.F, instanceId, managedType );
					modelNodes++;
				}
			}

			return modelNodes;

		}

        /// <summary>
        /// Writes one non-wrapping span in order: part1 in bold, then " (part2part1) -&gt; ", then
        /// the instance id in bold, then " (part3part1)". For example "Root" and "static" with id
        /// 12 and type "Foo" read as Root (static) -&gt; 12 (Foo).
        /// </summary>
        private static void AppendReferenceLine(FormattedTextWriter document, string part1, string part2part1, string instanceId, string part3part1) {
			document.q( "<span style=\"white-space:nowrap\"><b>" );
            document.u( part1 );
			document.q( "</b>" );
            document.u( " (" + part2part1 + ") -> " );
			document.q( "<b>" );
			document.u( instanceId );
			document.q( "</b>" );
            document.u( " (" + part3part1 + ")" );
			document.q( "</span>" );
		}
		#endregion

        /// <summary>
        /// Orders two TypeInstanceAndField values by their target instance id, in the shape of a
        /// Comparison delegate.
        /// </summary>
        static int CompareToInstanceId(GaltaVan.Profiler.Memory.TypeInstanceAndField x, GaltaVan.Profiler.Memory.TypeInstanceAndField y) {
			return x.ToInstanceId.CompareTo( y.ToInstanceId );
		}

	}
}
