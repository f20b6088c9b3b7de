/*
 * Records a region as a linked chain of combine steps over rectangles, native region handles and
 * other regions' chains, and evaluates it on demand. GetHRgn folds the chain into a native region
 * for a scale and offset and caches the handle until the parameters change, a step is appended or
 * the region is disposed. ToRegion folds the chain into an unscaled GDI+ Region. Clone and the
 * overloads taking another GdiRegion share chains, with isShared making Append copy first, and
 * every HandleOp and NestedOp holds its own references on the handles it reaches.
 */
using System;
using System.Drawing;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;



namespace GaltaVan.Drawing
{
    public sealed class GdiRegion : ICloneable, IDisposable
    {
        /// <summary>
        /// Replace makes the operand the running result; every other kind combines the operand with
        /// the result of the earlier steps.
        /// </summary>
        private enum CombineKind
        {
            Replace,
            Union,
            Intersect,
            Complement,
            Exclude,
            Xor
        }

        private abstract class RegionOp
        {
            internal CombineKind Kind;

            internal RegionOp Next;

            internal abstract RegionOp Copy();

            protected RegionOp(CombineKind kind)
			{
				Kind = kind;
			}
        }

        private sealed class RectOp : RegionOp
        {
            internal RectangleF Rect;

            internal RectOp(RectangleF rect, CombineKind kind) : base(kind)
			{
				Rect = rect;
			}

            /// <summary>
            /// Copies this step and, recursively, every later one, so the recursion depth follows
            /// the chain length.
            /// </summary>
            internal override RegionOp Copy()
			{
				RectOp copy = new RectOp(Rect, Kind);
				if (Next != null)
				{
					copy.Next = Next.Copy();
				}
				return copy;
			}
        }

        /// <summary>
        /// Inner points at another region's chain rather than at a copy; that region is marked
        /// shared so it copies before relinking.
        /// </summary>
        private sealed class NestedOp : RegionOp
        {
            internal RegionOp Inner;

            internal NestedOp(RegionOp inner, CombineKind kind) : base(kind)
			{
				Inner = inner;
				// Like a HandleOp, every NestedOp holds its own reference on each handle that the
				// nested chain reaches, and Dispose releases them.
				ReferenceHandles(inner, true);
			}

            internal override RegionOp Copy()
			{
				NestedOp copy = new NestedOp(Inner, Kind);
				if (Next != null)
				{
					copy.Next = Next.Copy();
				}
				return copy;
			}
        }

        private sealed class HandleOp : RegionOp
        {
            internal GdiHandle Handle;

            /// <summary>
            /// Takes a reference of its own; the caller still owns its own reference and must
            /// release it.
            /// </summary>
            internal HandleOp(GdiHandle handle, CombineKind kind) : base(kind)
			{
				Handle = handle;
				handle.AddReference();
			}

            internal override RegionOp Copy()
			{
				HandleOp copy = new HandleOp(Handle, Kind);
				if (Next != null)
				{
					copy.Next = Next.Copy();
				}
				return copy;
			}
        }

        private RegionOp head;

        private RegionOp tail;

        /// <summary>
        /// Set while another instance or a NestedOp may point at this chain, so Append must copy
        /// instead of relinking nodes.
        /// </summary>
        private bool isShared;

        /// <summary>
        /// Handle from the last GetHRgn, kept with the scale and offsets it was built for; this
        /// instance holds one reference on it.
        /// </summary>
        private GdiHandle cachedHandle;

        private float cachedScale;

        private float cachedOffsetX;

        private float cachedOffsetY;

        public GdiRegion()
		{
		}

        public GdiRegion(RectangleF rect)
		{
			Append(new RectOp(rect, CombineKind.Replace));
		}

        public GdiRegion(Rectangle rect)
		{
			Append(new RectOp(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height), CombineKind.Replace));
		}

        internal GdiRegion(GdiHandle handle)
		{
			Append(new HandleOp(handle, CombineKind.Replace));
		}

        /// <summary>
        /// Both sides become shared, so whichever one appends first copies the chain. One reference
        /// is added per handle the chain reaches, matching what this copy's Dispose releases, and
        /// the cached handle gets one more as well.
        /// </summary>
        private GdiRegion(GdiRegion source)
		{
			source.isShared = true;
			isShared = true;
			head = source.head;
			tail = source.tail;
			for (RegionOp op = head; op != null; op = op.Next)
			{
				if (op is HandleOp)
				{
					((HandleOp)op).Handle.AddReference();
				}
				else if (op is NestedOp)
				{
					ReferenceHandles(((NestedOp)op).Inner, true);
				}
			}
			cachedHandle = source.cachedHandle;
			if (cachedHandle != null)
			{
				cachedHandle.AddReference();
			}
			cachedScale = source.cachedScale;
			cachedOffsetX = source.cachedOffsetX;
			cachedOffsetY = source.cachedOffsetY;
		}

