/*
 * Shows a tooltip describing the type instance under the pointer. It listens for tooltip requests
 * from the tooltip view and for session changes on the presenter. On each request it hides any
 * current tooltip, looks the instance up in the current comparison, and fills in the text, a call
 * stack presenter and an instance details presenter before showing the tooltip. Dispose disposes
 * both child presenters and removes both subscriptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using GaltaVan;
using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.NetMemProfilerBase
{
    public partial class vTypeHint : PViewBase
    {
        public vTypeHint( NetMemProfilerPresenter pApp, IToolTipView ttipView, INamedCallStack namedCallStack )
            : base(pApp, null)
        {
            // The child presenters below use Comparison and MemPresenter, which the base
            // constructor has already made available from pApp.
            _LinkMapper = new LinkMapper("memprofiler");
            Guard.ArgumentNotNull(ttipView, "toolTipView");

            // The call stack presenter follows the view's tooltip mode, and the details presenter
            // draws into the view's text panel.
            ttipView.RequestToolTip += new EventHandler<ToolTipRequestEventArgs>(ToolTip_ShowToolTip);

            _typeInstCallStack = new PTypeInstanceCallStack(
                Comparison, MemPresenter, ttipView.ToolTipMode );
            _typeInstDetails = new VTypeInstanceDetails(MemPresenter, ttipView.TextPanel, false);

            _namedCallStack = namedCallStack;

            _toolTipView = ttipView;

            pApp.SessionChanged += new EventHandler(AppPresenter_SessionChanged);
        }

        void AppPresenter_SessionChanged(object sender, EventArgs e)
        {
            // A session change hides the tooltip, so the content on screen does not outlive the
            // session it came from.
            HideToolTip();
        }

        void ToolTip_ShowToolTip( object sender, ToolTipRequestEventArgs e )
        {
            // Every request first clears the old tooltip; a request without item info only hides
            // it.
            HideToolTip();
            if(e.SelectedItemInfo != null )
                ShowToolTip(e.ControlBounds, e.SelectedItemInfo);
        }

        public IToolTipView ToolTipView
        {
            get { return _toolTipView; }
        }

        private void ShowToolTip( Rectangle itemRect, SelectableItemInfo itemInfo )
        {
            this.ToolTipView.HideToolTip();
			// Nothing is shown for a missing item or an empty instance id, and the tooltip stays
			// hidden.
			if ( itemInfo == null || itemInfo.Instance == TypeInstanceId .Empty)
				return;


            ProfilerComparison comparison = this.Comparison;

            TypeInstance typeInstance =
                comparison.GetTypeInstance(itemInfo.Instance);

            if (typeInstance == null)
            {
                // This can happen if user has changed 
                // compared snapshots.
                return;
            }

			// If no name was supplied to show type instance, then we're uding the default name.
			string text = itemInfo.Text;
			if (String.IsNullOrEmpty(text))
			{
				// The default text is the instance id, then " - ", then its type name in C# syntax
				// with shortened names.
				text = string.Format("{0} - {1}", itemInfo.Instance, typeInstance.ManagedType.ToString(SyntaxLanguage.CSharp, TypeNameOptions.ShortenNames | TypeNameOptions.UseElementTag));
			}

			this.ToolTipView.ToolTipText = text;
			
            // Both child presenters are filled before Show, so the tooltip appears with its
            // content already in place.
            _typeInstCallStack.CallStack = typeInstance.CallStack;

            _typeInstDetails.TypeInstance = typeInstance;
            this.ToolTipView.Show(itemRect );
        }

        public void HideToolTip()
        {
            // Clears both child presenters along with the view, so they hold no reference to an
            // instance that is no longer shown.
            this.ToolTipView.HideToolTip();
            _typeInstDetails.TypeInstance = null;
            _typeInstCallStack.CallStack = null;
        }

        public override void Dispose()
        {
            _typeInstCallStack.Dispose();
            _typeInstDetails.Dispose();
            _toolTipView.RequestToolTip -= new EventHandler<ToolTipRequestEventArgs>(ToolTip_ShowToolTip);

            // MemPresenter returns the same pApp subscribed to in the constructor, so this removes
            // that handler.
            this.MemPresenter.SessionChanged -= new EventHandler(AppPresenter_SessionChanged);
            base.Dispose();
        }
    }
}
