/*
 * View model for the license renewal dialog, holding the expiration date with one-year and
 * two-year dates derived from it, an extension key, purchase options, the chosen RenewSelection
 * and a remind-later flag. When ExpirationDate changes, the POCO proxy calls
 * OnExpirationDateChanged, which keeps the derived dates in step. Renewal purchase and reminding
 * later start preselected.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Licensing.ViewModels;

[POCOViewModel]
public class RenewLicenseViewModel : GaltaVan.ComponentModel.ObservableBase
{
    public static Func<RenewLicenseViewModel> Create = ViewModelSource.Factory(
        () => new RenewLicenseViewModel());

    protected RenewLicenseViewModel()
    {
    }

    public virtual bool? DialogResult { get; protected internal set; }

    public virtual bool EnableEnterExtension { get; protected internal set; }

    public virtual bool EnableEvaluation { get; protected internal set; }

    public virtual DateTime? ExpirationDate { get; protected internal set; }

    public virtual bool HasExpirationDate { get; protected set; }
    /// <summary>
    /// A date d gives d plus one year and d plus two years; null makes HasExpirationDate false, and
    /// the ?. operator sets both derived dates to null.
    /// </summary>
    protected void OnExpirationDateChanged()
    {
        this.HasExpirationDate = this.ExpirationDate.HasValue;
        this.OneYearExpirationDate = this.ExpirationDate?.AddYears( 1 );
        this.TwoYearExpirationDate = this.ExpirationDate?.AddYears( 2 );
    }

    public virtual DateTime? OneYearExpirationDate { get; protected set; }

    public virtual DateTime? TwoYearExpirationDate { get; protected set; }

    public virtual string ExtensionKey { get; set; }

    public ICommand NextCommand { get; protected internal set; }

    /// <summary>
    /// Starts true, while IncludePurchaseUpgrade starts false.
    /// </summary>
    public virtual bool IncludePurchaseRenewal { get; protected internal set; } = true;

    public virtual bool IncludePurchaseUpgrade { get; protected internal set; }

    public virtual bool PurchaseTwoYearRenewal { get; set; }

    public virtual RenewSelection Selection { get; set; }

    /// <summary>
    /// Starts true, so reminding later is preselected.
    /// </summary>
    public virtual bool RemindLater { get; set; } = true;

    public virtual IMessageBoxService MessageBoxService { get { return null; } }
}
