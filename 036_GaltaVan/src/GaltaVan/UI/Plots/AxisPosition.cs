/*
 * Plain holder of a low and a high float value.
 */
using D=System.Diagnostics;

namespace GaltaVan.UI.Plots {
internal sealed class AxisPosition {
    public AxisPosition () { }

    internal float low;
    internal float high;
}}
