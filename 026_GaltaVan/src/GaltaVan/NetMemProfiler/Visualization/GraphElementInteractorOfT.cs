/*
 * Adds commands and highlight styling to the hover interactor for presenters typed by T. A double
 * left-click on an element runs its default command, and a single right-click opens its context
 * menu. The cursor becomes an arrow over elements that have panels. Nodes and edges that are the
 * hover or over element are drawn in light blue. T is used only to cast the presenter and edge
 * data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using GaltaVan.Mvvm;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    class GraphElementInteractor<T> : GraphElementInteractor where T : IEquatable<T>
    {
        internal GraphElementInteractor(GraphPresenterBase presenter, GraphElementPanelViewModel panelView)
            : base(presenter, panelView)
        {
        }

        public new GraphPresenter<T> Presenter
        {
            // The cast throws if the presenter passed in is not a GraphPresenter<T>.
            get { return (GraphPresenter<T>)base.Presenter; }
        }

        public override void MouseDown(CanvasMouseButtonEventArgs e)
        {
            // Base runs first and marks the event handled when over an element with panels; the
            // hit tests below are not filtered by panels.
            base.MouseDown(e);
            if (e.Button == CanvasMouseButton.Left && e.ClickCount == 2)
            {
                VisualGraphElement element = FindGraphElement(new PointD(e.X, e.Y));
                if (element != null)
                {
                    PanelPresenter.InvokeDefaultCommand(element);
                    e.Handled = true;
                }
            }

            if (e.Button == CanvasMouseButton.Right && e.ClickCount == 1)
            {
                VisualGraphElement element = FindGraphElement(new PointD(e.X, e.Y));
                if (element != null)
                {
                    ShowElementContextMenu(element, new PointD(e.X, e.Y));
                    e.Handled = true;
                }
            }
        }

        public override IList<NewCommandData> GetContextMenuCommands(PointD mousePt)
        {
            VisualGraphElement element = FindGraphElement(mousePt);
            if (element != null)
            {
                // Null is returned when no element is at the point.
                return PanelPresenter.GetElementCommands(element);
            }

            return null;
        }

        private void ShowElementContextMenu(VisualGraphElement element, PointD position)
        {
            // Converts canvas to container coordinates, because the menu is shown relative to the
            // container.
            PointD containerPt = Canvas.ToContainer(position);
            PanelPresenter.ShowContextMenu(element, containerPt, Canvas.Container);
        }

        public override Cursor GetMouseCursor(CanvasMouseEventArgs e)
        {
            // Null leaves the default cursor.
            if (MouseOverElement != null)
            {
                return Cursors.Arrow;
            }

            return null;
        }

        protected internal override NodeAppearance GetNodeAppearance(VisualNode node, NodeAppearance currAppearance)
        {
            if (ReferenceEquals(node, this.MouseHoverElement) || ReferenceEquals(node, this.MouseOverElement))
            {
                // A frozen appearance is copied before its outline is changed; an unfrozen one is
                // changed in place.
                NodeAppearance appearance = currAppearance.IsFrozen ? new NodeAppearance(currAppearance) : currAppearance;
                appearance.FullOutline = new PenAppearance(System.Drawing.Color.LightBlue, 3);
                return appearance;
            } 

            return currAppearance;
        }

        protected internal override EdgeAppearance GetEdgeAppearance(VisualEdge edge, EdgeAppearance currAppearance)
        {
            if (ReferenceEquals(edge, this.MouseHoverElement) || ReferenceEquals(edge, this.MouseOverElement))
            {
                GraphEdgeData<T> graphEdgeData = edge.Data as GraphEdgeData<T>;
                System.Drawing.Color color = System.Drawing.Color.LightBlue;
                double width;
                // Shortest root path edges use width 3, others 2; dividing by 3 gives 1 or about
                // 0.667.
                if (graphEdgeData != null && graphEdgeData.IsShortestRootPathEdge)
                    width = 3;
                else
                    width = 2;

                PenAppearance pAp = new PenAppearance();
                pAp.Color = color;
                pAp.Width = width / 3;
                // The target arrow is cloned so replacing its outline does not alter the shared
                // arrow; the source arrow is reused as is.
                ArrowAppearance tgtArrow = (ArrowAppearance) currAppearance.Line.TargetArrow.Clone();
                tgtArrow.ArrowOutline = new PenAppearance();
                LineAppearance lineApp = new LineAppearance(pAp, currAppearance.Line.SourceArrow, tgtArrow);
                lineApp.Width = width/3;

                return new EdgeAppearance(lineApp);
            }
            return currAppearance;
        }
    }
}
