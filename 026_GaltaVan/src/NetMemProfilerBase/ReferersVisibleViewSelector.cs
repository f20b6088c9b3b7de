/*
 * Reports whether the referers view is visible from the tab selection of either a WinForms
 * TabControl or a DevExpress XtraTabControl. Each constructor stores one control and page pair,
 * subscribes to its selection-change event and reports the initial state through
 * OnVisibilityChanged, leaving the other pair null. SetVisible and IsVisible pick the pair by
 * checking whether mUITabControl is set.
 */
using System;

using System.Windows.Forms;

using DevExpress.XtraTab;

using GaltaVan.UI;
using GaltaVan.Profiler.Controls;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;

namespace NetMemProfilerBase
{
    internal sealed class ReferersVisibleViewSelector : ViewVisibleSelector
    {
        private TabControl mTabControl;
        private TabPage mTabPage;

        private XtraTabControl mUITabControl;
        private XtraTabPage mUITabPage;


        internal ReferersVisibleViewSelector(TabControl control, TabPage page, ViewContext context)
            : base(context)
        {
            mTabControl = control;
            mTabPage = page;

            mTabControl.SelectedIndexChanged += new EventHandler(this.vis_Change);

            OnVisibilityChanged();
        }

        internal ReferersVisibleViewSelector(XtraTabControl control, XtraTabPage page, ViewContext context)
            : base(context)
        {
            mUITabControl = control;
            mUITabPage = page;

            mUITabControl.SelectedPageChanged += new TabPageChangedEventHandler(this.vis_Change);

            OnVisibilityChanged();
        }

        private void vis_Change(object sender, EventArgs e)
        {
            OnVisibilityChanged();
        }

        private void vis_Change(object sender, TabPageChangedEventArgs e)
        {
            OnVisibilityChanged();
        }
        public override void SetVisible()
        {
            base.SetVisible();
            // The base SetVisible runs first, and then the page is selected; a resulting tab
            // change reaches vis_Change and reports visibility again.
            if (mUITabControl != null)
                mUITabControl.SelectedTabPage = mUITabPage;
            else
                mTabControl.SelectedTab = mTabPage;

        }

        public override bool IsVisible
        {
            get
            {
                // The view counts as visible only when the base reports visible and this view's
                // page is the selected one.
                if (!base.IsVisible)
                    return false;

                if (mUITabControl != null)
                    return mUITabControl.SelectedTabPage == mUITabPage;
                else
                    return mTabControl.SelectedTab == mTabPage;
            }
        }
    }
}
