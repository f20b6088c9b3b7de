/*
 * Part of a controller that clears its state whenever its source or its navigator item changes,
 * then fills it again through Hc when a non-null item arrives; disposal releases b and F and
 * detaches both handlers.
 */
namespace App.Inspector
{
    using System;

    public partial class ProfilingSessionController : InstanceWrapper
    {
        private void OnSourceChanged(object sender, EventArgs e)
        {
            this.ResetState();
        }

        private void OnNavigatorItemChanged(object sender, ItemChangedEventArgs e)
        {
            // State is cleared before Hc runs, so a null e.V leaves the controller empty.
            this.ResetState();
            if (e.V != null)
            {
                this.Hc(e.K, e.V);
            }
        }

        public Navigator Host
        {
            get
            {
                return this.t;
            }
        }

        public void ResetState()
        {
            this.Host.Qt();
            this.F.w = null;
            this.b.h = null;
        }

        public override void Dispose()
        {
            this.b.Dispose();
            this.F.Dispose();
            this.t.W -= new EventHandler<ItemChangedEventArgs>(this.OnNavigatorItemChanged);
            this.f.e -= new EventHandler(this.OnSourceChanged);
            base.Dispose();
        }
    }
}
