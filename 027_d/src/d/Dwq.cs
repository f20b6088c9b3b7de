using System;
using GaltaVan.Diagnostics;
using GaltaVan.UI;

namespace d
{
    /// <summary>
    /// Moves a position towards a target with a limited speed.
    /// </summary>
    public class Dwq
    {
        private double speed;
        /// <summary>
        /// The position starts at the origin, so the first update measures its distance from (0,0)
        /// unless it is set first.
        /// </summary>
        private PointD lastPosition = new PointD(0,0);

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="speed"></param>
        public Dwq(double speed)
        {
            this.speed = speed;
        }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        public double Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        /// <summary>
        /// Gets or sets the last displayed position.
        /// </summary>
        public PointD LastPosition
        {
            get { return this.lastPosition; }
            set { this.lastPosition = value; }
        }

        /// <summary>
        /// Sets the last position.
        /// </summary>
        /// <param name="lastPosition"></param>
        public void SetLastPosition(PointD lastPosition)
        {
      
            this.lastPosition = lastPosition;
        }

        /// <summary>
        /// Updates the position in direction of newPos .
        /// </summary>
        /// <param name="newPos">Target position</param>
        public PointD UpdateLastPositionTowards(PointD newPos)
        {
           
            
            double xVisDir = newPos.X - this.lastPosition.X;
            double yVisDir = newPos.Y - this.lastPosition.Y;
            // The distance is the Euclidean distance from the last position to the target.
            double normWay = Math.Sqrt(xVisDir * xVisDir + yVisDir * yVisDir);

            // When the target is within speed of the last position, the position is left unchanged
            // rather than snapped to the target.
            if (normWay > speed)
            {
                // The position moves so that exactly speed remains between it and the target. For
                // example, with last (0,0), target (10,0) and speed 3, it moves 7 to (7,0).
                double waystay = normWay - speed;
                // This cannot divide by zero, because normWay is greater than speed here, and
                // speed is at least zero in the normal case.
                double normsource = 1.0 / normWay;

             
                double xVisDirU = xVisDir * normsource;
                double yVisDirU = yVisDir * normsource;
             

                double xVisPos = this.lastPosition.X + xVisDirU * waystay;
                double yVisPos = this.lastPosition.Y + yVisDirU * waystay;
                


                this.lastPosition = new PointD(xVisPos, yVisPos);
            }
            return this.lastPosition;
        }


        /// <summary>
        /// Abounds the position in direction of offset .
        /// </summary>
        /// <param name="delta">The offset to move by</param>
        public void AboundPosition(PointD delta)
        {
            // The offset is added directly, with no limit on distance and no reference to speed.
            lastPosition = new PointD(lastPosition.X + delta.X,
                lastPosition.Y + delta.Y);

        } 

    }
}
