/*
 * Event arguments carrying the ScaleChangeSource value handed to the constructor.
 */
using System;

namespace Plots
{
    public sealed class ChangeEventArgs : System.EventArgs
    {
        public ScaleChangeSource
            Source;

        public ChangeEventArgs(ScaleChangeSource
                      source)
        {
            this.Source = source;
        }
    }
}
