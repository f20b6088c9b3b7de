/*
 * Draws a tick label and tick line for each data point along one chart axis. Each point's
 * coordinate and text come from columns of a DataSource. GetBounds scans the points incrementally
 * to grow m_effectiveXRange and to classify the points as ascending, descending or unsorted.
 * HasVisibleData and the two drawing loops use that order to stop scanning once no later point can
 * fall inside m_diag's range. Every method that reads points calls JB on m_cat before reading and
 * JJ after, and point indices listed in m_invisis are skipped when drawing and measuring distance.
 * TickLabelsFactory reads a renderer's settings into a state object that can create another
 * TickLabels.
 */
using System;
using System.Drawing;
using System.Collections;

using GaltaVan;

using k;

namespace Charting
{
    /// <summary>
    /// Besides the display settings, this class keeps scan state: m_sortOrder, m_prevCoord,
    /// m_effectiveXRange and two change counters. GetBounds builds that state and SetDataSource
    /// resets it. The draw and hit-test loops trust only m_dataPointCount points, and they lower it
    /// to the current count when the source has shrunk.
    /// </summary>
    public class TickLabels : TickLabelsBase
    {
        public TickLabels(Scale a_owner, Axis a_xAxis, DataSource a_cat)
        {
            m_owner = a_owner;
            // m_diag is taken from the owner once here; Transform, every range lookup and every
            // position computation go through it.
            m_diag = a_owner.Gb();

            m_cat = a_cat;

            m_xAxis = a_xAxis;
            // With a null data source, InitializeIndices is not run, so the column indices keep
            // their defaults and m_dataPoint stays null until SetDataSource supplies a source.
            if (m_cat != null)
            {
                m_cat.Jp();
                InitializeIndices();
            }


            // Labels on the X axis start with orientation 900, which GenLabel and GenLine divide
            // by 10 (giving 90.0) before asking RichText for the rotated extent; other axes start
            // at 0 and are not rotated.
            m_format = a_xAxis == Axis.X ? 900 : 0;
            // m_label measures text when m_useRichText is set, so it must carry the same font and
            // orientation as the axis; SetFont and SetOrientation keep it in step later.
            m_label.setDefaultFont(m_font);
            m_label.setOrientation(m_format);
        }
        
        /// <summary>
        /// Builds the instance returned by TickLabelsFactory.CreateRenderer; only the field
        /// initializers and the base constructor run here.
        /// </summary>
        internal TickLabels(PaintContext a_serializer, TickLabelsFactory a_state)
            : base()
        {}

        public Scale GetScale() { return m_owner; }

        public ScaleTransformBase Transform
        {
            get { return m_diag; }
        }

        /// <summary>
        /// The lock object is created lazily, and only once ba is non-null; before that the method
        /// returns null, and PrepNode stores that null in node.r.w.
        /// </summary>
        public object GetSyncRoot()
        {
            if (m_syncRoot == null && ba != null)
                m_syncRoot = new object();

            return m_syncRoot;
        }

        /// <summary>
        /// Asked about its own axis the method returns true at once; for the other axis, the points
        /// are compared against m_diag's range.
        /// </summary>
        public override bool HasVisibleData(Axis a_axis)
        {
            if (m_xAxis == a_axis)
                return true;

            Interval r = m_diag.GetRange();

            double rangeMin = r.rN();
            double rangeMax = r.rb();

            // GetRange may return its ends in either order, so they are swapped to give rangeMin
            // <= rangeMax; GetDistance, DrawLabels and DrawLabelsAlongAxis do the same.
            if (rangeMin > rangeMax)
            {
                double temp = rangeMin;
                rangeMin = rangeMax;
                rangeMax = temp;
            }

            m_cat.JB();
 
            bool testPassed = false;
            bool inRange = true;

            // The loop stops at the first point inside the range. It also stops early when the
            // sort order proves no later point can be inside: a point above rangeMax in ascending
            // order (0), or below rangeMin in descending order (1). Unsorted (2) and empty (3)
            // scans visit every point.
            for (int i = 0; i < m_dataPointCount && !testPassed; ++i)
            {
                m_cat.W(i, m_dataPoint);

                double pointCoord = m_dataPoint.E[m_xValueCol].b;

                if (pointCoord < rangeMin)
                {
                    if (m_sortOrder == 1)
                        testPassed = true;
                }
                else if (pointCoord > rangeMax)
                {
                    if (m_sortOrder == 0)
                        testPassed = true;
                }
                else
                {
                    inRange = false;
                    testPassed = true;
                }
            }

            m_cat.JJ();

            return inRange;
        }

