/*
 * Exposes a ProfilerMainView to the Visual Studio property browser. It holds the view only through
 * a weak reference, so this object does not keep the view alive, and both Name and GetPages cope
 * with the view having been collected. GetPages lists the profiler option pages by GUID only while
 * the view shows an ActiveSession. It then copies them into a COM-allocated CAUUID block for the
 * shell.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Controls;
using GaltaVan.NetMemProfiler.Application;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
	/// <summary>
	/// Summary description for ProfilerMainViewProperties.
	/// </summary>
	public class ProfilerMainViewProperties : ISpecifyPropertyPages
	{
		/// <summary>
		/// Target turns null once the view is garbage-collected, so every reader of View must
		/// handle null.
		/// </summary>
		private WeakReference m_weakView;

		public ProfilerMainViewProperties( ProfilerMainView view )
		{
            // Rejecting null here means the weak reference always starts with a real target.
            if (view == null)
                throw new ArgumentNullException("view");

			m_weakView = new WeakReference(view);
		}

		[System.ComponentModel.Browsable(false)]
		public ProfilerMainView View 
		{
			// Casting a null Target yields null rather than throwing, which is why callers compare
			// against null.
			get { return (ProfilerMainView)m_weakView.Target; }
		}

		public string Name
		{
			get 
			{
				ProfilerMainView view = this.View;
				// "(none)" is shown both when the view is gone and when it has no session.
				if ( view != null && view.Session != null )
				{
					return view.Session.SessionFile.Name;
				}
				else
					return "(none)";
			}
		}

		/// <summary>
		/// The shell passes a one-element array, and only element 0 is filled.
		/// </summary>
		void ISpecifyPropertyPages.GetPages(CAUUID[] pPages)
		{
            Guid[] guids;

            ProfilerMainView view = this.View;
            // Only an ActiveSession gets pages. A collected view or any other session type gets an
            // empty list, so the browser offers no pages.
            if (view != null && view.Session is ActiveSession)
            {
                guids = new Guid[]{
                                      typeof(ProfilingLevelOptionsDialogPage).GUID,
                                      typeof(InstanceTrackingOptionsDialogPage).GUID,
                                      typeof(GeneralOptionsDialogPage).GUID,
                                      typeof(LaunchOptionsDialogPage).GUID,
                                      typeof(SnapshotOptionsDialogPage).GUID,
                                      typeof(SessionFileOptionsDialogPage).GUID,
                                      typeof(RealTimeOptionsDialogPage).GUID,
                                      typeof(MemLeakOptionsDialogPage).GUID,
                                      typeof(InstanceDataCollectionOptionsDialogPage).GUID,
                                      typeof(CallStackSettingsDialogPage).GUID};
            }
            else
            {
                // An empty array still produces a valid CAUUID with cElems 0.
                guids = new Guid[0];
            }

            pPages[0] = CreateCAUUIDFromGuidArray(guids);

        }

        /// <summary>
        /// Lays the GUIDs back to back in one CoTaskMem block. As with ISpecifyPropertyPages, the
        /// caller owns pElems and frees it with CoTaskMemFree.
        /// </summary>
        private static CAUUID CreateCAUUIDFromGuidArray(Guid[] guids)
		{
            CAUUID pPages;
			pPages = new CAUUID();
			if (guids != null)
			{
				pPages.cElems = (uint)guids.Length;
				// A Guid marshals to 16 bytes, so the ten ActiveSession pages need 160 bytes.
				int size = Marshal.SizeOf(typeof(Guid));
				pPages.pElems = Marshal.AllocCoTaskMem(guids.Length * size);
								
				IntPtr ptr = pPages.pElems;
				for (int i = 0; i < guids.Length; i++)
				{
					// fDeleteOld is false because the target memory is freshly allocated and holds
					// nothing to release.
					Marshal.StructureToPtr(guids[i], ptr, false);
					// Advancing through Int64 arithmetic keeps the pointer correct on 64-bit
					// processes.
					ptr = new IntPtr(ptr.ToInt64() + size);
				}
			}

            return pPages;
		}
	}
}
