/*
 * Keeps the smallest squared perpendicular distance from a fixed target to the segments streamed
 * into TrackClosestSegment, along with the index last passed to SetSegmentIndex. A segment counts
 * only when the target's perpendicular foot lies strictly between its ends, so zero-length
 * segments never count and closestIndex stays -1 if none qualifies.
 */
namespace App.Forking {
	public partial class XYCurve {
		
		private sealed class ClosestPointTracker : DoubleSegmentSink {
			internal int closestIndex;
			internal double closestDistanceSquared;
			PointD target;
			int currentIndex;
			public void SetSegmentIndex(int index){
				currentIndex=index;
			}
			public void TrackClosestSegment(double x1,double y1,double x2,double y2,bool valid1,bool valid2){
				double dx=target.n-x1;
				double dy=target.U-y1;
				double distSq=dx*dx+dy*dy;
				double sx=x2-x1;
				double sy=y2-y1;
				double lengthSq=sx*sx+sy*sy;
				if(lengthSq != 0){
					double dot=dx*sx+dy*sy;
					double projSq=(dot*dot)/lengthSq;
					if(projSq < lengthSq && dot>0){
						// Example: target (4,3) and segment (0,0)-(10,0) give distSq 25, dot 40,
						// projSq 16 and perpSq 9.
						double perpSq=distSq > projSq ? distSq-projSq : 0;
						if(perpSq < closestDistanceSquared){
							closestDistanceSquared=perpSq;
							closestIndex=currentIndex;
						}
					}
				}
			}
			internal ClosestPointTracker(PointD target){
				closestDistanceSquared=double.MaxValue;
				closestIndex=-1;
				this.target=target;
			}
		}
	}
}
