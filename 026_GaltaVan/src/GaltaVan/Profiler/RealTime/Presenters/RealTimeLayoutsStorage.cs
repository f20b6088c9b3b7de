using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// The real-time layouts of the application, a project or a session, and the layout selected
    /// among them. Adding or removing a layout, or selecting another, raises Changed; between
    /// SuspendChange and ResumeChange the changes are gathered into one event.
    /// </summary>
    public class RealTimeLayoutsStorage : ISessionStorage<RealTimePresentationLayout>
    {
        private readonly ObservableCollection<RealTimePresentationLayout> collection = new ObservableCollection<RealTimePresentationLayout>();
        private RealTimePresentationLayout selectedLayout;
        private int suspendChange;
        private bool pendingChange;

        public RealTimeLayoutsStorage()
        {
            this.collection.CollectionChanged += this.Collection_CollectionChanged;
        }

        public event EventHandler Changed;

        public ICollection<RealTimePresentationLayout> Collection => this.collection;

        /// <summary>
        /// The layout shown when the real-time view opens; null when none is chosen.
        /// </summary>
        public RealTimePresentationLayout SelectedLayout
        {
            get => this.selectedLayout;
            set
            {
                if (this.selectedLayout != value)
                {
                    this.selectedLayout = value;
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// Copies the layouts of the other storage, each as a copy of its own, and selects the
        /// copy of the layout selected there.
        /// </summary>
        public void Assign(ISessionStorage<RealTimePresentationLayout> other)
        {
            this.SuspendChange();
            try
            {
                this.collection.Clear();
                RealTimePresentationLayout selected = null;
                var otherSelected = (other as RealTimeLayoutsStorage)?.SelectedLayout;
                foreach (var layout in other.Collection)
                {
                    var copy = layout.Clone(true);
                    this.collection.Add(copy);
                    if (layout == otherSelected)
                        selected = copy;
                }
                this.SelectedLayout = selected;
            }
            finally
            {
                this.ResumeChange();
            }
        }

        public RealTimeLayoutsStorage Clone()
        {
            var clone = new RealTimeLayoutsStorage();
            clone.Assign(this);
            return clone;
        }

        ISessionStorage<RealTimePresentationLayout> ISessionStorage<RealTimePresentationLayout>.Clone() => this.Clone();

        public void SuspendChange()
        {
            this.suspendChange++;
        }

        /// <summary>
        /// Changed is raised when the outermost level resumes and something changed meanwhile.
        /// </summary>
        public void ResumeChange()
        {
            this.suspendChange--;
            if (this.suspendChange == 0 && this.pendingChange)
            {
                this.pendingChange = false;
                this.Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnChanged();
        }

        private void OnChanged()
        {
            if (this.suspendChange == 0)
                this.Changed?.Invoke(this, EventArgs.Empty);
            else
                this.pendingChange = true;
        }
    }
}
