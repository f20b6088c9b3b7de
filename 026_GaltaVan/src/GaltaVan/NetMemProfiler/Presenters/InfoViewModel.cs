/*
 * Holds a header and contents, typed as object, and raises a change notification only when a newly
 * set value differs; a separate event args type carries a link's Uri and a settable Handled flag.
 */
using System;
using System.Windows.Input;

using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class InfoViewModel : ObservableBase
    {
        private object headerText, contentsText;

        public InfoViewModel()
        {
        }
        
        public object HeaderText
        {
            get { return this.headerText; }
            set
            {
                // Both sides are object, so this compares references: an equal string in a
                // different instance still raises PropertyChanged.
                if (this.headerText != value)
                {
                    this.headerText = value;
                    RaisePropertyChanged(nameof(HeaderText));
                }
            }
        }

        public object ContentsText
        {
            get { return this.contentsText; }
            set
            {
                if (this.contentsText != value)
                {
                    this.contentsText = value;
                    RaisePropertyChanged(nameof(ContentsText));
                }
            }
        }

        /// <summary>
        /// Unlike the properties above, this one raises no change notification when set.
        /// </summary>
        public ICommand LinkClickCommand { get; set; }
    }

    public class InfoLinkEventArgs : EventArgs
    {
        private Uri m_uri;

        public InfoLinkEventArgs(Uri uri)
        {
            this.m_uri = uri;
        }

        public bool Handled { get; set; }

        public Uri Uri
        {
            get { return this.m_uri; }
        }
    }

}
