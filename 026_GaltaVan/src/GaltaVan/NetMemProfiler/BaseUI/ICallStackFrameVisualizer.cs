using System;

using GaltaVan.Metadata;
using GaltaVan.Profiler;


namespace GaltaVan.NetMemProfiler.BaseUI {
    /// <summary>
    /// View that lists call stack frames and reports when the selected frame changes.
    /// </summary>
    public interface ICallStackFrameVisualizer : IDataPresenterView {
        /// <summary>
        /// Gets or sets the profiler session that the call stack belongs to.
        /// </summary>
        ProfilerSession Session { get; set; }

        /// <summary>
        /// Sets the call stack frames to present.
        /// </summary>
        void SetCallStack( CallStackFrame[] frames, bool selectFirstFrame );

        bool ShowSourceLocations { get; set; }

        /// <summary>
        /// Gets or sets the function string options.
        /// </summary>
        FunctionStringOptions FunctionStringOptions { get; set; }

        CallStackFrameFilter Filter { get; set; }

        event EventHandler SelectedFrameChanged;

        /// <summary>
        /// Gets or sets the call stack frame to visualize.
        /// </summary>
        CallStackFrame CallStackFrameInput { get; set; }

        /// <summary>
        /// Returns the frames currently shown, as set by SetCallStack.
        /// </summary>
        CallStackFrame[] GetCallStack();
    }
}
