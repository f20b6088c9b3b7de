/*
 * Process filter mode: Include 0 and Exclude 1.
 */
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Profiler
{
    public enum ProcessFilterType
    {
        Include, 
        Exclude,
    }
}
