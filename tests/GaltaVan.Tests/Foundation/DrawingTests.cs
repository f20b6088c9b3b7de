/*
 * Tests the drawing helpers: scale conversion between physical units and pixels, combining and
 * cloning regions, and the handle references and shared entries that regions, pens and fonts hold.
 * Two helpers use reflection to read the private refCount field of a handle and the private entry
 * field of a pen or font, so those asserts depend on those field names.
 */
using System;
using System.Drawing;
using GaltaVan.Drawing;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class DrawingTests
	{
		[Fact]
		public void GraphicsScaleConvertsPhysicalUnitsToPixelsAndBack()
		{
			GraphicsScale screen = GraphicsScale.FromPixel(96);
			// At 96 pixels per inch, 72 points are one inch and so 96 pixels; the inverse call
			// turns 96 pixels back into one inch.
			Assert.Equal(96f, screen.Convert(72f, GraphicsUnit.Point), 3);
			Assert.Equal(1f, screen.ConvertPixelsTo(96f, GraphicsUnit.Inch), 3);
			// A page in points at scale 2: one page unit covers two points.
			GraphicsScale page = GraphicsScale.From(2f, GraphicsUnit.Point);
			// One inch is 72 points, and at two points per page unit that is 36 page units.
			Assert.Equal(36f, page.Convert(1f, GraphicsUnit.Inch), 3);
			Assert.Throws<ArgumentException>(() => GraphicsScale.From(1f, GraphicsUnit.Pixel));
			Assert.Throws<ArgumentException>(() => GraphicsScale.FromPixel(0f));
			Assert.Throws<InvalidOperationException>(() => new GraphicsScale().IsPixel);
		}

		[Fact]
		public void GdiRegionChainBuildsTheCombinedArea()
		{
			using (var region = new GdiRegion(new Rectangle(0, 0, 10, 10)))
			using (var hole = new GdiRegion(new Rectangle(0, 0, 5, 10)))
			{
				// After the left half is excluded and a separate square is added, the area is x 5
				// to 10 plus the 5 by 5 square at x 20, which the three point checks probe.
				region.Exclude(hole);
				region.Union(new Rectangle(20, 0, 5, 5));
				using (Region r = region.ToRegion())
				{
					Assert.True(r.IsVisible(7, 5));
					Assert.False(r.IsVisible(2, 5));
					Assert.True(r.IsVisible(22, 2));
				}
			}
		}

		[Fact]
		public void GdiRegionCloneIsNotChangedByLaterStepsOnTheSource()
		{
			using (var region = new GdiRegion(new Rectangle(0, 0, 10, 10)))
			{
				// Intersecting the source down to a 2 by 2 corner must leave the clone still
				// covering (8, 8).
				var copy = (GdiRegion)region.Clone();
				region.Intersect(new Rectangle(0, 0, 2, 2));
				using (Region r = copy.ToRegion())
					Assert.True(r.IsVisible(8, 8));
				using (Region r = region.ToRegion())
					Assert.False(r.IsVisible(8, 8));
				Assert.True(new GdiRegion().IsInfinite);
				copy.Dispose();
			}
		}

		[Fact]
		public void GdiRegionCombinedWithAHandleRegionKeepsTheHandleAfterThatRegionIsDisposed()
		{
			var handle = new GdiHandle(new IntPtr(1));
			var region = new GdiRegion(new Rectangle(0, 0, 10, 10));
			using (var other = new GdiRegion(handle))
				region.Intersect(other);
			// The creator's reference and the one the combined region holds.
			Assert.Equal(2, RefCountOf(handle));
			region.Dispose();
			Assert.Equal(1, RefCountOf(handle));
		}

		[Fact]
		public void GdiRegionCloneChangedAndBothDisposedReleaseTheirHandleReferences()
		{
			var handle = new GdiHandle(new IntPtr(1));
			// Region and clone both reference the handle; changing the clone with Union and then
			// disposing both must give back every reference they took.
			var region = new GdiRegion(handle);
			var copy = (GdiRegion)region.Clone();
			copy.Union(new Rectangle(0, 0, 5, 5));
			copy.Dispose();
			region.Dispose();
			// Only the creator's reference is left.
			Assert.Equal(1, RefCountOf(handle));
		}

		[Fact]
		public void HybridPenKeepsItsCachedPenUntilAPropertyReallyChanges()
		{
			using (var pen = new HybridPen(Color.Red, 2f))
			{
				Pen first = pen.GetPen();
				pen.Color = Color.Red;
				// Setting the colour to the value it already has keeps the cached pen; only the
				// width change makes a new one.
				Assert.Same(first, pen.GetPen());
				pen.Width = 3f;
				Pen second = pen.GetPen();
				Assert.NotSame(first, second);
				Assert.Equal(3f, second.Width);
				Assert.Equal(pen.StartCap, second.EndCap);
			}
		}

		[Fact]
		public void GdiPenAndFontDisposedTwiceLeaveTheirClonesTheSharedEntry()
		{
			var pen = new GdiPen(Color.Teal, 3f);
			var penClone = (GdiPen)pen.Clone();
			// Disposing twice must not release the shared entry a second time, because the clone
			// still uses it.
			pen.Dispose();
			pen.Dispose();
			// The clone still holds the entry, so a pen with the same settings shares it.
			using (var same = new GdiPen(Color.Teal, 3f))
				Assert.Same(EntryOf(penClone), EntryOf(same));
			penClone.Dispose();

			var font = new GdiFont(FontFamily.GenericSansSerif, 11f, FontStyle.Italic, GraphicsUnit.Point);
			var fontClone = (GdiFont)font.Clone();
			font.Dispose();
			font.Dispose();
			using (var same = new GdiFont(FontFamily.GenericSansSerif, 11f, FontStyle.Italic, GraphicsUnit.Point))
				Assert.Same(EntryOf(fontClone), EntryOf(same));
			fontClone.Dispose();
		}

		private static int RefCountOf(GdiHandle handle)
		{
			// Reads the private counter by reflection, so renaming that field breaks these tests
			// at run time.
			return (int)typeof(GdiHandle).GetField("refCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(handle);
		}

		private static object EntryOf(object owner)
		{
			return owner.GetType().GetField("entry", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
		}
	}
}
