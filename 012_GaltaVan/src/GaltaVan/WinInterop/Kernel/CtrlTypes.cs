/*
 * Console control event codes, under their Windows API names and values.
 */
namespace GaltaVan.WinInterop.Kernel
{
  internal enum CtrlTypes
  {
    CTRL_C_EVENT = 0,
    CTRL_BREAK_EVENT = 1,
    CTRL_CLOSE_EVENT = 2,
    CTRL_LOGOFF_EVENT = 5,
    CTRL_SHUTDOWN_EVENT = 6
  }
}
