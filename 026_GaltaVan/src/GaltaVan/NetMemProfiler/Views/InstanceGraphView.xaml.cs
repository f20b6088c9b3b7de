/*
 * Enables the OK button in the roots combo box popup only while at least one item is selected, and
 * keeps the origin selector editor's null text in step with the view model's origin navigator.
 * When the popup opens, the handler finds the button in the popup's visual tree and seeds a count
 * from the editor's current selection. Each selection change then adjusts that count by added
 * minus removed items, and closing the popup drops the button so later changes are ignored. On a
 * DataContext change, the navigator's PropertyChanged subscription moves from the old model to the
 * new one and the null text is refreshed.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Native;
using GaltaVan.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for InstanceGraphView.xaml
    /// </summary>
    [GaltaVan.Mvvm.ViewFor(typeof(Visualization.ViewModels.DualGraphViewModel))]
    public partial class InstanceGraphView : UserControl
    {
        /// <summary>
        /// Running selection count for the open popup; it only means something while okButton is
        /// non-null, because it is seeded when the popup opens.
        /// </summary>
        int nSelectedItems = 0;
        /// <summary>
        /// OK button of the currently open popup; null while the popup is closed or when the button
        /// was not found, which makes the selection handler do nothing.
        /// </summary>
        Button okButton;
        /// <summary>
        /// View model read by UpdateNullText; null whenever the DataContext is not a
        /// DualGraphViewModel.
        /// </summary>
        Visualization.ViewModels.DualGraphViewModel viewModel;

        public InstanceGraphView()
        {
            InitializeComponent();
            this.DataContextChanged += InstanceGraphView_DataContextChanged;
        }

        private void RootsComboBoxEdit_PopupClosed(object sender, ClosePopupEventArgs e)
        {
            okButton = null;
        }

        private void RootsComboBoxEdit_PopupContentSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var el = (ComboBoxEdit)sender;

            if (okButton != null)
            {
                // Example: 2 items selected at open, then an event adds 1 and removes 0 gives 3; a
                // later event removing 3 gives 0 and disables the button.
                this.nSelectedItems += e.AddedItems.Count - e.RemovedItems.Count;
                okButton.IsEnabled = this.nSelectedItems > 0;
            }
        }


        private void RootsComboBoxEdit_PopupOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            ComboBoxEdit lookUpEdit = (ComboBoxEdit)sender;

            okButton = null;
            // The popup content owner can be null, so the null-conditional yields a null child and
            // the search is skipped.
            FrameworkElement child = LookUpEditHelper.GetPopupContentOwner(lookUpEdit)?.Child;

            if (child != null)
            {
                // Walks up from the popup content to the first PopupBorderControl ancestor without
                // a name, then searches its visual children for the template part named
                // PART_OkButton.
                var popupBorderControl = LayoutTreeHelper.GetVisualParents(child)
                       .OfType<PopupBorderControl>()
                       .FirstOrDefault(x => x.Name == string.Empty);
                if (popupBorderControl != null)
                {
                    okButton = LayoutTreeHelper.GetVisualChildren(popupBorderControl)
                           .OfType<Button>()
                           .FirstOrDefault(x => x.Name == "PART_OkButton");
                }
            }

            if (okButton != null)
            {
                // Seeding from the live selection makes the later added/removed deltas start from
                // the real count.
                nSelectedItems = lookUpEdit.SelectedItems.Count;
                okButton.IsEnabled = lookUpEdit.SelectedItems.Count > 0;
            }
        }

        private void InstanceGraphView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is Visualization.ViewModels.DualGraphViewModel oldModel)
            {
                // Unsubscribing stops the replaced model's navigator from updating this view and
                // from keeping a reference to it through the handler.
                oldModel.OriginNavigator.PropertyChanged -= OriginNavigator_PropertyChanged;
            }

            var newModel = e.NewValue as Visualization.ViewModels.DualGraphViewModel;
            if (newModel != null)
            {
                newModel.OriginNavigator.PropertyChanged += OriginNavigator_PropertyChanged;
            }

            viewModel = newModel;
            // Refreshed at once because the new navigator may already hold a text before it raises
            // any change.
            UpdateNullText();
        }

        private void OriginNavigator_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.IsPropertyChanged("NullPositionText"))
            {
                UpdateNullText();
            }
        }

        void UpdateNullText()
        {
            if (viewModel != null)
            {
                // The bar item's editor may not be a ButtonEdit, in which case nothing is set.
                ButtonEdit editor = originSelectorItemLink.Editor as ButtonEdit;
                if (editor != null)
                {
                    editor.NullText = viewModel.OriginNavigator.NullPositionText;
                }
            }
        }

        private void BarEditItem_EditValueChanged(object sender, RoutedEventArgs e)
        {

        }
    }
}
