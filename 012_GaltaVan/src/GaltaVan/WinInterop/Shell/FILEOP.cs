/*
 * Shell file operation codes for move, copy, delete and rename.
 */
namespace GaltaVan.WinInterop.Shell
{
  internal enum FILEOP
  {
    FO_MOVE = 0x0001,
    FO_COPY = 0x0002,
    FO_DELETE = 0x0003,
    FO_RENAME = 0x0004
  }
}
