using System;

using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A document of the application's main window: its tab caption, whether it is the active
    /// document, and whether it may close.
    /// </summary>
    public class DocumentViewModel : ObservableBase, IDisposable
    {
        private string caption;
        private bool active;

        public string Caption
        {
            get { return this.caption; }
            set
            {
                if (this.caption != value)
                {
                    this.caption = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public bool Active
        {
            get { return this.active; }
            set
            {
                if (this.active != value)
                {
                    this.active = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The name of the docking target that hosts the document.
        /// </summary>
        public string TargetName => this.GetTargetName();

        public virtual bool CanClose()
        {
            return true;
        }

        public virtual void Dispose()
        {
        }

        protected virtual string GetTargetName()
        {
            return null;
        }
    }
}
