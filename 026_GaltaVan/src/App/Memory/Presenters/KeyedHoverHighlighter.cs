/*
 * Adds only TypedPanel, which casts base.F to GraphPresenter2<TKey> on every read and throws
 * InvalidCastException when that cast does not hold; the constructor just forwards its arguments.
 */
#region Using directives

using System;
using GaltaVan.UI;

#endregion

namespace App.Memory.Presenters
{
    /// <summary>
    /// Handles selection and positioning of a tooltip-like popup.
    /// </summary>
    internal sealed class KeyedHoverHighlighter<TKey> : HoverHighlighter where TKey : IEquatable<TKey>
    {
        internal KeyedHoverHighlighter(GraphPresenter presenter, ControlHost host, X.SelectionSource selectionSource) : base(presenter, host, selectionSource)
        {
            
        }

        public GraphPresenter2<TKey> TypedPanel
        {
            get
            {
                return (GraphPresenter2<TKey>)base.F;
            }
        }
    }
}
