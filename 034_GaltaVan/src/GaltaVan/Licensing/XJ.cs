/// <summary>
/// How an evaluation runs out: by counting usage days (Q) or at an expiration date (R).
/// </summary>
internal enum XJ
{
    Q,
    R
}
