using System;
using System.Reflection;

using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Mvvm;
using GaltaVan.Metadata;
using GaltaVan.Diagnostics;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows;
using GaltaVan.Profiler.Themes;
using System.Runtime.Remoting;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Wraps one stack depth for a picker, where the value -1 stands for no depth limit.
    /// </summary>
    public sealed class StackDepthItem
    {
        int m_stackDepth;

        internal StackDepthItem(int stackDepth)
        {
            m_stackDepth = stackDepth;
        }

        public int StackDepth
        {
            get { return m_stackDepth; }
        }

        public override string ToString()
        {
            // A depth of 5 shows as "5", formatted with the profiler's culture. A depth of -1
            // skips this line and shows as "All".
            if (m_stackDepth != -1) return m_stackDepth.ToString(Profiler.Presenters.ProfilerCultureInfo.CurrentCulture);
            return "All";
        }
    }

    /// <summary>
    /// Row model for one frame of a call stack. It reads several of its answers from the owner,
    /// which therefore must be non-null.
    /// </summary>
    public class CallStackFrameItem : ObservableBase
    {
        private CallStackFramesViewModel owner;

        /// <summary>
        /// FullText starts equal to ShortText, and both setters are private, so in this code the
        /// two values never differ.
        /// </summary>
        public CallStackFrameItem(CallStackFramesViewModel owner, GaltaVan.Metadata.ICallStackFrame frame,
            string shortText, string assemblyName, bool isHighlighted = false, bool isSecondaryFunction = false)
        {
            this.owner = owner;
            this.Frame = frame;
            this.ShortText = shortText;
            this.FullText = shortText;
            this.Assembly = assemblyName;
            this.IsSecondary = isSecondaryFunction;
            this.IsHighlighted = isHighlighted;
        }

        /// <summary>
        /// Both tool-tip commands come from the owner, so every frame item in one list binds to the
        /// same command instances.
        /// </summary>
        public DelegateCommand<DynamicToolTipCommandParameter> DecompileToolTipCommand
        {
            get { return owner.DecompileToolTipCommand; }
        }

        public DelegateCommand<DynamicToolTipCommandParameter> ShowSourceToolTipCommand
        {
            get { return owner.ShowSourceToolTipCommand; }
        }

        public GaltaVan.Metadata.ICallStackFrame Frame { get; private set; }

        public string ShortText { get; private set; }

        public string FullText { get; private set; }

        public string Assembly { get; private set; }

        public bool HasAssembly
        {
            get { return !string.IsNullOrEmpty(Assembly); }
        }

        public bool HasSource
        {
            get
            {
                // If the frame, its function or the source info is null, the result is false
                // rather than an exception.
                return this.Frame?.Function?.SourceInfo != null;
            }
        }

        /// <summary>
        /// Uses three states. Visible means this frame has source. Hidden means some other frame in
        /// the owner has source info, and WPF still reserves the icon's space so rows stay aligned.
        /// Collapsed means no frame has source info, so the icon takes no space.
        /// </summary>
        public Visibility SourceIconVisibility
        {
            get
            {
                if (HasSource)
                    return Visibility.Visible;
                else if (owner.HasSourceInfo)
                    return Visibility.Hidden;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility DecompileIconVisibility
        {
            get
            {
                if (CanDecompile)
                    return Visibility.Visible;
                else if (owner.CanDecompileAny)
                    return Visibility.Hidden;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when the owner allows it for some frame and this frame's function is a
        /// ManagedMethod with a non-null declaring type and assembly. Every other function kind, or
        /// a null frame, gives false.
        /// </summary>
        public bool CanDecompile
        {
            get
            {
                if (owner.CanDecompileAny)
                {
                    if (Frame != null)
                    {
                        var managedMethod = this.Frame.Function as GaltaVan.Metadata.Managed.ManagedMethod;
                        if (managedMethod?.DeclaringType?.Assembly != null) return true;
                    }

                    return false;
                }
                else
                    return false;
            }
        }

        public bool IsSpecialFunction
        {
            get { return this.Frame?.Function is GaltaVan.Metadata.SpecialFunction; }
        }

        /// <summary>
        /// Returns true for either SpecialFunction or ReducedFunction. A null frame or function
        /// matches neither type and gives false.
        /// </summary>
        public bool IsSpecialOrReduced
        {
            get
            {
                var fun = Frame?.Function;
                if (fun is SpecialFunction) return true;
                if (fun is ReducedFunction) return true;
                return false;
            }
        }

        public bool IsSecondary { get; private set; }

        public bool IsHighlighted { get; private set; }
    }


    /// <summary>
    /// Composite screen model that holds a methods tree, a call stacks view and a details view.
    /// </summary>
    public class CallStacksAndMethodsViewModel : ProfilerViewModelBase
    {
        /// <summary>
        /// The constructor is protected, so callers go through Create. Settings and MainProgress
        /// are not set here; code in the assembly assigns them later through their internal
        /// setters.
        /// </summary>
        protected CallStacksAndMethodsViewModel(NameProvider nameProvider, FieldCaptions fieldCaptions)
        {
            Header = "Call stacks/Methods";
            MethodsView = HierarchialMethodsViewModel.Create(nameProvider, fieldCaptions);
            CallStacksView = new CallStacksViewModel();
            DetailsView = MethodsDetailsViewModel.Create(fieldCaptions);
        }

        public static CallStacksAndMethodsViewModel Create(
            NameProvider nameProvider, FieldCaptions fieldCaptions)
        {
            // DevExpress ViewModelSource.Factory builds its generated subclass from this
            // constructor expression. That subclass is what lets virtual properties such as
            // ActiveSubView raise change notification.
            Expression<Func<NameProvider, FieldCaptions, CallStacksAndMethodsViewModel>> expression =
                (np, fc) => new CallStacksAndMethodsViewModel(np, fc);
            return ViewModelSource.Factory(expression).Invoke(nameProvider, fieldCaptions);
        }

        public CallStacksAndMethodsViewSettings Settings { get; internal set; }

        public HierarchialMethodsViewModel MethodsView { get; private set; }

        public CallStacksViewModel CallStacksView { get; private set; }

        public MethodsDetailsViewModel DetailsView { get; private set; }

        public virtual bool IncludeManagedUnmanagedFilter { get; protected internal set; }

        public virtual Presenters.CallStacksAndMethodsSubView ActiveSubView { get; set; }

        public ProgressViewModel MainProgress { get; internal set; }
    }

    /// <summary>
    /// Creates its browser and info child views at construction. The caller supplies
    /// CallStackDetailsCommand and EnableCallStackDetails afterwards.
    /// </summary>
    public class CallStacksViewModel : ScreenViewModel
    {
        public CallStacksViewModel()
        {
            this.BrowserView = new CallStacksBrowserViewModel();
            this.InfoView = new InfoViewModel();
        }

        public CallStacksBrowserViewModel BrowserView { get; private set; }

        public InfoViewModel InfoView { get; private set; }

        public System.Windows.Input.ICommand CallStackDetailsCommand { get; set; }

        public bool EnableCallStackDetails { get; set; }
    }

    /// <summary>
    /// Pairs a DevExpress summary type with the field it applies to.
    /// </summary>
    public class Summary
    {
        public Summary()
        {
        }

        public DevExpress.Data.SummaryItemType Type { get; set; }

        public string FieldName { get; set; }
    }

    /// <summary>
    /// Records whether a named column is shown.
    /// </summary>
    public class ColumnLayoutData
    {
        public ColumnLayoutData()
        {
        }

        public string FieldName { get; set; }

        public bool Visible { get; set; }
    }

    /// <summary>
    /// Column shown as an image check box. The main image is required, while the unchecked image
    /// and both tool tips are optional and assigned after construction.
    /// </summary>
    public class ImageCheckColumnVM : ColumnVM
    {
        public ImageCheckColumnVM(string fieldName, ThemedImage image)
            : base(fieldName, ColumnType.ImageCheck)
        {
            Image = image;
        }

        public ThemedImage Image { get; private set; }

        public ThemedImage UncheckedImage { get; set; }

        public object CheckedToolTip { get; set; }

        public object UncheckedToolTip { get; set; }
    }

    /// <summary>
    /// Column shown as an image combo box. Items lists the choices, and Converter maps a cell value
    /// to its display form.
    /// </summary>
    public class ImageComboColumnVM : ColumnVM
    {
        public ImageComboColumnVM(string fieldName, object[] items, System.Windows.Data.IValueConverter converter)
            : base(fieldName, ColumnType.ImageCombo)
        {
            Items = items;
            Converter = converter;
        }

        public object[] Items { get; private set; }

        public System.Windows.Data.IValueConverter Converter { get; private set; }
    }

    public class CustomColumnVM : ColumnVM
    {
        private DelegateCommand<DynamicToolTipCommandParameter> toolTipCommand;
        public CustomColumnVM(string fieldName, string templateKey)
            : base(fieldName, ColumnType.Custom)
        {
            TemplateKey = templateKey;
        }

        public object ToolTip { get; internal set; }

        public string TemplateKey { get; private set; }

        /// <summary>
        /// Raises notification only when the assigned command differs from the current one.
        /// Assigning the same command again does nothing.
        /// </summary>
        public DelegateCommand<DynamicToolTipCommandParameter> ToolTipCommand
        {
            get { return toolTipCommand; }
            set
            {
                if (this.toolTipCommand != value)
                {
                    this.toolTipCommand = value;
                    RaisePropertyChanged(nameof(ToolTipCommand));
                }
            }
        }
    }

    /// <summary>
    /// Grid column header with up to three captions: the basic caption, the one shown in the column
    /// chooser, and the full caption.
    /// </summary>
    public class ColumnHeader : ObservableBase
    {
        private FieldCaption caption;
        private FieldCaption chooserCaption;
        private FieldCaption fullCaption;

        public ColumnHeader()
        {
        }

        public FieldCaption Caption
        {
            get { return caption; }
            set
            {
                if (this.caption != value)
                {
                    this.caption = value;
                    RaisePropertyChanged(nameof(Caption));
                    RaisePropertyChanged(nameof(CaptionText));
                }
            }
        }

        public string CaptionText
        {
            get
            {
                if (caption == null) return string.Empty;
                return caption.Text;
            }
            set
            {
                // The getter maps a null caption to an empty string. So setting "" while caption
                // is null leaves caption null and raises nothing.
                if (this.CaptionText != value)
                {
                    this.caption = new FieldCaption(value);
                    RaisePropertyChanged(nameof(CaptionText));
                    RaisePropertyChanged(nameof(Caption));
                }
            }
        }

        public FieldCaption ChooserCaption
        {
            // Falls back to Caption while no chooser caption of its own has been set.
            get { return chooserCaption ?? caption; }
            set
            {
                if (this.chooserCaption != value)
                {
                    this.chooserCaption = value;
                    RaisePropertyChanged(nameof(ChooserCaption));
                    RaisePropertyChanged(nameof(ChooserCaptionText));
                }
            }
        }

        public string ChooserCaptionText
        {
            get { return ChooserCaption?.Text; }
            set
            {
                // Compares against the fallback text. If the value equals the inherited Caption
                // text, chooserCaption stays null and keeps following Caption.
                if (this.ChooserCaptionText != value)
                {
                    this.chooserCaption = new FieldCaption(value);
                    RaisePropertyChanged(nameof(ChooserCaptionText));
                    RaisePropertyChanged(nameof(ChooserCaption));
                }
            }
        }

        public FieldCaption FullCaption
        {
            // Example: with only Caption set to "Size", both FullCaption and ChooserCaption return
            // that same "Size" caption.
            get { return fullCaption ?? chooserCaption ?? caption; }
            set
            {
                if (this.fullCaption != value)
                {
                    this.fullCaption = value;
                    RaisePropertyChanged(nameof(FullCaption));
                    RaisePropertyChanged(nameof(FullCaptionText));
                }
            }
        }

        public string FullCaptionText
        {
            get { return this.FullCaption?.Text; }
            set
            {
                // Like ChooserCaptionText, this compares against the fallback chain, so a value
                // equal to the inherited text stores nothing.
                if (this.FullCaptionText != value)
                {
                    this.fullCaption = new FieldCaption(value);
                    RaisePropertyChanged(nameof(FullCaptionText));
                    RaisePropertyChanged(nameof(FullCaption));
                }
            }
        }

        /// <summary>
        /// Returns FullCaptionText, which is null when none of the three captions has been set.
        /// </summary>
        public override string ToString()
        {
            return FullCaptionText;
        }
    }
}
