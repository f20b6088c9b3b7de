/*
 * Base for adornment providers tied to a graph presenter of element type T; subclasses return the
 * adornments for an element.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    using System;
    using System.Collections.Generic;
    using Q;

    public abstract partial class GraphElementProvider<T> : IGraphAdornmentProvider, IDisposable
    where T : IEquatable<T>
    {
        protected GraphElementProvider()
        {
        }

        public abstract ICollection<GraphAdornment> GetDecor(IQElement element);

        GraphPresenter IGraphAdornmentProvider.GraphPresenter
        {
            get { return this.graphPresenter; }
            // Writes go through the typed setter, so both the cast and the change guard apply.
            set { this.Presenter = (GraphPresenter<T>)value; }
        }

        public GraphPresenter<T> Presenter
        {
            // Returns null if the stored presenter is not a GraphPresenter<T>.
            get { return this.graphPresenter as GraphPresenter<T>; }
            protected set 
            { 
                // The presenter can be set only once; assigning the same one again is allowed, but
                // a different one throws.
                if(this.graphPresenter != null && this.graphPresenter != value) 
                {
                    throw new InvalidOperationException("Cannot change GraphPresenter in a GraphElementCommandProvider");
                }
                
                this.graphPresenter = value; 
            }
        }

        public virtual void Dispose()
        {
        }
    }
}
