/// <summary>
/// The state of a licence: registered with a key of licence code 3 (D), 1 (P) or 0 (K); evaluating
/// (W when an evaluation starts, Q, R); or an expired evaluation (J).
/// </summary>
internal enum HJ
{
    W,
    Q,
    R,
    J,
    K,
    P,
    D
}
