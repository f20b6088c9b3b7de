/*
 * Holds the data for one entry in a tree of Windows Store apps. ID and ParentID link an entry to
 * its parent entry, and the remaining properties carry its icon, text and app object.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Core;
using GaltaVan.NetMemProfiler.UI;
using System;
using System.Windows;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class WinStoreTreeEntry : ObservableBase
    {
        public WinStoreTreeEntry()
        {
        }

        /// <summary>
        /// Typed as object, so any kind of key can be stored here and in ParentID.
        /// </summary>
        public Object ID
        {
            get;
            set;
        }

        public Object ParentID
        {
            get;
            set;
        }

        public System.Windows.Media.ImageSource AppIcon
        {
            get;
            set;
        }

        public System.Windows.Media.Brush IconBrush
        {
            get;
            set;
        }

        public string AppInfo
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public WinStoreApp App
        {
            get;
            set;
        }
    }
}
