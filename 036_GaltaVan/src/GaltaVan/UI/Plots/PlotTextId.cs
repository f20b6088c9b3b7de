/*
 * Identifies a plot text by pairing an owner object with a numeric sub-id, and matches two ids by
 * comparing both parts.
 */
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots {
	/// <summary>Identifies a text placed on a plot.</summary>
	internal class PlotTextId {
		public bool Equals (PlotTextId other) {
			// The == on object compares references, so two equal boxed values still count as
			// different owners.
			return other.objectId == objectId && other.internalId == internalId;
		}

		internal void setId (PlotTextId other) {
			objectId = other.objectId;
			internalId = other.internalId;
		}

		internal PlotTextId () {}

		internal PlotTextId (object objectId, double internalId) {
			this.objectId = objectId;
			this.internalId = internalId;
		}

		internal PlotTextId (PlotTextId other) {
			setId (other);
		}
		internal object objectId;
		internal double internalId;
	}
}
