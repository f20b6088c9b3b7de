namespace GaltaVan.UI.Plots
{
/// <summary>
/// This class only contains the type of formats possible to print a quantity and unit combo for, i.e. for the Plot2D.
/// </summary>
public class QuantityAndUnitLabelFormat
{
	/// <summary>
	/// Values chosen to select among the label formats; they are plain ints, not an enum.
	/// </summary>
	public const int UNIT_PARENTHESIS = 0;
	public const int SLASH_SEPARATED = 1;
	public const int COMMA_SEPARATED = 2;
}
}
