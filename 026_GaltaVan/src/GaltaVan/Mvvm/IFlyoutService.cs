namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Shows a view model in a flyout placed at a target element.
    /// </summary>
    public interface IFlyoutService
    {
        void Show(object target, object viewModel);
    }
}
