using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler.Remote.Client;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The dialog that picks a folder on the machine of a remote agent, browsed through the
    /// agent's file browser service. SelectedFolderPath holds the start folder when the dialog
    /// opens and the chosen folder when it returns true.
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
            return viewModel;
        }

        internal IClientFileBrowserService FileBrowserService { get; private set; }

        public virtual string SelectedFolderPath { get; set; }
    }
}
