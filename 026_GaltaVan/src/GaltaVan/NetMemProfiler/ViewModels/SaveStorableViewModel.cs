/*
 * A generic save dialog model that takes an item name and a destination chosen from the available
 * destinations, and exposes apply and cancel commands and a dialog result. Whoever builds the
 * model sets the destinations and the commands. Both ItemName and Destination are marked required
 * for validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan.Profiler.Storage;
using GaltaVan.Profiler;
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class SaveStorableViewModel<TStorage, TStorable> : ObservableBaseWithError
        where TStorage : class, ISessionStorage<TStorable>
        where TStorable : ISessionStorableItem
    {
        public SaveStorableViewModel()
        {
        }

        [Required]
        public virtual string ItemName { get; set; }        

        [Required]
        public virtual ProfilerStorageItem<TStorage, TStorable> Destination { get; set; }

        public virtual ProfilerStorageItem<TStorage, TStorable>[] AvailableDestinations { get; protected internal set; }

        public virtual bool? DialogResult { get; set; }

        public ICommand ApplyCommand { get; internal set; }

        public ICommand CancelCommand { get; internal set; }

        /// <summary>
        /// The POCO runtime calls this after DialogResult changes; it does nothing here, so
        /// subclasses can override it to react when the dialog closes.
        /// </summary>
        protected virtual void OnDialogResultChanged()
        {
        }
    }
}
