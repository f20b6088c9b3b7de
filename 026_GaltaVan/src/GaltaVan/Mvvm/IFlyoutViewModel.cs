using System.ComponentModel;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// A view model shown in a flyout: the flyout closes when IsOpen turns false, and stays open
    /// on outside clicks while StaysOpen is true.
    /// </summary>
    public interface IFlyoutViewModel : INotifyPropertyChanged
    {
        bool IsOpen { get; set; }

        bool StaysOpen { get; }
    }
}
