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
    /// The dialog that picks a file on the machine of a remote agent, browsed through the agent's
    /// file browser service. Filter has the form of a file dialog filter ("Text (*.txt)|*.txt").
    /// SelectedFilePath holds the start file when the dialog opens and the chosen file when it
    /// returns true. Folders and Files list CurrentFolder (the drives when it is empty).
    /// </summary>
    [POCOViewModel]
    public class RemoteFileBrowserViewModel
    {
        protected RemoteFileBrowserViewModel()
        {
        }

        internal static RemoteFileBrowserViewModel Create(IClientFileBrowserService fileBrowserService)
        {
            var viewModel = ViewModelSource.Create<RemoteFileBrowserViewModel>();
            viewModel.FileBrowserService = fileBrowserService;
            viewModel.Refresh();
            return viewModel;
        }

        internal IClientFileBrowserService FileBrowserService { get; private set; }

        public virtual string Caption { get; set; }

        public virtual string Filter { get; set; }

        public virtual string SelectedFilePath { get; set; }

        public virtual string CurrentFolder { get; set; }

        public virtual FileBrowserItem[] Folders { get; protected set; }

        public virtual FileBrowserItem[] Files { get; protected set; }

        public virtual FileBrowserItem SelectedItem { get; set; }

        public virtual bool? DialogResult { get; protected set; }

        /// <summary>
        /// The start file opens its folder.
        /// </summary>
        protected void OnSelectedFilePathChanged()
        {
            if (!string.IsNullOrEmpty(this.SelectedFilePath))
                this.CurrentFolder = Path.GetDirectoryName(this.SelectedFilePath);
        }

        protected void OnCurrentFolderChanged()
        {
            this.Refresh();
        }

        /// <summary>
        /// The first pattern of the filter ("*.exe;*.dll" of "Programs (*.exe;*.dll)|*.exe;*.dll|...").
        /// </summary>
        private string SearchPattern
        {
            get
            {
                string[] parts = (this.Filter ?? string.Empty).Split('|');
                return parts.Length > 1 ? parts[1] : null;
            }
        }

        /// <summary>
        /// Lists the current folder through the agent; a folder that can't be listed shows empty,
        /// and a listing that returns after the folder has changed again is dropped.
        /// </summary>
        public async void Refresh()
        {
            string path = this.CurrentFolder;
            FileBrowserItem[] items;
            try
            {
                items = string.IsNullOrEmpty(path)
                    ? await this.FileBrowserService.GetRootItemsAsync(CancellationToken.None)
                    : await this.FileBrowserService.GetDirectoryItems(path, this.SearchPattern, CancellationToken.None);
            }
            catch (Exception)
            {
                items = new FileBrowserItem[0];
            }

            if (path == this.CurrentFolder)
            {
                this.Folders = items.Where(item => item.Type != FileBrowserItemType.File).ToArray();
                this.Files = items.Where(item => item.Type == FileBrowserItemType.File).ToArray();
            }
        }

        /// <summary>
        /// A folder or drive is opened; a file is chosen and the dialog accepted.
        /// </summary>
        public void Open(FileBrowserItem item)
        {
            if (item == null)
                return;
            string path = string.IsNullOrEmpty(this.CurrentFolder) ? item.Name : Path.Combine(this.CurrentFolder, item.Name);
            if (item.Type == FileBrowserItemType.File)
            {
                this.SelectedFilePath = path;
                this.Accept();
            }
            else
            {
                this.CurrentFolder = path;
            }
        }

        /// <summary>
        /// The parent folder; above a drive's root the drives are listed.
        /// </summary>
        public void Up()
        {
            if (!string.IsNullOrEmpty(this.CurrentFolder))
                this.CurrentFolder = Path.GetDirectoryName(this.CurrentFolder) ?? string.Empty;
        }

        public void Accept()
        {
            this.DialogResult = true;
        }
    }
}
