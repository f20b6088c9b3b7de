/*
 * Declares a three-state item activation choice and a generic callback that describes an item.
 */
using System;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    public enum ItemActivate { None, Single, Multiple };

    internal delegate string ItemDescriptionRetriever<T>(T item);
}
