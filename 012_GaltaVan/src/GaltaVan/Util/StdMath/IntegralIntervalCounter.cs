/*
 * Splits a number range into elementary intervals and tracks, for each one, the net signed
 * coverage and how many segments covered it, then reports the intervals whose net count is zero.
 * The intervals form a sorted doubly linked list between headInterval at -infinity and endInterval
 * at +infinity. beginCount fixes the range and resets the list to one interval spanning it.
 * addInterval and the addCurve overloads clip segments to the range, join touching same-sign
 * segments in a pending slot, and then splice them into the list. The getters lazily run endCount,
 * which picks the result intervals.
 */
using System;

using GaltaVan.Util.StdMath.Function;

namespace GaltaVan.Util.StdMath {

	public class IntegralIntervalCounter {

		private IncrementalVectorScanner vectorScanner=new IncrementalVectorScanner();

		private Interval headInterval=new Interval();
		private Interval endInterval=new Interval();
		private bool flippedRange;
		private double rangeLeft;
		private double rangeRight;
		
		private bool isIntervalPending;
		private double pendingIntervalLeft;
		private double pendingIntervalRight;
		private bool pendingIntervalNegative;
		private Interval[] intervalPool=new Interval[0];
		private int nAllocatedIntervals;
		private Interval[] freeIntervals=new Interval[0]; 
		private int nFreeIntervals;
			
		private bool isCountInProgress;
		private int nSelectedIntervals;
		private Interval[] selectedIntervals=new Interval[0];
		/// <summary>
		/// When true, an interval is reported only if at least one segment covered it, and a merge
		/// also needs equal lineCount.
		/// </summary>
		private bool countLines=true;

		public IntegralIntervalCounter(bool countLines) {
			this.countLines=countLines;

			headInterval.end=headInterval.start=double.NegativeInfinity;

			endInterval.start=endInterval.end=double.PositiveInfinity;

			beginCount();
		}

		/// <summary>
		/// Freed intervals are reused first, then pool slots; the pool grows to n*2+5 with fresh
		/// Interval objects. beginCount rewinds both counters, so earlier objects get reused.
		/// </summary>
		private Interval allocateInterval() {
			if (nFreeIntervals>0) {
				return freeIntervals[--nFreeIntervals];
			}
			
			if (nAllocatedIntervals>=intervalPool.Length) {
				int newSize=nAllocatedIntervals*2+5;
				Interval[] newIntervalArray=new Interval[newSize];
				for (int i=0;i<nAllocatedIntervals;i++)
					newIntervalArray[i]=intervalPool[i];
				for (int i=nAllocatedIntervals;i<newSize;i++) {
					newIntervalArray[i]=new Interval();
				}
				intervalPool=newIntervalArray;
			}

			return intervalPool[nAllocatedIntervals++];
		}
		
		private void freeInterval(Interval interval) {
			if (nFreeIntervals>=freeIntervals.Length)
				freeIntervals=(Interval[])MemUtilities.realloc(freeIntervals);
			freeIntervals[nFreeIntervals++]=interval;
		}
		
		/// <summary>
		/// Absorbs the predecessor when the two touch and carry the same counts, which keeps
		/// needless breaks out of the list; the predecessor goes to the free list.
		/// </summary>
		private void tryToMerge(Interval interval) {
			Interval prevInterval=interval.prevInterval;
			
			if (prevInterval.directionCount==interval.directionCount) {
				if (!countLines || prevInterval.lineCount==interval.lineCount) {
					if (interval.start==prevInterval.end) {
						interval.prevInterval=prevInterval.prevInterval;
						interval.prevInterval.nextInterval=interval;
					
						interval.start=prevInterval.start;
					
						freeInterval(prevInterval);
					}
				}
			}
		}
		
		private void addRegularInterval(double left, double right, bool negative) {

			// With a reversed range the stored bounds are still ordered, so the direction is
			// inverted here instead.
			if (flippedRange) {
				negative=!negative;
			}
			
			int deltaCount=(negative ? -1: +1);
					
			Interval currInterval=headInterval.nextInterval;
			
			// Finds the first interval ending after left; the +infinity end of endInterval stops
			// the scan.
			while (currInterval.end<=left) {
				currInterval=currInterval.nextInterval;
			}
			
			
			// left falls inside this interval, so a copy is linked in before it to keep the
			// uncovered part [start,left), and the original now begins at left.
			if (left>currInterval.start) {
				Interval newInterval=allocateInterval();
				newInterval.Set(currInterval);
			
				newInterval.nextInterval=currInterval;
				newInterval.prevInterval.nextInterval=newInterval;
				currInterval.prevInterval=newInterval;

				newInterval.end=left;
				currInterval.start=left;
			}
			
			// Each interval lying wholly inside [left,right] gets the signed delta and one more
			// line, merging backwards as the loop goes.
			while (right>=currInterval.end) {
				currInterval.directionCount+=deltaCount;
				currInterval.lineCount++;
	
				Interval prevCurrInterval=currInterval;
				currInterval=currInterval.nextInterval;
			
				tryToMerge(prevCurrInterval);
			}
			
			// right falls inside, so the original becomes the covered part ending at right and a
			// copy after it keeps the rest unchanged. E.g. [0,10] with counts 0, after adding
			// [2,5], becomes [0,2] 0, [2,5] +1, [5,10] 0.
			if (right>currInterval.start) {
				Interval newInterval=allocateInterval();
				newInterval.Set(currInterval);
			
				newInterval.prevInterval=currInterval;
				newInterval.nextInterval.prevInterval=newInterval;
				currInterval.nextInterval=newInterval;;

				newInterval.start=right;
				currInterval.end=right;
				currInterval.directionCount+=deltaCount;
				currInterval.lineCount++;
			}
			

			tryToMerge(currInterval);
		}
		
