/*
 * Copies everything read from a source stream into a new stream from AC.D, chunk by chunk, then
 * rewinds that stream and returns it; NF wraps the VF channel that LF passes in.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.Remote.Server;
using GaltaVan.Threading;
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace A
{
    internal class NF
    {
        private VF service;

        internal NF(VF service)
        {
            this.service = service;
        }

        internal Stream R(Guid fileId, long length, GaltaVan.Threading.OpInfo opInfo)
        {
            Stream result = AC.D();
            // Each Read asks for up to 64 * 1024 = 65536 bytes; a shorter read just writes fewer
            // bytes.
            byte[] buffer = new byte[64 * 1024];
            int bytesRead;
            Stream source = null; 
            long totalRead = 0;

            do
            {
                // Read returns 0 only at end of stream, and that ends the loop.
                bytesRead = source.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                {
                    result.Write(buffer, 0, bytesRead);
                }

                totalRead += bytesRead;
            } while (bytesRead > 0);
            // Rewinding lets the caller read the copied data from the first byte.
            result.Seek(0, SeekOrigin.Begin);
            return result;

        }
    }
}
