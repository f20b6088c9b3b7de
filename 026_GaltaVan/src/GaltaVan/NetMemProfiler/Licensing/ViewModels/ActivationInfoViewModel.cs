/*
 * View model for the activation info dialog, adding to the shared base the activated user and
 * commands to change or unregister that user.
 */
using System;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler.LicensingService;

namespace GaltaVan.NetMemProfiler.Licensing.ViewModels;

[POCOViewModel]
public class ActivationInfoViewModel : ActivationBaseViewModel
{
    /// <summary>
    /// ViewModelSource.Factory returns a delegate that creates the generated POCO subclass, which
    /// supplies change notification; the constructor is protected, so this is the way to get an
    /// instance.
    /// </summary>
    public static Func<ActivationInfoViewModel> Create = ViewModelSource.Factory(
        () => new ActivationInfoViewModel() );

    protected ActivationInfoViewModel()
    {
    }

    public ICommand ChangeUserCommand { get; protected internal set; }

    public virtual UserInfo ActivatedUser { get; protected internal set; }

    public ICommand UnregisterUserCommand { get; protected internal set; }
}
