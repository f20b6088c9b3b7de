/*
 * Tree list service that can prepare its nodes before a search.
 */
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public interface IMethodsTreeService : ITreeListService
    {
        void PrepareSearchNodes();
    }
}
