/*
 * Drives hover decorations and command popups for graph elements. It gathers adornments from the
 * presenter's adornment providers, tooltip text from its tooltip provider and commands from its
 * element command providers, then hands them to a decorator manager. Decorate skips all work while
 * the same element stays hovered; the decorator manager's HoveredValueChanged event clears that
 * cached element so the next call rebuilds. Commands from all providers go into one list, plus a
 * map from each command to the provider that supplied it. An ElementCommandListener uses that map
 * to route execution and enable-state queries back to the owning provider. Dispose unsubscribes
 * from the event and disposes the adornment providers.
 */
using System;
using System.Collections.Generic;
using GaltaVan.UI;
using GaltaVan.Presenters;
using GaltaVan.Drawing.Dom;

using Q;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Manages the adornment visuals to decorate a graph.
    /// </summary>
    public partial class GraphAdornmentManager : IDisposable
    {  
        /// <summary>
        /// Takes the provider collections straight from the presenter and subscribes to the hover
        /// event, which Dispose later undoes.
        /// </summary>
        internal GraphAdornmentManager(GraphPresenter graphPresenter, IQDecoratorManager decoratorManager)
        {
            this.decoratorManager = decoratorManager;
            this.myPresenter = graphPresenter;
            this.graphAdornmentProviders = graphPresenter.AdornmentProviders;
            this.elementCommandProviders = graphPresenter.ElementCommandProviders;

            this.decoratorManager.HoveredValueChanged += this.HandleHoveredValueChanged;
        }

        private void HandleHoveredValueChanged(object sender, EventArgs e)
        {
            // Forgetting the cached element forces the next Decorate call to rebuild, even for the
            // same element.
            this.hoverGraphElement = null;
        }

        public void Decorate(IQElement element, RectangleD extentsSize, ElementClickInfo clickInfo)
        {
            // Repeated calls for the element already decorated return at once. The cache is set
            // before anything is checked, so an element with nothing to show is also cached and
            // not queried again until the hover changes.
            if (this.hoverGraphElement != element)
            {
                this.hoverGraphElement = element;

                List<GraphAdornment> adornments = new List<GraphAdornment>();
                ICollection<GraphAdornment> currAdornments;

                foreach (IGraphAdornmentProvider provider in this.graphAdornmentProviders)
                {
                    // Providers may return null for elements they do not decorate; those are
                    // skipped.
                    currAdornments = provider.GetDecor(element);
                    if (currAdornments != null)
                    {
                        adornments.AddRange(currAdornments);
                    }
                }

                FormattedText text; 

                // Every element that is not an edge is cast to IQVertex for the vertex tooltip
                // overload.
                if (element is IQEdge)
                {
                    text = this.myPresenter.TooltipProvider.GetTooltip((IQEdge) element, TextPresentationContext.Graph);
                }
                else
                {
                    text = this.myPresenter.TooltipProvider.GetTooltip((IQVertex)element, TextPresentationContext.Graph);
                }

                IDictionary<UICommand, IGraphElementCommandProvider> commandProviders;
                // The list is what the popup offers. commandProviders maps each command, including
                // entries nested in command sets, back to its provider for the listener.
                IList<CommandData> nonQueryCommandData = this.CreateCommandProvidersMap(element, out commandProviders);

                // Shows only when there is tooltip text, at least one adornment or at least one
                // command. Otherwise the decorator manager is not touched at all.
                if (!text.IsEmpty || adornments.Count > 0 || nonQueryCommandData.Count > 0)
                {
                    foreach (GraphAdornment adornment in adornments)
                    {
                        // Each adornment learns its element before being handed over, which runs
                        // its HandleElementChanged hook.
                        adornment.Element = element;
                    }

                    this.decoratorManager.Text = text;
                    this.decoratorManager.SetDecorators(adornments);
                    this.decoratorManager.SetCommands(nonQueryCommandData,
                        new ElementCommandListener(element, commandProviders));
                    // Text, decorators and commands are all set before Show; the presenter
                    // supplies the element's connect points.
                    this.decoratorManager.Show(extentsSize, this.myPresenter.GetConnectPoints(element), clickInfo);
                }
            }
        }

        public void HandleClick(IQElement element, GaltaVan.UI.PointD clientPoint)
        {
            // Any hover decoration is hidden first, even when the element offers no commands.
            this.decoratorManager.Hide();

            IDictionary<UICommand, IGraphElementCommandProvider> commandProviders;
            ICollection<CommandData> commandData = this.CreateCommandProvidersMap(element, out commandProviders);

            // Only elements with at least one command get a popup at the click point.
            if (commandData != null && commandData.Count > 0) 
            {
                this.decoratorManager.ShowCommands(commandData, clientPoint, new ElementCommandListener(element, commandProviders));
            }
        }

        public void HandleInvokeCommand(IQElement element)
        {
            IDictionary<UICommand, IGraphElementCommandProvider> commandProviders;
            ICollection<CommandData> commandData = this.CreateCommandProvidersMap(element, out commandProviders);

            if (commandData != null && commandData.Count > 0)
            {
                ElementCommandListener listener = new ElementCommandListener(element, commandProviders);
                // Only the first command, in provider order, whose updater is both enabled and
                // default is invoked. Later matches are ignored, and nothing happens if none
                // qualifies.
                foreach (CommandData data in commandData)
                {
                    // The listener routes this query to the owning provider; providers derived
                    // from GraphElementCommandProvider enable every command unless they override
                    // UpdateCommand.
                    CommandUpdater updater = UICommandManager.UpdateCommand(data.getCommand(), null, null, listener);
                    if ( updater.Enabled && updater.IsDefault)
                    {
                        UICommandManager.InvokeCommand(data.getCommand(), null, null, null, listener);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Queries each command provider for the element and concatenates the non-empty results in
        /// provider order. Returns an empty list, not null, when no provider offers commands.
        /// </summary>
        internal IList<CommandData> CreateCommandProvidersMap(IQElement element, out IDictionary<UICommand, IGraphElementCommandProvider> commandProviders)
        {
            commandProviders = new Dictionary<UICommand, IGraphElementCommandProvider>();
            List<CommandData> commandData = new List<CommandData>();

            foreach (IGraphElementCommandProvider provider in this.elementCommandProviders)
            {
                ICollection<CommandData> currCommandData = provider.GetGraphElementCommands(element);
                if (currCommandData != null && currCommandData.Count > 0)
                {
                    AddCommandMap(currCommandData, provider, commandProviders);
                    commandData.AddRange(currCommandData);
                }
            }
            return commandData;
        }

        private static void AddCommandMap(ICollection<CommandData> commands, IGraphElementCommandProvider commandProvider,
            IDictionary<UICommand, IGraphElementCommandProvider> commandProviders)
        {
            foreach (CommandData data in commands)
            {
                // When two providers return the same command, the first keeps it in the map, so
                // the listener routes it there. The command still appears once per provider in the
                // returned list.
                if (!commandProviders.ContainsKey(data.getCommand()))
                {
                    commandProviders.Add(data.getCommand(), commandProvider);
                    CommandSet set = data.getCommand() as CommandSet;
                    if (set != null)
                    {
                        // Nested entries of a command set map to the set's provider; the
                        // ContainsKey check keeps an already mapped set from being walked again.
                        AddCommandMap(set.GetEntries(), commandProvider, commandProviders);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether anything would be shown for the element. It checks edge or vertex
        /// tooltip text, then adornments, then commands, and stops at the first hit. Unlike
        /// Decorate it keeps no cache and queries the providers afresh on every call.
        /// </summary>
        public bool HasClickInfo(IQElement element)
        {
            if (element is IQEdge)
            {
                FormattedText text = this.myPresenter.TooltipProvider.GetTooltip((IQEdge) element, TextPresentationContext.Graph);
                if(!text.IsEmpty)
                {
                    return true;
                }
            }

            if (element is IQVertex)
            {
                FormattedText text = this.myPresenter.TooltipProvider.GetTooltip((IQVertex) element, TextPresentationContext.Graph);
                if(!text.IsEmpty)
                {
                    return true;
                }
            }

            foreach (IGraphAdornmentProvider provider in this.graphAdornmentProviders)
            {
                ICollection<GraphAdornment> currAdornments = provider.GetDecor(element);
                if (currAdornments != null && currAdornments.Count > 0)
                {
                    return true;
                }
            }

            foreach (IGraphElementCommandProvider provider in this.elementCommandProviders)
            {
                ICollection<CommandData> currCommandData = provider.GetGraphElementCommands(element);
                if (currCommandData != null && currCommandData.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public void Show(RectangleD extentsSize, RectangleD clientSize, ElementClickInfo clickInfo)
        {
            // Does nothing when a decoration is already visible, so an open one is not moved by
            // this call.
            if (!this.decoratorManager.Visible)
            {
                this.decoratorManager.Show(extentsSize, clientSize, clickInfo);
            }
        }

        public void Hide()
        {
            this.decoratorManager.Hide();
        }

        internal IQDecoratorManager DecoratorManager
        {
            get
            {
                return this.decoratorManager;
            }
        }

        public void Dispose()
        {
            // Only the adornment providers are disposed here; the command providers are left
            // alone.
            this.decoratorManager.HoveredValueChanged -= this.HandleHoveredValueChanged;

            foreach (IGraphAdornmentProvider provider in this.graphAdornmentProviders)
            {
                provider.Dispose();
            }
        }

        /// <summary>
        /// Listens to commands and routes the to the appropriate provider.
        /// </summary>
        private sealed class ElementCommandListener : IUICommandListener
        {
            /// <summary>
            /// The map built by CreateCommandProvidersMap for this listener's element; only
            /// commands present in it are routed.
            /// </summary>
            private IDictionary<UICommand, IGraphElementCommandProvider> commandProviders;
            private IQElement element;

            internal ElementCommandListener(IQElement element, IDictionary<UICommand, IGraphElementCommandProvider> commandProviders)
            {
                this.element = element;
                this.commandProviders = commandProviders;
            }

            /// <summary>
            /// Hands a known command and the element to its provider and returns true; returns
            /// false for any command without a provider.
            /// </summary>
            public bool ProcessCommand(UICommand command, CommandState state)
            {
                IGraphElementCommandProvider provider;
                if (this.commandProviders.TryGetValue(command, out provider))
                {
                    provider.HandleCommand(element, command, state);
                    return true;
                }
                else
                    return false;
            }

            /// <summary>
            /// Same routing as ProcessCommand, but for enable-state queries through the updater.
            /// </summary>
            public bool UpdateCommand(UICommand command, CommandUpdater updater)
            {
                IGraphElementCommandProvider provider;
                if (this.commandProviders.TryGetValue(command, out provider))
                {
                    provider.UpdateCommand(element, command, updater);
                    return true;
                }
                else
                    return false;
            }
        }

        private IQDecoratorManager decoratorManager;
        private ICollection<IGraphAdornmentProvider> graphAdornmentProviders;
        private ICollection<IGraphElementCommandProvider> elementCommandProviders;
        /// <summary>
        /// Element last passed to Decorate; null before the first hover and after each
        /// hovered-value change.
        /// </summary>
        private IQElement hoverGraphElement;
    }
}
