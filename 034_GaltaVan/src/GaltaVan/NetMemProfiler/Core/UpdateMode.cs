/*
 * Chooses Manual (0) or Automatic (1) updating; an uninitialized value is Manual.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    internal enum UpdateMode
    {
        Manual = 0,
        Automatic = 1
    }
}
