namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The settings of the referrers view, handed to its view model by the presenter.
    /// </summary>
    public class ReferrersPresenterSettings
    {
    }
}