        /// <summary>
        /// Reacts only when asked about its own axis. It passes m_effectiveXRange as both arguments
        /// to ApplyRange, then passes m_prevCoord, the last coordinate GetBounds scanned, to
        /// SetZoom.
        /// </summary>
        protected internal override void Recalculate(Axis a_xAxis)
        {
            if (a_xAxis == m_xAxis)
            {
                m_diag.ApplyRange(m_effectiveXRange, m_effectiveXRange);
                m_diag.SetZoom(m_prevCoord);
            }
        }

        /// <summary>
        /// Returns an empty rectangle unless ba is set and the data changed since the previous
        /// call; in that case the scan state is brought up to date and ba.h is returned.
        /// </summary>
        public override RectangleF GetBounds()
        {
            if (ba == null)
                return new RectangleF();

            RectangleF rect = new RectangleF();

            m_cat.JB();

            // JG and JR are compared with the values stored at the end of the previous scan. Both
            // fields start at -1, so any non-negative value from JG forces the first scan.
            if (m_dataCategoryUnchanged < m_cat.JG() || m_diagramUnchanged < m_cat.JR())
            {
                // The data is required to regenerate the axis extent.
                if (m_dataCategoryUnchanged < m_cat.JG())
                {
                    // If a new data set is loaded, then we don't know 
                    // how many data points are new, so start from 0 in that case
                    m_sortOrder = 3; // No data
                    m_dataPointCount = 0;
                    m_effectiveXRange.Kz();
                }

                // When only JR advanced, scanning resumes after the points already seen. For
                // example, with 5 points seen before and Gm now 8, startFrom is 5: point 4 reseeds
                // m_prevCoord and points 5 to 7 are added.
                int count = m_cat.Gm();
                int startFrom = m_dataPointCount;

                // On a fresh scan, point 0 seeds m_prevCoord and comparisons begin at point 1;
                // with zero points, startFrom 1 exceeds count and nothing is read.
                if (startFrom == 0)
                    ++startFrom;

                if (startFrom <= count)
                {
                    m_cat.W(startFrom - 1, m_dataPoint);

                    m_prevCoord = m_dataPoint.E[m_xValueCol].b;

                    if (!m_effectiveXRange.g)
                        m_effectiveXRange.mn(m_prevCoord);

                    // Once the order becomes 2 (unsorted), it can never change back, but the scan
                    // continues so that the extent covers every point.
                    for (int i = startFrom; i < count; ++i)
                    {
                        m_cat.W(i, m_dataPoint);

                        double coord = m_dataPoint.E[m_xValueCol].b;

                        m_effectiveXRange.mn(coord);

                        // Order codes: 3 no direction yet, 0 ascending, 1 descending, 2 unsorted.
                        // Values 1, 2, 3 move the state from 3 to 0, and it stays 0; values 3, 2,
                        // 5 move it from 3 to 1 and then from 1 to 2. Equal neighbours leave it
                        // unchanged.
                        if (m_prevCoord < coord) // Currently ascending order
                        {
                            if (m_sortOrder == 3)
                                m_sortOrder = 0;
                            else if (m_sortOrder == 1)
                                m_sortOrder = 2;
                        }
                        else if (m_prevCoord > coord) // Currently descending order
                        {
                            if (m_sortOrder == 0)
                                m_sortOrder = 2;
                            else if (m_sortOrder == 3)
                                m_sortOrder = 1;
                        }

                        m_prevCoord = coord;
                    }
                }

                // Mark them as up to date.
                m_dataPointCount = m_cat.Gm();
                // Storing the current JG and JR values means the next call rescans only after one
                // of them increases.
                m_dataCategoryUnchanged = m_cat.JG();
                m_diagramUnchanged = m_cat.JR();

                // rect takes ba.h only on this changed path, so callers get a non-empty rectangle
                // only when a scan ran.
                rect = ba.h;
            }

            m_cat.JJ();

            return rect;
        }

