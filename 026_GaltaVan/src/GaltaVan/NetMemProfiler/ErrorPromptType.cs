/*
 * Button sets for an error prompt: OK alone, or Yes and No.
 */
namespace GaltaVan.NetMemProfiler
{
    internal enum ErrorPromptType
    {
        OK,
        YesNo
    }
}
