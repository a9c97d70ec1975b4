// Stand-in for the platform's reader resources, which can't be had: plain texts.
namespace Brimerel.MIP.Reader.Domain.Resources
{
    public static class Reader_Domain
    {
        public const string PreExecutionTemperatureControlNotSupported = "The instrument has no incubator, so the protocol's temperature can't be controlled.";

        public const string PreExecutionInvalidTemperatureControlParameters = "The instrument's incubator is set to {0} °C, but the protocol needs {1} °C.";

        public const string PreExecutionTemperatureControlNotEnabled = "The instrument's temperature control is off.";

        public const string PreExecutionInvalidActualTemperature = "The instrument is at {0} °C, but the protocol needs {1} °C.";

        public const string PreExecutionNoPlates = "The plate layout has no plates.";

        public const string RulesErrorStepTypeNotSupported = "The instrument can't run a step of type {0}.";

        public const string RulesErrorTemperatureOutOfRange = "The monitoring temperature must be between {0} and {1} °C.";

        public const string RulesErrorShakeTimeTooLong = "The shake time can be at most {0}.";

        public const string RulesErrorMeasurementCountsMissing = "The measure group size and the kinetic count must be at least 1.";

        public const string RulesErrorPauseTimeNegative = "The pause time can't be negative.";

        public const string RulesErrorAreaNoWells = "The area selects no wells.";

        public const string RulesErrorAreaWellOutsidePlate = "A selected well lies outside its plate.";
    }
}
