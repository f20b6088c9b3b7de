/*
 * Builds one mesh for a given color ordinal. It walks the intervals between consecutive values
 * from source.Sa and keeps only those where source.u reports that ordinal. Each kept interval
 * becomes a piece through a StrokeSegmentBuilder, and a MeshBuilder merges the pieces.
 * BuildOutline can repeat this with several shifted lookup positions and merge every pass into one
 * mesh.
 */
using System;
using System.Windows;

namespace Magnifier
{
    internal sealed class OutlineBuilder
    {
        private readonly OutlineSource source;
        private readonly double rotationAngle;
        private int smoothness;
        private double z2Offset;


        internal OutlineBuilder(OutlineSource source, double rotationAngle)
        {
            this.source = source;
            this.rotationAngle = rotationAngle;
        }

        private static bool Contains(int[] values, int value)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == value)
                    return true;
            }

            return false;
        }

        private MeshData GenerateMesh(int colorOrdinal, double z2Offset)
        {
            double[] runningCount = source.Sa();

            MeshBuilder meshBuilder = new MeshBuilder();

            StrokeSegmentBuilder borderTexturer = new StrokeSegmentBuilder(
                new Point(0.5, 0.5), new Point(0.5, 0.5), rotationAngle);
            borderTexturer.q(true);

            for (int t = 0; t < runningCount.Length; t++)
            {
                double t1 = t == 0 ? 0 : runningCount[t - 1];
                double t2 = runningCount[t];

                // The shift applies only to the lookups into source, and the start is clamped so
                // it never goes below 0. The segment itself is built at the unshifted t1 and t2.
                double bt1 = Math.Max(t1 + z2Offset, 0);
                double bt2 = t2 + z2Offset;

                int[] colors = source.u(bt1, bt2);

                if (!Contains(colors, colorOrdinal))
                    continue;

                double y0 = source.h(bt1, colorOrdinal);
                double y1 = source.h(bt2, colorOrdinal);

                MeshData p = borderTexturer.g(t1, y0, t2, y1);
                meshBuilder.k(p);
            }

            return meshBuilder.h();
        }

        internal MeshData BuildOutline(int colorOrdinal)
        {
            if (smoothness < 2)
            {
                return GenerateMesh(colorOrdinal, 0);
            }

            MeshBuilder meshBuilder = new MeshBuilder();
            // With smoothness 4 and z2Offset 1, the passes use offsets 0, -0.25, -0.5 and -0.75.
            for (int i = 0; i < smoothness; i++)
            {
                double currOffset = -i * z2Offset / smoothness;

                MeshData q = GenerateMesh(colorOrdinal, currOffset);
                meshBuilder.k(q);
            }

            return meshBuilder.h();
        }
    }
}
