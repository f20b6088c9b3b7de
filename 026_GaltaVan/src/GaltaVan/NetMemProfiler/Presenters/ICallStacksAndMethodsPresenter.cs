using GaltaVan.Metadata;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the call stacks and methods page.
    /// </summary>
    public interface ICallStacksAndMethodsPresenter : IDetailsPresenter
    {
        CallStacksAndMethodsSubView ActiveSubView { get; set; }

        void GotoFunction(FunctionBase function);
    }
}
