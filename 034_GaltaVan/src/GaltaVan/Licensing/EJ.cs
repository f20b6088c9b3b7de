/// <summary>
/// The activation state of a registration: Q when its key asks for activation (flag OJ.R), R
/// otherwise.
/// </summary>
internal enum EJ
{
    Q,
    R
}
