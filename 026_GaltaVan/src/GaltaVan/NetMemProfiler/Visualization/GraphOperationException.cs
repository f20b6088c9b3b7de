/*
 * Defines an InvalidOperationException subtype that only code in its own assembly can construct.
 */
#region Using Directives

using System;

#endregion

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class GraphOperationException : InvalidOperationException
    {
        internal GraphOperationException( string message ) : base( message )
        { }
    }
}
