/*
 * Processor architectures; Unknown is 0, so it is the default value.
 */
namespace GaltaVan.Profiler.Runtime
{
    public enum Architecture
    {
        
        Unknown = 0,
        
        X86 = 1,
        
        X64 = 2,
        
        Arm = 3,
    }
}
