// Stand-in for the platform's common assembly, which can't be had: only what the module calls.
using System;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// An inclusive range of values.
    /// </summary>
    public class Range<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; private set; }

        public T Max { get; private set; }
    }

    /// <summary>
    /// Time, length and grid conversions shared by the reader families.
    /// </summary>
    public static class CommonHelpers
    {
        /// <summary>
        /// Rounds milliseconds to the given resolution in milliseconds, down or up, and gives the
        /// result in centiseconds.
        /// </summary>
        public static int ToCentiSeconds(double milliSeconds, uint resolution, bool roundDown)
        {
            double steps = milliSeconds / resolution;
            steps = roundDown ? Math.Floor(steps) : Math.Ceiling(steps);
            return (int)(steps * resolution / 10);
        }

        /// <summary>
        /// Centiseconds of a duration, rounded down to the resolution; 0 when unset.
        /// </summary>
        public static int ToCentiSeconds(TimeSpan? span, uint resolution)
        {
            return span.HasValue ? ToCentiSeconds(span.Value.TotalMilliseconds, resolution, true) : 0;
        }

        public static TimeSpan? FromCentiSeconds(int centiseconds)
        {
            return TimeSpan.FromMilliseconds(centiseconds * 10L);
        }

        /// <summary>
        /// One instrument unit is a hundredth of a millimetre.
        /// </summary>
        public static int ConvertMmToInstrumentUnits(decimal mm)
        {
            return (int)Math.Round(mm * 100);
        }

        /// <summary>
        /// Turns grid indexes into signed offsets from the well centre, in halves of the spacing
        /// between points, so a grid without a centre point has whole offsets too (a 2 x 2 grid
        /// gives -1 and 1, a 3 x 3 grid -2, 0 and 2). Fails for an index outside the grid.
        /// </summary>
        public static bool TransformCoordinates(uint dimension, uint gridX, uint gridY, ref int x, ref int y)
        {
            if (gridX >= dimension || gridY >= dimension)
            {
                return false;
            }

            x = (int)(2 * gridX) - (int)dimension + 1;
            y = (int)(2 * gridY) - (int)dimension + 1;
            return true;
        }

        /// <summary>
        /// The grid index of an offset that TransformCoordinates gives; false for any other offset.
        /// </summary>
        internal static bool OffsetToIndex(uint dimension, int offset, out uint index)
        {
            int doubled = offset + (int)dimension - 1;
            index = (uint)Math.Max(doubled / 2, 0);
            return doubled >= 0 && doubled % 2 == 0 && doubled / 2 < dimension;
        }

        public static double RPMToHz(this int rpm)
        {
            return rpm / 60.0;
        }
    }
}