        /// <summary>
        /// Returns the smallest gap along the axis direction (X for Axis.X, Y otherwise) between
        /// the mouse and any non-excluded point inside the range, or float.MaxValue when no such
        /// point exists.
        /// </summary>
        public override float GetDistance(Point mouse)
        {

            Interval r = m_diag.GetRange();

            double rangeMin = r.rN();
            double rangeMax = r.rb();

            if (rangeMin > rangeMax)
            {
                double temp = rangeMin;
                rangeMin = rangeMax;
                rangeMax = temp;
            }

            float distSquaredToAxis = float.MaxValue;

            m_cat.JB();

            // Lowering the count keeps the index loop within the source when it has shrunk since
            // GetBounds counted it; the lowered value also holds for later calls, and both drawing
            // loops do the same.
            m_dataPointCount = Math.Min(m_dataPointCount, m_cat.Gm());

            for (int i = 0; i < m_dataPointCount; ++i)
            {
                if (!FindVisi(i))
                {
                    m_cat.W(i, m_dataPoint);

                    double xCoord = m_dataPoint.E[m_xValueCol].b;

                    if (xCoord < rangeMin || xCoord > rangeMax)
                        continue;

                    // pos is the integer that m_diag.F returns for xCoord and is compared directly
                    // with the mouse coordinate; mouse.X 130 and pos 120 give a gap of 10.
                    int pos = m_diag.F(xCoord);

                    if (m_xAxis == Axis.X)
                    {
                        int deltaX = Math.Abs(mouse.X - pos);

                        if (deltaX < distSquaredToAxis)
                            distSquaredToAxis = deltaX;
                    }
                    else
                    {
                        int deltaY = Math.Abs(mouse.Y - pos);

                        if (deltaY < distSquaredToAxis)
                            distSquaredToAxis = deltaY;
                    }
                }
            }

            m_cat.JJ();

            return distSquaredToAxis;
        }

        /// <summary>
        /// Reads one point's coordinate with no range or exclusion check, so a_point must be a
        /// valid index for the source.
        /// </summary>
        public double GetValue(int a_point)
        {
            m_cat.JB();
            m_cat.W(a_point, m_dataPoint);
            double xCoord = m_dataPoint.E[m_xValueCol].b;
            m_cat.JJ();
            return xCoord;
        }

        // Axis Visibility

        internal void AddExcluded(int a_point)
        {
            // Duplicates are not checked, so an index can be listed more than once; RemoveExcluded
            // removes only the last occurrence on each call.
            m_invisis.Add(a_point);
        }

        internal void RemoveExcluded(int a_point)
        {
            int f = m_invisis.Count;

            while (--f >= 0)
                if ((int)m_invisis[f] == a_point)
                {
                    m_invisis.RemoveAt(f);
                    break;
                }
        }

        /// <summary>
        /// Searches m_invisis from the end; true means the index is in the excluded list, and
        /// callers skip that point.
        /// </summary>
        private bool FindVisi(int a_point)
        {
            int f = m_invisis.Count;

            while (--f >= 0)
                if ((int)m_invisis[f] == a_point)
                    return true;

            return false;
        }

        public bool IsBackgroundVisible(Color c)
        {
            return false;
        }


        /// <summary>
        /// Refills the shared node from the current settings at the start of each draw call, so
        /// setter changes take effect on the next draw; y becomes 1 for the X axis and 2 otherwise.
        /// </summary>
        private void PrepNode(LabelStyle node)
        {
            node.m = m_font;
            node.g = m_rotation;
            node.u = m_color;
            node.L = 0;
            node.y = m_xAxis == Axis.X ? 1 : 2;
            node.F = m_format;
            node.x = 12;
            node.r.w = GetSyncRoot();
            node.Y = m_useRichText;
        }

