/*
 * Exposes a profiler main presenter to the Visual Studio property browser. It holds the presenter
 * only weakly, shows the session file's name, and through ISpecifyPropertyPages reports which
 * option pages to show. GetPages lists five option pages while the presenter's session is an
 * ActiveSession, and none otherwise. The page GUIDs are packed into a CAUUID whose element buffer
 * is allocated with CoTaskMem.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    public class ProfilerMainViewProperties : ISpecifyPropertyPages
    {
        /// <summary>
        /// The reference is weak so that this object, which the property browser may keep, does not
        /// keep the presenter alive.
        /// </summary>
        private WeakReference m_weakView;

        public ProfilerMainViewProperties(ProfilerMainPresenter view)
        {
            if (view == null)
                throw new ArgumentNullException("view");
            m_weakView = new WeakReference(view);
        }

        /// <summary>
        /// Hidden from the property grid; returns null once the presenter has been garbage
        /// collected.
        /// </summary>
        [Browsable(false)]
        public ProfilerMainPresenter View
        {
            get { return (ProfilerMainPresenter) m_weakView.Target; }
        }

        public string Name
        {
            // Yields the file-name part of the session file path; for example, C:\data\run1.ses
            // gives run1.ses. It returns "(none)" when the presenter is gone or has no session.
            get
            {
                var v = View;
                if( v != null )
                {
                    var session = v.Session;
                    if (session != null)
                        return System.IO.Path.GetFileName(session.SessionFile.FilePath);
                }

                return "(none)";
            }
        }

        #region ISpecifyPropertyPages Members

        void ISpecifyPropertyPages.GetPages(CAUUID[] pPages)
        {
            Guid[] pageIds;

            var v = View;
            // Pages are offered only for an ActiveSession; any other session type, or a collected
            // presenter, gets an empty list. The result always goes into pPages[0], so the caller
            // must pass an array of at least one element.
            if( v != null && v.Session is GaltaVan.Profiler.ActiveSession )
            {
                pageIds = new Guid[] { typeof(ProfilingLevelOptionsDialogPage).GUID, 
                    typeof(InstanceTrackingOptionsDialogPage).GUID, 
                    typeof(GeneralOptionsDialogPage).GUID, 
                    typeof(LaunchOptionsDialogPage).GUID,
                typeof(CallStackSettingsDialogPage).GUID };
            }
            else
            {
                pageIds = new Guid[0];
            }

            // Populate the  array with the page Ids 
            pPages[0] = CreateCAUUIDFromGuidArray(pageIds);
        }


        private static CAUUID CreateCAUUIDFromGuidArray(Guid[] guids)
        {
            CAUUID cauuid = new CAUUID();

            if (null != guids)
            {
                cauuid.cElems = (uint)guids.Length;

                // allocate the guid array in unmanaged memory 
                int sizeOfGuid = Marshal.SizeOf(typeof(Guid));
                // The buffer comes from CoTaskMem so the COM caller can release it with
                // CoTaskMemFree, as the CAUUID convention expects; this method never frees it.
                cauuid.pElems = Marshal.AllocCoTaskMem(guids.Length * sizeOfGuid);

                IntPtr addr = cauuid.pElems;
                for (int i = 0; i < guids.Length; i++)
                {
                    // copy the Guid to unmanaged memory 
                    Marshal.StructureToPtr(guids[i], addr, false);
                    // Advances by the marshaled Guid size of 16 bytes, so the i-th Guid lands at
                    // pElems + 16*i.
                    addr = new IntPtr(addr.ToInt64() + sizeOfGuid);
                }
            }

            return cauuid;
        }
        #endregion
    }
}
