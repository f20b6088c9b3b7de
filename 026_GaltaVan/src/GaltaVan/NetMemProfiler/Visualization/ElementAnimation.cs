/*
 * Byte-sized element animation: none, fade in or fade out.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum ElementAnimation : byte
    {
        None = 0,
        FadeIn = 1,
        FadeOut = 2
    }
}
