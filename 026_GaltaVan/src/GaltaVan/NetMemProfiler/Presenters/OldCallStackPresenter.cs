/*
 * Shows the frames of one call stack in a frames view and handles the view's commands for showing
 * source and jumping to a function. Assigning CallStack resolves the stack's frames through the
 * comparison's primary process, pushes them to the view and tells the view whether any frame has
 * source info. The view's update event asks which commands are available for the selected frame,
 * and its process event carries them out through the snapshot navigator. The constructor
 * subscribes to both view events and Dispose removes those subscriptions.
 */
using System;

using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Presenters {
    public class OldCallStackPresenter : ICallStackPresenter, IDisposable {
        public OldCallStackPresenter(ProfilerComparison comparison, ISnapshotNavigator snapshotNavigator, ICallStackFramesView framesView) {
            // Only framesView is checked, because the constructor subscribes to its events at
            // once.
            ArgumentChecker.NotNull(framesView, "framesView");

            m_comparison = comparison;
            m_snapshotNavigator = snapshotNavigator;

            m_framesView = framesView;
            m_framesView.ProcessUICommand += this.framesView_ProcessUICommand;
            m_framesView.UpdateUICommand += this.framesView_UpdateUICommand;
        }

        private ICallStackFramesView m_framesView;
        private ProfilerComparison m_comparison;
        private ISnapshotNavigator m_snapshotNavigator;

        public CallStack CallStack {
            get {
                return m_callStack;
            }
            set {
                // Assigning the same stack again does nothing, so the view is not refilled.
                if (m_callStack != value) {
                    m_callStack = value;

                    bool hasSourceInfo = false;
                    var process = m_comparison.PrimaryProcess;
                    if (m_callStack != null && process != null) {
                        var frames = process.GetCallStackFunctions(m_callStack);

                        // The scan stops at the first frame whose function has SourceInfo: for
                        // frames [no function, function without source, function with source] the
                        // flag turns true at index 2.
                        for (int ix = 0; ix < frames.Length; ix++) {
                            var func = frames[ix].Function;
                            if (func != null && func.SourceInfo != null) {
                                hasSourceInfo = true;
                                break;
                            }
                        }

                        m_framesView.HasSourceInfo = hasSourceInfo;
                        m_framesView.SetFrames(frames, m_callStack.IsTruncated);                        
                    } else {
                        // A null stack or a missing primary process clears the view with an empty,
                        // non-truncated frame list.
                        m_framesView.SetFrames(new CallStackFrame[0], false);
                    }


                }
            }
        }

        CallStack m_callStack;

        public void Dispose() {
            m_framesView.ProcessUICommand -= this.framesView_ProcessUICommand;
            m_framesView.UpdateUICommand -= this.framesView_UpdateUICommand;

        }

        /// <summary>
        /// Marks both ShowDetails and GotoFunction as handled but enables them only when their
        /// conditions hold, so they otherwise show as disabled.
        /// </summary>
        private void framesView_UpdateUICommand(object source, GaltaVan.UI.UpdateUICommandEventArgs e) {
            if (e.Command == ProfilerUICmd.ShowDetails) {
                e.Handled = true;

                // ShowDetails is labelled as "show source" and is enabled only when the navigator
                // can show source, a stack is set and the selected frame's function has
                // SourceInfo.
                e.CommandUpdater.Text = Properties.Resources.ShowSource;

                if (m_snapshotNavigator.CanShowSource) {
                    if (m_callStack != null) {
                        CallStackFrame frame = m_framesView.SelectedFrame;
                        if (frame != null) {
                            var func = frame.Function;
                            if (func != null && func.SourceInfo != null) {
                                e.CommandUpdater.enable();
                            }
                        }
                    }
                }
            } else if (e.Command == ProfilerUICmd.GotoFunction) {
                e.Handled = true;

                // GotoFunction needs only a selected frame with a function, not a current stack.
                CallStackFrame frame = m_framesView.SelectedFrame;
                if (frame != null && frame.Function != null) {
                    e.CommandUpdater.enable();
                }
            }
        }

        /// <summary>
        /// Runs the same two commands under the same conditions the update handler checks.
        /// </summary>
        private void framesView_ProcessUICommand(object source, GaltaVan.UI.ProcessUICommandEventArgs e) {
            if (e.Command == ProfilerUICmd.ShowDetails && m_snapshotNavigator != null) {
                e.Handled = true;

                if (m_callStack != null) {
                    CallStackFrame frame = m_framesView.SelectedFrame;
                    if (frame != null) {
                        var func = frame.Function;
                        if (func != null && func.SourceInfo != null) {
                            string path = func.SourceInfo.DocumentPath;
                            int lineNr = func.SourceInfo.LineNumber;
                            if (frame.LineNumber != 0)
                                lineNr = frame.LineNumber;
                            m_snapshotNavigator.ShowSource(path, lineNr);
                        }
                    }
                }
            } else if (e.Command == ProfilerUICmd.GotoFunction) {
                e.Handled = true;

                CallStackFrame frame = m_framesView.SelectedFrame;


                if (frame != null && frame.Function != null) {

                    // The navigator is cast to ProfilerMainPresenter to reach its call stacks and
                    // methods presenter, which is activated and switched to the Methods sub view
                    // before GotoFunction is called.
                    var primaryPresenter = ((ProfilerMainPresenter)m_snapshotNavigator);
                    ((IDetailsPresenter) primaryPresenter.CallStacksAndMethodsPresenter).Activate();
                    primaryPresenter.CallStacksAndMethodsPresenter.ActiveSubView = CallStacksAndMethodsSubView.Methods;

                    primaryPresenter.CallStacksAndMethodsPresenter.GotoFunction(frame.Function);

                }
            }
        }
    }
}
