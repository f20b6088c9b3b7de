/*
 * Drives a dialog that lets the user pick and name snapshots before a session is saved. Each
 * snapshot header becomes an editable item. The OK command validates the items and cancels the
 * dialog's close when validation fails. After a successful OK, GetSnapShotSaveSelections turns the
 * items marked for saving into save selections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using GaltaVan.Profiler;
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    [POCOViewModel]
    public class SaveSessionViewModel : ObservableBaseWithError
    {
        protected SaveSessionViewModel(SnapshotHeader[] snapShotHeaders)
        {
            // Builds one item per header, in the same order, so the array length matches the
            // input.
            this.SnapshotItems = Array.ConvertAll(snapShotHeaders, sh => SnapshotSettingsItem.Create(sh));

            OkCommand = new UICommand()
            {
                Caption = "OK",
                IsDefault = true,
                Command = new DelegateCommand<CancelEventArgs>(ce =>
                {
                    // Setting Cancel on the event arguments keeps the dialog open, so the user can
                    // correct the names.
                    if (!Ok()) ce.Cancel = true;
                })
            };

            DefaultCommands = new[] { OkCommand, new UICommand() { Caption = "Cancel", IsCancel = true } };
        }

        public static SaveSessionViewModel Create(SnapshotHeader[] snapShotHeaders)
        {
            return ViewModelSource.Create(() => new SaveSessionViewModel(snapShotHeaders));
        }

        public SnapshotSettingsItem[] SnapshotItems { get; protected set; }

        public virtual SnapshotSettingsItem SelectedSnapshot { get; set; }

        public virtual bool? DialogResult { get; protected set; }

        [ServiceProperty(ServiceSearchMode.PreferParents)]
        protected virtual IMessageBoxService MessageBoxService { get { return null; } }

        public UICommand OkCommand { get; }

        public IEnumerable<UICommand> DefaultCommands { get; }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // Every item is checked, including items not marked for saving, and one error is added
            // per unnamed item; two blank names add the same message twice.
            foreach (SnapshotSettingsItem item in SnapshotItems)
            {
                if (string.IsNullOrEmpty(item.Name))
                {
                    validator.AddError("Snapshot name must be entered.");
                }
            }
        }

        public bool Ok()
        {
            if (this.Validate())
            {
                DialogResult = true;
                return true;
            }
            // The null-conditional call means that without a message box service the failure is
            // silent and only the false return reports it.
            MessageBoxService?.ShowMessage(Validator.ErrorText, ".NET Memory Profiler", MessageButton.OK, MessageIcon.Error);
            return false;
        }

        public SnapShotSaveSelection[] GetSnapShotSaveSelections()
        {
            List<SnapShotSaveSelection> selections = new List<SnapShotSaveSelection>();
            foreach (SnapshotSettingsItem item in this.SnapshotItems)
            {
                // Items the user left unchecked are skipped, so the result may be empty even when
                // headers were supplied.
                if (item.SaveSnapshot)
                {
                    selections.Add(
                        new SnapShotSaveSelection(item.Header, item.Name, item.Comment, item.IncludeInstanceData));
                }
            }

            return selections.ToArray();
        }
    }
}
