/*
 * Callback signature that receives a console control event and returns a bool.
 */
namespace GaltaVan.WinInterop.Kernel
{
  internal delegate bool HandlerRoutine(CtrlTypes CtrlType);
}
