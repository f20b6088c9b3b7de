/*
 * Lets view models drive a DevExpress data control set through the DataControl property without
 * holding the control themselves. Each method reads the property at call time and does nothing
 * when no control is set.
 */
using System.Windows;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.UI;
using GaltaVan.Mvvm;

namespace GaltaVan.Services {
    public class GridService : ServiceBase, IGridService {

        public static readonly DependencyProperty DataControlProperty = DependencyProperty.Register(
            "DataControl",
            typeof(DataControlBase),
            typeof(GridService),
            new PropertyMetadata(null));

        public DataControlBase DataControl {
            get { return (DataControlBase)GetValue(DataControlProperty); }
            set { SetValue(DataControlProperty, value); }
        }

        protected override void OnAttached() {
            base.OnAttached();
        }

        public void RefreshData() {
            DataControlBase dataControl = DataControl;
            if (dataControl != null)
                dataControl.RefreshData();
        }

        /// <summary>
        /// BeginUpdate and EndUpdate map to BeginDataUpdate and EndDataUpdate and belong in pairs
        /// around a batch of changes. If DataControl changes between the two calls, they reach
        /// different controls.
        /// </summary>
        public void BeginUpdate() {
            DataControlBase dataControl = DataControl;
            if (dataControl != null)
                dataControl.BeginDataUpdate();
        }

        public void EndUpdate() {
            DataControlBase dataControl = DataControl;
            if (dataControl != null)
                dataControl.EndDataUpdate();
        }

        /// <summary>
        /// Only a GridControl has groups to expand; any other control type makes this a no-op.
        /// </summary>
        public void ExpandAllGroups() {
            GridControl gridControl = DataControl as GridControl;

            if (gridControl != null)
                gridControl.ExpandAllGroups();
        }
    }
}
