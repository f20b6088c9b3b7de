using System;

using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.Remote.Client;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Defines the interface for the service used by the profiler client to browse the file system.
    /// </summary>
    interface IClientFileBrowserService : IDisposable
    {
        /// <summary>
        /// Returns the root directories.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>An asynchronous task returning the root items.</returns>
        Task<FileBrowserItem[]> GetRootItemsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns the items in the specified directory.
        /// </summary>
        /// <param name="path">The parent directory path.</param>
        /// <param name="searchPattern">The searchpattern.</param>
        /// <param name="cancellationToken">The cancellation token that can be used to cancel the returned task..</param>
        /// <returns>An asynchronous task returning the items in the specified directory.</returns>
        Task<FileBrowserItem[]> GetDirectoryItems( string path, string searchPattern, CancellationToken cancellationToken );

        /// <summary>
        /// Asynchronously return a value verifying whether a file exists.
        /// </summary>
        /// <remarks>
        /// Variant of <see cref="File.Exists"></see> that returns an asynchronous task instead of blocking until a response is returned.
        /// and supports cancellation.
        /// </remarks>
        /// <param name="path">The path to the file to check.</param>
        /// <param name="cancellationToken">The cancellation token that can be used to cancel the call. The result of the task of a cancelled operation is undefined.</param>
        /// <returns>A task returning true if the file exists, otherwise false.</returns>
        /// <seealso cref="File.Exists"/>
        Task<bool> FileExistsAsync( string path, CancellationToken cancellationToken );

        /// <summary>
        /// Asynchronously return a value verifying whether a directory exists.
        /// </summary>
        /// <remarks>
        /// Variant of <see cref="Directory.Exists"></see> that returns an asynchronous task instead of blocking until a response is returned.
        /// and supports cancellation.
        /// </remarks>
        /// <param name="path">The path to the directory to check.</param>
        /// <param name="cancellationToken">A CancellationToken that can be used to cancel the call. The result of the task of a cancelled operation is undefined.</param>
        /// <returns>A task returning true if the directory exists, otherwise false.</returns>
        /// <seealso cref="Directory.Exists"/>
        Task<bool> DirectoryExistsAsync( string path, CancellationToken cancellationToken );
    }


    /// <summary>
    /// Wraps the remote file browser client as cancellable tasks. Cancellation is only checked
    /// after each remote call completes, so a cancelled call still runs to the end and its result
    /// is discarded.
    /// </summary>
    class ClientFileBrowserService : IClientFileBrowserService
    {
/// <summary>
/// Set to null by Dispose; a null value marks this instance as disposed.
/// </summary>
IFileBrowserServiceClient fileBrowserService;
        internal ClientFileBrowserService(IFileBrowserServiceClient fileBrowserService)
        {
            Check.ArgumentNotNull(fileBrowserService, "fileBrowserService");
            this.fileBrowserService = fileBrowserService;
        }

        /// <summary>
        /// Copies the field to a local so a concurrent Dispose cannot turn it null between the
        /// check and the use.
        /// </summary>
        private IFileBrowserServiceClient Service
        {
            get
            {
                var service = this.fileBrowserService;
                if (service == null)
                    throw new System.ObjectDisposedException("ClientFileBrowserService");
                return service;
            }
        }

        public async Task<FileBrowserItem[]> GetRootItemsAsync(CancellationToken cancellationToken)
        {
            // Read before the call starts, so a disposed instance throws ObjectDisposedException
            // at once instead of failing inside the Begin call.
            var service = this.Service;
            FileBrowserItem[] items =
                await System.Threading.Tasks.Task.Factory.FromAsync(
                    (cb, state) => service.BeginGetRootItems(cb, state),
                    (ar) => service.EndGetRootItems(ar), null)
                                                 .ConfigureAwait(false);

            // The token is not passed to the remote call; it is only observed here, after the
            // response has arrived.
            cancellationToken.ThrowIfCancellationRequested();

            return items;
        }

        public async Task<FileBrowserItem[]> GetDirectoryItems(string path, string searchPattern, CancellationToken cancellationToken)
        {
            var service = this.Service;
            FileBrowserItem[] items =
                await System.Threading.Tasks.Task.Factory.FromAsync(
                    (cb, state) => service.BeginGetDirectoryItems(path, searchPattern, cb, state),
                    (ar) => service.EndGetDirectoryItems(ar), null)
                                                 .ConfigureAwait(false);

            // As with the root items, the response is discarded if cancellation was requested
            // while it was in flight.
            cancellationToken.ThrowIfCancellationRequested();

            return items;
        }

        public async Task<bool> FileExistsAsync( string path, CancellationToken cancellationToken )
        {
        var service = this.Service;
        bool exists =
            await System.Threading.Tasks.Task.Factory.FromAsync(
                (cb, state) => service.BeginFileExists(path, cb, state),
                (ar) => service.EndFileExists(ar), null)
            .ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            return exists;
        }

        public async Task<bool> DirectoryExistsAsync( string path, CancellationToken cancellationToken )
        {
        // Reads the field directly, so after Dispose the Begin call is made on null rather than
        // raising ObjectDisposedException.
        var service = this.fileBrowserService;
        bool exists =
            await System.Threading.Tasks.Task.Factory.FromAsync(
                (cb, state) => service.BeginDirectoryExists(path, cb, state),
                (ar) => service.EndDirectoryExists(ar), null)
            .ConfigureAwait(false);

            cancellationToken.ThrowIfCancellationRequested();

            return exists;
        }

        /// <summary>
        /// Closing is delegated to ServiceExtensions; clearing the field afterwards makes later calls
        /// through Service throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            ServiceExtensions.CloseChannelAsync(this.fileBrowserService);
            this.fileBrowserService = null;
        }
    }
}
