namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The fields (or static fields) sub-view of the type, instance and tooltip details. Its
    /// owners create it with their other sub-view models; the fields presenter fills the fields.
    /// </summary>
    public class FieldsViewModel : ProfilerViewModelBase
    {
        private System.Collections.Generic.IList<FieldsTreeNode> fields = GaltaVan.Collections.ArrayUtilities<FieldsTreeNode>.EmptyCollection;

        public FieldsViewModel()
        {
        }

        /// <summary>
        /// The top level fields of the shown instance.
        /// </summary>
        public System.Collections.Generic.IList<FieldsTreeNode> Fields
        {
            get { return this.fields; }
            set
            {
                if (this.fields != value)
                {
                    this.fields = value;
                    this.RaisePropertyChanged(nameof(this.Fields));
                }
            }
        }

        public DevExpress.Mvvm.ICommand<FieldsTreeNode> AddFieldCommand { get; set; }
    }
}
