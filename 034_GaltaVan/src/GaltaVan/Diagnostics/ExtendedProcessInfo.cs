/*
 * Immutable snapshot of one process: its identity, bitness, .NET runtime versions, user account,
 * session and main window caption, all set by the constructor. Only getters exist. The versions
 * collection is copied into a private array, so later changes to the caller's collection do not
 * show here.
 */
using System;
using System.Collections.ObjectModel;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Contains information about a process that is not returned by the expensive Process.GetProcess().
    /// </summary>
    [Serializable]
    public class ExtendedProcessInfo
    {       
        private int id;
        private string machineName;
        private string processPath;
        private string processName;
        private bool m_is64Bit;
        private bool m_isDotNet;
        private Version[] m_dotNetVersions;
        private string m_userAccount;
        private int? m_sessionId;
        private string m_mainWindowCaption;

        public ExtendedProcessInfo(int id, string machineName,
            string processPath, string processName,
            bool is64Bit, bool isManaged, System.Collections.Generic.ICollection<Version> dotNetVersions,
            string userAccount, int? sessionId, string mainWindowCaption)
        {
            this.id = id;
            this.machineName = machineName;
            this.processPath = processPath;
            this.processName = processName;

            m_is64Bit = is64Bit;
            m_isDotNet = isManaged;

            // A null collection becomes an empty array, so DotNetVersions never returns null. For
            // example, two versions passed in give a two-element copy.
            Version[] dotNetVersionsArr = null;
            if (dotNetVersions != null)
            {
                dotNetVersionsArr = new Version[dotNetVersions.Count];
                dotNetVersions.CopyTo(dotNetVersionsArr, 0);
            }

            this.m_dotNetVersions = dotNetVersionsArr ?? new Version[0];

            this.m_userAccount = userAccount;
            this.m_sessionId = sessionId;
            this.m_mainWindowCaption = mainWindowCaption;
        }

        public int Id
        {
            get { return id; }
        }

        public string MachineName
        {
            // A null machine name is reported as ".", the usual shorthand for the local machine.
            get { return machineName ?? "."; }
        }

        public string ProcessName
        {
            get { return processName; }
        }

        public string ProcessPath
        {
            get { return processPath; }
        }

        public bool IsManaged
        {
            get { return m_isDotNet; }
        }

        public ReadOnlyCollection<Version> DotNetVersions
        {
            // A new read-only wrapper on each call keeps callers from changing the stored array.
            get { return new ReadOnlyCollection<Version>(this.m_dotNetVersions); }
        }

        public bool Is64Bit
        {
            get { return m_is64Bit; }
        }

        public string UserAccount
        {
            get { return this.m_userAccount; }
        }

        public int? SessionId
        {
            get { return this.m_sessionId; }
        }

        public string MainWindowCaption
        {
            get { return this.m_mainWindowCaption; }
        }
    }
}
