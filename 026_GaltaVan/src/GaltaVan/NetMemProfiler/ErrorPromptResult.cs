/*
 * Answers an error prompt can return, one per button kind.
 */
namespace GaltaVan.NetMemProfiler
{
    internal enum ErrorPromptResult
    {
        OK,
        Yes,
        No,
        Cancel
    }
}
