/*
 * Maintains one DevExpress bar builder per top-level window and keeps their command states
 * refreshed while the application is idle. Builders come either from AddCommandBuilder, which
 * wraps a BarManager the caller already has, or from CreateCommandUIBuilder, which creates a
 * BarManager for the window found by walking up from any control. Each change to the builder set
 * or to CanUseMessageFilter goes through InitCommandUpdater, which hooks or unhooks
 * Application.Idle, the command-update request event and a message filter to match the current
 * state. Idle passes refresh the builders only after key or mouse-button input, or an explicit
 * update request, has set a shared flag.
 */
namespace GaltaVan.UI
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using DevExpress.XtraBars;
    using GaltaVan.Diagnostics;

    public class DevExpressCommandUIProvider : ICommandUIProvider
    {
        /// <summary>
        /// Single shared instance. The private constructor prevents other instances, so all windows
        /// share one builder map and one set of application-wide hooks.
        /// </summary>
        public static readonly DevExpressCommandUIProvider Current = new DevExpressCommandUIProvider();

        /// <summary>
        /// Non-null only while a filter is registered with Application; InitCommandUpdater compares
        /// it with null to decide whether to add or remove one.
        /// </summary>
        MessageFilter m_messageFilter;
        /// <summary>
        /// Records whether Application_Idle and the update-request handler are attached, so
        /// InitCommandUpdater attaches them once and detaches them once.
        /// </summary>
        bool m_hasIdle;

        /// <summary>
        /// Keyed by the root control of each window, so a root holds at most one builder. The entry
        /// is removed when the window or its BarManager is disposed.
        /// </summary>
        Dictionary<Control, DevExpressBarBuilder> m_builders = new Dictionary<Control, DevExpressBarBuilder>();
        /// <summary>
        /// Starts true so the first idle pass after the hooks are attached refreshes every builder
        /// once.
        /// </summary>
        bool m_userInteractionDetected = true;
        /// <summary>
        /// Caller preference; a filter is installed only when this is true and at least one builder
        /// exists.
        /// </summary>
        bool m_canUseMessageFilter = true;

        #region Constructors

        DevExpressCommandUIProvider()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a new BarManager as a command container.
        /// </summary>
        /// <param name="barManager">The BarManager to add to the accepted command containers.</param>
        /// <returns>Returns the command builder created for this bar manager.</returns>
        /// <exception cref="System.ArgumentNullException">If the barManager is null.</exception>
        /// <exception cref="System.InvalidOperationException">The BarManager has no form, or has already been added to the command service.</exception>
        public DevExpressBarBuilder AddCommandBuilder(BarManager barManager)
        {
            if (barManager == null) throw new ArgumentNullException("barManager");

            // The manager's Form is the key, so two BarManagers on one form cannot both be added.
            Control topLevelForm = barManager.Form;
            if (topLevelForm == null)
                throw new InvalidOperationException("BarManager must have a form assigned");

            if (m_builders.ContainsKey(topLevelForm))
            {
                // The bar manager has already been used to build commands.
                throw new InvalidOperationException("BarManager already used as a command builder.");
            }

            DevExpressBarBuilder builder = new DevExpressBarBuilder(barManager, false);
            m_builders[topLevelForm] = builder;

            // This handler is attached only here; managers created by CreateCommandUIBuilder are
            // cleaned up through their window's Disposed event instead.
            barManager.Disposed += new EventHandler(barManager_Disposed);

            // Adding the first builder turns on the idle refresh and, if allowed, the message
            // filter.
            InitCommandUpdater();
            return builder;
        }

        #endregion

        #region Protected & Private methods

        /// <summary>
        /// Brings the event hooks in line with the current state and can be called repeatedly.
        /// Example: with no builders and one added, needIdle becomes true while m_hasIdle is false,
        /// so both handlers are attached. A second builder leaves everything unchanged. Removing
        /// the last builder detaches them and removes any filter.
        /// </summary>
        private void InitCommandUpdater()
        {
            bool needIdle = false;
            bool canUseMessageFilter = false;

            if (m_builders.Count > 0)
            {
                needIdle = true;
                canUseMessageFilter = m_canUseMessageFilter;
            }

            if (needIdle != m_hasIdle)
            {
                if (needIdle)
                {
                    Application.Idle += new EventHandler(Application_Idle);
                    UICommandManager.UpdateCommandsRequested += new EventHandler(UICommandManager_UpdateCommandsRequested);
                }
                else
                {
                    Application.Idle -= new EventHandler(Application_Idle);
                    UICommandManager.UpdateCommandsRequested -= new EventHandler(UICommandManager_UpdateCommandsRequested);
                }

                m_hasIdle = needIdle;
            }

            // A filter is wanted only when builders exist and CanUseMessageFilter is true; one is
            // added or removed only when that differs from the current state.
            bool hasMessageFilter = !(m_messageFilter == null);
            if (hasMessageFilter != canUseMessageFilter)
            {
                if (canUseMessageFilter)
                {
                    m_messageFilter = new MessageFilter(this);
                    Application.AddMessageFilter(m_messageFilter);
                }
                else
                {
                    Application.RemoveMessageFilter(m_messageFilter);
                    // Clear drops the filter's back reference to this provider.
                    m_messageFilter.Clear();
                    m_messageFilter = null;
                }
            }
        }

        /// <summary>
        /// Lets other code force a refresh at the next idle pass even when the filter has seen no
        /// input.
        /// </summary>
        void UICommandManager_UpdateCommandsRequested(object sender, EventArgs e)
        {
            m_userInteractionDetected = true;
        }

        /// <summary>
        /// Runs on every idle cycle but does work only when the flag is set, so an idle application
        /// without input does not refresh commands again and again.
        /// </summary>
        void Application_Idle(object sender, EventArgs e)
        {
            if (m_userInteractionDetected)
            {
                try
                {
                    foreach (DevExpressBarBuilder builder in m_builders.Values)
                    {
                        builder.UpdateCommands();
                    }
                }
                catch (Exception ex)
                {
                    // An exception from one builder ends the loop for this pass and is reported
                    // rather than escaping the idle event.
                    ExceptionManager.UnexpectedException(ex);
                }

                // Cleared even after a failure, so the next refresh waits for new input or a new
                // request.
                m_userInteractionDetected = false;
            }
        }        
        
        public bool CanUseMessageFilter
        {
            get { return m_canUseMessageFilter; }
            set
            {
                // InitCommandUpdater runs only on a real change, which installs or removes the
                // filter at once.
                if (m_canUseMessageFilter != value)
                {
                    m_canUseMessageFilter = value;
                    InitCommandUpdater();
                }
            }
        }

        /// <summary>
        /// Sees messages before they are dispatched and marks that user input happened.
        /// </summary>
        private sealed class MessageFilter : IMessageFilter
        {
            DevExpressCommandUIProvider m_owner;

            internal MessageFilter(DevExpressCommandUIProvider owner)
            {
                m_owner = owner;
            }

            internal void Clear()
            {
                m_owner = null;
            }          

            #region IMessageFilter Members

            public bool PreFilterMessage(ref Message m)
            {
                switch (m.Msg)
                {
                    case WindowsMessageConstants.WM_KEYDOWN:
                    case WindowsMessageConstants.WM_KEYUP:
                    case WindowsMessageConstants.WM_LBUTTONDOWN:
                    case WindowsMessageConstants.WM_LBUTTONUP:
                    case WindowsMessageConstants.WM_RBUTTONDOWN:
                    case WindowsMessageConstants.WM_RBUTTONUP:
                    case WindowsMessageConstants.WM_MBUTTONDOWN:
                    case WindowsMessageConstants.WM_MBUTTONUP:
                        // Only key and mouse-button messages set the flag; mouse moves and all
                        // other messages leave it unchanged.
                        m_owner.m_userInteractionDetected = true;
                        break;
                }

                // Returning false lets every message continue to its window; the filter only
                // observes.
                return false;
            }
            #endregion
        }

        private void barManager_Disposed(object sender, EventArgs e)
        {
            BarManager barManager = (BarManager)sender;

            DevExpressBarBuilder builder = null;
            // Linear search over the values, because the map is keyed by control and not by
            // BarManager.
            foreach (DevExpressBarBuilder b in m_builders.Values)
            {
                if (b.BarManager == barManager)
                {
                    builder = b;
                    break;
                }
            }

            if (builder != null)
            {
                m_builders.Remove(builder.Form);
                builder.Dispose();
            }

            barManager.Disposed -= barManager_Disposed;

            // Re-checks whether the hooks are still needed now that a builder may be gone.
            InitCommandUpdater();
        }

        /// <summary>
        /// Cleanup for builders created by CreateCommandUIBuilder: the builder and the BarManager
        /// created for it are disposed together with the window.
        /// </summary>
        private void topLevelControl_Disposed(object sender, EventArgs e)
        {
            Control topLevelControl = (Control)sender;

            DevExpressBarBuilder builder;
            if (m_builders.TryGetValue(topLevelControl, out builder))
            {
                BarManager barManager = builder.BarManager;
                m_builders.Remove(topLevelControl);
                builder.Dispose();
                barManager.Dispose();
            }

            topLevelControl.Disposed -= topLevelControl_Disposed;

            InitCommandUpdater();
        }

        #endregion

        #region ICommandUIProvider Members

        /// <summary>
        /// Returns the builder for the window that contains control, creating a BarManager and
        /// builder the first time that root is seen. Later calls for any control under the same
        /// root return the same builder.
        /// </summary>
        public ICommandUIBuilder CreateCommandUIBuilder(Control control)
        {
            if (control == null)
                throw new ArgumentException("", "control");

            Control topLevelControl = DevExpressCommandUIProvider.GetTopLevelControl(control);
            // Refuses a disposed root, since a builder registered now would come after the
            // Disposed event that removes it.
            if (topLevelControl.IsDisposed)
                throw new InvalidOperationException();


            DevExpressBarBuilder builder;
            if (!m_builders.TryGetValue(topLevelControl, out builder))
            {
                // A new window top-level control. Create a new BarManager for windows with no BarManager.
                BarManager barManager = new BarManager();
                barManager.Form = topLevelControl;
                builder = new DevExpressBarBuilder(barManager, true);
                m_builders.Add(topLevelControl, builder);

                // Ties cleanup of the builder and its BarManager to the window's lifetime.
                topLevelControl.Disposed += topLevelControl_Disposed;
            }

            InitCommandUpdater();
            return builder;
        }

        #endregion

        /// <summary>
        /// Gets the top level control of the given ancestor control hierarchy.
        /// </summary>
        /// <param name="control">The control to start from.</param>
        static Control GetTopLevelControl(Control control)
        {
            if (control == null)
                return null;

            // Follows Parent until there is none. For example, button → panel → form returns the
            // form, and a control with no parent is its own root.
            Control rootContainer = control;
            while (rootContainer.Parent != null)
                rootContainer = rootContainer.Parent;

            return rootContainer;
        }
    }
}
