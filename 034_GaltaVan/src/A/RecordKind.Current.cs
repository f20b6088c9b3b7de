/*
 * Start is 1; Begin is 0x400, Continue 0x401 and End 0x402; Final is 0x800.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal enum RecordKind : uint
    {
        Start = 1,
        Begin = 0x0400, Continue, End,
        Final = 0x0800
    }
}
