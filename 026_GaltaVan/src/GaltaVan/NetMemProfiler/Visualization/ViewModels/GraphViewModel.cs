/*
 * Holds the bindable state behind a memory-profiler graph view: main and overview canvases, zoom,
 * command slots, progress, layer navigation and which kinds of GC roots are included. Most command
 * properties have internal setters and stay null until other code in the assembly assigns them.
 * Root inclusion is kept in two forms: a flag value in Settings.IncludedRoots and a list of single
 * flag values in IncludedRoots for list binding. Assigning Settings rebuilds the list from the
 * flags, and assigning the list ORs its items back into the flags.
 */
using DevExpress.Mvvm;

using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Visualization.Wpf;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory.Graph;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Visualization.ViewModels
{
    public class GraphViewModel : ProfilerViewModelBase,  IDualCanvasModel
    {
        private AnimatedCanvas canvas;
        private AnimatedCanvas overviewCanvas;
        private double zoomFactor = 1;
        private string noSelectionMessage;
        /// <summary>
        /// One boxed InstanceGraphRoots per included kind, in AvailableRoots order;
        /// InitIncludedRoots and the IncludedRoots setter keep it in step with
        /// Settings.IncludedRoots.
        /// </summary>
        private List<object> includedRoots;
        private IList<NewCommandData> contextMenuCommands;
        private IVisualGraphAppearanceProvider appearanceProvider;
        private InstanceGraphSettings settings;
        private NavigationButtonState[] layerButtonState;

        /// <summary>
        /// The order of this array fixes the order of the list built by InitIncludedRoots, and only
        /// these five entries can ever appear in that list.
        /// </summary>
        public EnumItem<InstanceGraphRoots>[] AvailableRoots { get; } = new EnumItem<InstanceGraphRoots>[]
        {
                    new EnumItem<InstanceGraphRoots>(InstanceGraphRoots.Static, "Static fields"),
                    new EnumItem<InstanceGraphRoots>(InstanceGraphRoots.GCHandle, "GC handles"),
                    new EnumItem<InstanceGraphRoots>(InstanceGraphRoots.Finalizer, "Finalizers"),
                    new EnumItem<InstanceGraphRoots>(InstanceGraphRoots.Stack, "Stack frames"),
                    new EnumItem<InstanceGraphRoots>(InstanceGraphRoots.Other, "Other")
        };

        public NavigatorViewModel OriginNavigator { get; } = new NavigatorViewModel();

        #region Constructors
        /// <summary>
        /// Creates the panel, progress, navigator and command-mapping objects that live as long as
        /// the view model; Settings, AppearanceProvider and the other command properties start out
        /// null.
        /// </summary>
        public GraphViewModel()
        {
            this.ElementPanel = new GraphElementPanelViewModel();

            this.Progress = new ProgressViewModel();
            this.InteractiveProgress = new ProgressViewModel();

            this.OriginNavigator.PositionTextVisible = true;

            this.CommandMappings = new CommandMappingCollection();

            this.IncludeAllRootsCommand = new DelegateCommand(IncludeAllRoots);

            // Builds the text shown while IsRootExcluded is true: a plain sentence ending in a
            // non-breaking space, then a link added with a null argument.
            FormattedTextBuilder rootsExcludedText = new FormattedTextBuilder();
            rootsExcludedText.AppendPlain("Roots have been excluded from the graph.\u00A0");
            rootsExcludedText.AppendLink("Click here to include all roots.", null);
            this.RootsExcludedMessage = rootsExcludedText.ToFormattedText();
        }

        #endregion

        #region Properties

        public bool IsInstanceGraph { get; internal set; }

        public AnimatedCanvas Canvas
        {
            get { return this.canvas; }
            set
            {
                if (this.canvas != value)
                {
                    this.canvas = value;
                    RaisePropertyChanged("Canvas");
                }
            }
        }

        public AnimatedCanvas OverviewCanvas
        {
            get { return this.overviewCanvas; }
            set
            {
                if (this.overviewCanvas != value)
                {
                    this.overviewCanvas = value;
                    RaisePropertyChanged("OverviewCanvas");
                }
            }
        }

        /// <summary>
        /// Scale of the canvas; it starts at 1, and StdZoomFactors offers 1, 0.75 and 0.5 as
        /// presets.
        /// </summary>
        public double ZoomFactor
        {
            get { return this.zoomFactor; }
            set
            {
                if (zoomFactor != value)
                {
                    this.zoomFactor = value;
                    RaisePropertyChanged("ZoomFactor");
                }
            }
        }

        /// <summary>
        /// Static and read-only, so every instance exposes the same three presets and bindings
        /// cannot alter them.
        /// </summary>
        private static readonly ReadOnlyCollection<double> stdZoomFactors = new ReadOnlyCollection<double>(new double[] { 1, .75, .5 });

        /// <summary>
        /// Enumerates the standard zoom factors that should be exposed as toolbar buttons in applications.
        /// </summary>
        public ReadOnlyCollection<double> StdZoomFactors
        {
            get
            {
                return stdZoomFactors;
            }
        }


        public CommandMappingCollection CommandMappings { get; private set; }

        #region Commands
        public ICommand ResetLayoutCommand { get; internal set; }

        public ICommand RefreshLayoutCommand { get; internal set; }

        public ICommand UndoExpandCommand { get; internal set; }

        public ICommand RedoExpandCommand { get; internal set; }

        public ICommand ClearHighlightCommand { get; internal set; }

        public CheckCommandData MagnifierCommandData { get; internal set; }

        public CheckCommandData BalloonMagnifierCommandData { get; internal set; }

        public NonShortestCommandData[] NonShortestCommands { get; internal set; }

        public CheckCommandData HeldInstancesCommandData { get; internal set; }

        public CheckCommandData ReachableInstancesCommandData { get; internal set; }

        public CheckCommandData ReferrerInstancesCommandData { get; internal set; }



        public CheckCommandData NoFieldNamesCommandData { get; internal set; }

        public CheckCommandData NodeFieldNamesCommandData { get; internal set; }

        public CheckCommandData EdgeFieldNamesCommandData { get; internal set; }


        public CheckCommandData ReduceEdgesCommandData { get; internal set; }

        public ICommand AlignPathCommand { get; internal set; }

        public ICommand ExpandHighlightedCommand { get; internal set; }


        #endregion

        public GraphElementPanelViewModel ElementPanel { get; private set; }

        public DelegateCommand<CancelEventArgs> ShowingContextMenuCommand { get; internal set; }
        /// <summary>
        /// Only assigning a new list raises the change notification; adding to or removing from the
        /// current list does not.
        /// </summary>
        public IList<NewCommandData> ContextMenuCommands
        {
            get
            {
                return this.contextMenuCommands;
            }
            internal set
            {
                if (this.contextMenuCommands != value)
                {
                    this.contextMenuCommands = value;
                    RaisePropertyChanged("ContextMenuCommands");
                }
            }
        }

        /// <summary>
        /// Plain auto-property: unlike most properties here, setting Enabled raises no change
        /// notification.
        /// </summary>
        public bool Enabled { get; set; }

        public string NoSelectionMessage
        {
            get { return this.noSelectionMessage; }
            set
            {
                if(this.noSelectionMessage != value)
                {
                    this.noSelectionMessage = value;
                    RaisePropertyChanged("NoSelectionMessage");
                }
            }
        }

        public ICommand IncludeAllRootsCommand { get; }

        /// <summary>
        /// True when no settings are assigned, or when the flags are anything other than exactly
        /// All, so missing even one kind counts as excluded. Its change notification comes only
        /// from the IncludedRoots setter.
        /// </summary>
        public bool IsRootExcluded
        {
            get
            {
                InstanceGraphSettings instanceSettings = Settings;
                return instanceSettings == null || instanceSettings.IncludedRoots != InstanceGraphRoots.All;
            }
        }

        public FormattedText RootsExcludedMessage { get; }
        #endregion

        public List<object> IncludedRoots
        {
            get
            {
                return this.includedRoots;
            }
            set
            {
                if (this.includedRoots != value)
                {
                    // A null or empty list is ignored: neither the flags nor the stored list
                    // change. Both notifications below still fire, so bindings re-read the
                    // previous list.
                    if (value != null && value.Count > 0)
                    {

                        // The flags are rebuilt from scratch by OR-ing the items; a list of Static
                        // and Stack gives Static | Stack.
                        InstanceGraphRoots newRoots = (InstanceGraphRoots)0;
                        if (value != null)
                        {
                            foreach (object rootObject in value)
                            {
                                newRoots |= (InstanceGraphRoots)rootObject;
                            }
                        }

                        // Settings must be assigned here; with Settings null, a non-empty list
                        // throws a NullReferenceException.
                        this.Settings.IncludedRoots = newRoots;
                        this.includedRoots = value;
                    }

                    RaisePropertyChanged("IncludedRoots");
                    RaisePropertyChanged("IsRootExcluded");
                }
            }
        }

        public IVisualGraphAppearanceProvider AppearanceProvider
        {
            get
            {
                return this.appearanceProvider;
            }
            internal set
            {
                if (this.appearanceProvider != value)
                {
                    this.appearanceProvider = value;
                    RaisePropertyChanged("AppearanceProvider");
                }
            }
        }

        /// <summary>
        /// Does nothing until Settings is assigned. Otherwise it sets the flags to All and rebuilds
        /// the list, which raises IsRootExcluded so bindings re-evaluate the excluded-roots
        /// message.
        /// </summary>
        public void IncludeAllRoots()
        {
            if(this.settings != null)
            {
                this.settings.IncludedRoots = InstanceGraphRoots.All;

                this.InitIncludedRoots();
            }
        }


        internal InstanceGraphSettings Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                if(this.settings != value)
                {
                    this.settings = value;
                    OnSettingsChanged();
                }
            }
        }

        /// <summary>
        /// A null Settings leaves IncludedRoots untouched, so the list keeps showing the roots of
        /// the previous settings.
        /// </summary>
        private void OnSettingsChanged()
        {
            if(this.settings != null)
            {
                this.InitIncludedRoots();
            }
        }

        /// <summary>
        /// Keeps each AvailableRoots entry whose flag overlaps the current flags; flags Static |
        /// Finalizer give the list Static, Finalizer. The setter then writes the OR of those
        /// entries back to Settings.IncludedRoots. If no entry matches, the setter ignores the
        /// empty list and the old one stays.
        /// </summary>
        private void InitIncludedRoots()
        {
            List<object> includedRoots = new List<object>();
            InstanceGraphRoots roots = settings.IncludedRoots;

            foreach (var rootItem in AvailableRoots)
            {
                if ((roots & rootItem.Value) != (InstanceGraphRoots)0)
                {
                    includedRoots.Add(rootItem.Value);
                }
            }

            this.IncludedRoots = includedRoots;
        }

        public ProgressViewModel Progress { get; private set; }
        public ProgressViewModel InteractiveProgress { get; private set; }

        /// <summary>
        /// Assigning a new array raises the change notification; changing its elements in place
        /// does not.
        /// </summary>
        public NavigationButtonState[] LayerButtonState
        {
            get
            {
                return this.layerButtonState;
            }
            set
            {
                if (this.layerButtonState != value)
                {
                    this.layerButtonState = value;
                    RaisePropertyChanged("LayerButtonState");
                }
            }
        }
        public DelegateCommand<LayerButtonArgs> LayerButtonClick { get; internal set; }

        /// <summary>
        /// A zoom level stored as a fraction, where 1 means 100%. Equality and hashing use only the
        /// factor, so two items with the same factor are equal.
        /// </summary>
        internal sealed class ZoomItem : IEquatable<ZoomItem>
        {
            private readonly double factor;

            internal ZoomItem(double factor)
            {
                this.factor = factor;
            }

            internal double Factor
            {
                get { return factor; }
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ZoomItem);
            }

            public override int GetHashCode()
            {
                return factor.GetHashCode();
            }

            /// <summary>
            /// Rounds to a whole percent in the current culture, so factor 0.333 shows as 33%.
            /// </summary>
            public override string ToString()
            {
                return (factor * 100).ToString("N0") + "%";
            }

            /// <summary>
            /// Strips any percent sign and surrounding spaces, so "75%" gives 0.75 and " 50 " gives
            /// 0.5. Null, unparsable text, values of 0 or less and values above 100 give null.
            /// Numbers are parsed in the current culture.
            /// </summary>
            internal static ZoomItem Parse(string s)
            {
                double v;
                if (s != null && double.TryParse(s.Replace("%", string.Empty).Trim(), out v) && v > 0 && v <= 100)
                {
                    return new ZoomItem(v / 100);
                }

                return null;
            }

            /// <summary>
            /// Exact double comparison on the same field GetHashCode uses, so equal items always
            /// hash alike.
            /// </summary>
            public bool Equals(ZoomItem other)
            {
                return other != null && other.factor == this.factor;
            }
        }
    }
}
