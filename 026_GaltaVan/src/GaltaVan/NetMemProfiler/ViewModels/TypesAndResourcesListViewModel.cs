using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The data context of the types/resources list: the column captions, whose ShowUtilPercent
    /// decides how the allocation-count summaries are totalled, the rows of the current
    /// comparison and the grid's focused and selected rows.
    /// </summary>
    public class TypesAndResourcesListViewModel : ObservableBase
    {
        private IList<MergedInstanceSetEntry> entries = new MergedInstanceSetEntry[0];

        public TypesAndResourcesListViewModel(FieldCaptions fieldCaptions)
        {
            this.FieldCaptions = fieldCaptions;
        }

        public FieldCaptions FieldCaptions { get; private set; }

        /// <summary>
        /// The rows of the grid, one per listed type or resource; replaced as a whole when the
        /// comparison changes.
        /// </summary>
        public IList<MergedInstanceSetEntry> Entries
        {
            get { return this.entries; }
            set
            {
                this.entries = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The focused row, as the grid sets it.
        /// </summary>
        public MergedInstanceSetEntry ActiveItem { get; set; }

        /// <summary>
        /// The selected rows, as the grid sets them.
        /// </summary>
        public IList SelectedItems { get; set; }

        /// <summary>
        /// Opens the details of an activated (double-clicked) row.
        /// </summary>
        public ICommand ActivateCommand { get; internal set; }

        /// <summary>
        /// Fetches the tooltip of a row's analysis issue cell.
        /// </summary>
        public ICommand AnalysisIssueToolTipCommand { get; internal set; }
    }
}
