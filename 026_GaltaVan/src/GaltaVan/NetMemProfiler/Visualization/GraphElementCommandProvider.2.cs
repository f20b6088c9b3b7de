/*
 * Base for providers that both supply commands for graph elements and handle them. It builds on
 * the adornment provider base, so both roles share one presenter.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    using System;
    
    using System.Collections.Generic;

    using Q;
    using GaltaVan.UI;

    public abstract class GraphElementCommandProvider<T> : GraphElementProvider<T>, IGraphElementCommandProvider where T : IEquatable<T>
    {
        protected GraphElementCommandProvider()
        {
        }

        public abstract ICollection<CommandData> GetGraphElementCommands(IQElement element);

        public abstract void HandleCommand(IQElement element, UICommand command, CommandState state);

        GraphPresenter IGraphElementCommandProvider.GraphPresenter
        {
            get { return this.Presenter; }
            // A presenter of another element type fails the cast; the base setter refuses a
            // different presenter once one is set.
            set { this.Presenter = (GraphPresenter<T>)value; }
        }

        public virtual void UpdateCommand(IQElement element, UICommand command, CommandUpdater updater)
        {
            // By default every offered command is enabled; override to disable some.
            updater.enable();
        }
    }
}
