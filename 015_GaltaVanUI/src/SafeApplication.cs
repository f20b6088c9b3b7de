using System;
using System.Windows.Forms;
using GaltaVan.Diagnostics;

namespace GaltaVan.UI
{
    using System;

    using GaltaVan.Util;

    /// <summary>
    /// Exposes static events on the Application class that doesn't propagate exceptions.
    /// </summary>
    public static class SafeApplication
    {
        /// <summary>
        /// Thread-static because Application.Idle is raised per UI thread. Each thread keeps its
        /// own handler list and subscribes itself.
        /// </summary>
        [ThreadStatic]
        static EventHandler m_idle;
        [ThreadStatic]
        static bool m_isListening;

        /// <summary>
        /// Occurs when the application finishes processing and is about to enter the idle state.
        /// </summary>
        public static event EventHandler Idle
        {
            // Subscribes to Application.Idle only once, on the first handler, and unsubscribes
            // when the last handler is removed.
            add
            {
                m_idle += value;
                if (!m_isListening && m_idle != null)
                {
                    System.Windows.Forms.Application.Idle += Application_Idle;
                    m_isListening = true;
                }
            }
            remove
            {
                m_idle -= value;

                if (m_isListening && m_idle == null)
                {
                    System.Windows.Forms.Application.Idle -= Application_Idle;
                    m_isListening = false;
                }
            }
        }

        /// <summary>
        /// An exception thrown by a handler is reported through ExceptionManager instead of
        /// propagating, and the remaining handlers of that invocation are skipped.
        /// </summary>
        private static void Application_Idle(object sender, EventArgs e)
        {
            try
            {
                if (m_idle != null)
                    m_idle(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }
    }
}
