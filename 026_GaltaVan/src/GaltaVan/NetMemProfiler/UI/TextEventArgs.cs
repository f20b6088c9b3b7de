/*
 * Event data carrying one read-only string set at construction.
 */
using System;

namespace GaltaVan.NetMemProfiler.UI
{
    public class TextEventArgs : EventArgs
    {
        public readonly string Text;

        public TextEventArgs( string text )
        {
            this.Text = text;
        }
    }
}
