#region Using Directives

using System;

using DevExpress.Mvvm;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Services;

#endregion Using Directives

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class CallStackPresenter : ICallStackPresenter
    {
        private readonly IDecompilerService decompilerService;
        private Metadata.FunctionStringOptions functionStringOptions = Metadata.FunctionStringOptions.NormalOptions | Metadata.FunctionStringOptions.FullTypeOption;
        private ConstructedCallStack m_callStack;
        private ProfilerComparison m_comparison;
        private ISnapshotNavigator m_snapshotNavigator;
        private ProfiledProcess process;
        /// <summary>
        /// Number of leading frames left out of the rows; UpdateCallStack clamps it to the number
        /// of available slots.
        /// </summary>
        private int skipFrames;
        private CallStackFramesViewModel viewModel;

        /// <summary>
        /// Chains to the main constructor with no comparison, so Process is read from and written
        /// to the local field.
        /// </summary>
        public CallStackPresenter(ISnapshotNavigator snapshotNavigator, CallStackFramesViewModel viewModel, IDecompilerService? decompilerService = null)
            : this(null, snapshotNavigator, viewModel, decompilerService)
        { }

        public CallStackPresenter(ProfilerComparison? comparison, ISnapshotNavigator snapshotNavigator, CallStackFramesViewModel viewModel, IDecompilerService? decompilerService = null)
        {
            ArgumentChecker.NotNull(viewModel, nameof(viewModel));

            m_comparison = comparison;
            m_snapshotNavigator = snapshotNavigator;
            this.decompilerService = decompilerService;

            this.viewModel = viewModel;
            // Going to a function needs the navigator to be a ProfilerMainPresenter. It activates
            // the call-stacks-and-methods view and switches it to the Methods sub view before
            // navigating, so the function is selected in that list.
            this.viewModel.GotoFunctionCommand = new DelegateCommand(() =>
            {
                var cs = this.viewModel.SelectedFrame;
                if (cs != null && cs.Frame?.Function != null && snapshotNavigator != null)
                {
                    ProfilerMainPresenter pb = (ProfilerMainPresenter)m_snapshotNavigator;
                    pb.CallStacksAndMethodsPresenter.Activate();
                    pb.CallStacksAndMethodsPresenter.ActiveSubView = CallStacksAndMethodsSubView.Methods;
                    pb.CallStacksAndMethodsPresenter.GotoFunction(cs.Frame.Function);
                }
            },
                    () =>
                    {
                        var cs = this.viewModel.SelectedFrame;
                        return cs != null && cs.Frame?.Function != null && snapshotNavigator != null;
                    });

            this.viewModel.ShowSourceCommand = new DelegateCommand<NewCommandData>(
               (cd) =>
               {
                   var frame = this.viewModel.SelectedFrame;
                   if (frame != null && snapshotNavigator != null)
                   {
                       var function = frame.Frame?.Function;
                       if (function != null && function.SourceInfo != null)
                       {
                           string documentPath = function.SourceInfo.DocumentPath;
                           int lineNumber = function.SourceInfo.LineNumber;
                           if (frame.Frame.LineNumber != 0)
                           {
                               lineNumber = frame.Frame.LineNumber;
                           }

                           this.m_snapshotNavigator.ShowSourceDocument(documentPath, lineNumber);
                       }
                   }
               },
               (cd) =>
               {
                   // The can-execute callback also sets the command's display text. It enables the
                   // command only when the selected frame's function has source info and the
                   // navigator reports that it can show source.
                   if (cd != null)
                   {
                       cd.Text = "Show source";
                   }

                   var frame = this.viewModel.SelectedFrame;
                   return frame != null && frame.Frame?.Function != null && frame.Frame.Function.SourceInfo != null
&& snapshotNavigator != null && snapshotNavigator.CanShowSource;
               });

            this.viewModel.DecompileToolTipCommand = new DelegateCommand<DynamicToolTipCommandParameter>(
                (cd) =>
                {
                    if (this.decompilerService != null)
                    {

                        var func = (cd.DataContext as CallStackFrameItem).Frame?.Function;
                        var method = func as Metadata.Managed.ManagedMethod;
                        var module = method?.Module as Metadata.Managed.ManagedModule;
                        if (!string.IsNullOrEmpty(module?.FullyQualifiedName) && method!.MethodToken != 0)
                        {
                            cd.ToolTip = ShowSourceViewModel.Create(
                                new DecompilerSourceCodeProvider(this.decompilerService, module!.FullyQualifiedName!, method!.MethodToken), this.m_snapshotNavigator);
                        }
                    }
                },
                (cd) =>
                {
                    if (this.decompilerService != null)
                    {
                        return true;
                    }

                    return false;
                });

            this.viewModel.ShowSourceToolTipCommand = new DelegateCommand<DynamicToolTipCommandParameter>(
                (cd) =>
                {
                    var frame = (cd.DataContext as CallStackFrameItem)?.Frame;
                    var function = frame?.Function;
                    if (function != null && function.SourceInfo != null)
                    {
                        var src = function.SourceInfo;
                        // Only a non-empty document path produces a tooltip, although the
                        // can-execute callback below checks only that source info exists.
                        if (!string.IsNullOrEmpty(src.DocumentPath))
                        {
                            cd.ToolTip = ShowSourceViewModel.Create(
                                new SourceDocumentSourceCodeProvider(src.DocumentPath, src.LineNumber, m_snapshotNavigator), this.m_snapshotNavigator);
                        }
                    }
                },
                (cd) =>
                {
                    var frame = (cd.DataContext as CallStackFrameItem)?.Frame;
                    var function = frame?.Function;
                    return function != null && function.SourceInfo != null;
                });
        }

        public ConstructedCallStack CallStack
        {
            get => m_callStack;
            set
            {
                // Only a different instance triggers a rebuild; assigning the same stack again
                // leaves the rows as they are.
                if (!ReferenceEquals(m_callStack, value))
                {
                    m_callStack = value;
                    this.UpdateCallStack();
                }
            }
        }

        public Metadata.FunctionStringOptions FunctionStringOptions
        {
            get { return this.functionStringOptions; }
            // The new options are only stored here, so existing rows keep their text until the
            // next rebuild.
            set
            {
                if (this.functionStringOptions != value)
                {
                    this.functionStringOptions = value;
                }
            }
        }

        public ProfiledProcess? Process
        {
            // With a comparison, its primary process is returned and the local field is ignored.
            get { return m_comparison == null ? process : m_comparison.PrimaryProcess; }
            set
            {
                if (!ReferenceEquals(Process, value))
                {
                    // With a comparison set, the outer check already means the value differs from
                    // PrimaryProcess, so this throws. Without a comparison, the new process is
                    // stored and CallStack is reset to null, which clears the rows if a stack was
                    // shown.
                    if (m_comparison != null && !ReferenceEquals(m_comparison.PrimaryProcess, value))
                    {
                        throw new InvalidOperationException("Cannot change Process when a comparison is specified.");
                    }

                    process = value;
                    CallStack = null;
                }
            }
        }

        public int SkipFrames
        {
            get { return this.skipFrames; }
            set
            {
                if (this.skipFrames != value)
                {
                    this.skipFrames = value;
                    this.UpdateCallStack();
                }
            }
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Rebuilds the rows from the current call stack. A partial stack gets one extra slot at
        /// the end for a truncation marker, and SkipFrames is clamped to the total number of slots.
        /// For example, 5 frames, a partial stack and SkipFrames 2 give 6 slots and 4 rows: frames
        /// 2 to 4 at indices 0 to 2, and the marker at index 3. With SkipFrames 10, the skip clamps
        /// to 6, so no rows are built and no marker is added.
        /// </summary>
        private void UpdateCallStack()
        {
            bool enableDecompile = this.decompilerService?.CanDecompileAny() ?? false;
            bool hasSourceInfo = false;
            var processValue = this.Process;
            if (this.m_callStack != null && processValue != null)
            {
                ICallStackFrame[] frames = this.m_callStack.GetFrames();
                int count = frames.Length;

                if (this.m_callStack.IsPartial)
                    count++;

                int skipItems = Math.Min(this.SkipFrames, count);
                count -= skipItems;
                CallStackFrameItem[] frameList = new CallStackFrameItem[count];
                for (int i = skipItems; i < frames.Length; i++)
                {
                    ICallStackFrame frame = frames[i];
                    if (frame.Function != null && frame.Function.SourceInfo != null)
                    {
                        hasSourceInfo = true;
                    }

                    string? assemblyName = null;
                    ManagedAssembly? assembly = FunctionHelper.GetAssemblyFromFunction(frame.Function);
                    if (assembly != null)
                    {
                        // The assembly text is the full C# assembly name including the public key;
                        // frames whose function has no managed assembly get null.
                        assemblyName = Metadata.Managed.TypeName.GetAssemblyName(assembly, SyntaxLanguage.CSharp, Metadata.Managed.TypeNameOptions.FullName | Metadata.Managed.TypeNameOptions.IncludePublicKey);
                    }

                    var stackFrame = new CallStackFrameItem(viewModel, frame, 
                        frame.Function.ToString(ProfilerCultureInfo.CurrentCulture, this.functionStringOptions, SyntaxLanguage.CSharp), assemblyName, false, false);
                    frameList[i - skipItems] = stackFrame;
                }

                if (this.m_callStack.IsPartial && count > 0)
                {
                    // The marker row has no frame, so commands that read its Frame see null.
                    frameList[count - 1] = new CallStackFrameItem(viewModel, null, Properties.Resources.TruncatedStackItem, null, false, false);
                }

                viewModel.HasSourceInfo = hasSourceInfo;
                viewModel.CanDecompileAny = enableDecompile;
                viewModel.Frames.Update(frameList);
            }
            else
            {
                // Without both a stack and a process, the list is emptied.
                viewModel.Frames.Clear();
            }
        }
    }
}
