namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// A presenter whose state can be stored in the details history and that can be brought to the
    /// front of the main view.
    /// </summary>
    public interface IDetailsPresenter
    {
        bool IsActive { get; }

        void Activate();

        DetailsPresenterState GetPresenterState();

        void ApplyPresenterState(DetailsPresenterState viewState);
    }
}