        /// <summary>
        /// Measures the label, sets the node's anchor O from the two alignments, and draws the tick
        /// line in one or two segments. Unless returnOnly is set, it then hands the node to ba.UR.
        /// </summary>
        private void GenLabel(T.Graphics a_graphics, double xCoord, float pos, 
            string label, LabelStyle node, bool returnOnly, bool useNative)
        {
            RectangleF extents = ba.N;
            Size size = new Size();
            
            IntPtr hdc;

            // Rich-text measuring needs the native handle from sX, which is handed back to fh
            // right after measuring; plain text is measured with rt and the font resolved for
            // ba.K.
            if (m_useRichText)
            {
                m_label.setText(label);
                hdc = a_graphics.sX();
                size = m_label.CalculateSize(hdc, 0);
                a_graphics.fh(hdc);
            }
            else
            {
                size = a_graphics.rt(label, m_font.GetFont(ba.K)).ToSize();
            }

            RectangleF diagRect = ba.h;

            int axisLines = 1;

            PointF axisLineP1 = new PointF();
            PointF axisLineP2 = new PointF();
            PointF axisMinorLineP1 = new PointF();
            PointF axisMinorLineP2 = new PointF();

            node.V = label;
            node.p = size.Width;
            node.r.k = xCoord;

            // On the X axis, the label's vertical anchor follows m_labelAlignV: Near at
            // extents.Bottom, Center midway, Far at extents.Top. A centred tick alignment splits
            // the tick into two segments that leave a gap the height of the label.
            if (m_xAxis == Axis.X)
            {
                if (m_format != 0)
                {
                    Rectangle temp = GaltaVan.UI.RichText.getRotatedSizeExtent(size, (double)m_format / 10.0);
                    size.Width = temp.Width;
                    size.Height = temp.Height;
                }

                switch (m_labelAlignV)
                {
                    case StringAlignment.Near:
                        node.O.X = pos;
                        node.O.Y = extents.Bottom;
                        
                        if (m_alignment == StringAlignment.Center)
                        {
                            axisLineP1 = new PointF(pos, diagRect.Bottom);
                            axisLineP2 = new PointF(pos, extents.Bottom);

                            axisMinorLineP1 = new PointF(pos, extents.Bottom - size.Height);
                            axisMinorLineP2 = new PointF(pos, diagRect.Top);
                            
                            axisLines = 2; 
                        }
                        break;

                    case StringAlignment.Center:
                        node.O.X = pos;
                        node.O.Y = (extents.Bottom + extents.Top) / 2;

                        // With extents.Top 100, extents.Bottom 140 and a label 20 high, the anchor
                        // is at 120, and the segments run from diagRect.Bottom to 130 and from 110
                        // to diagRect.Top.
                        if (m_alignment == StringAlignment.Center)
                        {
                            axisLineP1 = new PointF(pos, diagRect.Bottom);
                            axisLineP2 = new PointF(pos, (extents.Bottom + extents.Top + size.Height) / 2);

                            axisMinorLineP1 = new PointF(pos, (extents.Bottom + extents.Top - size.Height) / 2);
                            axisMinorLineP2 = new PointF(pos, diagRect.Top);

                            axisLines = 2; 
                        }
                        break;

                    case StringAlignment.Far:
                        node.O.X = pos;
                        node.O.Y = extents.Top;

                        if (m_alignment == StringAlignment.Center)
                        {
                            axisLineP1 = new PointF(pos, diagRect.Top);
                            axisLineP2 = new PointF(pos, extents.Top);

                            axisMinorLineP1 = new PointF(pos, extents.Top + size.Height);
                            axisMinorLineP2 = new PointF(pos, diagRect.Bottom);

                            axisLines = 2; 
                        }
                        break;
                }

                // Any tick alignment other than Center replaces the segments with one unbroken
                // line over the full diagram height.
                if (m_alignment != StringAlignment.Center)
                {
                    axisLineP1 = new PointF(pos, diagRect.Top);
                    axisLineP2 = new PointF(pos, diagRect.Bottom);
                }
            }
            else
            {
                // On other axes, the horizontal anchor follows m_alignment, and a single line
                // crosses diagRect at pos with no gap.
                switch (m_alignment)
                {
                    case StringAlignment.Near:
                        node.O.X = extents.Left;
                        node.O.Y = pos;
                        break;

                    case StringAlignment.Center:
                        node.O.X = (extents.Right + extents.Left) / 2;
                        node.O.Y = pos;
                        break;

                    case StringAlignment.Far:
                        node.O.X = extents.Right;
                        node.O.Y = pos;
                        break;
                }

                axisLineP1 = new PointF(diagRect.Left, pos);
                axisLineP2 = new PointF(diagRect.Right, pos);
            }

            // The managed path draws with m_pen through F; the native path builds a temporary pen
            // from m_pen.AB() and the ARGB value of m_pen.AU().
            if (!useNative)
            {
                a_graphics.F(m_pen, axisLineP1, axisLineP2);

                if (axisLines == 2)
                {
                    a_graphics.F(m_pen, axisMinorLineP1, axisMinorLineP2);
                }
            }
            else
            {
                IntPtr tempPen = NativeDrawing.Dv(0, (int)m_pen.AB(), ColorHelper.u(m_pen.AU().ToArgb()));
                IntPtr oldTemp = a_graphics.sX();

                // After drawing, the values returned by p and N are passed back to N and then p,
                // in reverse order; only then is the handle released with fh and tempPen passed to
                // G.
                IntPtr oldCap = NativeDrawing.p(oldTemp, tempPen);

                int oldCapInt = NativeDrawing.N(oldTemp, 7);

                NativeDrawing.W(oldTemp, (int)axisLineP1.X, (int)axisLineP1.Y, null);
                NativeDrawing.Dc(oldTemp, (int)axisLineP2.X, (int)axisLineP2.Y);

                if (axisLines == 2)
                {
                    NativeDrawing.W(oldTemp, (int)axisMinorLineP1.X, (int)axisMinorLineP1.Y, null);
                    NativeDrawing.Dc(oldTemp, (int)axisMinorLineP2.X, (int)axisMinorLineP2.Y);
                }

                NativeDrawing.N(oldTemp, oldCapInt);
                NativeDrawing.p(oldTemp, oldCap);

                a_graphics.fh(oldTemp);

                NativeDrawing.G(tempPen);
            }

            // The lines are drawn before this check, so with returnOnly set the tick still
            // appears, but the node is not passed to ba.UR.
            if (returnOnly)
                return;

            ba.UR(node, 0);
        }

