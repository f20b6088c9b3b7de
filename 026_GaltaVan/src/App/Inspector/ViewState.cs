/*
 * Three levels, Off, Partial and Full, numbered 0 to 2, with Off as the default value.
 */
namespace App.Inspector
{
    public enum ViewState
    {
        Off = 0,
        Partial = 1,
        Full = 2,
    }
}
