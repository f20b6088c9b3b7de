/*
 * Lets view models refresh a DevExpress grid or other data control, and wrap batch changes between
 * BeginUpdate and EndUpdate, without holding a reference to the control. Each call goes to the
 * DataControl that was bound explicitly, or else to the attached element if it is a
 * DataControlBase. When neither exists, the call does nothing.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using GaltaVan.Mvvm;
using System.Windows;

namespace GaltaVan.Services
{
    public class DxDataControlService : ServiceBase, IDataControlService
    {
        public DxDataControlService()
        {

        }

        public static readonly DependencyProperty DataControlProperty =
           DependencyProperty.Register("DataControl", typeof(DataControlBase), typeof(DxDataControlService), new PropertyMetadata(null));

        public DataControlBase DataControl
        {
            get { return (DataControlBase)GetValue(DataControlProperty); }
            set { SetValue(DataControlProperty, value); }
        }

        protected DataControlBase ActualDataControl
        {
            // A bound DataControl wins over AssociatedObject, and an owner that is not a data
            // control gives null.
            get { return DataControl ?? AssociatedObject as DataControlBase; }
        }

        public void RefreshData()
        {
            var dataControl = this.ActualDataControl;
            if(dataControl != null)
                dataControl.RefreshData();
        }

        public void BeginUpdate()
        {
            var dataControl = this.ActualDataControl;
            if(dataControl != null)
                dataControl.BeginDataUpdate();
        }

        public void EndUpdate()
        {
            var dataControl = this.ActualDataControl;
            if(dataControl != null)
                dataControl.EndDataUpdate();
        }
    }
}