        /// <summary>
        /// Draws only for the X axis and mirrors GenLabel with the alignment roles swapped: the
        /// case comes from m_alignment, and a gap is cut only when m_labelAlignV is Center.
        /// Measuring and drawing go through a_gridGraphics.
        /// </summary>
        private void GenLine(T.Graphics a_graphics, T.Graphics a_gridGraphics, double xCoord, 
            float pos, string label, LabelStyle node)
        {
            RectangleF extents = ba.N;
            RectangleF diagRect = ba.h;
            SizeF size;

            if (m_useRichText)
            {
                m_label.setText(label);

                IntPtr hdc = a_gridGraphics.sX();
                
                Size temp = m_label.CalculateSize(hdc, 0);
                
                size = new SizeF(temp.Width, temp.Height);

                a_gridGraphics.fh(hdc);
            }
            else
            {
                size = a_gridGraphics.rt(label, m_font.GetFont(ba.K));
            }

            if (m_xAxis == Axis.X)
            {
                if (m_format != 0)
                {
                    RectangleF newSize = GaltaVan.UI.RichText.GetRotatedSizeExtent(size, (double)(m_format / 10.0));
                    size.Width = newSize.Width;
                    size.Height = newSize.Height;
                }

                // Each case with a centred label makes two calls to a with T.Defaults.SS(), one on
                // each side of the label height. Near and Far use widths 5 and 4 starting at pos -
                // 2; Center uses width 0 at pos.
                switch (m_alignment)
                {
                    case StringAlignment.Near:
                        if (m_labelAlignV == StringAlignment.Center)
                        {
                            a_gridGraphics.a(global::T.Defaults.SS(), pos - 2, extents.Bottom, 5, diagRect.Bottom - extents.Bottom);
                            a_gridGraphics.a(global::T.Defaults.SS(), pos - 2, diagRect.Top, 5, 
                                extents.Bottom - size.Height - diagRect.Top);
                        }
                        break;

                    case StringAlignment.Center:
                        if (m_labelAlignV == StringAlignment.Center)
                        {
                            a_gridGraphics.a(global::T.Defaults.SS(), pos, (extents.Bottom + extents.Top + size.Height) / 2, 0, diagRect.Bottom - (extents.Bottom + extents.Top + size.Height) / 2);
                            a_gridGraphics.a(global::T.Defaults.SS(), pos, diagRect.Top, 0, (extents.Bottom + extents.Top - size.Height) / 2 - diagRect.Top);
                        }
                        break;

                    case StringAlignment.Far:
                        if (m_labelAlignV == StringAlignment.Center)
                        {
                            a_gridGraphics.a(global::T.Defaults.SS(), pos - 2, diagRect.Top, 4, extents.Top + size.Height - diagRect.Top);
                            a_gridGraphics.a(global::T.Defaults.SS(), pos - 2, extents.Top + size.Height, 4, diagRect.Bottom - (extents.Top + size.Height));
                        }
                        break;
                }

                // Without a centred label, the tick becomes one E call from (pos - 2,
                // diagRect.Top) to (pos + 2, diagRect.Bottom).
                if (m_labelAlignV != StringAlignment.Center)
                {
                    a_gridGraphics.E(m_pen, pos - 2, diagRect.Top, pos + 2, diagRect.Bottom);
                }
            }
        }

