/*
 * Holds what a view binds to for one tree of unmanaged memory nodes: the nodes and the list of
 * expanded nodes, a trim flag and command, a total-size text, and an info header and contents
 * pair. Instances come from Create, which goes through DevExpress ViewModelSource so that the
 * generated subclass can override the virtual auto-properties to raise change notification. The
 * three hand-written properties raise PropertyChanged themselves through RaisePropertyChanged.
 * Most setters are internal or protected internal, so code elsewhere in the assembly fills in the
 * values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class NativeMemoryTreeViewModel : ObservableBase
    {
        #region Fields

        object infoHeader;
        object infoContents;
        bool processEnabled;

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is protected so that callers get the generated subclass through Create
        /// instead of a plain instance.
        /// </summary>
        protected NativeMemoryTreeViewModel()
        { }

        public static NativeMemoryTreeViewModel Create()
        {
            // Factory returns a constructor delegate, and the trailing call invokes it at once to
            // produce one proxy instance.
            return ViewModelSource.Factory(() => new NativeMemoryTreeViewModel())();
        }

        #endregion

        #region Properties

        public virtual IList<UnmanagedMemoryTreeNode> Nodes { get; protected internal set; }

        public virtual bool TrimVisible { get; protected internal set; }

        public ICommand TrimCommand { get; internal set; }

        public virtual string TotalSizeText { get; protected internal set; }

        public object InfoHeader
        {
            get { return infoHeader; }
            set
            {
                // For object, != compares references, so assigning a different instance that holds
                // equal content still raises a notification.
                if (infoHeader != value)
                {
                    infoHeader = value;
                    RaisePropertyChanged("InfoHeader");
                }
            }
        }

        public object InfoContents
        {
            get { return infoContents; }
            set
            {
                if (infoContents != value)
                {
                    infoContents = value;
                    RaisePropertyChanged("InfoContents");
                }
            }
        }

        public bool ProcessEnabled
        {
            get { return processEnabled; }
            set
            {
                if (processEnabled != value)
                {
                    processEnabled = value;
                    RaisePropertyChanged("ProcessEnabled");
                }
            }
        }

        /// <summary>
        /// The setter is public and the type is the non-generic IList, so a bound view can write
        /// its own expansion list back here.
        /// </summary>
        public virtual System.Collections.IList ExpandedNodes { get; set; }

        #endregion
    }
}
