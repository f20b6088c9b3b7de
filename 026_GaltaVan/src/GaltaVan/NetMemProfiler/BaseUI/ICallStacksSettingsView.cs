/*
 * Declares a settings view that carries a CallStacksSettings object, a commit-mode switch and
 * separate boolean options for frames, attachment, pooling, filtering and call graph display.
 */
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public interface ICallStacksSettingsView {
        CallStacksSettings CallStacksSettings { get; set; }
        bool CommitMode { get; set; }

        //Profiler Settings
        bool ShowFrameNumbers { get; set; }
        bool AttachManaged { get; set; }
        bool AttachNative { get; set; }
        bool EnablePooling { get; set; }
        bool AttachGlobal { get; set; }
        bool EnableSnapFilter { get; set; }
        bool CallStackLevels { set; get; }
        bool ShowAllMethods { set; get; }
        bool CallGraphEdgeNormalization { set; get; }

    }
}
