/*
 * Maps a view model type to a view type; the result is nullable, so callers must handle null.
 */
using System;

namespace GaltaVan.Mvvm
{
    public interface IViewFromViewModelLocator
    {
        Type? LookupViewTypeFromViewModelType(Type modelType);
    }
}
