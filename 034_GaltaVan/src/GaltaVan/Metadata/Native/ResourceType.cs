/*
 * Native resource kinds: Standard 0, StandardWithMemory 1, then HeapMemory 130 and
 * VirtualAllocMemory 131.
 */
namespace GaltaVan.Metadata.Native
{
    public enum ResourceType
    {
        Standard, 
        StandardWithMemory, 
        HeapMemory = 130, 
        VirtualAllocMemory = 131
    }
}
