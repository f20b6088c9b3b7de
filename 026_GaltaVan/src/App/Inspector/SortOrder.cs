/*
 * Two sort directions, Ascending as 0 and Descending as 1, so Ascending is the default value.
 */
namespace App.Inspector
{
    internal enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
    }
}
