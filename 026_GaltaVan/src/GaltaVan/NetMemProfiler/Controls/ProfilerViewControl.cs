using System;
using System.Windows;

using GaltaVan.NetMemProfiler.Presenters;


namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// The ProfilerViewControl class provides a simple base class for UserControls and Windows that act as Profiler views.
    /// </summary>
    /// <remarks>
    /// If the actual control/window is reused for multiple views the InitActivator method should be called whenever the view is activated
    /// and initialize the Activator property with the current view activator.
    /// </remarks>
    public class ProfilerViewControl : BaseUserControl, IProfilerView
    {
        /// <summary>
        /// Set only through InitActivator; stays null until the view is given something to display.
        /// </summary>
        IViewActivator m_activator;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilerViewControl"/> class.
        /// </summary>
        public ProfilerViewControl()
        {
        }

        #region IProfilerView Members

        /// <summary>
        /// Gets the IViewActivator object if the view has been activated.
        /// </summary>
        /// <value>The IViewActivator object if the view has been activated, otherwise null.</value>
        /// <remarks>
        /// If the view has not been activated (i.e. been given a view to display), this property will return null.
        /// </remarks>
        public IViewActivator Activator
        {
            // Null until InitActivator has been called with a non-null activator.
            get { return m_activator; }
        }

        /// <summary>
        /// Initializes the activator for the view.
        /// </summary>
        /// <param name="activator">The activator for this view.</param>
        /// <remarks>
        /// Calling this method multiple times with the same <paramref name="activator"/> or a <c>null</c> value
        /// is allowed and will have no effect. Calling the method with a different <paramref name="activator"/> after 
        /// it has been initialized will throw an InvalidOperationException.
        /// </remarks>
        /// <exception cref="InvalidOperationException">If Activator has already been initialized to a  different <paramref name="activator"/> value.</exception>
        public virtual void InitActivator(IViewActivator activator)
        {
            // A null argument leaves the current activator in place.
            if (activator == null)
                return;
            if (m_activator != null && m_activator != activator)
            {
                throw new InvalidOperationException("Activator already initialized");
            }
            // Reassigning the same instance is a no-op, which lets callers re-initialize on every
            // activation.
            m_activator = activator;
        }

        #endregion
    }

}
