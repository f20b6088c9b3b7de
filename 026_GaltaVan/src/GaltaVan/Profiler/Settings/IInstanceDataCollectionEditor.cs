/*
 * Editor that gets and sets a collection of instance data collection rules.
 */
using System.Runtime.CompilerServices;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Settings
{
    public interface IInstanceDataCollectionEditor
    {
        DataCollectionRuleCollection DataCollectionRules { get; set; }
    }
}
