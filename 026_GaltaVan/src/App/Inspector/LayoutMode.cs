/*
 * Three placement values, left, right and center, numbered 0 to 2.
 */
namespace App.Inspector
{
    public enum LayoutMode
    {
        Left = 0,
        Right = 1,
        Center = 2,
    }
}
