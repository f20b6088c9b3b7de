/*
 * Combinable issue origins; each member is a distinct power of two, so sources can be ORed
 * together.
 */
namespace GaltaVan.Profiler.Memory.Analysis {
    [System.FlagsAttribute]
    internal enum IssueSourceFlags {
        None = 0,
        
        Instance = 1,
        
        Type = 2,
        
        CallStack = 4,
        
        Allocation = 8,
        
        Dispose = 16,
        
        Finalizer = 32,
        
        Snapshot = 64,
    }
}
