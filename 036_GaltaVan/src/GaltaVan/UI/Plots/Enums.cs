namespace GaltaVan.UI.Plots;

/// <summary>
///  Interface for scaling tick values.
///  Used to create a scale text and a scaled tick labels
/// </summary>
public interface ITickScaler {

    /// <param name="maxValue">
    ///  The highest value among the ticks
    /// </param>
    /// <returns>
    ///  Returns scaled tick values, scale text, etc
    /// </returns>
    ScaledTicks ScaleTickValues(double maxValue, string quantityString, string unitString);

}

/// <summary>
/// An enumeration of the possible text formats for the ticks of a scale.
/// </summary>
public enum TickLabelFormat
{
    /// <summary>
    /// The numeric values may be stored or compared as integers, so keep them fixed when adding
    /// members.
    /// </summary>
    NORMAL = 0,
    SCIENTIFIC_WHEN_NEEDED = 1,
    SCIENTIFIC_ALWAYS = 2,
    FACTOR_BASE_AND_EXPONENT = 3,
    BASE_AND_EXPONENT = 4,
    EXPONENT = 5
}

/// <summary>
/// Defines the type of autoscaling to use for a scale.
/// </summary>
public enum StandardAutoscale
{
    /// <summary>
    /// Undefined is zero, so a default-initialized field reads as Undefined rather than as any real
    /// autoscale mode.
    /// </summary>
    Undefined = 0,
    MinMaxScreen = 1,
    MinMaxAll = 2,
    MaxLockedRange = 3,
    LastPointLockedRange = 4,
    Max = 5,
    /// <summary>
    /// None is 6, not 0, so a zero value never means that autoscaling is switched off.
    /// </summary>
    None = 6
} // enum StandardAutoscale

/// <summary> alignment of autoscaled range </summary>
public enum AutoScaleAlignment {
    Min, Center, Max
} // enum AutoScaleAlignment

/// <summary> Log bases </summary>
public enum LogBase {
    BASE_2, BASE_E, BASE_10
} // LogBase

/// <summary> Indicate whether end of a range is low end, high end, or both </summary>
public enum ScaleEnd {
	Low,
	High,
	Both
} // enum ScaleEnd

/// <summary> Type of scale for an axis </summary>
public enum ScaleType {
    NONE,
    LINEAR,
    LOGARITHMIC,
    RECIPROCAL
} // ScaleType

/// <summary> Type of axes for line/scatter and similar plots </summary>
public enum AxisType {
    /// <summary>
    /// None is -1 so that X and Y take 0 and 1 and can serve as array indices.
    /// </summary>
    None = -1,
    X,
    Y
} // enum AxisType

/// <summary>
/// defines XY curve types
/// </summary>
public enum CurveType {
    Positive,
    Negative
} // enum CurveType

/// <summary>
/// How should exponents be formatted?
/// </summary>
public enum TickLabelExponentFormat
{
    SuperScript,
    AsciiExponent
}

public enum BaseExponentFormUse
{
    Never = 0,
    OnEvenBases = 1,
    Always = 2,
}

/// <summary>the axis merge types</summary>
public enum AxisMergeType
{
    /// <summary>
    /// Values are distinct bits, so a combination is representable, though no member names one.
    /// </summary>
    None = 0x00,
    MultiOffset = 0x01,
    MultiScale = 0x02
}


/// <summary>
/// Defines plot selection options.
/// </summary>
public enum PlotSelection {
    NONE,
    PLOT_PART,
    AXIS,
    AXIS_AND_PLOT_PART
}

public enum PlotDataType
{
    X,
    Y,
    X_ERROR,
    Y_ERROR,
    X_PLUS_ERROR,
    Y_PLUS_ERROR,
    X_MINUS_ERROR,
    Y_MINUS_ERROR,
    STRING,
    COLOR,
    SYMBOL
}

public enum PlotType
{
    /// <summary>
    /// A graph with an XY pair on each line.
    /// </summary>
    LineScatter,
    /// <summary>
    /// A "bar chart" graph. This uses an XCurve to make the bars.
    /// </summary>
    Bar,
    Event,
    /// <summary>
    /// A graph that plots an XY pair from a function
    /// </summary>
    Function,
    /// <summary>
    /// A graph that represents an area as polygons
    /// </summary>
    Area
}

/// <summary>
/// Describes the way that zoom-drawings may look.
/// </summary>
public enum ZoomDirection
{
    /// <summary>
    /// BOTH is HORIZONTAL | VERTICAL, so a direction can be tested with a bitwise AND.
    /// </summary>
    HORIZONTAL = 1,
    VERTICAL = 2,
    BOTH = 3
}

/// <summary>
/// Describes the scale type
/// </summary>
public enum ScalingType
{
    /// <summary>
    /// Values are not consecutive; gaps at 1 and 2 must not be filled if these numbers are stored.
    /// </summary>
    Linear = 0,
    Logarithmic = 3,
    Probability = 4,
    Probit = 5,
    Reciprocal = 6,
    Logit = 7,
    Radial = 8,
    Angle = 9
}

public enum PlotInteractorAction
{
    Accept,
    Cancel
}

/// <summary>
/// Types of UI values for an axis.
/// </summary>
public enum AxisUnitType
{
    /// <summary>
    /// A standard unit, which may include unit prefixes (e.g. kilo, mega, pico).
    /// </summary>
    Standard,
    /// <summary>
    /// A standard unit, but unit prefixes (e.g. kilo, mega, pico) should not be displayed.
    /// </summary>
    StandardNoPrefix,
    /// <summary>
    /// A relative time unit.
    /// </summary>
    RelativeTime,
    /// <summary>
    /// An absolute time unit.
    /// </summary>
    AbsoluteTime
}

/// <summary>
/// Types of modes for the standard plot.
/// </summary>
public enum StandardPlotMode
{
    /// <summary>
    /// No mode.
    /// </summary>
    None,
    /// <summary>
    /// Selection mode.
    /// </summary>
    Selection,
    /// <summary>
    /// Zoom mode.
    /// </summary>
    Zoom,
    /// <summary>
    /// Reader mode, which allows examination of data points.
    /// </summary>
    DataReader
}

/// <summary>
/// The location of the read out form.
/// </summary>
public enum DataReaderFormLocation
{
    /// <summary>
    /// The form is shown on the left.
    /// </summary>
    Left,
    /// <summary>
    /// The form is shown on the right.
    /// </summary>
    Right
}
