/*
 * Base classes for objects that supply panel pages and commands for a graph element. Each base
 * keeps one GraphPresenterBase. It is assigned through the non-generic interface property, which
 * casts to GraphPresenter<T>, so a presenter built for another T fails with InvalidCastException.
 * Once a presenter is stored, assigning a different one throws. Comparison is read through that
 * presenter's MainPresenter and is null until a presenter is assigned.
 * GraphElementPanelAndCommandFactory routes both interfaces to the panel factory's single slot, so
 * one assignment serves both roles.
 */
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class GraphElementPanelFactory<T> : IGraphElementPanelFactory, System.IDisposable where T : System.IEquatable<T>
    {
        private GraphPresenterBase m_graphPresenter;

        protected GraphElementPanelFactory()
        { }

        protected ProfilerComparison Comparison
        {
            get
            {
                // Before assignment this returns null, so a subclass that runs code earlier must
                // cope with a null comparison.
                if (m_graphPresenter == null)
                    return null;
                else
                    return m_graphPresenter.MainPresenter.Comparison;
            }
        }


        GraphPresenterBase IGraphElementPanelFactory.GraphPresenter
        {
            get
            {
                return m_graphPresenter;
            }
            set
            {
                // The explicit cast throws InvalidCastException when the presenter is not a
                // GraphPresenter<T>; a null value casts to null without error.
                GraphPresenter = (GraphPresenter<T>)value;
            }
        }


        public GraphPresenter<T> GraphPresenter
        {
            get
            {
                return m_graphPresenter as GraphPresenter<T>;
            }
            protected set
            {
                // Setting the same instance again is allowed. Any other value throws, null
                // included, because null differs from the stored presenter.
                if (m_graphPresenter != null && m_graphPresenter != value)
                    throw new System.InvalidOperationException("Cannot change GraphPresenter in a GraphElementCommandProvider");

                m_graphPresenter = value;
            }
        }

        public abstract ICollection<GraphElementPanelPage> GetPanelPages(VisualGraphElement graphElement);


        public virtual void Dispose()
        { }
    }

    public abstract class GraphElementCommandProvider<T> : IGraphElementCommandProvider where T : System.IEquatable<T>
    {
        private GraphPresenterBase m_graphPresenter;

        protected GraphElementCommandProvider()
        {
        }

        protected ProfilerComparison Comparison
        {
            get
            {
                if (m_graphPresenter == null)
                    return null;
                else
                    return m_graphPresenter.MainPresenter.Comparison;
            }
        }


        GraphPresenterBase IGraphElementCommandProvider.GraphPresenter
        {
            get
            {
                return m_graphPresenter;
            }
            set
            {
                GraphPresenter = (GraphPresenter<T>)value;
            }
        }

        public GraphPresenter<T> GraphPresenter
        {
            get
            {
                return m_graphPresenter as GraphPresenter<T>;
            }
            protected set
            {
                if (m_graphPresenter != null && m_graphPresenter != value)
                    throw new System.InvalidOperationException("Cannot change GraphPresenter in a GraphElementCommandProvider");

                // Unlike the panel factory, this stores the presenter and runs the hook only on an
                // actual change, so setting the same presenter again does not call
                // OnGraphPresenterAssigned a second time.
                if (m_graphPresenter != value)
                {
                    m_graphPresenter = value;
                    this.OnGraphPresenterAssigned();
                }
            }
        }

        /// <summary>
        /// Runs right after a new presenter is stored, so overrides can read GraphPresenter as
        /// non-null here.
        /// </summary>
        protected virtual void OnGraphPresenterAssigned()
        {
        }

        public abstract ICollection<NewCommandData> GetCommands(VisualGraphElement graphElement);
    }

    public abstract class GraphElementPanelAndCommandFactory<T> : GraphElementPanelFactory<T>, IGraphElementCommandProvider where T : System.IEquatable<T>
    {
        protected GraphElementPanelAndCommandFactory()
        {
        }

        /// <summary>
        /// Shares the panel factory's presenter slot, so an assignment through either interface
        /// sets both and falls under the same one-presenter rule.
        /// </summary>
        GraphPresenterBase IGraphElementCommandProvider.GraphPresenter
        {
            get
            {
                return GraphPresenter;
            }
            set
            {
                GraphPresenter = (GraphPresenter<T>)value;
            }
        }

        public abstract ICollection<NewCommandData> GetCommands(VisualGraphElement graphElement);
    }
}
