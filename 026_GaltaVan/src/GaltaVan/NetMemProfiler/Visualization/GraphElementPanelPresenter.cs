/*
 * Drives the hover panel, the context menu and the default command for a graph element. At
 * construction it asks the presenter once for panel factories and command providers. Show then
 * gathers pages from each factory and commands from each provider, builds a header label and
 * pushes all of it into the view model. The context menu and default-command invocation reuse the
 * same command gathering. m_shownGraphElement remembers the element on display so repeated Show
 * calls for it do nothing; it is cleared whenever the view model raises a change while hidden.
 */
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;
using GaltaVan.Presenters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using DevExpress.Mvvm;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class GraphElementPanelPresenter : IDisposable
    {
        private GraphPresenterBase m_presenter;
        private IGraphElementPanelFactory[] m_panelFactories;
        private IGraphElementCommandProvider[] m_commandProviders;

        /// <summary>
        /// Element the panel currently reflects; Show compares it by reference.
        /// </summary>
        private VisualGraphElement m_shownGraphElement;

        public event CancelEventHandler Closing;

        internal GraphElementPanelPresenter(GraphPresenterBase presenter,
            GraphElementPanelViewModel viewModel)
        {
            this.viewModel = viewModel;

            m_presenter = presenter;
            m_panelFactories = presenter.CreateElementPanelFactories();
            m_commandProviders = presenter.CreateElementCommandProviders();

            // The view's closing request is passed on as this object's Closing event with the same
            // CancelEventArgs, so a handler can set Cancel.
            viewModel.ClosingCommand = new DelegateCommand<CancelEventArgs>((ce) => Closing?.Invoke(this, ce));

            this.viewModel.PropertyChanged += viewModel_PropertyChanged;
        }

        void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to any property change, not only to IsVisible. Clearing the element here lets
            // the next Show for that same element rebuild the panel after it was hidden.
            if (!viewModel.IsVisible)
            {
                m_shownGraphElement = null;
            }
        }

        private GraphElementPanelViewModel viewModel;

        public void Show(VisualGraphElement graphElement, RectangleD panelButtonBounds, GraphElementPanelLocation panelPlacement)
        {
            // For the element already on display nothing is rebuilt, so pages and commands are not
            // refreshed.
            if (m_shownGraphElement != graphElement)
            {
                m_shownGraphElement = graphElement;
                var pages = new List<GraphElementPanelPage>();
                foreach (var factory in m_panelFactories)
                {
                    var factoryPages = factory.GetPanelPages(graphElement);
                    // Factories may return null; those results are skipped.
                    if (factoryPages != null)
                        pages.AddRange(factoryPages);
                }

                var commands = this.GetElementCommands(graphElement);

                FormattedText labelText;
                // Any element that is not a VisualNode is cast to VisualEdge, so any other element
                // type throws InvalidCastException.
                if (graphElement is VisualNode node)
                {
                    labelText = m_presenter.AppearanceProvider.GetNodeLabel(node, GraphLabelPlacement.InHeader);

                }
                else
                {
                    labelText = m_presenter.AppearanceProvider.GetEdgeLabel((VisualEdge)graphElement, GraphLabelPlacement.InHeader);
                }

                // The panel opens only if there is a label, a page or a command. If all three are
                // empty, m_shownGraphElement is still set, so another Show for that element
                // remains a no-op.
                if (!labelText.IsEmpty || pages.Count > 0 || commands.Count > 0)
                {
                    foreach (var page in pages)
                    {
                        page.ActiveElement = graphElement;
                    }

                    viewModel.Title = labelText;
                    var bounds = m_presenter.GetElementContainerBounds(graphElement);

                    // The hover area uses the element's container bounds and falls back to the
                    // panel button bounds when those are empty.
                    if (!bounds.IsEmpty)
                        viewModel.HoverBounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                    else
                        viewModel.HoverBounds = new Rect(panelButtonBounds.X, panelButtonBounds.Y, panelButtonBounds.Width, panelButtonBounds.Height);

                    viewModel.ActivePages = pages;
                    viewModel.Commands = commands;
                    viewModel.IsVisible = true;
                }
            }
        }

        public void ShowContextMenu(VisualGraphElement graphElement, PointD position, ICanvasContainer container)
        {
            // The hover panel is hidden even when there turn out to be no commands and no menu is
            // shown.
            viewModel.IsVisible = false;

            var commands = this.GetElementCommands(graphElement);

            if (commands != null && commands.Count > 0)
                container.ShowContextMenu(position, commands);
        }

        public void InvokeDefaultCommand(VisualGraphElement graphElement)
        {
            var commands = this.GetElementCommands(graphElement);
            if (commands != null)
            {
                foreach (var command in commands)
                {
                    if (command.Command != null)
                    {
                        // The command data object itself serves as the parameter when none is set.
                        // Only the first command that is both default and executable runs, so at
                        // most one executes.
                        object param = command.CommandParameter ?? command;
                        if (command.Command.CanExecute(param) && command.IsDefault)
                        {
                            command.Command.Execute(param);
                            break;
                        }
                    }
                }
            }
        }

        internal IList<NewCommandData> GetElementCommands(VisualGraphElement graphElement)
        {
            var graphCommands = new List<NewCommandData>();
            foreach (var commandProvider in m_commandProviders)
            {
                var tmpCommands = commandProvider.GetCommands(graphElement);
                if (tmpCommands != null && tmpCommands.Count > 0)
                {
                    // With exactly one provider that returns an IList, its own list is returned
                    // rather than a copy. Otherwise results are joined into a new list in provider
                    // order, and an empty list is returned if none produce any.
                    if (m_commandProviders.Length == 1 && tmpCommands is IList<NewCommandData>)
                        return (IList<NewCommandData>)tmpCommands;
                    else
                        graphCommands.AddRange(tmpCommands);
                }
            }

            return graphCommands;
        }

        /// <summary>
        /// Runs the same checks Show would, but stops at the first hit. An element that is neither
        /// a node nor an edge skips the label checks instead of being cast.
        /// </summary>
        public bool HasElementPanels(VisualGraphElement element)
        {
            FormattedText labelText;
            if (element is VisualNode)
            {
                labelText = m_presenter.AppearanceProvider.GetNodeLabel((VisualNode)element, GraphLabelPlacement.InHeader);
                if (!labelText.IsEmpty)
                    return true;
            }
            if (element is VisualEdge)
            {
                labelText = m_presenter.AppearanceProvider.GetEdgeLabel((VisualEdge)element, GraphLabelPlacement.InHeader);
                if (!labelText.IsEmpty)
                    return true;
            }

            foreach (var factory in m_panelFactories)
            {
                var factoryPages = factory.GetPanelPages(element);
                if (factoryPages != null && factoryPages.Count > 0)
                    return true;
            }

            foreach (var commandProvider in m_commandProviders)
            {
                var tmpCommands = commandProvider.GetCommands(element);
                if (tmpCommands != null && tmpCommands.Count > 0)
                    return true;
            }

            return false;
        }

        public void UpdatePanelBounds(
            RectangleD panelButtonBounds,
            RectangleD elementBounds,
            GraphElementPanelLocation panelPlacement)
        {
            if (!viewModel.IsVisible)
                return;


        }

        public void Hide()
        {
            viewModel.IsVisible = false;
        }

        internal GraphElementPanelViewModel ViewModel
        {
            get { return viewModel; }
        }

        public void Dispose()
        {
            // Unhooks the view model and disposes each panel factory; the command providers are
            // left as they are.
            this.viewModel.PropertyChanged -= viewModel_PropertyChanged;

            foreach (var factory in m_panelFactories)
            {
                factory.Dispose();
            }
        }
    }

}
