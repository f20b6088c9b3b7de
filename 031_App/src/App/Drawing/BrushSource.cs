/*
 * Abstract base for brush sources: subclasses supply GDI+ and native brushes through get and
 * create methods, and Dispose calls ReleaseResources with true.
 */
using System;
using System.Drawing;



namespace App.Drawing
{
    public abstract class BrushSource : IDisposable
    {
        internal static char[] charBuffer;

        protected internal abstract Brush GetGdiBrush();

        public abstract Brush CreateGdiBrush();

        protected internal abstract Brush2 GetNativeBrush();

        public abstract Brush2 CreateNativeBrush();

        protected abstract void ReleaseResources(bool disposing);

        protected BrushSource()
		{
		}

        public void Dispose()
		{
			this.ReleaseResources(true);
		}
    }
}
