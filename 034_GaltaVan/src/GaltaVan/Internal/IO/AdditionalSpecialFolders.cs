/*
 * Declares one extra special-folder identifier, Systemx64, with a fixed value.
 */
using System.Security.Permissions;
namespace GaltaVan.Internal.IO
{
    public enum AdditionalSpecialFolders
    {
        Systemx64 = 41, 
    }
}
