/// <summary>
/// The licence type coded in a registration key (three bits).
/// </summary>
internal enum FJ : short
{
}
