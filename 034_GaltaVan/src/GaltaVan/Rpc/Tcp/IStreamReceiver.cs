/*
 * Accepts an incoming stream identified by a Guid; its length may be unknown (null).
 */
using System;
using System.Threading.Tasks;

namespace GaltaVan.Rpc.Tcp
{
    internal interface IStreamReceiver
    {
        Task ReceiveStreamAsync(Guid streamId, System.IO.Stream stream, long? length, GaltaVan.Threading.OpInfoToken opInfo);
    }
}
