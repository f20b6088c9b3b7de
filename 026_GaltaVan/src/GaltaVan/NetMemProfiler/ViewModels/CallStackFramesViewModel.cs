using System;
using System.Collections;
using System.Windows.Input;

using DevExpress.Mvvm;

using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The frames of one call stack as a list, with the selected frame(s) and the commands that
    /// a presenter assigns for going to a function or showing its source.
    /// </summary>
    public class CallStackFramesViewModel : ObservableBase
    {
        private CallStackFrameItem? selectedFrame;
        private IList? selection;
        private ConsecutiveSelectionStyle selectionStyle;
        private bool hasSourceInfo;
        private bool canDecompileAny;

        public CallStackFramesViewModel()
        {
        }

        /// <summary>
        /// Occurs when the selected frames have changed.
        /// </summary>
        public event EventHandler? SelectionChanged;

        public BulkObservableCollection<CallStackFrameItem> Frames { get; } = new BulkObservableCollection<CallStackFrameItem>();

        public CallStackFrameItem? SelectedFrame
        {
            get => this.selectedFrame;
            set
            {
                if (this.selectedFrame != value)
                {
                    this.selectedFrame = value;
                    this.RaisePropertyChanged(nameof(this.SelectedFrame));
                }
            }
        }

        /// <summary>
        /// The selected frame items; null when nothing is selected.
        /// </summary>
        public IList? Selection
        {
            get => this.selection;
            set
            {
                if (this.selection != value)
                {
                    this.selection = value;
                    this.RaisePropertyChanged(nameof(this.Selection));
                    this.SelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ConsecutiveSelectionStyle SelectionStyle
        {
            get => this.selectionStyle;
            set
            {
                if (this.selectionStyle != value)
                {
                    this.selectionStyle = value;
                    this.RaisePropertyChanged(nameof(this.SelectionStyle));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether any frame has source info, so the source column is worth showing.
        /// </summary>
        public bool HasSourceInfo
        {
            get => this.hasSourceInfo;
            set
            {
                if (this.hasSourceInfo != value)
                {
                    this.hasSourceInfo = value;
                    this.RaisePropertyChanged(nameof(this.HasSourceInfo));
                }
            }
        }

        public bool CanDecompileAny
        {
            get => this.canDecompileAny;
            set
            {
                if (this.canDecompileAny != value)
                {
                    this.canDecompileAny = value;
                    this.RaisePropertyChanged(nameof(this.CanDecompileAny));
                }
            }
        }

        public ICommand? GotoFunctionCommand { get; set; }

        public DelegateCommand<NewCommandData>? ShowSourceCommand { get; set; }

        public DelegateCommand<DynamicToolTipCommandParameter>? DecompileToolTipCommand { get; set; }

        public DelegateCommand<DynamicToolTipCommandParameter>? ShowSourceToolTipCommand { get; set; }

        /// <summary>
        /// Creates an item of this list for a frame, named in the name provider's language, with
        /// the frame's assembly when the function belongs to one.
        /// </summary>
        public CallStackFrameItem CreateItem(ICallStackFrame frame, NameProvider nameProvider, FunctionStringOptions options, bool isHighlighted, bool isSecondaryFunction)
        {
            string? assemblyName = null;
            ManagedAssembly? assembly = FunctionHelper.GetAssemblyFromFunction(frame.Function);
            if (assembly != null)
            {
                assemblyName = TypeName.GetAssemblyName(assembly, nameProvider.Language, TypeNameOptions.FullName | TypeNameOptions.IncludePublicKey);
            }

            string text = frame.Function.ToString(ProfilerCultureInfo.CurrentCulture, options, nameProvider.Language);
            return new CallStackFrameItem(this, frame, text, assemblyName, isHighlighted, isSecondaryFunction);
        }
    }
}
