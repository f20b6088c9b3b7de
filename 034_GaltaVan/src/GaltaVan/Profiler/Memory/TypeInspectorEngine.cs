namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Inspects the types of a comparison; each comparison holds one engine.
    /// </summary>
    internal sealed class TypeInspectorEngine
    {
    }
}
