using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler.Remote.Client;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The dialog that picks a file on the machine of a remote agent, browsed through the agent's
    /// file browser service. Filter has the form of a file dialog filter ("Text (*.txt)|*.txt").
    /// SelectedFilePath holds the start file when the dialog opens and the chosen file when it
    /// returns true.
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
            return viewModel;
        }

        internal IClientFileBrowserService FileBrowserService { get; private set; }

        public virtual string Caption { get; set; }

        public virtual string Filter { get; set; }

        public virtual string SelectedFilePath { get; set; }
    }
}
