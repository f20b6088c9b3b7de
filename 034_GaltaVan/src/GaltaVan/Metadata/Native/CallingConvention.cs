/*
 * Native calling conventions, numbered implicitly from StdCall 0 to CDecl 4.
 */
namespace GaltaVan.Metadata.Native
{
    public enum CallingConvention
    {
        StdCall,
        FastCall,
        CppCall,
        ThisCall,
        CDecl,
    }
}
