/*
 * Abstract base for a value mapping tied to an owning axis. Derived classes supply the geometry,
 * scaling, evaluation, snapshot and equality. The base stores the start and end trackers and
 * widens the owner's range with them. A reference count removes the mapping from the owner once it
 * is released.
 */
using System;
using PlotCore;

namespace Plots
{
	public abstract class Parameter
	{
		private ScalarAxisBase owner;
		private ExtremaTracker start;
		private ExtremaTracker end;
		public abstract int Geometry
		{
			get;
		}
		public abstract double Scale( double value );
		public abstract double Evaluate( double value );
		public abstract AxisRange GetSnapshot();
		public abstract bool Equals(Parameter other);

		/// <summary>
		/// Starts at one, so the creator already holds a reference.
		/// </summary>
		private int refCount = 1;

		protected Parameter(ScalarAxisBase owner)
		{
			this.owner = owner;
		}
		public ScalarAxisBase Owner
		{
			get
			{
				return this.owner;
			}
		}

		protected internal ExtremaTracker Start
		{
			get
			{
				return this.start;
			}
		}
		protected internal ExtremaTracker End
		{
			get
			{
				return this.end;
			}
		}

		public int EvaluateIndex( double value )
		{
			// Math.Floor rounds toward negative infinity, so an evaluation of -0.5 yields index -1
			// rather than 0.
			return (int)Math.Floor(this.Evaluate(value));
		}

		public virtual void SetRange(ExtremaTracker start, ExtremaTracker end)
		{
			this.start = start;
			this.end = end;
			this.Owner.UnionRange(start, end);
		}

		public virtual void SetValue( double value )
		{
			this.Owner.SetDataScale(value);
		}

		public void AddRef()
		{
			this.refCount++;
		}

		public void Release()
		{
			this.refCount--;
			// Destroy runs only on the exact drop to zero; later Release calls go negative without
			// running it again.
			if (this.refCount == 0)
			{
				this.Destroy();
			}
		}
		public override bool Equals( object obj )
		{
			// A non-Parameter argument arrives as null, so the abstract overload must accept null.
			return this.Equals(obj as Parameter);
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		protected virtual void Destroy()
		{
			this.Owner.RemoveTick(this);
		}
	}
}
