/*
 * View model for the activation dialog, holding the activate and request-key commands, labels and
 * license text, a user list with a selectable user, and the form data the user fills in. It is
 * created through ViewModelSource like the others, although it has no POCOViewModel attribute.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Licensing;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler.LicensingService;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Licensing.ViewModels;

public class ActivationViewModel : ActivationBaseViewModel
{
    /// <summary>
    /// Use this factory rather than the protected constructor, so the POCO subclass with change
    /// notification is created.
    /// </summary>
    public static Func<ActivationViewModel> Create = ViewModelSource.Factory(
        () => new ActivationViewModel() );
    protected ActivationViewModel()
    {
    }

    public ICommand ActivateCommand { get; protected internal set; }
    public ICommand RequestKeyCommand { get; protected internal set; }

    public virtual bool ActivateEnabled { get; protected internal set; }

    public virtual string ActivateLabel { get; protected internal set; }

    /// <summary>
    /// Not virtual, so swapping in another form object raises no notification; edits inside the
    /// form object are reported through its own PropertyChanged.
    /// </summary>
    public ActivationFormData ActivationData { get; protected internal set; }

    public virtual string LicenseText { get; protected internal set; }

    public virtual string RegisteredUsersLabel { get; protected internal set; }

    /// <summary>
    /// Gets or sets a value indicating whether the online activation panel should be visible.
    /// </summary>
    public virtual bool ShowOnlinePanel { get; protected internal set; }

    /// <summary>
    /// Read-only list, so the view is notified only when a whole new list is assigned.
    /// </summary>
    public virtual IReadOnlyList<UserInfo> Users { get; protected internal set; }

    /// <summary>
    /// The only property here with a public setter, so the view can write the chosen user back.
    /// </summary>
    public virtual UserInfo SelectedUser{ get; set; }

    public virtual string SkipActivationText { get; protected internal set; }
}
