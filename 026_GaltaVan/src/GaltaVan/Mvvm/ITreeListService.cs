namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Lets a view model drive the tree list of its view.
    /// </summary>
    public interface ITreeListService : IDataControlService
    {
        void CollapseAll();
    }
}
