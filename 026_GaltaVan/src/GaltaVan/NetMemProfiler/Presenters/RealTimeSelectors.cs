/*
 * Wraps app domains, runtimes and threads as selector items, each turning its wrapped object into
 * display text through ToString. A null wrapped object yields the AllAppDomainsItem,
 * AllRuntimesItem or AllThreadsItem resource text instead of details. The app domain and thread
 * items also carry an IsActive flag set at construction, which ToString does not read.
 */
using System;

using GaltaVan.Profiler.Runtime;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Properties;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class SelectorAppDomainItem
    {
        private ManagedAppDomain m_appDomain;
        private bool m_isActive;

        internal SelectorAppDomainItem(ManagedAppDomain appDomain, bool isActive)
        {
            m_appDomain = appDomain;
            m_isActive = isActive;
        }

        public ManagedAppDomain AppDomain
        {
            get
            {
                return m_appDomain;
            }
        }

        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
        }
        public override string ToString()
        {
            if (m_appDomain != null)
            {
                // Formats the name followed by the id in parentheses using
                // ProfilerCultureInfo.CurrentCulture, so a domain named Main with id 2 shows as
                // "Main (2)".
                return String.Format(ProfilerCultureInfo.CurrentCulture, "{0} ({1})", m_appDomain.Name, m_appDomain.Id);
            }
            else
            {
                return Resources.AllAppDomainsItem;
            }
        }
    }

    public class SelectorRuntimeItem
    {
        private ManagedRuntime m_runtime;
        internal SelectorRuntimeItem(ManagedRuntime appDomain)
        {
            m_runtime = appDomain;
        }

        public ManagedRuntime Runtime
        {
            get
            {
                return m_runtime;
            }
        }

        public override string ToString()
        {
            if (m_runtime != null)
            {
                // The version follows a fixed English prefix, so a version that formats as
                // 4.0.30319 gives ".NET runtime 4.0.30319".
                return String.Format(ProfilerCultureInfo.CurrentCulture, ".NET runtime {0}", m_runtime.Version);
            }
            else
            {
                return Resources.AllRuntimesItem;
            }
        }
    }

    public class SelectorThreadItem
    {
        private ManagedThread m_thread;
        private bool m_isActive;

        internal SelectorThreadItem(ManagedThread thread, bool isActive)
        {
            m_thread = thread;
            m_isActive = isActive;
        }

        public ManagedThread Thread
        {
            get
            {
                return m_thread;
            }
        }

        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
        }

        public override string ToString()
        {
            if (m_thread != null)
            {
                string name;
                // A null or empty thread name is replaced by the NoThreadName resource text before
                // formatting.
                if (!String.IsNullOrEmpty(this.m_thread.Name))
                {
                    name = m_thread.Name;
                }
                else
                {
                    name = Resources.NoThreadName;
                }

                // The OS thread id is written as lowercase hex after 0x and the managed Id goes in
                // parentheses, so OsThreadId 4660, name Worker and Id 7 give "[0x1234] Worker
                // (7)".
                return String.Format(ProfilerCultureInfo.CurrentCulture, "[0x{0:x}] {1} ({2})",
                    m_thread.OsThreadId, name, m_thread.Id);



            }
            else
            {
                return Resources.AllThreadsItem;
            }
        }
    }

}
