/*
 * Shell special-folder identifier for the 32-bit Program Files folder.
 */
namespace GaltaVan.WinInterop.Shell
{
  internal static class Constants
  {
    internal const int CSIDL_PROGRAM_FILESX86 = 0x002A;
  }
}
