/*
 * Base for the activation dialog view models, holding the commands and display texts they share.
 * Setters are protected internal so code in this assembly fills them. The DevExpress POCO proxy
 * raises change notifications for the virtual properties but not for the non-virtual command
 * properties.
 */
using GaltaVan.Licensing;
using GaltaVan.ComponentModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using GaltaVan.NetMemProfiler.LicensingService;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Licensing.ViewModels;

[POCOViewModel]
public abstract class ActivationBaseViewModel : ObservableBase
{
    protected ActivationBaseViewModel()
    {
    }

    public ICommand ChangeCommand { get; protected internal set; }

    public ICommand CloseCommand { get; protected internal set; }

    /// <summary>
    /// Nullable so it can stay unset until an outcome is chosen.
    /// </summary>
    public virtual bool? DialogResult { get; protected internal set; }

    public virtual string ExpiryDateText { get; protected internal set; }

    public virtual string LicensesCountText { get; protected internal set; }

    /// <summary>
    /// Returns null on this class itself; a DevExpress POCO proxy overrides a virtual service
    /// property like this to supply the registered service.
    /// </summary>
    public virtual IMessageBoxService MessageBoxService { get { return null; } }

    public virtual string ProductName { get; protected internal set; }

    public virtual string RegistrationKey { get; protected internal set; }

    public virtual string RegistrationName { get; protected internal set; }


    public ICommand RenewCommand { get; protected internal set; }
}
