/*
 * Records in one static Hashtable which source controls have been extracted into each destination
 * control, keyed by destination with an array of sources as the value. controlsExtracted adds a
 * pair and hooks Disposed events: disposing a destination disposes all its sources and drops its
 * entry, while disposing a source removes it from every destination's array and drops a
 * destination whose array empties.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using GaltaVan;
using GaltaVan.Util;
using File = System.IO.File;
using Path = System.IO.Path;

namespace GaltaVan.UI {
    public sealed class ExtractedControlsTracker {
        private ExtractedControlsTracker() {
        }

        /// <summary>
        /// Returns null for a control never registered as a destination.
        /// </summary>
        public static Control[] getControlSources(Control ctrl) {
            return (Control[])extractDestinations[ctrl];
        }

        public static void controlsExtracted(Control source, Control destination) {
            Control[] sources = (Control[])extractDestinations[destination];
            if (sources == null) {
                sources = new Control[] { source };
                // Subscribed only when a destination's first source arrives, so it is hooked once
                // per destination.
                destination.Disposed += new EventHandler(destination_Disposed);
            } else {
                // Grows the array by one slot through MemUtilities.realloc; the new last slot
                // takes the source.
                sources = (Control[])GaltaVan.Util.MemUtilities.realloc(sources, sources.Length + 1);
                sources[sources.Length - 1] = source;
            }
            extractDestinations[destination] = sources;
            source.Disposed += new EventHandler(source_Disposed);
        }

        /// <summary>
        /// Linear scan over all destinations; returns the first whose array holds source, or null.
        /// </summary>
        public static Control GetControlDestination(Control source) {
            foreach (Control destination in extractDestinations.Keys) {
                Control[] sources = (Control[])extractDestinations[destination];
                if (Array.IndexOf(sources, source) >= 0)
                    return destination;
            }

            return null;
        }

        private static void destination_Disposed(object source, EventArgs e) {
            foreach (Control child in (Control[])extractDestinations[source]) {
                child.Dispose();
            }
            extractDestinations.Remove(source);
        }

        private static void source_Disposed(object source, EventArgs e) {
            // Keys are copied first because the loop replaces and removes Hashtable entries, which
            // cannot be done while enumerating Keys.
            Control[] dests = new Control[extractDestinations.Keys.Count];
            extractDestinations.Keys.CopyTo(dests, 0);

            for (int i = 0; i < dests.Length; i++) {
                Control[] destChildren =
                    (Control[])extractDestinations[dests[i]];

                for (int childIdx = 0; childIdx < destChildren.Length; childIdx++) {
                    if (destChildren[childIdx] == source) {
                        if (destChildren.Length > 1) {
                            Control[] newChildren = new Control[destChildren.Length - 1];
                            Array.Copy(destChildren, 0, newChildren, 0, childIdx);
                            // Copies the tail after the removed slot: for [A, B, C] with B at
                            // index 1, A is copied, then C lands at index 1, giving [A, C].
                            Array.Copy(destChildren, childIdx + 1, newChildren, childIdx, destChildren.Length - childIdx - 1);
                            extractDestinations[dests[i]] = newChildren;
                        } else {
                            extractDestinations.Remove(dests[i]);
                            dests[i].Disposed -= new EventHandler(destination_Disposed);
                        }
                    }
                }
            }
        }

        private static ExtractedControlsTracker ecm = new ExtractedControlsTracker();

        private static Hashtable extractDestinations = new Hashtable();
    }
}
