/*
 * Holds the bindable state of the projects tree view. It exposes the root nodes, the expanded,
 * selected and focused nodes, and a set of commands. The command setters are internal, so code
 * elsewhere in the assembly assigns the command implementations after creation. Instances come
 * only from `Create`, so the DevExpress-generated subclass provides change notification and
 * services.
 */
#region Using Directives
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
#endregion // Using Directives

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class ProjectsViewModel : ProfilerViewModelBase
    {
        protected ProjectsViewModel()
        {
        }

        /// <summary>
        /// On the subclass generated by `ViewModelSource`, these virtual service properties are
        /// overridden to return the registered service; on a plain instance they return null.
        /// </summary>
        public virtual IOpenFileDialogService OpenFileDialogService { get { return null; } }
        
        public virtual IMessageBoxService MessageBoxService { get { return null; } }

        public ICommand NewProjectCommand { get; internal set; }

        public ICommand PropertyPagesCommand { get; internal set; }

        public ICommand AddSessionCommand { get; internal set; }

        public ICommand RemoveItemCommand { get; internal set; }

        public ICommand SetAsActiveCommand { get; internal set; }

        public ICommand ClearActiveCommand { get; internal set; }

        public ICommand CompareCommand { get; internal set; }

        public ICommand OpenSessionCommand { get; internal set; }

        public ICommand StartProjectCommand { get; internal set; }

        public ICommand ItemActivatedCommand { get; internal set; }

        public virtual ReadOnlyCollection<ProjectTreeItem> ProjectNodes { get; set; }

        /// <summary>
        /// Kept as non-generic collections so the view can bind its own expanded and selected node
        /// sets directly.
        /// </summary>
        public virtual System.Collections.ICollection ExpandedNodes { get; set; }

        public virtual System.Collections.ICollection SelectedNodes { get; set; }

        public virtual ProjectTreeItem SelectedItem { get; set; }

        public static ProjectsViewModel Create()
        {
            return ViewModelSource.Create<ProjectsViewModel>();
        }

        public virtual ProjectTreeItem FocusedNode { get; set; }
    }
}
