/*
 * Stores color palettes under string keys and returns them by key.
 */
namespace GaltaVan.Profiler.RealTime.Series
{
    public interface IRealTimeColorPaletterProvider
    {
        void RegisterPalette(string key, RealTimeColorPalette colorPalette);

        RealTimeColorPalette GetPalette(string key);
    }
}
