/*
 * Runtime kinds; Desktop is 0, so it is the default value.
 */
namespace GaltaVan.Profiler.Runtime
{
    public enum RuntimeFlavor
    {
        
        Desktop = 0,
        
        CoreCLR = 1,
        
        Native = 2,
    }
}
