/*
 * One editable row in the save-session dialog for a single snapshot header. It copies the name and
 * comment from the header, selects the row for saving, and turns on instance data only when the
 * header has some. Derived properties build the checkbox label and decide whether that checkbox is
 * enabled. The POCO runtime implements IDataErrorInfo, so the Required name rule shows up through
 * binding.
 */
using System.ComponentModel.DataAnnotations;


using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;

using GaltaVan.Profiler;
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    [POCOViewModel(ImplementIDataErrorInfo = true)]
    public class SnapshotSettingsItem : ObservableBase
    {
        protected SnapshotSettingsItem(SnapshotHeader header)
        {
            this.Header = header;

            // A null header leaves every field at its default: no name, not saved, no instance
            // data.
            if (this.Header != null)
            {
                this.Name = header.Name;
                this.Comment = header.Comment;
                this.SaveSnapshot = true;
                // Instance data is included by default only when the snapshot actually holds some,
                // so a size of 0 leaves it off.
                this.IncludeInstanceData = header.InstanceDataSize > 0;
            }
        }

        public SnapshotHeader Header { get; internal set; }

        [Required(ErrorMessage = "Snapshot name must be entered.")]
        public virtual string Name { get; set; }

        public virtual string Comment { get; set; }

        public virtual bool SaveSnapshot { get; set; }

        public virtual bool IncludeInstanceData { get; set; }

        public virtual bool IsActive { get; protected internal set; }

        public string IncludeInstanceDataText
        {
            get
            {
                if (Header != null && Header.InstanceDataSize > 0)
                {
                    // N0 adds group separators and no decimals; for example 1234567 gives "Include
                    // instance data (1,234,567)" under an English culture.
                    return string.Format("Include instance data ({0:N0})", this.Header.InstanceDataSize);
                }

                return "Include instance data";
            }
        }

        public bool IncludeInstanceDataEnabled
        {
            // This matches the label rule above, so the checkbox is enabled only when the label
            // shows a size.
            get { return this.Header != null && this.Header.InstanceDataSize > 0; }
        }

        internal static SnapshotSettingsItem Create(SnapshotHeader snapshotHeader)
        {
            return ViewModelSource.Create(() => new SnapshotSettingsItem(snapshotHeader));
        }
    }
}