        /// <summary>
        /// Copies the given region into a new handle, so the caller keeps ownership of
        /// regionHandle. The copy's count is 1 at creation, 2 when the HandleOp adds its reference,
        /// then 1 again when the creator's reference is dropped, leaving the region as sole owner.
        /// </summary>
        public static GdiRegion FromHrgn(IntPtr regionHandle)
		{
			IntPtr copyHandle = Gdi.CreateRectRgn(0, 0, 0, 0);
			Gdi.CombineRgn(copyHandle, regionHandle, IntPtr.Zero, 5);
			GdiHandle handle = new GdiHandle(copyHandle);
			GdiRegion builder = new GdiRegion(handle);
			handle.RemoveReference();
			return builder;
		}

        /// <summary>
        /// Adds or removes one reference per HandleOp in the chain, recursing into nested chains,
        /// so a holder takes or gives up a whole chain at once.
        /// </summary>
        private static void ReferenceHandles(RegionOp chain, bool add)
		{
			for (RegionOp op = chain; op != null; op = op.Next)
			{
				if (op is HandleOp)
				{
					if (add)
					{
						((HandleOp)op).Handle.AddReference();
					}
					else
					{
						((HandleOp)op).Handle.RemoveReference();
					}
				}
				else if (op is NestedOp)
				{
					ReferenceHandles(((NestedOp)op).Inner, add);
				}
			}
		}

        /// <summary>
        /// Needs a non-null head; leaves tail on the last node.
        /// </summary>
        private void FindTail()
		{
			RegionOp op = head;
			for (;;)
			{
				tail = op;
				op = op.Next;
                if (op == null)
                {
                    break;
                }
			}
		}

        /// <summary>
        /// Any change makes the cached handle stale, so it is released first and the next GetHRgn
        /// rebuilds it.
        /// </summary>
        private void Append(RegionOp op)
		{
			if (cachedHandle != null)
			{
				cachedHandle.RemoveReference();
				cachedHandle = null;
			}
			if (tail != null)
			{
				if (isShared)
				{
					// Copy-on-write: the chain is copied before the tail is linked, so other
					// builders sharing the old chain are not changed. The copy holds its own
					// references, so this builder's references on the old chain are released.
					RegionOp shared = head;
					head = head.Copy();
					ReferenceHandles(shared, false);
					FindTail();
				}
				tail.Next = op;
				tail = op;
			}
			else
			{
				head = (tail = op);
			}
			isShared = false;
		}

        public void Intersect(RectangleF rect)
		{
			Append(new RectOp(rect, CombineKind.Intersect));
		}

