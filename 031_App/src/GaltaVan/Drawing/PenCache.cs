/*
 * Hands out HybridPen instances shared by color and width, holding them only through weak
 * references so that unused pens can be garbage-collected. Lookups go through one reusable key to
 * avoid an allocation per call, and a counter prunes dead entries periodically. Dispose releases
 * every pen still alive.
 */
namespace GaltaVan.Drawing
{
    using System;
    using System.Collections;
    using System.Drawing;

    public sealed class PenCache : IDisposable
    {
        private const int TimeBetweenCleanups = 100;

        private int timeSinceLastCleanup;
        private Hashtable pens = new Hashtable ();
        private PenKey workKey = new PenKey ();

        public PenCache ()
        {
        }

        public HybridPen GetPen (Color color, float width)
        {
            // The counter is post-incremented, so calls that see 0 through 99 pass. The call that
            // sees 100 prunes and resets the counter to 0, so pruning happens once every 101
            // calls.
            if (timeSinceLastCleanup++ >= TimeBetweenCleanups) Cleanup ();

            workKey.Init (color, width);

            HybridPen res = null;
            WeakReference penReference = (WeakReference)pens[workKey];
            if (penReference != null) res = (HybridPen)penReference.Target;

            if (res == null)
            {
                res = new HybridPen (color, width);
                // A fresh key is stored because workKey is reinitialized on the next call, which
                // would change a key already held in the table. This line also overwrites an entry
                // whose pen was collected.
                pens[new PenKey (color, width)] = new WeakReference (res);
            }

            return res;
        }

        private void Cleanup ()
        {
            // Dead keys are gathered first and removed afterwards, because removing from a
            // Hashtable while enumerating its keys throws.
            ArrayList remove = new ArrayList ();
            WeakReference wr;
            foreach (PenKey key in pens.Keys)
            {
                wr = (WeakReference)pens[key];
                if (!wr.IsAlive) remove.Add (key);
            }

            foreach (PenKey key in remove)
                pens.Remove (key);

            timeSinceLastCleanup = 0;
        }

        public void Dispose ()
        {
            // Pens still alive are disposed even if callers continue to hold them.
            foreach (WeakReference penRef in pens.Values)
            {
                HybridPen pen = (HybridPen)penRef.Target;
                if (pen != null) pen.Dispose ();
            }

            pens.Clear ();
        }

        private sealed class PenKey
        {
            private Color color;
            private float width;
            private int hashCode;

            internal PenKey ()
            {
            }

            internal PenKey (Color color, float width)
            {
                Init (color, width);
            }

            internal void Init (Color color, float width)
            {
                this.color = color;
                this.width = width;

                // For example, width 2.5 adds (int)72.5 = 72 to the color hash. Equal keys share
                // both color and width, so they always produce equal hashes, as Hashtable
                // requires.
                hashCode = color.GetHashCode() + (int)(width * 29.0f);
            }

            public override int GetHashCode ()
            {
                return hashCode;
            }

            public override bool Equals (object obj)
            {
                PenKey key = obj as PenKey;

                return key != null && key.color == this.color &&
                    key.width == this.width;
            }
        }
    }
}
