using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Threading;
using WinForms = System.Windows.Forms;
using GaltaVan.Collections;
using System.Windows.Controls;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// Represents a series category in <see cref="SelectSeriesViewModel"/>.
    /// </summary>
    /// <seealso cref="GaltaVan.ComponentModel.ObservableBase" />
    /// <seealso cref="DevExpress.Mvvm.ISupportParentViewModel" />
    public class RealTimeSeriesCategoryViewModel : ObservableBase, ISupportParentViewModel
    {
        /// <summary>
        /// AllItems holds the full list for the category, while VisibleItems holds only the part
        /// that passes the current search filter.
        /// </summary>
        private IReadOnlyList<RealTimeItemViewModel> allItems;

        protected RealTimeSeriesCategoryViewModel(Presenters.RealTimeSeriesCategorySettings settings)
        {
            // A null settings object is refused here, since Caption and IsExpanded read it without
            // a check.
            ArgumentChecker.NotNull(settings, nameof(settings));

            this.Settings = settings;

            this.VisibleItems = new BulkObservableCollection<RealTimeItemViewModel>();
            this.SelectedItems = new BulkObservableCollection<RealTimeItemViewModel>();
        }

        /// <summary>
        /// Gets the category caption.
        /// </summary>
        public string Caption => this.Settings.Name;

        /// <summary>
        /// Gets the category image.
        /// </summary>
        public virtual ImageSource Image { get; protected internal set; }

        /// <summary>
        /// Gets the category series settings.
        /// </summary>
        public RealTimeSeriesCategorySettings Settings { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded
        {
            // The expanded state is kept in the category settings, not in this view model, so it
            // is stored with those settings. Bindings are only notified if the settings object
            // raises the change.
            get => this.Settings.IsExpanded;
            set => this.Settings.IsExpanded = value;
        }

        /// <summary>
        /// Creates a new available series category.
        /// </summary>
        /// <param name="settings">The category series settings.</param>
        /// <returns>The series category.</returns>
        public static RealTimeSeriesCategoryViewModel Create(Presenters.RealTimeSeriesCategorySettings settings)
        {
            return ViewModelSource.Create(() => new RealTimeSeriesCategoryViewModel(settings));
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>
        /// The selected items.
        /// </value>
        public BulkObservableCollection<RealTimeItemViewModel> SelectedItems { get; }

        /// <summary>
        /// Gets the items that are visible based on the current search filter.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public BulkObservableCollection<RealTimeItemViewModel> VisibleItems { get; }

        internal IReadOnlyList<RealTimeItemViewModel> AllItems { get => this.allItems; set => this.allItems = value; }

        /// <summary>
        /// Gets the data grid columns.
        /// </summary>
        public virtual SeriesColumnVM[] SeriesColumns { get; protected internal set; }

        public ICommand AddCommand { get; internal set; }

        public object ParentViewModel { get; set; }
    }

    /// <summary>
    /// Describes a column in the data grid.
    /// </summary>
    /// <seealso cref="GaltaVan.ComponentModel.ObservableBase" />
    public class SeriesColumnVM : ObservableBase
    {
        /// <summary>
        /// FieldName is the unqualified name of the item property to show, and IsLabel marks the
        /// single metric or label column.
        /// </summary>
        internal SeriesColumnVM(string fieldName, bool isLabel)
        {
            this.FieldName = fieldName;
            this.IsLabel = isLabel;
        }

        /// <summary>
        /// Gets a value indicating whether the column is the metric/label column.
        /// </summary>
        public bool IsLabel { get; }
        /// <summary>
        /// Gets the (unqualified) name of the item property that the column should show for series items.
        /// </summary>
        public string FieldName { get; }

        /// <summary>
        /// Gets the column caption.
        /// </summary>
        public virtual string Caption { get; protected internal set; }
    }
}
