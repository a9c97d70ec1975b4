// Stand-in for the platform's domain assembly, which can't be had: only what the module calls.
namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// Later names are aliases of the earlier value, so every caller meets the same value.
    /// </summary>
    public enum StepType
    {
        ShakeControl,
        Shake = ShakeControl,
        KineticLoop,
        Kinetic = KineticLoop,
        DefineArea,
        AreaDefinition = DefineArea,
        FluorometricFilterMeasurement,
        FluorometricFilter = FluorometricFilterMeasurement,
        LuminometricMeasurement,
        LuminometricFilter = LuminometricMeasurement,
        Luminometric = LuminometricMeasurement,
        Dispense,
        Pause,
        PlateIn,
        PlateOut,
        WellLoop,
        BeamCalibration,
        LuminometricOverthrow
    }

    public enum Severity
    {
        Error,
        Warning
    }

    public enum ValidationErrorCategory
    {
        Range,
        Other
    }

    public enum PreExecutionInformationType
    {
        Error,
        Warning,
        Information
    }

    public enum PlateTemplateType
    {
        Microplate,
        Reservoir,
        MicroDrop
    }

    /// <summary>
    /// ColumnWise is 3, the default measurement order the instrument capability reports.
    /// </summary>
    public enum MovementType
    {
        ColumnWise = 3
    }

    public enum AutoPrimeVolume
    {
        ON
    }

    public enum DispensingSpeedSelection
    {
        SLOW,
        MEDIUM,
        FAST,
        FASTER,
        FASTEST
    }

    /// <summary>
    /// Where a dispense step puts the tip: a column (Left, Middle, Right) and a height, or the
    /// default Center.
    /// </summary>
    public enum DispenserTipPosition
    {
        Center,
        MiddleTop,
        LeftBottom,
        RightBottom
    }

    /// <summary>
    /// The column in which a dispenser's tip is installed in the instrument.
    /// </summary>
    public enum InstrumentTipPosition
    {
        Left,
        Middle,
        Right
    }

    public enum InstrumentModuleType
    {
        LuminometricTransmission,
        Incubator
    }

    public enum FilterContainerType
    {
        ExcitationWheel,
        EmissionWheel
    }

    public enum FilterTechnologyTypes
    {
        MonochromatorGrating
    }

    [System.Flags]
    public enum MeasurementMethods
    {
        None = 0,
        Fluorometric = 1,
        Luminometric = 2
    }

    [System.Flags]
    public enum MeasurementTechnologyTypes
    {
        None = 0,
        Filter = 1
    }

    public enum PrecisionMeasurementModeType
    {
        Disabled
    }

    public enum InstrumentAsyncProcedures
    {
        Abort
    }

    public enum ReportType
    {
        Date
    }

    /// <summary>
    /// Tells which step types hold measurements, and whether a step position fits an installed tip.
    /// </summary>
    public static class StepTypeExtensions
    {
        public static bool IsMeasurementStepType(this StepType type)
        {
            return type == StepType.FluorometricFilterMeasurement || type == StepType.LuminometricMeasurement;
        }

        /// <summary>
        /// A position fits the column its name starts with; Center fits any tip when default
        /// positions are accepted.
        /// </summary>
        public static bool IsValid(this DispenserTipPosition position, InstrumentTipPosition tipPosition, bool acceptDefaultPositions)
        {
            if (position == DispenserTipPosition.Center)
            {
                return acceptDefaultPositions;
            }

            return position.ToString().StartsWith(tipPosition.ToString(), System.StringComparison.Ordinal);
        }
    }
}
