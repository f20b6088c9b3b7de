namespace GaltaVan.UI.Grid
{
    /// <summary>
    /// Font attributes of a grid element, each of which can be set on its own (see
    /// GridFontProperty).
    /// </summary>
    public interface IGridFontInfo
    {
        System.Drawing.FontFamily Family { get; set; }

        float Size { get; set; }

        bool Bold { get; set; }

        bool Italic { get; set; }
    }
}
