/*
 * Drives the call-stack frames pane and the stack-depth controls of a comparison window.
 * CallStacksViewPresenter subscribes to the frames view's command events in its constructor and
 * removes those handlers in Dispose. Setting CurrentCallStack loads the frames from the primary
 * session and pushes them into the view. The update handler enables OpenSource and ShowFunctions
 * only when the current frame has what the process handler needs. CallStacksView wraps a depth
 * combo that is either a DevExpress ComboBoxEdit or a WinForms ComboBox, raises StackDepthChanged
 * on text changes and accepts only digit and control keystrokes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using GaltaVan.UI.Widgets;
using GaltaVan.Metadata;
using GaltaVan.Profiler.Diagnostics;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Util;
using System.Collections.ObjectModel;

namespace NetMemProfiler
{
    /// <summary>
    /// Manages the instance callstacks view on the right hand side of the compare window.
    /// </summary>
    public class CallStacksViewPresenter : IFramesViewPresenter, IDisposable
    {
        /// <summary>
        /// Creates a new call stack viewer instance.
        /// </summary>
        /// <param name="comparison">The profiler comparison</param>
        /// <param name="window">The window containing the frame UI.</param>
        /// <param name="framesView">The UI component for displaying the frames.</param>
        public CallStacksViewPresenter(ProfilerComparison comparison, IComparisonWindow window, CallStackFramesView framesView)
        {
            // Only the frames view is checked. The comparison is dereferenced later in the
            // CurrentCallStack setter, and the window is used by the command handlers.
            Check.Require(framesView, "framesView");
            m_Comparison = comparison;
            m_Window = window;
            m_RightFramesView = framesView;
            framesView.ProcessCommand += new ProcessUICommandEventHandler(ProcessFramesViewCommand);
            framesView.UpdateCommand += new UpdateUICommandEventHandler(UpdateFramesViewCommand);
        }

        /// <summary>
        /// Gets or sets the currently visualized call stack.
        /// </summary>
        public CallStack CurrentCallStack
        {
            get { return m_currCallStack; }
            set
            {
                // Assigning the same call stack again does nothing, so the view is not reloaded.
                if (m_currCallStack != value)
                {
                    m_currCallStack = value;
                    bool hasSourceInfo = false;
                    ProfilerSession primarySession = m_Comparison.PrimarySession;
                    if (m_currCallStack != null && primarySession != null)
                    {
                        CallStackFrame[] frames = primarySession.GetCallStackFunctions(m_currCallStack);
                        // The scan stops at the first frame whose function has source info, and
                        // the result sets the view's HasSourceInfo flag.
                        for (int i = 0; i < frames.Length; i++)
                        {
                            if (frames[i].Function != null && frames[i].Function.SourceInfo != null)
                            {
                                hasSourceInfo = true;
                                break;
                            }
                        }

                        m_RightFramesView.HasSourceInfo = hasSourceInfo;

                        // The truncated flag is passed so the view can tell a cut-off stack from a
                        // complete one.
                        m_RightFramesView.ShowFrames(frames, m_currCallStack.IsTruncated);
                    }
                    else
                    {
                        // A null call stack or a missing primary session clears the frames and
                        // gives the view the current primary session, which may be null.
                        m_RightFramesView.ShowFrames(new CallStackFrame[0], false);
                        m_RightFramesView.PrimarySession = primarySession;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Removing with new delegate instances works because delegate equality compares target
            // and method.
            m_RightFramesView.ProcessCommand -= new ProcessUICommandEventHandler(ProcessFramesViewCommand);
            m_RightFramesView.UpdateCommand -= new UpdateUICommandEventHandler(UpdateFramesViewCommand);
        }

        /// <summary>
        /// OpenSource is always handled and relabeled, but enabled only when code navigation is on,
        /// a call stack is set and the current frame's function has source info. ShowFunctions is
        /// enabled when the current frame has a function. Other commands are left unhandled for
        /// other handlers.
        /// </summary>
        private void UpdateFramesViewCommand(object sender, UpdateUICommandEventArgs e)
        {
            if (e.Command == UICommands.OpenSource)
            {
                e.Handled = true;
                e.CommandUpdater.Text = NetMemResources.OpenSourceButtonText;

                if (m_Window.IsCodeNavigationEnabled() && CurrentCallStack != null)
                {
                    CallStackFrame frame = this.m_RightFramesView.CurrentFrame;
                    if (frame != null)
                    {
                        FunctionBase frameFunction = frame.Function;
                        if (frameFunction != null && frameFunction.SourceInfo != null)
                            e.CommandUpdater.enable();
                    }
                }
            }
            else if (e.Command == UICommands.ShowFunctions)
            {
                e.Handled = true;
                CallStackFrame frame = this.m_RightFramesView.CurrentFrame;
                if (frame != null && frame.Function != null)
                    e.CommandUpdater.enable();
            }
        }

        /// <summary>
        /// Repeats the update handler's checks before acting, so a command that arrives without a
        /// usable frame does nothing.
        /// </summary>
        private void ProcessFramesViewCommand(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == UICommands.OpenSource && m_Window != null)
            {
                e.Handled = true;
                if (CurrentCallStack != null)
                {
                    CallStackFrame frame = this.m_RightFramesView.CurrentFrame;
                    if (frame != null)
                    {
                        FunctionBase frameFunction = frame.Function;
                        if (frameFunction != null && frameFunction.SourceInfo != null)
                        {
                            string filePath = frameFunction.SourceInfo.DocumentPath;
                            int lineNumber = frameFunction.SourceInfo.LineNumber;
                            // Line number from CallStackFrame takes preference
                            if (frame.LineNumber != 0)
                                lineNumber = frame.LineNumber;
                            // For example, a source line of 40 and a frame line of 57 open the
                            // file at 57, while a frame line of 0 keeps 40.
                            m_Window.OpenSourceFile(filePath, lineNumber);
                        }
                    }
                }
            }
            else if (e.Command == UICommands.ShowFunctions)
            {
                e.Handled = true;
                CallStackFrame frame = this.m_RightFramesView.CurrentFrame;
                if (frame != null)
                {
                    FunctionBase function = frame.Function;
                    if (function != null)
                    {
                        // The cast requires the window to be a ComparisonWindow; any other
                        // IComparisonWindow throws InvalidCastException here.
                        ComparisonWindow comparisonWindow = (ComparisonWindow)m_Window;
                        // Refreshes the main view and switches to the Functions tab before
                        // selecting, so the function is selected in the tab that is shown.
                        comparisonWindow.MainView.refreshView();
                        comparisonWindow.MainView.ShowTab(StackFrameViewType.Functions);
                        comparisonWindow.MainView.SelectFunction(function);
                    }
                }
            }
        }

        private ProfilerComparison m_Comparison;
        private CallStack m_currCallStack;
        private IComparisonWindow m_Window;
        private CallStackFramesView m_RightFramesView;
    }

    /// <summary>
    /// Call-stacks view that adds a call-stack list box and a stack-depth combo to the shared base
    /// view.
    /// </summary>
    public class CallStacksView : CallStacksViewBase, ICallStacksViewSite, IDocumentPresenter, IStackDepthSelector, ICallStacksView
    {
        public CallStacksView(CallStacksListBoxControl callStackListBox, ControlNavigator callStackNavigator, Control rightFramesView, Control stackDepthCombo, Control issueLinksView, IssueLinkCollection issueLinks)
            : base(callStackNavigator, rightFramesView, issueLinksView, issueLinks)
        {
            Check.Require(callStackListBox, "callStackListBox");
            Check.Require(stackDepthCombo, "stackDepthCombo");

            this.callstackListBox = callStackListBox;
            m_depthCombo = stackDepthCombo;
            // TextChanged fires for typed text as well as item selection, so listeners hear about
            // every edit to the depth.
            m_depthCombo.TextChanged += new EventHandler(delegate(object sender, EventArgs e)
                {
                    if (this.StackDepthChanged != null)
                        StackDepthChanged(this, EventArgs.Empty);
                });

            // Digits and control keys such as Backspace pass through, and marking any other key
            // handled drops it.
            m_depthCombo.KeyPress += new KeyPressEventHandler(delegate(object sender, KeyPressEventArgs e)
                {
                    if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                        e.Handled = true;
                });
        }

        public event EventHandler StackDepthChanged;

        /// <summary>
        /// Items are rebuilt only when a different collection is assigned, and assigning null
        /// clears them.
        /// </summary>
        public ReadOnlyCollection<StackDepthInfo> StackDepths
        {
            get { return m_stackDepths; }
            set
            {
                if (m_stackDepths != value)
                {
                    m_stackDepths = value;
                    // The depth combo must be a ComboBoxEdit or a ComboBox; any other control type
                    // throws at the cast.
                    if (m_depthCombo is ComboBoxEdit)
                    {
                        ComboBoxEdit combo = (ComboBoxEdit)m_depthCombo;
                        combo.Properties.Items.Clear();
                        if (m_stackDepths != null)
                            combo.Properties.Items.AddRange(
                                MiscHelpers.CollectionToArray<StackDepthInfo>(m_stackDepths));
                    }
                    else
                    {
                        ComboBox combo = (ComboBox)m_depthCombo;
                        combo.Items.Clear();
                        if (m_stackDepths != null)
                            combo.Items.AddRange(
                                MiscHelpers.CollectionToArray<StackDepthInfo>(m_stackDepths));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the text was typed rather than picked.
        /// </summary>
        public StackDepthInfo CurrentStackDepth
        {
            get
            {
                if (m_depthCombo is ComboBoxEdit)
                {
                    ComboBoxEdit combo = (ComboBoxEdit)m_depthCombo;
                    return combo.SelectedItem as StackDepthInfo;
                }
                else
                {
                    ComboBox combo = (ComboBox)m_depthCombo;
                    return combo.SelectedItem as StackDepthInfo;
                }
            }
            set
            {
                if (m_depthCombo is ComboBoxEdit)
                {
                    ComboBoxEdit combo = (ComboBoxEdit)m_depthCombo;
                    combo.SelectedItem = value;
                }
                else
                {
                    ComboBox combo = (ComboBox)m_depthCombo;
                    combo.SelectedItem = value;
                }
            }
        }

        /// <summary>
        /// Raw combo text, which can hold a typed depth that matches no listed item.
        /// </summary>
        public string CurrentStackDepthText
        {
            get { return m_depthCombo.Text; }
            set { m_depthCombo.Text = value; }
        }

        public CallStackFramesView CallStacksListBox
        {
            get { return this.callstackListBox; }
        }

        private ReadOnlyCollection<StackDepthInfo> m_stackDepths;
        private CallStacksListBoxControl callstackListBox;
        private Control m_depthCombo;
    }
}
