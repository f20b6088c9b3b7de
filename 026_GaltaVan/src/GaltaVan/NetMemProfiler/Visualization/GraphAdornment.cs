/*
 * Wraps a decoration provider together with the graph element it decorates, and exposes the
 * presenter, the comparison and that comparison's primary session to derived adornments. The
 * element is assigned only from inside the assembly. Each assignment reports the new and the
 * previous element to the overridable HandleElementChanged hook. Dispose detaches the element and
 * releases the decoration provider; once the provider is cleared, further calls do nothing.
 */
using System;
using GaltaVan.Drawing;
using GaltaVan.UI;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

using Q;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// A visual that adorns another element in some way.
    /// </summary>
    public partial class GraphAdornment : IDisposable
    {
        public GraphPresenter Presenter
        {
            get
            {
                return this.presenter;
            }
        }

        public ProfilerComparison Comparison
        {
            get
            {
                return this.comparison;
            }
        }

        public ProfilerSession PrimarySession
        {
            get
            {
                // Without a comparison there is no session to return, so null is returned instead
                // of dereferencing.
                if (this.comparison == null)
                {
                    return null;
                }
                else
                {
                    return this.comparison.PrimarySession;
                }
            }
        }

        public IQDecorationProvider DecorationProvider
        {
            get
            {
                return this.decoratorProvider;
            }
        }

        /// <summary>
        /// Gets or sets the graph element that the graph adornment is decorating.
        /// </summary>
        public IQElement Element
        {
            get
            {
                return this.graphElement;
            }
            internal set
            {
                IQElement oldValue = this.graphElement;
                this.graphElement = value;
                // Runs after the field is updated, so an override reading Element already sees the
                // new value; it runs even when value equals oldValue.
                this.HandleElementChanged(this.graphElement, oldValue);
            }
        }

        /// <summary>
        /// Does nothing by default; overrides receive the new element first and the previous one
        /// second.
        /// </summary>
        protected virtual void HandleElementChanged(IQElement value, IQElement oldValue)
        {
        }

        public virtual void Dispose()
        {
            if (this.decoratorProvider != null)
            {
                // Clearing goes through the setter, so HandleElementChanged sees null before the
                // provider is disposed.
                this.Element = null;
                this.decoratorProvider.Dispose();
                // Nulling the provider makes a second Dispose skip the whole block.
                this.decoratorProvider = null;
            }
        }

        private IQElement graphElement;
        private ProfilerComparison comparison;
        private IQDecorationProvider decoratorProvider;
    }
}
