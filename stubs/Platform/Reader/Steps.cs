// Stand-in for the platform's reader assembly, which can't be had: only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// Low = 0, Medium = 1, High = 2; MEDIUM and Fast are aliases.
    /// </summary>
    public enum ShakingForce
    {
        Low = 0,
        Medium = 1,
        High = 2,
        MEDIUM = Medium,
        Fast = High
    }

    /// <summary>
    /// Intermittent is the on/off shake, also called Averaging.
    /// </summary>
    public enum ShakeType
    {
        Orbital,
        Linear,
        Intermittent,
        Averaging = Intermittent
    }

    public enum ShakeEndType
    {
        StopShaking,
        StopAfterMeasurement
    }

    public enum BeamType
    {
        Normal,
        Small
    }

    public class WellGridPoint
    {
        public int X { get; set; }

        public int Y { get; set; }
    }

    /// <summary>
    /// A step that measures wells. The timing helpers give centiseconds, 0 when unset.
    /// </summary>
    public abstract class MeasurementStep : ProtocolStep
    {
        public TimeSpan? SamplingTime { get; set; }

        public TimeSpan? LagTime { get; set; }

        public TimeSpan? FilterInterval { get; set; }

        public TimeSpan? KineticInterval { get; set; }

        public TimeSpan? GroupInterval { get; set; }

        public TimeSpan? Duration { get; set; }

        public int? MeasureGroupSize { get; set; }

        public int? KineticCount { get; set; }

        public bool BottomReading { get; set; }

        public bool PathLengthCorrection { get; set; }

        public bool IsMultipoint { get; set; }

        public bool? IsFluoroSpotEquivalentMeasurement { get; set; }

        public int WellPointsXDimension { get; set; }

        public int WellPointsYDimension { get; set; }

        public List<WellGridPoint> WellPoints { get; set; } = new List<WellGridPoint>();

        protected abstract MeasurementMethods Method { get; }

        protected abstract MeasurementTechnologyTypes Technology { get; }

        public abstract int GetNumberOfWavelengths();

        public void SetSinglePointMeasurement()
        {
            IsMultipoint = false;
            WellPointsXDimension = 1;
            WellPointsYDimension = 1;
            WellPoints = new List<WellGridPoint> { new WellGridPoint() };
        }

        public int GetSamplingTimeCentiseconds()
        {
            return CommonHelpers.ToCentiSeconds(SamplingTime, 10u);
        }

        public int GetLagTimeCentiseconds()
        {
            return CommonHelpers.ToCentiSeconds(LagTime, 10u);
        }

        public int GetFilterIntervalCentiseconds()
        {
            return CommonHelpers.ToCentiSeconds(FilterInterval, 10u);
        }

        public int GetKineticIntervalCentiseconds()
        {
            return CommonHelpers.ToCentiSeconds(KineticInterval, 10u);
        }

        public int GetGroupIntervalCentiseconds()
        {
            return CommonHelpers.ToCentiSeconds(GroupInterval, 10u);
        }

        public int GetDurationCentiseconds()
        {
            return CommonHelpers.ToCentiSeconds(Duration, 10u);
        }

        public bool IsMultiWavelength()
        {
            return GetNumberOfWavelengths() > 1;
        }

        public bool IsGroupSingleWell()
        {
            return MeasureGroupSize == 1;
        }

        public bool IsKineticMeasurement()
        {
            return KineticCount > 1;
        }

        public bool IsBottomReading()
        {
            return BottomReading;
        }

        /// <summary>
        /// One wavelength's sampling fits the filter interval, when one is set.
        /// </summary>
        public bool IsInsideFilterInterval(int samplingTime)
        {
            return Fits(samplingTime, GetFilterIntervalCentiseconds());
        }

        /// <summary>
        /// One sweep over the group (every well, point and wavelength) fits the kinetic interval.
        /// </summary>
        public bool IsInsideKineticInterval(int samplingTime)
        {
            return Fits(samplingTime * GetSweepSamplings(), GetKineticIntervalCentiseconds());
        }

        /// <summary>
        /// Every kinetic sweep of the group fits the group interval.
        /// </summary>
        public bool IsInsideGroupInterval(int samplingTime)
        {
            return Fits(samplingTime * GetSweepSamplings() * (KineticCount ?? 1), GetGroupIntervalCentiseconds());
        }

        /// <summary>
        /// The instrument measures with this step's method and technology.
        /// </summary>
        public bool Validate(MeasurementMethods methods, MeasurementTechnologyTypes technologyTypes)
        {
            return (methods & Method) == Method && (technologyTypes & Technology) == Technology;
        }

        private int GetSweepSamplings()
        {
            return (MeasureGroupSize ?? 1) * WellPoints.Count * GetNumberOfWavelengths();
        }

        private static bool Fits(int time, int interval)
        {
            return interval == 0 || time <= interval;
        }
    }

    public class FluorometricFilterPair : FilterPair
    {
        public Guid Id { get; set; }
    }

    public class FluorometricFilterMeasurementStep : MeasurementStep
    {
        public override StepType Type
        {
            get { return StepType.FluorometricFilterMeasurement; }
        }

        public List<FluorometricFilterPair> Filters { get; set; } = new List<FluorometricFilterPair>();

        public BeamType Beam { get; set; }

        protected override MeasurementMethods Method
        {
            get { return MeasurementMethods.Fluorometric; }
        }

        protected override MeasurementTechnologyTypes Technology
        {
            get { return MeasurementTechnologyTypes.Filter; }
        }

        public override int GetNumberOfWavelengths()
        {
            return Math.Max(1, Filters.Count);
        }
    }

    public class LuminometricFilter
    {
        public Guid Id { get; set; }

        public int FilterPosition { get; set; }

        public int Wavelength { get; set; }

        public int Bandwidth { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The instrument's emission filter at the same position with the same wavelength.
        /// </summary>
        public bool IsCorresponding(FilterPair instrumentFilter)
        {
            return FilterPosition == instrumentFilter.EmissionPosition && Wavelength == instrumentFilter.EmissionWavelength;
        }
    }

    /// <summary>
    /// Normal measures all light, without filters.
    /// </summary>
    public class LuminometricMeasurementStep : MeasurementStep
    {
        public override StepType Type
        {
            get { return StepType.LuminometricMeasurement; }
        }

        public bool Normal { get; set; }

        public List<LuminometricFilter> Filters { get; set; } = new List<LuminometricFilter>();

        protected override MeasurementMethods Method
        {
            get { return MeasurementMethods.Luminometric; }
        }

        protected override MeasurementTechnologyTypes Technology
        {
            get { return Normal ? MeasurementTechnologyTypes.None : MeasurementTechnologyTypes.Filter; }
        }

        public override int GetNumberOfWavelengths()
        {
            return Normal ? 1 : Math.Max(1, Filters.Count);
        }
    }

    public class ShakeStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.ShakeControl; }
        }

        public TimeSpan? ShakeDuration { get; set; }

        public TimeSpan? OnTime { get; set; }

        public TimeSpan? OffTime { get; set; }

        public ShakeType ShakeType { get; set; }

        public ShakeEndType ShakeEnd { get; set; }

        public int? Frequency { get; set; }

        public ShakingForce? Force { get; set; }

        public int GetShakeSpeedRpm()
        {
            return Frequency ?? 0;
        }
    }

    public class KineticLoopStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.KineticLoop; }
        }

        public int? LoopCount { get; set; }

        public TimeSpan? IterationInterval { get; set; }

        public TimeSpan? TotalDuration { get; set; }

        public bool? BackGroundShake { get; set; }

        public bool? IsContinuousShake { get; set; }

        public int? ShakeFrequency { get; set; }

        public ShakingForce? ShakeForce { get; set; }

        public TimeSpan? ShakeOnTime { get; set; }

        public TimeSpan? ShakeOffTime { get; set; }

        public int GetTotalDurationCentiseconds()
        {
            return CommonHelpers.ToCentiSeconds(TotalDuration, 10u);
        }

        public int GetShakeSpeedRpm()
        {
            return ShakeFrequency ?? 0;
        }

        /// <summary>
        /// The loop holds no more measurement steps than the amount.
        /// </summary>
        public bool IsMeasurementStepAmountAllowed(Session session, uint amount)
        {
            return session.Protocol.CountDescendants(this, c => c.Type.IsMeasurementStepType()) <= amount;
        }
    }

    public class AreaDefinitionStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.DefineArea; }
        }

        public List<WellLocation> WellLocations { get; set; } = new List<WellLocation>();
    }

    public class PauseStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.Pause; }
        }

        public TimeSpan? PauseTime { get; set; }
    }

    public class PlateInStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.PlateIn; }
        }
    }

    public class PlateOutStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.PlateOut; }
        }
    }

    /// <summary>
    /// Dispenses Volume microlitres once, in the loop iteration MeasurementIteration when inside a
    /// kinetic loop.
    /// </summary>
    public class DispenseStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.Dispense; }
        }

        public int Dispenser { get; set; }

        public int Volume { get; set; }

        public bool PrimeTip { get; set; }

        public int MeasurementIteration { get; set; }

        public DispenserTipPosition Position { get; set; }

        public DispensingSpeedSelection SelectedSpeed { get; set; }

        public TimeSpan? Duration { get; set; }
    }

    public class WellLoopStep : ProtocolStep
    {
        public override StepType Type
        {
            get { return StepType.WellLoop; }
        }

        public int? WellCount { get; set; }

        public TimeSpan? BlockInterval { get; set; }
    }

    public static class SessionExtensions
    {
        /// <summary>
        /// The step's points across a well, at most what the plate allows for the step's beam.
        /// </summary>
        public static int GetWellDiameterPointCount(this Session session, FluorometricFilterMeasurementStep step)
        {
            var template = session.PlateLayout.DefaultPlateTemplate;
            int plateMax = step.Beam == BeamType.Normal ? template.WellDiameterNormalBeamPointCount : template.WellDiameterSmallBeamPointCount;
            return Math.Min(step.WellPointsXDimension, plateMax);
        }
    }
}
