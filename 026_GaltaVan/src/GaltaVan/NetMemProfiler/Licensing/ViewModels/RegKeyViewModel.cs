/*
 * View model for entering a registration name and key, with an optional upgrade name and key, and
 * commands to check the registration, add an upgrade key and go on. It derives from ObservableBase
 * directly rather than from the activation base, so it declares its own DialogResult and
 * message-box service. HasRegKeyError is kept in step with RegKeyError.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Windows.Input;
using DevExpress.Mvvm.DataAnnotations;

namespace GaltaVan.NetMemProfiler.Licensing.ViewModels;

public class RegKeyViewModel : GaltaVan.ComponentModel.ObservableBase
{
    /// <summary>
    /// The constructor is protected, so instances come from this factory, which builds the POCO
    /// subclass with change notification.
    /// </summary>
    public static Func<RegKeyViewModel> Create = ViewModelSource.Factory(
        () => new RegKeyViewModel());

    protected RegKeyViewModel()
    {
    }

    public ICommand AddUpgradeKeyCommand { get; protected internal set; }

    public virtual bool EnableAddUpgradeKey { get; protected internal set; }

    public ICommand CheckRegistrationCommand { get; protected internal set; }

    public ICommand NextCommand { get; protected internal set; }

    public virtual string RegKey { get; set; }

    public virtual string RegKeyError { get; protected internal set; }

    /// <summary>
    /// Derived from RegKeyError alone, so only this class and its subclasses set it.
    /// </summary>
    public virtual bool HasRegKeyError { get; protected set; }
    /// <summary>
    /// The POCO proxy calls this after RegKeyError changes, following the On&lt;Property&gt;Changed
    /// naming; a null or empty error makes HasRegKeyError false, and any text makes it true.
    /// </summary>
    protected void OnRegKeyErrorChanged()
    {
        this.HasRegKeyError = !string.IsNullOrEmpty(this.RegKeyError);
    }

    public virtual string RegName { get; set; }

    public virtual string UpdatedLicensesLabel { get; protected internal set; }

    public virtual string UpgradeRegName { get; set; }

    public virtual bool UpgradesVisible { get; protected internal set; }

    public virtual bool? DialogResult { get; protected internal set; }

    public virtual bool EnableNext { get; protected internal set; }

    public virtual string UpgradeRegKey { get; set; }

    /// <summary>
    /// Null on this class; the POCO proxy supplies the service.
    /// </summary>
    public virtual IMessageBoxService MessageBoxService { get { return null; } }
}
