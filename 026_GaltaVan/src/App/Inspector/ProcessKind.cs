/*
 * Default plus nine numbered kinds from 1 to 9, and Extended set at 32768, far above that run.
 */
namespace App.Inspector
{
    public enum ProcessKind
    {
        Default = 0,
        Primary = 1,
        Secondary = 2,
        Tertiary = 3,
        Quaternary = 4,
        Fifth = 5,
        Sixth = 6,
        Seventh = 7,
        Eighth = 8,
        Ninth = 9,
        Extended = 32768,
    }
}
