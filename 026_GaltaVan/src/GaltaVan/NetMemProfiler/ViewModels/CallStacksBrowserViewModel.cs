using System.Collections.ObjectModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// View model of a call stacks browser: the sortable list, the frames of the selected call
    /// stack and the stack depth choice (a listed depth or a typed one).
    /// </summary>
    public class CallStacksBrowserViewModel : SortableProfilerBrowserViewModel
    {
        private ReadOnlyCollection<StackDepthItem> stackDepthItems;
        private StackDepthItem selectedStackDepthItem;
        private string stackDepthText;

        public CallStacksBrowserViewModel()
        {
            // FramesView is created once and its setter is private, so it is never replaced.
            this.FramesView = new CallStackFramesViewModel();
        }

        public CallStackFramesViewModel FramesView { get; private set; }

        public ReadOnlyCollection<StackDepthItem> StackDepthItems
        {
            get { return this.stackDepthItems; }
            set
            {
                // This compares references. A new collection with the same items still raises
                // PropertyChanged.
                if (this.stackDepthItems != value)
                {
                    this.stackDepthItems = value;
                    this.RaisePropertyChanged(nameof(this.StackDepthItems));
                }
            }
        }

        public StackDepthItem SelectedStackDepthItem
        {
            get { return this.selectedStackDepthItem; }
            set
            {
                if (this.selectedStackDepthItem != value)
                {
                    this.selectedStackDepthItem = value;
                    this.RaisePropertyChanged(nameof(this.SelectedStackDepthItem));
                }
            }
        }

        /// <summary>
        /// Setting StackDepthText does not change SelectedStackDepthItem, and the reverse holds
        /// too. Readers must decide which one applies.
        /// </summary>
        public string StackDepthText
        {
            get { return this.stackDepthText; }
            set
            {
                if (this.stackDepthText != value)
                {
                    this.stackDepthText = value;
                    this.RaisePropertyChanged(nameof(this.StackDepthText));
                }
            }
        }
    }
}
