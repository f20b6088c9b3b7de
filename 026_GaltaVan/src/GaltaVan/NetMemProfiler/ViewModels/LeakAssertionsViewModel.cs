/*
 * Holds the data shown for failed leak assertions: assertion label and text pairs, the leaking
 * instances as rows, the call stack frames, the allocation call stacks and a navigator. Every
 * collection and child view is created in the constructor and exposed without a public setter, so
 * bindings to them stay valid while their contents are refilled. The two row types are fixed once
 * built, since their setters are private.
 */
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class LeakAssertionsViewModel : ObservableBase
    {
        /// <summary>
        /// Defaults: the navigator shows its position text, the instance list is included and rows
        /// are grouped by type; NavigatorVisible starts false.
        /// </summary>
        protected LeakAssertionsViewModel()
        {
            CallStackFrames = new CallStackFramesViewModel();
            InstancesList = new BulkObservableCollection<MemLeakInstanceItem>();
            AssertionItems = new BulkObservableCollection<AssertionItem>();
            Navigator = new NavigatorViewModel();
            Navigator.PositionTextVisible = true;
            IncludeInstanceList = true;
            GroupByType = true;
            AllocationCallStacks = new CallStacksBrowserViewModel();
        }

        public static LeakAssertionsViewModel Create()
        {
            return ViewModelSource.Factory( () => new LeakAssertionsViewModel() ).Invoke();
        }

        public NavigatorViewModel Navigator { get; private set; }

        public virtual bool NavigatorVisible { get; protected internal set; }

        public CallStackFramesViewModel CallStackFrames { get; private set; }

        public BulkObservableCollection<MemLeakInstanceItem> InstancesList { get; private set; }

        public BulkObservableCollection<AssertionItem> AssertionItems { get; private set; }

        public virtual bool GroupByType { get; set; }

        public virtual bool IncludeInstanceList { get; protected internal set; }

        /// <summary>
        /// Getter-only, so it is set once in the constructor and cannot be swapped later.
        /// </summary>
        public CallStacksBrowserViewModel AllocationCallStacks { get; }

        /// <summary>
        /// Null until assigned from within the assembly; the constructor does not set it.
        /// </summary>
        public ReadOnlyCollection<MemoryLeak> MemoryLeaks { get; internal set; }

    }

    public class AssertionItem : ObservableBase
    {
        internal AssertionItem( string label, string text )
        {
            Label = label;
            Text = text;
        }

        public string Label { get; private set; }

        public string Text { get; private set; }
    }

    public class MemLeakInstanceItem : ObservableBase
    {
        internal MemLeakInstanceItem( string ns, string name, string instances )
        {
            Namespace = ns;
            Name = name;
            Instances = instances;
        }

        public string Namespace { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Preformatted text rather than a count, so the view shows it as given.
        /// </summary>
        public string Instances { get; private set; }
    }
}
