/// <summary>
/// Flags of a registration key, stored in one byte: K marks a key that is not accepted even with
/// a valid signature, R a key that asks for activation.
/// </summary>
[System.Flags]
internal enum OJ : byte
{
    K = 1,
    R = 2
}