        /// <summary>
        /// Draws the tick for one point at a position the caller supplies, skipping range and
        /// exclusion checks; the label is read from m_labelCol and written into m_params, but the
        /// node is not passed to ba.UR.
        /// </summary>
        internal void DrawLabelAt(T.Graphics a_graphics, int pointIndex, double xCoord, 
            int pos, bool useNative)
        {
            if (ba == null)
                return;

            PrepNode(m_params);

            m_cat.JB();
            m_cat.W(pointIndex, m_dataPoint);
            // m_labelCol is the first column of kind B found by InitializeIndices, and its value
            // is cast directly to string.
            string label = (string)m_dataPoint.E[m_labelCol].s;
            GenLabel(a_graphics, xCoord, (float)pos, label, m_params, 
                true, useNative);
            m_cat.JJ();
        }

        
        /// <summary>
        /// Walks the points in index order, skipping excluded points and points outside m_diag's
        /// range, and calls GenLabel for each remaining point.
        /// </summary>
        public override void DrawLabels(T.Graphics a_graphics, RectangleF a_extent)
        {
            if (ba == null)
                return;

            PrepNode(m_params);

            Interval r = m_diag.GetRange();

            double rangeMin = r.rN();
            double rangeMax = r.rb();

            if (rangeMin > rangeMax)
            {
                double temp = rangeMin;
                rangeMin = rangeMax;
                rangeMax = temp;
            }

            m_cat.JB();

            m_dataPointCount = Math.Min(m_dataPointCount, m_cat.Gm());
            
            for (int i = 0; i < m_dataPointCount; ++i)
            {
                if (FindVisi(i))
                    continue;

                m_cat.W(i, m_dataPoint);

                double xCoord = m_dataPoint.E[m_xValueCol].b;

                string label = (string)m_dataPoint.E[m_labelCol].s;

                // Out-of-range points are skipped, and the loop ends once the sort order shows
                // every later point is out too. For example, with ascending x values 1 to 10 and
                // range [3, 5], points 1 and 2 are skipped, 3 to 5 are drawn, and the loop ends at
                // 6.
                if (xCoord < rangeMin)
                {
                    if (m_sortOrder == 1)
                        break;

                    continue;
                }
                if (xCoord > rangeMax)
                {
                    if (m_sortOrder == 0)
                        break;

                    continue;
                }

                int pos = m_diag.F(xCoord);

                GenLabel(a_graphics, xCoord, (float)pos, label, m_params, 
                    false, false);
            }

            m_cat.JJ();

        }

