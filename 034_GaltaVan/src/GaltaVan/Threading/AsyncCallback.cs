/*
 * Callback that receives an untyped AsyncOp and returns nothing.
 */
using System;

namespace GaltaVan.Threading
{
    public delegate void AsyncCallback(AsyncOp op);
}
