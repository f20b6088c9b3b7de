using System;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The dialog that picks a folder on the machine of a remote agent, browsed through the
    /// agent's file browser service. SelectedFolderPath holds the start folder when the dialog
    /// opens and the chosen folder when it returns true. Folders lists the sub-folders of
    /// SelectedFolderPath, or the drives when it is empty.
    /// </summary>
    [POCOViewModel]
    public class RemoteFolderBrowserViewModel
    {
        protected RemoteFolderBrowserViewModel()
        {
        }

        internal static RemoteFolderBrowserViewModel Create(IClientFileBrowserService fileBrowserService)
        {
            var viewModel = ViewModelSource.Create<RemoteFolderBrowserViewModel>();
            viewModel.FileBrowserService = fileBrowserService;
            viewModel.Refresh();
            return viewModel;
        }

        internal IClientFileBrowserService FileBrowserService { get; private set; }

        public virtual string SelectedFolderPath { get; set; }

        public virtual FileBrowserItem[] Folders { get; protected set; }

        public virtual FileBrowserItem SelectedItem { get; set; }

        public virtual bool? DialogResult { get; protected set; }

        protected void OnSelectedFolderPathChanged()
        {
            this.Refresh();
        }

        /// <summary>
        /// Lists the current folder through the agent; a folder that can't be listed shows empty,
        /// and a listing that returns after the folder has changed again is dropped.
        /// </summary>
        public async void Refresh()
        {
            string path = this.SelectedFolderPath;
            FileBrowserItem[] items;
            try
            {
                items = string.IsNullOrEmpty(path)
                    ? await this.FileBrowserService.GetRootItemsAsync(CancellationToken.None)
                    : await this.FileBrowserService.GetDirectoryItems(path, null, CancellationToken.None);
            }
            catch (Exception)
            {
                items = new FileBrowserItem[0];
            }

            if (path == this.SelectedFolderPath)
                this.Folders = items.Where(item => item.Type != FileBrowserItemType.File).ToArray();
        }

        public void Open(FileBrowserItem item)
        {
            if (item != null && item.Type != FileBrowserItemType.File)
                this.SelectedFolderPath = string.IsNullOrEmpty(this.SelectedFolderPath) ? item.Name : Path.Combine(this.SelectedFolderPath, item.Name);
        }

        /// <summary>
        /// The parent folder; above a drive's root the drives are listed.
        /// </summary>
        public void Up()
        {
            if (!string.IsNullOrEmpty(this.SelectedFolderPath))
                this.SelectedFolderPath = Path.GetDirectoryName(this.SelectedFolderPath) ?? string.Empty;
        }

        public void Accept()
        {
            this.DialogResult = true;
        }
    }
}