        /// <summary>
        /// Uses the same scan and early exits as DrawLabels, but calls GenLine for each point that
        /// remains.
        /// </summary>
        public override void DrawLabelsAlongAxis(T.Graphics a_graphics, T.Graphics a_gridGraphics, RectangleF extents)
        {
            Interval r = m_diag.GetRange();

            double rangeMin = r.rN();
            double rangeMax = r.rb();

            if (rangeMin > rangeMax)
            {
                double temp = rangeMin;
                rangeMin = rangeMax;
                rangeMax = temp;
            }

            m_cat.JB();

            m_dataPointCount = Math.Min(m_dataPointCount, m_cat.Gm());

            for (int i = 0; i < m_dataPointCount; ++i)
            {
                if (FindVisi(i))
                    continue;

                m_cat.W(i, m_dataPoint);

                double xCoord = m_dataPoint.E[m_xValueCol].b;

                string label = (string)m_dataPoint.E[m_labelCol].s;

                if (xCoord < rangeMin)
                {
                    if (m_sortOrder == 1)
                        break;

                    continue;
                }
                if (xCoord > rangeMax)
                {
                    if (m_sortOrder == 0)
                        break;

                    continue;
                }

                int pos = m_diag.F(xCoord);

                GenLine(a_graphics, a_gridGraphics, xCoord, (float)pos, label, m_params);
            }

            m_cat.JJ();
        }

        public override LabelStateBase CreateState()
        {
            return new TickLabelsFactory(this);
        }

        /// <summary>
        /// Resets the indices to -1 first, so a source without a column of kind C or B leaves
        /// m_xValueCol or m_labelCol at -1; the first column of each kind is the one used.
        /// </summary>
        protected void InitializeIndices()
        {
            m_colCount = 0;
            m_xValueCol = -1;
            m_labelCol = -1;
            m_dataPoint = null;

            if (m_cat == null)
                return;
            
            DataKind[] params2 = m_cat.GR();

            m_colCount = params2.Length;

            for (int i = 0; i < m_colCount; ++i)
            {
                if (params2[i] == DataKind.C && m_xValueCol == -1)
                    m_xValueCol = i;
                else if (params2[i] == DataKind.B && m_labelCol == -1)
                    m_labelCol = i;
            }

            // m_dataPoint gets one slot per column so that W can fill a whole point.
            m_dataPoint = new ValueBuffer(m_colCount);
        }
        
        /// <summary>
        /// Setting the counters and m_dataPointCount to 0 makes the next GetBounds scan from point
        /// 0 once JG or JR reports a value above 0.
        /// </summary>
        public void SetDataSource(DataSource a_ds)
        {
            m_cat = a_ds;
            m_dataPointCount = 0;
            m_dataCategoryUnchanged = 0;
            m_diagramUnchanged = 0;
            InitializeIndices();
        }

        public DataSource GetDataSource()
        {
            return m_cat;
        }

        /// <summary>
        /// The previous brush is disposed before aa is stored, and Dispose later disposes whichever
        /// brush is stored.
        /// </summary>
        public void SetFill(T.Brush aa)
        {
            if (m_pen != null)
                m_pen.Dispose();

            m_pen = aa;
        }

        public void SetFillColor(System.Drawing.Color aa)
        {
            T.Brush old = m_pen;

            // The width is read from the old brush before Dispose, so the new brush takes the old
            // brush's width.
            m_pen = new T.Brush(aa, old != null ? old.AB() : 1f);

            if (old != null)
                old.Dispose();
        }

        public T.Brush GetFill()
        {
            return m_pen;
        }

        public void SetFont(GaltaVan.UI.FontDescr aa)
        {
            m_font = aa;

            m_label.setDefaultFont(aa);
        }

        public GaltaVan.UI.FontDescr GetFont()
        {
            return m_font;
        }

        /// <summary>
        /// The previous background brush is disposed and replaced by a new solid brush.
        /// </summary>
        public void SetBackground(System.Drawing.Color aa)
        {
            if (m_color != null)
                m_color.Dispose();

            m_color = new T.SolidBrush(aa);
        }

        /// <summary>
        /// Any brush that is not a T.SolidBrush yields Transparent.
        /// </summary>
        public System.Drawing.Color GetBackground()
        {
            if (m_color is T.SolidBrush)
                return ((T.SolidBrush)m_color).BS();

            return System.Drawing.Color.Transparent;
        }

        /// <summary>
        /// Stored in m_rotation, which PrepNode copies into node.g.
        /// </summary>
        public void SetFontSize(int aa)
        {
            m_rotation = aa;
        }

        public int GetFontSize()
        {
            return m_rotation;
        }

