/*
 * Shows type details for the root of a selected root graph node when that root has a type, and
 * clears the view in every other case.
 */
using System;

using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using X;

namespace App.Memory.Presenters
{
    public class RootTypePresenter : PresenterBase
    {
        internal RootTypePresenter(GraphPresenter2<TypeInstanceId> graphPresenter, IHtmlContentView view) : 
            base(graphPresenter, view)
        {
        }

        /// <summary>
        /// The constructor takes an IHtmlContentView, but View casts it to DetailsViewModel, so the
        /// view passed in must be of that type.
        /// </summary>
        internal new DetailsViewModel View
        {
            get { return (DetailsViewModel) base.View; }
        }

        protected override void RefreshContent(GraphElement element, GraphElement previousElement)
        {
            RootGraphNode<TypeInstanceId> node = element != null ? element.GetNode() as RootGraphNode<TypeInstanceId> : null;
            if( node != null && node.Root.Type != null )
                View.Content = InstanceRootGraphProvider.BuildTypeDetailsHtml(node.Root.Type, Session, true);
            else
                View.Content = FormattedText.Empty;
        }
    }
}
