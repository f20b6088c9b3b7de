namespace App.Drawing
{
    /// <summary>
    /// Which backing a <see cref="GraphicsContext"/> draws through: W the managed System.Drawing.Graphics,
    /// D the native GdiGraphics.
    /// </summary>
    public enum BackingKind
    {
        W,
        D
    }
}