        /// <summary>
        /// Also passed to m_label so rich-text sizing uses the same value; GenLabel and GenLine
        /// divide it by 10 to get the rotated extent.
        /// </summary>
        public void SetOrientation(int aa)
        {
            m_format = aa;

            m_label.setOrientation(aa);
        }

        public int GetOrientation()
        {
            return m_format;
        }

        public void SetRichText(bool aa)
        {
            m_useRichText = aa;
        }

        public bool IsRichText()
        {
            return m_useRichText;
        }

        public StringAlignment TickAlignment
        {
            get { return m_alignment; }
            set { m_alignment = value; }
        }

        public StringAlignment TextAlignment
        {
            get { return m_labelAlignV; }
            set { m_labelAlignV = value; }
        }

        /// <summary>
        /// m_cat is passed to JM and set to null on both the dispose and finalizer paths; m_diag
        /// (through Q), m_pen and m_font are handled only when dispose is true.
        /// </summary>
        protected override void Dispose(bool dispose)
        {
            if (m_cat != null)
            {
                m_cat.JM();

                m_cat = null;
            }

            if (dispose)
            {
                if (m_diag != null)
                    m_diag.Q();

                m_diag = null;

                if (m_pen != null)
                    m_pen.Dispose();

                if (m_font != null)
                    m_font.Dispose();
            }

            base.Dispose(dispose);
        }

        private Scale m_owner;
        private ScaleTransformBase m_diag;
        internal DataSource m_cat;
        internal Axis m_xAxis;
        private ValueBuffer m_dataPoint;
        private object m_syncRoot;
        private LabelStyle m_params = new LabelStyle();
        private StringAlignment m_alignment = StringAlignment.Center;
        private int m_sortOrder;
        private int m_dataPointCount;
        private int m_xValueCol;
        private int m_colCount;
        private int m_labelCol;
        private double m_prevCoord;
        /// <summary>
        /// Both counters start at -1 so that the first GetBounds call scans.
        /// </summary>
        private long m_dataCategoryUnchanged = -1;
        private long m_diagramUnchanged = -1;
        private DataSampler m_effectiveXRange = new DataSampler();
        /// <summary>
        /// Point indices excluded from drawing and from GetDistance, stored as boxed ints.
        /// </summary>
        private ArrayList m_invisis = new ArrayList();

        private T.Brush m_pen = new T.Brush(Color.Cyan, 1f);
        private GaltaVan.UI.FontDescr m_font = new GaltaVan.UI.FontDescr(SystemFonts.MessageBoxFont.Name, 12);
        private T.A9 m_color = global::T.Defaults.SH();
        private int m_rotation = 8;
                
        private int m_format = 0;
        private StringAlignment m_labelAlignV;
        private bool m_useRichText = true;

        private GaltaVan.UI.RichText m_label = new GaltaVan.UI.RichText();

    }
    
    /// <summary>
    /// Created by CreateState, it reads the renderer's scale descriptor, axis, data source and
    /// display settings; CreateRenderer builds a new TickLabels from it.
    /// </summary>
    public class TickLabelsFactory : LabelStateBase
    {
        internal TickLabelsFactory(TickLabels a_mirrorAxis)
            : base(a_mirrorAxis)
        {
            m_dataCat = (AxisStyle)a_mirrorAxis.GetScale().CreateDescriptor();
            
            m_xAxis = a_mirrorAxis.m_xAxis;
            
            m_xValue = a_mirrorAxis.m_cat;
            
            m_gridFont = a_mirrorAxis.GetFont();
            m_pen = a_mirrorAxis.GetFill();

            m_useRichText = a_mirrorAxis.IsRichText();
            
            m_format = a_mirrorAxis.GetOrientation();
            
            m_rotation = a_mirrorAxis.GetFontSize();
            
            m_color = a_mirrorAxis.GetBackground();
        }
      
        public override LabelRenderer CreateRenderer(PaintContext a_context)
        {
            TickLabels axis = new TickLabels(a_context, this);
            return axis;
        }

        private AxisStyle m_dataCat;
        private Axis m_xAxis;
        private DataSource m_xValue;
        private GaltaVan.UI.FontDescr m_gridFont;
        private T.Brush m_pen;
        private bool m_useRichText;
        private int m_format;
        private int m_rotation;
        private Color m_color;
    }
}
