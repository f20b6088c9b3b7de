using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using VSConstants = Microsoft.VisualStudio.VSConstants;

using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Application;

namespace GaltaVan.NetMemProfiler.VsIntegration
{   
	public class PropertyPagesObject : ISpecifyPropertyPages
    {
        internal static byte[] S;

        #region ISpecifyPropertyPages Methods

        /// <summary>
        /// Offers only the general options page.
        /// </summary>
        public void GetPages(CAUUID[] pPages)
		{
                Guid[] guids = new Guid[]{
				typeof(GeneralOptionsDialogPage).GUID};

			pPages[0] = CreateCAUUIDFromGuidArray(guids);
		}
		#endregion

        /// <summary>
        /// Packs the GUIDs into one CoTaskMem block in the CAUUID layout; the caller frees that
        /// block.
        /// </summary>
        private static CAUUID CreateCAUUIDFromGuidArray(Guid[] guids)
		{
            CAUUID pPages;
			pPages = new CAUUID();
			if (guids != null)
			{
				pPages.cElems = (uint)guids.Length;
				int size = Marshal.SizeOf(typeof(Guid));
				pPages.pElems=Marshal.AllocCoTaskMem(guids.Length*size);
								
				IntPtr ptr = pPages.pElems;
				for (int i = 0; i < guids.Length; i++)
				{
					Marshal.StructureToPtr(guids[i], ptr, false);
					// Advances by one marshalled GUID, 16 bytes.
					ptr = new IntPtr(ptr.ToInt64() + size);
				}
			}

            return pPages;
		}
	}

    /// <summary>
    /// This class will provide the project properties grid with the 
    /// properties it needs to browse. It will also provide the reverse - using
    /// the grid to alter project data. The grid is using reflection to figure
    /// out what properties it has...
    /// </summary>
    /// <remarks>
    /// The properties for the VS property browser are discovered using reflection.
    /// Note the classes defined with Browseable(false) as attributes to indicate
    /// that the property should not be used.
    /// </remarks>
    [ComVisible(true), Guid("2EC4D0CD-B3E5-46f2-810E-EE150C6CE377")]
    public class ProjectProperties : ISpecifyPropertyPages
    {
        private ProfilerProject m_project;

        internal ProjectProperties(ProfilerProject project)
        {
            // No null check; Name and FilePath read the project directly.
            m_project = project;
        }

        [System.ComponentModel.Browsable(false)]
        public ProfilerProject Project
        {
            get { return m_project; }
        }

        /// <summary>
        /// Name property is provided for general settings page purposes.
        /// </summary>
        /// <remarks>
        /// Note there is no setter, so it is a read-only property in the
        /// property browser grid.
        /// </remarks>
        public string Name
        {
            get { return m_project.Name; }
        }

        /// <summary>
        /// FilePath property is provided for general settings page purposes.
        /// </summary>
        /// <remarks>
        /// Note there is no setter, so it is a read-only property in the
        /// property browser grid.
        /// </remarks>
        public string FilePath
        {
            get { return m_project.FilePath; }
        }

        /// <summary>
        /// Text the property browser shows as the object's name.
        /// </summary>
        public override string ToString()
        {
            return ".NET Memory Profiler Project Properties";
        }

        #region ISpecifyPropertyPages Methods

        /// <summary>
        /// This specifies the different property pages that the property 
        /// grid will host for an instance of this class.
        /// </summary>
        /// <param name="pPages">The pages to be shown (by GUID)</param>
        /// <remarks>
        /// When specifying an instance of a class to be displayed in a
        /// property browser, VS will determine the properties to show using
        /// a combination of reflection over the properties of the class and
        /// also checking to see if the class implements this interface, so it
        /// can see which property pages need to be shown for the class.
        /// </remarks>
        public void GetPages(CAUUID[] pPages)
        {
            // Same page list that ProfilerMainViewProperties gives for an active session; keep the
            // two in step.
            Guid[] guids;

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

            pPages[0] = CreateCAUUIDFromGuidArray(guids);

        }
        #endregion

        /// <summary>
        /// The caller of GetPages frees the CoTaskMem block that this allocates.
        /// </summary>
        private static CAUUID CreateCAUUIDFromGuidArray(Guid[] guids)
        {
            CAUUID pPages;
            pPages = new CAUUID();
            if (guids != null)
            {
                pPages.cElems = (uint)guids.Length;
                int size = Marshal.SizeOf(typeof(Guid));
                pPages.pElems = Marshal.AllocCoTaskMem(guids.Length * size);

                IntPtr ptr = pPages.pElems;
                for (int i = 0; i < guids.Length; i++)
                {
                    Marshal.StructureToPtr(guids[i], ptr, false);
                    ptr = new IntPtr(ptr.ToInt64() + size);
                }
            }

            return pPages;
        }
    }
}
