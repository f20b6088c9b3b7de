/*
 * Parameterless delegate returning a value of type T.
 */
namespace GaltaVan.Threading
{
    public delegate T AsyncMethodInvoker<T>();
}