        public void Intersect(Rectangle rect)
		{
			Append(new RectOp(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height), CombineKind.Intersect));
		}

        /// <summary>
        /// other is marked shared because the NestedOp now points at its chain, so a later append
        /// to other copies rather than changing what this region nests. An empty other nests a null
        /// chain, which evaluates as unbounded.
        /// </summary>
        public void Intersect(GdiRegion other)
		{
			other.isShared = true;
			Append(new NestedOp(other.head, CombineKind.Intersect));
		}

        public void Union(RectangleF rect)
		{
			Append(new RectOp(rect, CombineKind.Union));
		}

        public void Union(Rectangle rect)
		{
			Append(new RectOp(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height), CombineKind.Union));
		}

        public void Union(GdiRegion other)
		{
			other.isShared = true;
			Append(new NestedOp(other.head, CombineKind.Union));
		}

        public void Exclude(RectangleF rect)
		{
			Append(new RectOp(rect, CombineKind.Exclude));
		}

        public void Exclude(Rectangle rect)
		{
			Append(new RectOp(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height), CombineKind.Exclude));
		}

        public void Exclude(GdiRegion other)
		{
			other.isShared = true;
			Append(new NestedOp(other.head, CombineKind.Exclude));
		}

        public void Complement(RectangleF rect)
		{
			Append(new RectOp(rect, CombineKind.Complement));
		}

        public void Complement(Rectangle rect)
		{
			Append(new RectOp(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height), CombineKind.Complement));
		}

        public void Complement(GdiRegion other)
		{
			other.isShared = true;
			Append(new NestedOp(other.head, CombineKind.Complement));
		}

        public void Xor(RectangleF rect)
		{
			Append(new RectOp(rect, CombineKind.Xor));
		}

        public void Xor(Rectangle rect)
		{
			Append(new RectOp(new RectangleF(rect.X, rect.Y, rect.Width, rect.Height), CombineKind.Xor));
		}

        public void Xor(GdiRegion other)
		{
			other.isShared = true;
			Append(new NestedOp(other.head, CombineKind.Xor));
		}

        /// <summary>
        /// An empty chain, including one cleared by Dispose, evaluates to the unbounded region in
        /// both builders.
        /// </summary>
        public bool IsInfinite
		{
			get
			{
				return head == null;
			}
		}

        /// <summary>
        /// Returns a new handle with one reference that the caller owns. Rectangle edges are
        /// scaled, offset and rounded up: Left 0.3 at scale 2 and offset 10 gives ceil(10.6) = 11.
        /// Nested chains use the same cached scale and offsets.
        /// </summary>
        private GdiHandle CreateHandle(RegionOp op)
		{
			GdiHandle result;
			if (op is NestedOp)
			{
				result = BuildHandle(((NestedOp)op).Inner);
				return result;
			}
			if (op is RectOp)
			{
				RectangleF rect = ((RectOp)op).Rect;
				Rectangle rectangle = Rectangle.FromLTRB((int)Math.Ceiling(rect.Left * cachedScale + cachedOffsetX), (int)Math.Ceiling(rect.Top * cachedScale + cachedOffsetY), (int)Math.Ceiling(rect.Right * cachedScale + cachedOffsetX), (int)Math.Ceiling(rect.Bottom * cachedScale + cachedOffsetY));
				IntPtr regionHandle = Gdi.CreateRectRgn(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
				result = new GdiHandle(regionHandle);
				return result;
			}
			// A copy with combine mode 5, because BuildHandle combines into the handle it gets.
			result = new GdiHandle(Gdi.CreateRectRgn(0, 0, 0, 0));
			Gdi.CombineRgn(result.Handle, ((HandleOp)op).Handle.Handle, IntPtr.Zero, 5);
			return result;
		}

        /// <summary>
        /// Folds the chain left to right, with a null result standing for the unbounded region.
        /// Intersect on null takes the operand, Union on null stays unbounded, and Exclude on null
        /// starts from the full signed 16-bit coordinate rectangle. Every operand is released once
        /// it has been combined.
        /// </summary>
        private GdiHandle BuildHandle(RegionOp chain)
		{
			GdiHandle result = null;
			for (RegionOp op = chain; op != null; op = op.Next)
			{
				if (op.Kind == CombineKind.Intersect)
				{
					GdiHandle operand = CreateHandle(op);
					if (result != null)
					{
						Gdi.CombineRgn(result.Handle, result.Handle, operand.Handle, 1);
						operand.RemoveReference();
						continue;
					}
					result = operand;
					continue;
				}
				else
				{
					if (op.Kind == CombineKind.Union)
					{
						if (result == null)
						{
							continue;
						}
						GdiHandle operand = CreateHandle(op);
						Gdi.CombineRgn(result.Handle, result.Handle, operand.Handle, 2);
						operand.RemoveReference();
						continue;
					}
					else if (op.Kind == CombineKind.Xor)
					{
						if (result != null)
						{
							GdiHandle operand = CreateHandle(op);
							Gdi.CombineRgn(result.Handle, result.Handle, operand.Handle, 3);
							operand.RemoveReference();
							continue;
						}
						result = new GdiHandle(Gdi.CreateRectRgn(0, 0, 0, 0));
						continue;
					}
					else if (op.Kind == CombineKind.Complement)
					{
						if (result != null)
						{
							GdiHandle operand = CreateHandle(op);
							// Complement passes operand and result in swapped order compared with
							// Exclude, with the same mode.
							Gdi.CombineRgn(result.Handle, operand.Handle, result.Handle, 4);
							operand.RemoveReference();
							continue;
						}
						result = new GdiHandle(Gdi.CreateRectRgn(0, 0, 0, 0));
						continue;
					}
					else if (op.Kind == CombineKind.Exclude)
					{
						if (result == null)
						{
							result = new GdiHandle(Gdi.CreateRectRgn(-32768, -32768, 32767, 32767));
						}
						GdiHandle operand = CreateHandle(op);
						Gdi.CombineRgn(result.Handle, result.Handle, operand.Handle, 4);
						operand.RemoveReference();
						continue;
					}
				}
				// Replace makes the operand the running result.
				result = CreateHandle(op);
			}
			// An empty chain, or one made only of Union steps, yields the full-range rectangle.
			return result ?? new GdiHandle(Gdi.CreateRectRgn(-32768, -32768, 32767, 32767));
		}

        /// <summary>
        /// The returned handle belongs to the cache, so the caller must not delete it; it stays
        /// valid until a call with other parameters, an Append or Dispose. Repeat calls with equal
        /// parameters skip the rebuild.
        /// </summary>
        internal IntPtr GetHRgn(float scale, float offsetX, float offsetY)
		{
			if (cachedHandle == null || cachedScale != scale || cachedOffsetX != offsetX || cachedOffsetY != offsetY)
			{
				if (cachedHandle != null)
				{
					cachedHandle.RemoveReference();
				}
				// Stored before BuildHandle because CreateHandle reads them while transforming
				// rectangles.
				cachedScale = scale;
				cachedOffsetX = offsetX;
				cachedOffsetY = offsetY;
				cachedHandle = BuildHandle(head);
			}
			return cachedHandle.Handle;
		}

        /// <summary>
        /// GDI+ counterpart of CreateHandle; rectangles are used as given, without scale or offset.
        /// </summary>
        private Region CreateRegion(RegionOp op)
		{
			Region result;
			if (op is NestedOp)
			{
				result = BuildRegion(((NestedOp)op).Inner);
				return result;
			}
			if (op is RectOp)
			{
				RectangleF rect = ((RectOp)op).Rect;
				result = new Region(rect);
				return result;
			}
			result = Region.FromHrgn(((HandleOp)op).Handle.Handle);
			return result;
		}

        /// <summary>
        /// Mirrors BuildHandle step for step; new Region() is the infinite GDI+ region and stands
        /// in for the null result.
        /// </summary>
        private Region BuildRegion(RegionOp chain)
		{
			Region region = null;
			for (RegionOp op = chain; op != null; op = op.Next)
			{
				if (op.Kind == CombineKind.Intersect)
				{
					Region operand = CreateRegion(op);
					if (region != null)
					{
						region.Intersect(operand);
						operand.Dispose();
						continue;
					}
					region = operand;
					continue;
				}
				else
				{
					if (op.Kind == CombineKind.Union)
					{
						if (region == null)
						{
							continue;
						}
						Region operand = CreateRegion(op);
						region.Union(operand);
						operand.Dispose();
						continue;
					}
					else if (op.Kind == CombineKind.Xor)
					{
						if (region != null)
						{
							Region operand = CreateRegion(op);
							region.Xor(operand);
							operand.Dispose();
							continue;
						}
						region = new Region(new RectangleF(0f, 0f, 0f, 0f));
						continue;
					}
					else if (op.Kind == CombineKind.Complement)
					{
						if (region != null)
						{
							Region operand = CreateRegion(op);
							region.Complement(operand);
							operand.Dispose();
							continue;
						}
						region = new Region(new RectangleF(0f, 0f, 0f, 0f));
						continue;
					}
					else if (op.Kind == CombineKind.Exclude)
					{
						if (region == null)
						{
							region = new Region();
						}
						Region operand = CreateRegion(op);
						region.Exclude(operand);
						operand.Dispose();
						continue;
					}
				}
				region = CreateRegion(op);
			}
			return region ?? new Region();
		}

        internal Region ToRegion()
		{
			return BuildRegion(head);
		}

        public object Clone()
		{
			return new GdiRegion(this);
		}

        /// <summary>
        /// Releases the cached handle and the per-handle references the constructors took; clearing
        /// head and tail makes a second call release nothing and leaves the region reading as
        /// infinite.
        /// </summary>
        private void Dispose(bool disposing)
		{
			if (cachedHandle != null)
			{
				cachedHandle.RemoveReference();
				cachedHandle = null;
			}
			for (RegionOp op = head; op != null; op = op.Next)
			{
				if (op is HandleOp)
				{
					((HandleOp)op).Handle.RemoveReference();
				}
				else if (op is NestedOp)
				{
					ReferenceHandles(((NestedOp)op).Inner, false);
				}
			}
			head = null;
			tail = null;
		}

        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        ~GdiRegion()
		{
			Dispose(false);
		}
    }
}
