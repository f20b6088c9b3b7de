namespace GaltaVan.Drawing
{
    using System;
    using System.Collections;
    using System.Drawing;

    /// <summary>
    /// Shares one solid brush per colour. Only weak references are kept, so the cache alone never
    /// keeps a brush alive.
    /// </summary>
    public sealed class BrushCache
    {
        private const int TimeBetweenCleanups = 100;

        private static int timeSinceLastCleanup;
        private static Hashtable brushes = new Hashtable ();

        private BrushCache ()
        {
        }

        public static HybridBrush GetBrush (Color color)
        {
            // Because of the post-increment, the first cleanup runs on the 101st call and then on
            // every 101st call after it.
            if (timeSinceLastCleanup++ >= TimeBetweenCleanups) Cleanup ();

            HybridBrush res = null;
            // Color equality also compares names, so Color.Red and a colour with the same ARGB
            // value are separate keys.
            WeakReference brushReference = (WeakReference)brushes[color];
            // Target is null once the brush has been collected; a new brush then replaces the dead
            // entry.
            if (brushReference != null) res = (HybridBrush)brushReference.Target;

            if (res == null)
            {
                res = new HybridSolidBrush (color);
                brushes[color] = new WeakReference (res);
            }

            return res;
        }

        private static void Cleanup ()
        {
            // Keys are gathered first because a Hashtable cannot be changed while it is being
            // enumerated.
            ArrayList remove = new ArrayList ();
            foreach (DictionaryEntry entry in brushes)
            {
                if (!((WeakReference)entry.Value).IsAlive) remove.Add (entry.Key);
            }

            foreach (object key in remove)
                brushes.Remove (key);

            timeSinceLastCleanup = 0;
        }
    }
}
