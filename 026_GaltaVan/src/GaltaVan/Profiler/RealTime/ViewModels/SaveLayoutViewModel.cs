using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.Presenters;
using System;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Presenter for <c>EditFilePathView</c>.
    /// </summary>
    /// <seealso cref="SaveStorableViewModel{TStorage, TLayout}" />
    public class SaveLayoutViewModel : SaveStorableViewModel<RealTimeLayoutsStorage, RealTimePresentationLayout>,
        GaltaVan.Mvvm.IFlyoutViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Called when the window is manually closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Gets a value indicating whether this window should remain open even after loosing focus.
        /// </summary>
        /// <value><c>true</c> if this window should remain open; otherwise, <c>false</c>.</value>
        public virtual bool StaysOpen { get; protected internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is open.
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
        public virtual bool IsOpen { get; set; }

        /// <summary>
        /// Gets a value indicating whether this window should be aligned to the left of the parent (when <c>true</c>), or aligned the right (when <c>false</c>).
        /// </summary>
        /// <value><c>true</c> if [align left]; otherwise, <c>false</c>.</value>
        public virtual bool AlignLeft { get; set; }

        /// <summary>
        /// Creates new instance <see cref="SaveLayoutViewModel" />.
        /// </summary>
        public static SaveLayoutViewModel Create()
        {
            // ViewModelSource is needed so that the virtual properties notify and the
            // OnIsOpenChanged and OnSaveAsNewChanged callbacks are wired.
            return ViewModelSource.Create(() => new SaveLayoutViewModel());
        }

        /// <summary>
        /// Gets the open file dialog service.
        /// </summary>
        /// <value>The open file dialog service.</value>
        protected internal virtual IOpenFileDialogService OpenFileDialogService => null;

        /// <summary>
        /// Gets a value indicating whether new layout name is used.
        /// </summary>
        /// <value><c>true</c> if new layout name used; otherwise, <c>false</c>.</value>
        public virtual bool HasNewLayoutName { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether to save the layout with a specific name.
        /// </summary>
        /// <value><c>true</c> if layout should be saved as new; <c>false</c> if the selected layout should be overwritten.</value>
        public virtual bool SaveAsNew { get; set; }

        /// <summary>
        /// Gets a value indicating whether [delete from project].
        /// </summary>
        /// <value><c>true</c> if [delete from project]; otherwise, <c>false</c>.</value>
        public virtual bool DeleteFromProject { get; set; }

        /// <summary>
        /// Gets a value indicating whether [delete from default].
        /// </summary>
        /// <value><c>true</c> if [delete from default]; otherwise, <c>false</c>.</value>
        public virtual bool DeleteFromDefault { get; set; }

        /// <summary>
        /// Gets a value indicating whether [delete from project or default].
        /// </summary>
        /// <value>
        /// <c>true</c> if [delete from project or default]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasAdditionDeleteLocations { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether [project available].
        /// </summary>
        /// <value><c>true</c> if [project available]; otherwise, <c>false</c>.</value>
        public virtual bool ProjectAvailable { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether [default available].
        /// </summary>
        /// <value><c>true</c> if [default available]; otherwise, <c>false</c>.</value>
        public virtual bool DefaultAvailable { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether [has addition save locations].
        /// </summary>
        /// <value>
        /// <c>true</c> if [has addition save locations]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasAdditionSaveLocations { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether [save to project].
        /// </summary>
        /// <value><c>true</c> if [save to project]; otherwise, <c>false</c>.</value>
        public virtual bool SaveToProject { get; set; }

        /// <summary>
        /// Gets a value indicating whether [save to default].
        /// </summary>
        /// <value><c>true</c> if [save to default]; otherwise, <c>false</c>.</value>
        public virtual bool SaveToDefault { get; set; }

        /// <summary>
        /// Gets a value indicating whether [retrieve from default].
        /// </summary>
        /// <value><c>true</c> if [retrieve from default]; otherwise, <c>false</c>.</value>
        public virtual bool RetrieveFromDefault { get; set; }

        /// <summary>
        /// Gets a value indicating whether [Retrieve from file].
        /// </summary>
        /// <value><c>true</c> if [Retrieve from file]; otherwise, <c>false</c>.</value>
        public virtual bool RetrieveFromFile { get; set; }

        /// <summary>
        /// Indicates that one existing layout should be renamed.
        /// </summary>
        /// <value><c>true</c> if one existing layout should be renamed; otherwise, <c>false</c>.</value>
        public virtual bool Rename
        {
            // Rename has no field of its own; it is always the inverse of SaveAsNew, and
            // OnSaveAsNewChanged raises its change.
            get => !this.SaveAsNew;
            set => this.SaveAsNew = !value;
        }

        /// <summary>
        /// Gets or sets the selected layout file.
        /// </summary>
        /// <value>The selected data file.</value>
        public virtual string SelectedLayoutFile { get; set; }

        /// <summary>
        /// Gets or sets the selected layout action.
        /// </summary>
        /// <value>The selected data file.</value>
        public virtual ManageLayoutAction SelectedLayoutAction { get; set; }

        /// <summary>
        /// Indicates that a layout is being loaded.
        /// </summary>
        public virtual bool IsLoading { get; protected internal set; }

        /// <summary>
        /// Indicates that layouts should be cleared when retrieving the layout(s).
        /// </summary>
        /// <value><c>true</c> if clear layouts; otherwise, <c>false</c>.</value>
        public virtual bool ClearLayoutsOnRetrieve { get; set; }

        /// <summary>
        /// Gets the browse layouts command.
        /// </summary>
        /// <value>The browse layouts command.</value>
        public DelegateCommand BrowseLayoutsCommand { get; internal set; }

        /// <summary>
        /// Gets the available layouts.
        /// </summary>
        /// <value>The available layouts.</value>
        public virtual string[] AvailableLayouts { get; protected internal set; }

        /// <summary>
        /// Gets or sets the selected layouts.
        /// </summary>
        /// <value>The selected layouts.</value>
        public virtual System.Collections.Generic.List<object> SelectedLayouts { get; set; }

        /// <summary>
        /// Gets a value indicating whether the available layouts should be visible.
        /// </summary>
        /// <value><c>true</c> if layouts visible; otherwise, <c>false</c>.</value>
        public virtual bool LayoutsVisible { get; protected internal set; }

        /// <summary>
        /// Called when the dialog result is changed.
        /// </summary>
        protected override void OnDialogResultChanged()
        {
            // Any dialog result closes the flyout, and through OnIsOpenChanged that also raises
            // Closed.
            base.OnDialogResultChanged();
            this.IsOpen = false;
        }

        /// <summary>
        /// Called when this editor is closed.
        /// </summary>
        protected virtual void OnIsOpenChanged()
        {
            // Closed is raised only on the change to closed; opening raises nothing.
            if (!this.IsOpen)
            {
                this.Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when SaveAsNew has changed.
        /// </summary>
        protected void OnSaveAsNewChanged()
        {
            // Rename is derived from SaveAsNew, so bindings to it have to be told here by hand.
            this.RaisePropertyChanged(nameof(this.Rename));
        }
    }
}
