using System;
using System.Windows.Input;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// One step of a root graph path as shown in the root graph list: the graph node, its texts,
    /// its place in the path and which neighbours of its layer can be navigated to. The field texts
    /// of a non-root step are filled in later, so FieldTexts raises change notifications.
    /// </summary>
    public class RootGraphPathViewItem<T> : ObservableBase where T : IEquatable<T>
    {
        private RootPathItemTexts fieldTexts;

        internal RootGraphPathViewItem(GraphNode<T> node, RootPathItemTexts fieldTexts, RootPathItemNavigation navigation, int index,
            ICommand navigateLeftCommand, ICommand navigateRightCommand)
        {
            this.Node = node;
            this.fieldTexts = fieldTexts;
            this.Navigation = navigation;
            this.Index = index;
            this.NavigateLeftCommand = navigateLeftCommand;
            this.NavigateRightCommand = navigateRightCommand;
        }

        public GraphNode<T> Node { get; }

        public RootPathItemNavigation Navigation { get; }

        /// <summary>
        /// The position of the step in the path (and of its layer in the graph).
        /// </summary>
        public int Index { get; }

        public ICommand NavigateLeftCommand { get; }

        public ICommand NavigateRightCommand { get; }

        public RootPathItemTexts FieldTexts
        {
            get { return this.fieldTexts; }
            set
            {
                this.fieldTexts = value;
                this.RaisePropertyChanged(nameof(FieldTexts));
                this.RaisePropertyChanged(nameof(Namespace));
                this.RaisePropertyChanged(nameof(Name));
                this.RaisePropertyChanged(nameof(Field));
            }
        }

        public string Namespace => this.fieldTexts?.Namespace;

        public string Name => this.fieldTexts?.Name;

        public string Field => this.fieldTexts?.FieldName;
    }
}
