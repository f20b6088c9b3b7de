/*
 * Declares an internal class with no state whose public constructor does nothing.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    class StdCallStackAndMethodsDetailsPresenter
    {
        public StdCallStackAndMethodsDetailsPresenter()
        {
        }
    }
}
