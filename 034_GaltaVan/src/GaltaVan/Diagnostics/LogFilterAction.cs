/*
 * Include or exclude choice that a log filter applies to matching entries.
 */
namespace GaltaVan.Diagnostics
{
    internal enum LogFilterAction : int {
        Include = 0,
        Exclude = 1,
    }
}
