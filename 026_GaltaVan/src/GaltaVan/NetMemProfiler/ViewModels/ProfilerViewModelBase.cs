/*
 * A base class for profiler pages that adds a Header and an Available flag, which starts out true.
 * Each setter raises a change notification only when the value actually differs. Dispose does
 * nothing here and is virtual so derived pages can override it.
 */
namespace GaltaVan.NetMemProfiler.ViewModels
{
    using System;
    using GaltaVan.Mvvm;

    public class ProfilerViewModelBase : ScreenViewModel, IDisposable
    {
        private string header;

        /// <summary>
        /// Starts as true, so a page counts as available until something sets it to false.
        /// </summary>
        private bool available = true;

        protected ProfilerViewModelBase()
            : base()
        {
        }
        public bool Available
        {
            get => this.available;
            set
            {
                if (this.available != value)
                {
                    this.available = value;
                    this.RaisePropertyChanged(nameof(this.Available));
                }
            }
        }

        public string Header
        {
            get => this.header;
            set
            {
                if (this.header != value)
                {
                    this.header = value;
                    this.RaisePropertyChanged(nameof(this.Header));
                }
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
