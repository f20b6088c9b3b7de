/*
 * Tells the property browser to show one property page, the general options page. It returns that
 * page's GUID in a CAUUID whose buffer is allocated with CoTaskMem for the caller to free.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using System.CodeDom.Compiler;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    public class PropertyPagesObject : ISpecifyPropertyPages
    {
        #region ISpecifyPropertyPages Members

        public PropertyPagesObject()
        {
        }

        public void GetPages(CAUUID[] pPages)
        {
            Guid[] pageIds = new Guid[]{typeof(GeneralOptionsDialogPage).GUID};
            // Only pPages[0] is written, so the caller must supply at least one element.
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
                cauuid.pElems = Marshal.AllocCoTaskMem(guids.Length * sizeOfGuid);

                IntPtr addr = cauuid.pElems;
                for (int i = 0; i < guids.Length; i++)
                {
                    // copy the Guid to unmanaged memory 
                    Marshal.StructureToPtr(guids[i], addr, false);
                    // Each step advances by the marshaled Guid size of 16 bytes, placing the i-th
                    // entry at pElems + 16*i. A null array leaves cElems at 0 and pElems at zero.
                    addr = new IntPtr(addr.ToInt64() + sizeOfGuid);
                }
            }

            return cauuid;
        }
        #endregion
    }
}