		private void flushPendingInterval() {
			if (!isIntervalPending)
				return;
			
			addRegularInterval(pendingIntervalLeft, pendingIntervalRight, pendingIntervalNegative); 

			isIntervalPending=false;
		}
		
		private void addPendingInterval(double left, double right, bool negative) {
			isCountInProgress=true;
			bool mergeSuccess=false;
			
			// Touching same-sign segments are joined so that a run of curve points becomes one
			// list update; e.g. [0,2] followed by [2,5] leaves pending [0,5].
			if (isIntervalPending && negative==pendingIntervalNegative) {
				if (left==pendingIntervalRight) {
					pendingIntervalRight=right;
					mergeSuccess=true;
				}
				if (right==pendingIntervalLeft) {
					pendingIntervalLeft=left;
					mergeSuccess=true;
				}
			}
			
			if (!mergeSuccess) {
				flushPendingInterval();
				pendingIntervalLeft=left;
				pendingIntervalRight=right;
				pendingIntervalNegative=negative;
				isIntervalPending=true;
			}
		}
		
		public void addInterval(double from, double to, bool negative) {
			// Reversed endpoints are swapped and the sign flipped, so [5,2] positive counts as
			// [2,5] negative.
			if (from>to) {
				addInterval(to,from,!negative);
				return;
			}

			// Segments wholly outside the range are dropped, and the rest are clipped to it.
			if (to<=rangeLeft)
				return;
			if (from>=rangeRight)
				return;
			if (from<rangeLeft)
				from=rangeLeft;
			if (to>rangeRight)
				to=rangeRight;
			addPendingInterval(from,to,negative);
		}
		
		public void addCurve(IDoubleVector xVector, bool negative, IBoolVector ignoreVector, IBoolVector connectVector, bool isIncremental) {
			int n=xVector.Count;
			
			// The optional ignore and connect flags must line up one-to-one with the points.
			if ((ignoreVector!=null && n!=ignoreVector.Count) ||
				(connectVector!=null && n!=connectVector.Count))
				throw new CalculationFailedException("Vectors must be of same size");
			
			
			if (!isIncremental) {
				bool hasPrev=false;
				double prevX=0;
				bool connectWithPrev=false;
				for (int i=0;i<n;i++) {
					bool valid=true;
					
					if (ignoreVector!=null)
						valid=!ignoreVector[i];
				
					// Ignored points are skipped. A segment joins the current point to the
					// previous kept point unless a false connect flag came between them.
					if (valid) {
						double currX=xVector[i];
						if (hasPrev) {
							if (connectWithPrev)
								addInterval(prevX, currX, negative);
						}
						prevX=currX;
						hasPrev=true;
						connectWithPrev=true;
					}
					
					// We assume that if there's a pair of points the might be connected, this will
					// determined by their connect-flags
					if (connectVector!=null && !connectVector[i])
						connectWithPrev=false;
				}
			}
			else {
				vectorScanner.setVector(xVector);
			
				// Incremental mode starts near rangeLeft instead of at the first point, using the
				// index findLastLower returns, or 0 when that is negative; an empty vector adds
				// nothing.
				int prevIndex=vectorScanner.findLastLower(rangeLeft);
				if (prevIndex<0) {
					prevIndex=0;
					if (prevIndex>=n)
						return;
				}
				
				bool connectWithPrev=true;
				if (connectVector!=null) // Handle connectedness between prevIndex and prevIndex+1
					if (!connectVector[prevIndex])
						connectWithPrev=false;
	
				int validPrevIndex=prevIndex;
				// Steps back over ignored points to the nearest kept one; if index 0 is ignored as
				// well, the first segment is not added.
				if (ignoreVector!=null) {
					int testPrev=validPrevIndex;
					while (true) {
						bool valid=ignoreVector[testPrev];
						if (!valid)
							break;
						
						if (valid) {
							if (testPrev<=0) {
								connectWithPrev=false;
								break;
							}
							--testPrev;
							continue;
						}
					}
					validPrevIndex=testPrev;
				}
				
				double prevX=xVector[validPrevIndex];
				if (rangeLeft>prevX)
					prevX=rangeLeft;
				int index=prevIndex;
				while (true) {
					++index;
					if (index>=xVector.Count)
						return;
					bool valid=true;
					
					if (ignoreVector!=null && ignoreVector[index])
						valid=false;

					if (valid) {
					
						double currX=xVector[index];
					
						double from=prevX;
						double to=currX;
						// Segments go straight to the pending slot, clipped at rangeRight, and the
						// scan stops once a segment reaches rangeRight, so later points are never
						// read.
						if (currX>rangeRight)
							to=rangeRight; 
						if (connectWithPrev)
							addPendingInterval(from, to, negative);
					
						if (to>=rangeRight)
							return;
						
						prevX=currX;
						connectWithPrev=true;
					}
					
					if (connectVector!=null) {
						if (!connectVector[index])
							connectWithPrev=false;
					}
				}
			}
		}

