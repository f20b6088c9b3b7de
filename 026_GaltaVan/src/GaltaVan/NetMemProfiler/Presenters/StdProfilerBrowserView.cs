/*
 * Adapts a DevExpress control navigator to the profiler browser view interface. It forwards the
 * button refresh, the navigation text format and the navigated control straight to the navigator
 * given at construction.
 */
using DevExpress.XtraEditors;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class StdProfilerBrowserView : ProfilerView, IProfilerBrowserView
    {
        private ControlNavigator m_navigator;

        public StdProfilerBrowserView(ControlNavigator navigator)
        {
            ArgumentChecker.NotNull(navigator, "navigator");

            m_navigator = navigator;
        }

        #region IProfilerBrowserView Members

        public void UpdateNavigatorButtons()
        {
            // Refreshes the enabled state of the navigator's buttons. The view does not do this by
            // itself when the navigated control changes.
            m_navigator.Buttons.UpdateButtonsState();
        }

        public string NavigationTextStringFormat
        {
            get { return m_navigator.TextStringFormat; }
            set
            {
                // Assigns only on change, so setting the same format again leaves the navigator
                // untouched.
                if (m_navigator.TextStringFormat != value)
                    m_navigator.TextStringFormat = value;
            }
        }

        public DevExpress.XtraEditors.INavigatableControl NavigatableControl
        {
            get { return m_navigator.NavigatableControl; }
            // The navigator's buttons act on whichever control is set here.
            set { m_navigator.NavigatableControl = value; }
        }

        #endregion
    }
}
