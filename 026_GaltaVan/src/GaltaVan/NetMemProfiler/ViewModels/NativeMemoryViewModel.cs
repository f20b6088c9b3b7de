/*
 * Details pane model that pairs two independent node trees, physical and committed memory, which
 * its constructor creates through the tree factory. It also carries the memory source, the process
 * list and selection, and a refresh command, all of which are assigned from outside.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Views;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class NativeMemoryViewModel : DetailsViewModel
    {
        #region Constructors and Destructors

        protected NativeMemoryViewModel()
        {
            this.Header = "Native memory";
            this.PhysicalMemory = NativeMemoryTreeViewModel.Create();
            this.CommittedMemory = NativeMemoryTreeViewModel.Create();
        }

        /// <summary>
        /// The new modifier hides the base Create, so a call made through a DetailsViewModel-typed
        /// reference still gets the base factory.
        /// </summary>
        public static new NativeMemoryViewModel Create()
        {
            return ViewModelSource.Factory(() => new NativeMemoryViewModel())();
        }

        #endregion

        #region Public Properties

        public virtual NativeMemorySource MemorySource { get; set; }

        /// <summary>
        /// The setter is private, so both trees stay the same objects for the life of this model,
        /// and callers change their contents instead.
        /// </summary>
        public NativeMemoryTreeViewModel PhysicalMemory { get; private set; }

        public NativeMemoryTreeViewModel CommittedMemory { get; private set; }

        /// <summary>
        /// This flag is separate from each tree's own ProcessEnabled, and nothing here keeps them
        /// in step.
        /// </summary>
        public virtual bool ProcessEnabled { get; set; }

        public ICommand RefreshCommand { get; internal set; }

        public virtual ProcessEntry SelectedProcess { get; set; }

        public virtual ProcessEntry[] Processes { get; protected internal set; }

        #endregion
    }
}
