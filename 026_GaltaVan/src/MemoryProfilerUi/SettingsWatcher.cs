/*
 * Calls vJ whenever settings or options change. On Dispose it runs base disposal first, then
 * detaches both handlers from wv and passes an Oh wrapping VK to wv.FO.
 */
using System;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.UI;

namespace MemoryProfilerUi
{
	internal sealed partial class SettingsWatcher : PresenterBase, s.nK, s.IPresenterComponent, System.IDisposable
	{
        private void OnSettingsChanged(object sender, System.EventArgs e)
        {
            vJ();
        }
        private void OnOptionsChanged(object sender, System.EventArgs e)
        {
            vJ();
        }
        public override void Dispose()
        {
			base.Dispose();
			wv.w -= this.OnOptionsChanged;
			wv.FO(new Oh(VK));
            wv.A -= this.OnSettingsChanged;
        }
	    protected internal override void OnDisposing()
	    {
	        base.OnDisposing();
	    }
	}
}
