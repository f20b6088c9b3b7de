/*
 * A selectable row for saving one snapshot header, with a name, a save flag and an instance-data
 * option. Instances are built by the DevExpress POCO factory, so the virtual properties gain
 * change notification and the Required rule on Name is reported as a data error.
 */
using System.ComponentModel.DataAnnotations;
using GaltaVan.ComponentModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.ViewModels
{
     [POCOViewModel(ImplementIDataErrorInfo = true)]
    public class SnapShotSaveSelectionItem : ObservableBase
    {
        protected SnapShotSaveSelectionItem(SnapshotHeader header)
        {
            Header = header;

            // A null header leaves Name null and both flags false, so Name then fails validation.
            if( Header != null )
            {
                Name = header.Name;
                SaveSnapshot = true;
                // Defaults to on only when the header has instance data; a size of 0 gives false.
                IncludeInstanceData = header.InstanceDataSize > 0;
            }            
        }

        public SnapshotHeader Header { get; internal set; }

         [Required(ErrorMessage = "Snapshot name must be entered.")]
        public virtual string Name { get; set; }

        public virtual bool SaveSnapshot { get; set; }

        public virtual bool IncludeInstanceData { get; set; }

        public string IncludeInstanceDataText
        {
            get
            {
                // A size of 1234567 shows as "Include instance data (1,234,567)" under a culture
                // that groups digits with commas.
                if( Header != null && Header.InstanceDataSize > 0 )
                    return string.Format( "Include instance data ({0:N0})", Header.InstanceDataSize );
                else
                    return "Include instance data";
            }            
        }

        public bool IncludeInstanceDataEnabled
        {
            get
            {
                return Header != null && Header.InstanceDataSize > 0;
            }
        }

        /// <summary>
        /// The constructor is protected, so instances are created here through the generated POCO
        /// subclass.
        /// </summary>
        internal static SnapShotSaveSelectionItem Create( SnapshotHeader snapshotHeader )
        {
            return ViewModelSource.Factory( ( SnapshotHeader s ) =>
            new SnapShotSaveSelectionItem( s ) ).

                Invoke( snapshotHeader );
        }
    }
}
