/*
 * Runs a save dialog that stores a named item in one of the storages a provider offers. The
 * constructor connects the view model's apply and cancel commands, copies the item's name, and
 * fills the list of available destinations. Apply runs in a fixed order: validation, then the
 * subclass hook `ApplyImpl`, then the cancellable `Apply` event. `DialogResult` becomes true only
 * when all three pass. The `DefaultDestination` setter preselects a destination from the list the
 * constructor filled. It only does so while the user has not picked one.
 */
using System;
using System.ComponentModel;
using System.Linq;

using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Storage;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public abstract class SaveSessionStorablePresenter<TStorage, TStorable> 
        where TStorage : class, GaltaVan.Profiler.ISessionStorage<TStorable> 
        where TStorable : GaltaVan.Profiler.ISessionStorableItem
    {
        /// <summary>
        /// Read only by `UpdateFilterDestinations`, which copies its storages into the view model.
        /// </summary>
        private readonly IProfilerStorageProvider<TStorage, TStorable> storageProvider;

        /// <summary>
        /// Starts as Session, so assigning Session before any other value matches the field and
        /// selects nothing.
        /// </summary>
        private GaltaVan.Profiler.ProfilerStorageType defaultDestination =
            GaltaVan.Profiler.ProfilerStorageType.Session;

        /// <summary>
        /// Only `item` and `storageProvider` are checked. The destination list is filled last, so
        /// it is ready before any caller uses `DefaultDestination`, which searches it.
        /// </summary>
        protected SaveSessionStorablePresenter(TStorable item, IProfilerStorageProvider<TStorage, TStorable> storageProvider, SaveStorableViewModel<TStorage, TStorable> viewModel)
        {
            ArgumentChecker.NotNull(item, nameof(item));
            ArgumentChecker.NotNull(storageProvider, nameof(storageProvider));
            ViewModel = viewModel;
            this.storageProvider = storageProvider;
            ViewModel.ApplyCommand = new DevExpress.Mvvm.DelegateCommand(HandleApply);
            ViewModel.CancelCommand = new DevExpress.Mvvm.DelegateCommand(Cancel);
            Item = item;
            ViewModel.ItemName = item.Name;
            ViewModel.ItemName = item.Name;

            this.UpdateFilterDestinations();
        }

        /// <summary>
        /// Raised only after validation and `ApplyImpl` succeed. A handler that sets `Cancel` stops
        /// `DialogResult` from being set.
        /// </summary>
        public event CancelEventHandler Apply;

        public TStorable Item { get; }

        public SaveStorableViewModel<TStorage, TStorable> ViewModel { get; }

        public abstract void Close();

        /// <summary>
        /// The stored field holds the adjusted value, not the assigned one. For example, setting
        /// Project on a session-specific item stores and looks up Session. On another item, if the
        /// list has no Project storage, it falls back to Default. If nothing matches,
        /// `FirstOrDefault` leaves Destination null.
        /// </summary>
        public GaltaVan.Profiler.ProfilerStorageType DefaultDestination
        {
            get
            {
                return this.defaultDestination;
            }
            set
            {
                if (this.defaultDestination != value)
                {
                    this.defaultDestination = value;

                    // A destination the user has already chosen is never overwritten. The adjusted
                    // default is still stored.
                    if (ViewModel.Destination == null)
                    {
                        if (Item.IsSessionSpecific)
                        {
                            if (defaultDestination == GaltaVan.Profiler.ProfilerStorageType.Default ||
                                defaultDestination == GaltaVan.Profiler.ProfilerStorageType.Project)
                            {
                                defaultDestination = GaltaVan.Profiler.ProfilerStorageType.Session;
                            }
                        }

                        var destItem = ViewModel.AvailableDestinations.FirstOrDefault(d => d.Type == defaultDestination);
                        if (destItem == null && defaultDestination == GaltaVan.Profiler.ProfilerStorageType.Project)
                        {
                            defaultDestination = GaltaVan.Profiler.ProfilerStorageType.Default;
                            destItem = ViewModel.AvailableDestinations.FirstOrDefault(d => d.Type == defaultDestination);
                        }

                        ViewModel.Destination = destItem;
                    }
                }
            }
        }

        /// <summary>
        /// Reports an empty name or a missing destination. Overrides that skip the base call lose
        /// both checks.
        /// </summary>
        protected virtual void ValidateCore(ModelValidator validator)
        {
            if (string.IsNullOrEmpty(ViewModel.ItemName))
                validator.AddError(nameof(ViewModel.ItemName), "Name must be entered.");

            if( ViewModel.Destination == null )
                validator.AddError(nameof(ViewModel.Destination), "You must specify where to save the layout.");
        }

        /// <summary>
        /// The errors are read after the `BeginValidate` scope is disposed. The method returns true
        /// when the validator holds no errors.
        /// </summary>
        protected bool Validate( bool forCommit, string changedProperty = null )
        {
            ModelValidator validator = this.ViewModel.Validator;
            using( validator.BeginValidate( forCommit, changedProperty ) )
            {
                ValidateCore( validator );
            }

            return !validator.HasError;
        }

        /// <summary>
        /// If this returns false, apply stops without raising `Apply` and without setting
        /// `DialogResult`.
        /// </summary>
        protected virtual bool ApplyImpl()
        {
            return true;
        }

        /// <summary>
        /// Any exception from validation, the hook or event handlers goes to `ExceptionManager`,
        /// and `DialogResult` is left unchanged.
        /// </summary>
        private void HandleApply()
        {
            try
            {
                if (Validate(true) && ApplyImpl())
                {
                    CancelEventArgs e = new CancelEventArgs();
                    Apply?.Invoke(this, e);

                    if (!e.Cancel)
                    {
                        ViewModel.DialogResult = true;
                    }
                }
            }
            catch( Exception x )
            {
                ExceptionManager.UnexpectedException( x );
            }
        }

        private void Cancel()
        {
            ViewModel.DialogResult = false;
        }

        private GaltaVan.Profiler.Storage.ProfilerStorageItem<TStorage, TStorable> CreateFilterDestinationItem(GaltaVan.Profiler.ProfilerStorageType filterDestination, bool enabled)
        {
            TStorage actualDestination = GetActualDestination(filterDestination);
            if (actualDestination == null)
                return null;

            string destinationName = GetFilterDestinationName(actualDestination);

            return new GaltaVan.Profiler.Storage.ProfilerStorageItem<TStorage, TStorable>(destinationName, filterDestination,
                actualDestination, enabled);
        }

        private static string GetFilterDestinationName(object actualDestination)
        {
            if (actualDestination is ProfilerApplication)
                return "Default filters";
            else if (actualDestination is GaltaVan.Profiler.ProfilerSession)
                return "Current session";
            else if (actualDestination is GaltaVan.Profiler.ProfilerProject p)
                return string.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, "Project: {0}", p.NameWithoutExtension);
            else
                throw new ArgumentException("Invalid rule destination.");
        }

        private TStorage GetActualDestination(GaltaVan.Profiler.ProfilerStorageType destination)
        {
            throw new ArgumentException("Invalid destination", nameof(destination));
        }

        /// <summary>
        /// `ToArray` takes a snapshot, so storages the provider adds later do not appear in the
        /// list.
        /// </summary>
        private void UpdateFilterDestinations()
        {
            ViewModel.AvailableDestinations = storageProvider.AvailableStorages.ToArray();
        }
    }
}