		public void addCurve(IDoubleVector xVector, bool negative, IBoolVector ignoreVector, IBoolVector connectVector) {
			addCurve(xVector, negative, ignoreVector, connectVector, false);
		}

		public void addCurve(IDoubleVector xVector, bool negative, bool isIncremental) {
			addCurve(xVector, negative, null, null, isIncremental);
		}

		public void addCurve(IDoubleVector xVector, bool negative) {
			addCurve(xVector, negative, false);
		}
		
		public void addCurve(SimpleFunction simpleFunction, bool negative) {
			
			// Each interval the function reports over the range is added as a segment, and
			// addInterval clips it.
			foreach (SimpleFunction.Interval interval in simpleFunction.getIntervalsOverSpan(rangeLeft, rangeRight)) {
				addInterval(interval.MinX, interval.MaxX, negative);
			}
		}
		
		public void beginCount(double from, double to) {
           
			// from > to is stored as an ordered range with flippedRange set, so later segments
			// count with inverted sign.
			flippedRange=(to<from);
			
			rangeLeft=flippedRange ? to : from;
			rangeRight=flippedRange ? from : to;

			// Rewinding the pools reuses Interval objects, so the results of the previous count
			// are overwritten.
			nAllocatedIntervals=0;
			nFreeIntervals=0;
			isIntervalPending=false;
			
			Interval interval1=allocateInterval();
			interval1.start=rangeLeft;
			interval1.end=rangeRight;
			interval1.directionCount=0;
			interval1.lineCount=0;
			
			interval1.prevInterval=headInterval;
			interval1.nextInterval=endInterval;

			headInterval.nextInterval=interval1;
			endInterval.prevInterval=interval1;
			
			isCountInProgress=true;
		}

		public void beginCount() {
			beginCount(double.NegativeInfinity, double.PositiveInfinity);
		}
		
		public void endCount() {
			if (!isCountInProgress)
				return;
			if (isIntervalPending)
				flushPendingInterval();
			
			nSelectedIntervals=0;
			for (Interval interval=headInterval.nextInterval;interval!=endInterval;interval=interval.nextInterval) {
				// An interval qualifies when its signed count nets to zero. E.g. over range
				// [0,10], adding [0,10] positive and then [5,10] negative gives [0,5] at +1 and
				// [5,10] at 0 over two lines, so only [5,10] is selected; without countLines,
				// uncovered stretches would qualify as well.
				bool ok=interval.directionCount==0;
				
				if (countLines)
					ok&=interval.lineCount>0;
				
				if (ok) {
					if (nSelectedIntervals>=selectedIntervals.Length)
						selectedIntervals=(Interval[])MemUtilities.realloc(selectedIntervals);
					selectedIntervals[nSelectedIntervals++]=interval;
				}
			}
			
			isCountInProgress=false;
		}


		/// <summary>
		/// Reading results first finishes any count in progress; indexes must stay below
		/// getNumIntervals.
		/// </summary>
		public int getNumIntervals() {
			if (isCountInProgress)
				endCount();
			return nSelectedIntervals;
		}

		public double getIntervalStart(int index) {
			if (isCountInProgress)
				endCount();
			return selectedIntervals[index].start;
		}

		public double getIntervalEnd(int index) {
			if (isCountInProgress)
				endCount();
			return selectedIntervals[index].end;
		}

		private sealed class Interval
		{
			internal Interval prevInterval;
			internal double start;
			internal int directionCount;
			internal int lineCount;
			
			internal double end;
			internal Interval nextInterval;

			internal void Set(Interval src)
			{
				this.prevInterval=src.prevInterval;
				this.start=src.start;
				this.directionCount=src.directionCount;
				this.lineCount=src.lineCount;
			
				this.end=src.end;
				this.nextInterval=src.nextInterval;
			}
		}
	}
}
