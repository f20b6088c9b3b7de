/*
 * Builds a temporary stream by copying a source stream into it in 64 KB chunks, then rewinds it
 * and hands it to the caller, who reads it from the start.
 */
using System;
using System.IO;
using System.ServiceModel;
using GaltaVan.NetMemProfiler.RPC;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Data
{
    internal class ProjectRepository
    {
        private NMPContext dataContext;

        internal ProjectRepository( NMPContext dataContext)
        {
            this.dataContext = dataContext;
        }

        internal Stream GetFileStream(Guid fileID, long offset, OpInfo opInfo)
        {

            Stream fileStream = StreamHelper.CreateTemporaryStream();
            // 64 * 1024 = 65536 bytes per read.
            byte[] buffer = new byte[64 * 1024];

            int readCount;
            Stream sourceStream = null;
            long lastReportedProgress = 0;
            do
            {
                readCount = sourceStream.Read(buffer, 0, buffer.Length);
                // A read can return fewer bytes than the buffer holds, so only readCount bytes are
                // written; zero means end of stream and also ends the loop.
                if (readCount > 0)
                {
                    fileStream.Write(buffer, 0, readCount);
                }

                lastReportedProgress += readCount;
            }
            while (readCount > 0);
            // Without this rewind the caller would start reading at the end and get no data.
            fileStream.Seek(0, SeekOrigin.Begin);

            return fileStream;
        }
    }
}
