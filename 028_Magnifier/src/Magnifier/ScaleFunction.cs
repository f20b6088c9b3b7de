namespace Magnifier
{
    /// <summary>
    /// Delegate shape for a function mapping one double value to another.
    /// </summary>
    internal delegate double ScaleFunction(double value);
}
