// Stand-in for the platform's reader assembly, which can't be had: only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// Multipoint geometry in instrument units (hundredths of a millimetre). A point's offset from
    /// the well centre counts half the spacing between points, so a grid without a centre point
    /// still has whole offsets; the point distance is that half spacing.
    /// </summary>
    public static class MultipointDistanceCalculator
    {
        private const decimal NormalBeamDiameterMm = 3.0m;

        private const decimal SmallBeamDiameterMm = 1.5m;

        /// <summary>
        /// The diameter across which the beam's centre can move and still light only the well
        /// bottom; negative when the beam is wider than the bottom or the well deeper than the
        /// plate.
        /// </summary>
        public static decimal GetBeamEffectiveDiameterMm(BeamType beam, int plateHeight, int wellDepth, int wellBottomDiameter)
        {
            if (wellDepth > plateHeight)
            {
                return -1;
            }

            return wellBottomDiameter / 100m - (beam == BeamType.Normal ? NormalBeamDiameterMm : SmallBeamDiameterMm);
        }

        /// <summary>
        /// Spreads the points evenly across the effective diameter; 0 when fewer than two points
        /// or no room.
        /// </summary>
        public static uint GetPointDistance(BeamType beam, uint pointCount, int plateHeight, int wellDepth, int wellBottomDiameter)
        {
            decimal effective = GetBeamEffectiveDiameterMm(beam, plateHeight, wellDepth, wellBottomDiameter);
            if (pointCount < 2 || effective <= 0)
            {
                return 0;
            }

            return (uint)CommonHelpers.ConvertMmToInstrumentUnits(effective) / (2 * (pointCount - 1));
        }

        /// <summary>
        /// Spreads the points across the whole well bottom, each in the middle of an equal share.
        /// </summary>
        public static uint CalculatePointDistanceFluorospotEquivalentMeasurement(int wellBottomDiameter, uint pointCount)
        {
            return pointCount == 0 ? 0 : (uint)wellBottomDiameter / (2 * pointCount);
        }

        /// <summary>
        /// Maps a point's coordinates from the well centre onto the grid; false for coordinates
        /// that are no grid point.
        /// </summary>
        public static bool TransformCoordinates(uint pointCount, uint pointDistance, int x, int y, out uint wpX, out uint wpY, bool invertY)
        {
            wpX = wpY = 0;
            if (pointDistance == 0 || x % pointDistance != 0 || y % pointDistance != 0)
            {
                return false;
            }

            return CommonHelpers.OffsetToIndex(pointCount, x / (int)pointDistance, out wpX)
                && CommonHelpers.OffsetToIndex(pointCount, (invertY ? -y : y) / (int)pointDistance, out wpY);
        }
    }

    /// <summary>
    /// What the protocol's dispense steps put in a well, each once, against a share of the well
    /// volume.
    /// </summary>
    public static class CumulativeDispenseCalculator
    {
        /// <summary>
        /// The volume left for the step once every other dispense step has filled the well.
        /// </summary>
        public static uint GetFreeVolume(Session session, uint fillLimitPercent, DispenseStep step)
        {
            long free = GetVolumeLimit(session, fillLimitPercent) - GetDispenseSteps(session).Where(s => s.Id != step.Id).Sum(s => (long)s.Volume);
            return (uint)Math.Max(free, 0);
        }

        public static bool IsOverflow(Session session, uint fillLimitPercent)
        {
            return GetDispenseSteps(session).Sum(s => (long)s.Volume) > GetVolumeLimit(session, fillLimitPercent);
        }

        /// <summary>
        /// The kinetic loop holds no more dispense steps than the amount.
        /// </summary>
        public static bool IsDispenseStepAmountAllowed(Session session, KineticLoopStep kineticLoop, uint amount)
        {
            return session.Protocol.CountDescendants(kineticLoop, c => c.Type == StepType.Dispense) <= amount;
        }

        private static IEnumerable<DispenseStep> GetDispenseSteps(Session session)
        {
            return session.Protocol.ProtocolSteps.OfType<DispenseStep>();
        }

        private static long GetVolumeLimit(Session session, uint fillLimitPercent)
        {
            return (long)(session.PlateLayout.DefaultPlateTemplate.WellVolume * fillLimitPercent / 100);
        }
    }
}
