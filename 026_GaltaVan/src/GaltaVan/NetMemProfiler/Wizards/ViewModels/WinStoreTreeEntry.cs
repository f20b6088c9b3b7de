/*
 * Carries display data for one Windows Store app tree row with object-typed ID and ParentID
 * values; its auto-properties raise no change notifications despite the ObservableBase base class.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using System.Windows.Media;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public class WinStoreTreeEntry : ObservableBase
    {
        public object ID { get; set; }

        public object ParentID { get; set; }

        public ImageSource AppIcon { get; set; }

        public Brush IconBrush { get; set; }

        public string AppInfo { get; set; }

        public string Description { get; set; }

        public WinStoreApp App { get; set; }
    }
}
