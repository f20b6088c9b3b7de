/*
 * Holds the display data of one profiler guide and creates its runner by reflection from a Type
 * given at construction. Subclasses override CanCreateRunner to check an active session and
 * InitSettings to adjust new session settings. The base versions accept every session and change
 * nothing. Each runner type needs an instance constructor taking (IProfilerGuide,
 * IProfilerMainPresenter), which may be non-public.
 */
using System;
using System.Reflection;
using GaltaVan.Profiler;
using GaltaVan.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using DevExpress.Mvvm.DataAnnotations;
using GaltaVan.Presenters;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// Base class for profiler guides.
    /// </summary>
    internal class ProfilerGuide : IProfilerGuide, INotifyPropertyChanged
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ProfilerGuide");

        private string m_title;
        private FormattedText m_description;
        private Image m_image;
        private Type m_runnerType;
        private bool m_allowAttach;

        /// <summary>
        /// Wraps a plain-text description with FormattedText.FromPlain. The title must be non-empty
        /// and runnerType non-null.
        /// </summary>
        public ProfilerGuide(string title, string description, Image image, Type runnerType, bool allowAttach)
        {
            ArgumentChecker.NotNullOrEmpty(title, "title");
            ArgumentChecker.NotNull(runnerType, "runnerType");

            m_title = title;
            m_description = FormattedText.FromPlain(description);
            m_image = image;
            m_runnerType = runnerType;
            m_allowAttach = allowAttach;
        }

        public ProfilerGuide(string title, FormattedText description, Image image, Type runnerType, bool allowAttach)
        {
            ArgumentChecker.NotNullOrEmpty(title, "title");
            ArgumentChecker.NotNull(runnerType, "runnerType");

            m_title = title;
            m_description = description;
            m_image = image;
            m_runnerType = runnerType;
            m_allowAttach = allowAttach;
        }

        /// <summary>
        /// This overload takes no image, so Image returns null unless a subclass overrides it.
        /// </summary>
        public ProfilerGuide(string title, FormattedText description, Type runnerType, bool allowAttach)
        {
            ArgumentChecker.NotNullOrEmpty(title, "title");
            ArgumentChecker.NotNull(runnerType, "runnerType");

            m_title = title;
            m_description = description;
            m_runnerType = runnerType;
            m_allowAttach = allowAttach;
        }


        public string Title
        {
            get { return m_title; }
        }

        public FormattedText Description
        {
            get { return m_description; }
        }

        public bool AllowAttach
        {
            get { return m_allowAttach; }
        }

        public virtual Image Image
        {
            get { return m_image; }
        }

        /// <summary>
        /// Looks up the two-parameter constructor, non-public ones included, as the nested internal
        /// Runner classes need, and invokes it with this guide. Returns null when no such
        /// constructor exists or when the lookup, call or cast to ProfilerGuideRunner throws a
        /// non-fatal exception; each failure is logged.
        /// </summary>
        public ProfilerGuideRunner CreateRunner(IProfilerMainPresenter mainPresenter)
        {
            try
            {
                var ctor = m_runnerType.GetConstructor(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null,
                    new Type[] { typeof(IProfilerGuide), typeof(IProfilerMainPresenter) },
                    null);
                if (ctor != null)
                {
                    return (ProfilerGuideRunner)ctor.Invoke(new object[] { this, mainPresenter });
                }
                else
                    dbgLogger.Error(String.Format("No profiler guide runner ctor found for type '{0}'", m_runnerType.ToString()));
            }
            catch (Exception x)
            {
                // Exceptions that ExceptionManager judges fatal are rethrown instead of logged.
                if (ExceptionManager.IsFatalException(x))
                    throw;

                dbgLogger.Error("Failed to create profiler guide runner", x);
            }
            return null;
        }

        public virtual bool CanCreateRunner(ActiveSession session, out string errorString)
        {
            // By default any session is accepted, with an empty error string.
            errorString = "";
            return true;
        }

        public virtual void InitSettings(SessionSettings settings)
        {
        }

        /// <summary>
        /// Handlers are accepted and discarded, and the event is never raised. Every property here
        /// is read-only after construction.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { }
            remove { }
        }
    }
}
