/*
 * Plain data for one start-profiling choice: a profiling type, a themed image and a caption text,
 * each settable only from within the same assembly.
 */
using GaltaVan.Profiler.Themes;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class StartProfilingItem : INotifyPropertyChanged
    {
        public StartProfilingItem()
        {
        }

        public GaltaVan.Profiler.ProfilingType ProfilingType { get; internal set; }

        public ThemedImage Image { get; internal set; }

        public string Text { get; internal set; }

        /// <summary>
        /// These explicit accessors store nothing, so handlers attached through
        /// INotifyPropertyChanged are discarded and never called.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { }

            remove { }
        }
    }
}
