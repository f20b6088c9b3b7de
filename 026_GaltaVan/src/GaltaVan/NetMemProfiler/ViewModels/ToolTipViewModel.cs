/*
 * Holds the content of a tooltip, made up of an optional header image, a header and a body. It
 * works out whether the header and the separator below it should show.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class ToolTipViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public ToolTipViewModel()
        {
        }

        public ImageSource HeaderImage { get; set; }

        public Object Header { get; set; }

        public Object ToolTip { get; set; }

        public bool HeaderVisible
        {
            // The header shows when either an image or header content is set.
            get { return this.HeaderImage != null || this.Header != null; }
        }

        public bool SeparatorVisible
        {
            // A separator appears only when there is both a header and a body.
            get { return this.HeaderVisible && this.ToolTip != null; }
        }

        /// <summary>
        /// Subscriptions are accepted and discarded, so no property change is ever announced and
        /// bindings keep the values they first read.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add { }
            remove { }
         }
    }
}
