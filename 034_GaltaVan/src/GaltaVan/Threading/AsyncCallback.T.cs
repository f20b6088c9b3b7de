/*
 * Callback that receives a typed AsyncOp<T> and returns nothing.
 */
namespace GaltaVan.Threading
{
    public delegate void AsyncCallback<T>(AsyncOp<T> op);
}
