namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Lets a view model drive the data control of its view (a grid or a tree list).
    /// </summary>
    public interface IDataControlService
    {
        void RefreshData();

        void BeginUpdate();

        void EndUpdate();
    }
}
