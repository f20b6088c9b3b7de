/*
 * Shows a detail popup for one type instance of the current profiler comparison whenever the
 * status binder view raises its request event. Both event handlers clear the details first. A
 * request that carries an item then looks up the instance by id, builds a title, gives the call
 * stack to the frame navigator and the instance to the instance commands, and finally passes the
 * bounds to the view.
 */
using System;
using System.Drawing;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;

namespace ProfilerUi
{
    public partial class ComparisonDetailsPresenter : BrowserBase
    {
        /// <summary>
        /// Fixed syntax language and type-name options, used only when a title has to be built from
        /// the instance's managed type.
        /// </summary>
        private const SyntaxLanguage TitleSyntaxLanguage = (SyntaxLanguage)1;

        private const TypeNameOptions TitleTypeNameOptions = (TypeNameOptions)2567;

        public ComparisonDetailsPresenter(IMainPresenter presenter, StatusBinderBase toolTipView, uP owner)
            : base(presenter, null)
        {
            this.qb = new LinkMapper("memprofiler");
            ArgumentChecks.A(toolTipView, "toolTipView");
            toolTipView.h += new EventHandler<wO>(this.OnToolTipRequested);
            // The navigator and the instance commands are created here and disposed in Dispose, so
            // this presenter owns both.
            this.a = new FrameNavigator(this.N, this.C, toolTipView.G);
            this.P = new TypeInstanceCommands(this.C, toolTipView.X, false);
            this.k = owner;
            this.w = toolTipView;
            presenter.x += new EventHandler(this.OnPresenterChanged);
        }

        private void OnPresenterChanged(object sender, EventArgs e)
        {
            this.ClearDetails();
        }

        private void OnToolTipRequested(object sender, wO e)
        {
            // Details are cleared before the payload check, so a request with no item still hides
            // whatever was shown before.
            this.ClearDetails();
            if (e.L != null)
            {
                this.ShowDetails(e.X, e.L);
            }
        }

        public StatusBinderBase View
        {
            get { return this.w; }
        }

        private void ShowDetails(Rectangle bounds, wf item)
        {
            this.View.JU();
            // Returns with the view already reset when there is no item or its id is
            // TypeInstanceId.Empty, so the comparison is never asked for an empty id.
            if (item == null || item.S == TypeInstanceId.Empty)
            {
                return;
            }

            ProfilerComparison comparison = this.N;
            TypeInstance instance = comparison.GetTypeInstance(item.S);
            // An id the comparison does not know also leaves the view cleared.
            if (instance == null)
            {
                return;
            }

            string title = item.n;
            // An item without its own title gets one built from the id and the formatted type
            // name; for id 42 the title starts with "42 - ".
            if (string.IsNullOrEmpty(title))
            {
                title = string.Format("{0} - {1}", item.S, instance.ManagedType.ToString(TitleSyntaxLanguage, TitleTypeNameOptions));
            }

            this.View.O = title;
            this.a.I = instance.CallStack;
            this.P.SelectedInstance = instance;
            // The bounds go to the view last, after title, call stack and instance are in place.
            this.View.Jc(bounds);
        }

        public void ClearDetails()
        {
            // Detaches the instance and the call stack as well as resetting the view, so nothing
            // from the previous item stays held.
            this.View.JU();
            this.P.SelectedInstance = null;
            this.a.I = null;
        }

        public override void Dispose()
        {
            this.a.Dispose();
            this.P.Dispose();
            this.w.h -= new EventHandler<wO>(this.OnToolTipRequested);
            this.C.x -= new EventHandler(this.OnPresenterChanged);
            base.Dispose();
        }
    }
}
