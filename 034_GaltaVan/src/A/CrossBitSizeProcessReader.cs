/*
 * Answers memory and address questions about a target process by forwarding them to a
 * BitSizeHelperProxy, so the work runs in a helper process. The constructor starts the helper and
 * duplicates the target's handle into it once. Every later query sends that duplicated handle, and
 * Dispose releases it before shutting the helper down.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Runtime.InteropServices;
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace A
{
    internal class CrossBitSizeProcessReader : RIQ, IDisposable
    {
        private BitSizeHelperProxy helper;
        private ProcessInfo processInfo;
        private SafeHandle processHandle;
        private ulong[] exportAddresses;

        internal CrossBitSizeProcessReader(ProcessInfo processInfo)
        {
            // A 64-bit helper is requested whatever the target's bitness; on a 32-bit OS the proxy
            // lowers it to 32-bit.
            this.helper = new BitSizeHelperProxy(true, false);
            this.processInfo = processInfo;

            this.processHandle = this.helper.DuplicateHandleToHelper(processInfo.Handle);
        }

        public bool Is64Bit
        {
            get
            {
                return this.processInfo.Is64Bit;
            }
        }

        public ulong VirtualAddressSpace
        {
            get
            {
                // Only a 64-bit target causes a round trip to the helper; a 32-bit target gets a
                // fixed value.
                if (this.processInfo.Is64Bit)
                {
                    return this.helper.GetVirtualAddressSpace();
                }
                else
                {
                    return GaltaVan.Profiler.Memory.UnmanagedMemoryTracker.K;
                }
            }
        }

        public bool VirtualQuery(ulong address, MemoryBasicInformation info)
        {
            return this.helper.VirtualQueryEx(this.processHandle, address, info);
        }

        public ulong[] GetExportAddresses()
        {
            // Addresses set through SetExportAddresses take precedence. Without them, each call
            // asks the helper again, because the reply is not stored.
            if (this.exportAddresses != null)
            {
                return this.exportAddresses;
            }
            else
            {
                return this.helper.GetExportAddresses(this.processHandle);
            }
        }

        public void SetExportAddresses(ulong[] addresses)
        {
            this.exportAddresses = addresses;
        }

        public ulong TranslateAddress(ulong address)
        {
            return address;
        }

        public string GetModuleFromAddress(ulong address)
        {
            return this.helper.GetModuleFromAddress(this.processHandle, address);
        }

        public string GetMethodFromAddress(ulong address)
        {
            return this.helper.GetMethodFromAddress(this.processHandle, address);
        }

        public void Dispose()
        {
            // The duplicated handle is released first: its release closes it inside the helper
            // through the helper's process handle, and helper.Dispose closes that process handle.
            if (this.processHandle != null)
            {
                this.processHandle.Dispose();
                this.processHandle = null;
            }

            if (this.helper != null)
            {
                this.helper.Dispose();
                this.helper = null;
            }
        }
    }
}
