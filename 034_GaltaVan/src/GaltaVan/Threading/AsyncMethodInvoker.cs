/*
 * Parameterless delegate with no return value.
 */
namespace GaltaVan.Threading
{
    public delegate void AsyncMethodInvoker();
}
