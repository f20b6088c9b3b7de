/*
 * Holds the choices for profiling a Silverlight application and raises PropertyChanged when
 * StartType, XapPath, RequestUrl or OutOfBrowser is set to a different value, so bound views can
 * refresh. WebDevStartInfo is a plain property that raises no notification. Handlers are added and
 * removed with a lock-free compare-and-swap loop on the handler field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Wizards
{
    public class SilverLightSettings : INotifyPropertyChanged
    {

        #region Implementation of INotifyPropertyChanged

        private PropertyChangedEventHandler m_propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = m_propertyChanged;
                PropertyChangedEventHandler newHandler;
                // Combines the snapshot with the new handler; CompareExchange stores it only if
                // the field still equals the snapshot, otherwise it returns the current value and
                // the loop retries from it.
                do
                {
                    newHandler = handler;
                    PropertyChangedEventHandler newPropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(newHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_propertyChanged,
                        newPropertyChanged, newHandler);
                }
                while (handler != (newHandler));
            }

            remove
            {
                PropertyChangedEventHandler handler = m_propertyChanged;
                PropertyChangedEventHandler newHandler;
                // Same retry loop as add, but removes the handler, so concurrent subscribers are
                // not lost.
                do
                {
                    newHandler = handler;
                    PropertyChangedEventHandler newPropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(newHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref m_propertyChanged,
                        newPropertyChanged, newHandler);
                }
                while (handler != (newHandler));
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers this does nothing; the property name tells listeners which value
            // changed.
            if (m_propertyChanged != null)
                m_propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Starts as Silverlight profiling with an empty second argument, so the getter returns an
        /// object before anything is assigned.
        /// </summary>
        private GaltaVan.Profiler.ProfileProcessStartInfo m_webDevStartInfo = new Profiler.ProfileProcessStartInfo(GaltaVan.Profiler.ProfilingType.Silverlight, "");

        /// <summary>
        /// Null means no start type has been chosen yet.
        /// </summary>
        private GaltaVan.Profiler.SilverlightStartType? m_startType;

        public GaltaVan.Profiler.SilverlightStartType? StartType
        {
            get { return m_startType; }
            set
            {
                if (m_startType != value)
                {
                    m_startType = value;
                    NotifyPropertyChanged("StartType");
                }
            }
        }

        public GaltaVan.Profiler.ProfileProcessStartInfo WebDevStartInfo
        {
            get { return m_webDevStartInfo; }
            // Assigning raises no PropertyChanged, and the value is stored as given, null
            // included.
            set { m_webDevStartInfo = value; }
        }

        private string m_xapPath;
        public string XapPath
        {
            get
            {
                // Null reads as empty.
                return m_xapPath ?? "";
            }
            set
            {
                // Compares the raw field, not the getter, so setting "" while the field is null
                // still stores it and notifies.
                if (m_xapPath != value)
                {
                    m_xapPath = value;
                    NotifyPropertyChanged("XapPath");
                }
            }
        }

        private string m_requestUrl;
        public string RequestUrl
        {
            get
            {
                // Null reads as empty, like XapPath.
                return m_requestUrl ?? "";
            }
            set
            {
                if (m_requestUrl != value)
                {
                    m_requestUrl = value;
                    NotifyPropertyChanged("RequestUrl");
                }
            }
        }

        private bool m_outOfBrowser;
        public bool OutOfBrowser
        {
            get { return m_outOfBrowser; }
            set
            {
                // Setting the current value again raises no notification.
                if (m_outOfBrowser != value)
                {
                    m_outOfBrowser = value;
                    NotifyPropertyChanged("OutOfBrowser");
                }
            }
        }

    }
}
