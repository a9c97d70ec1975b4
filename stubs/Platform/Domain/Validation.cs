// Stand-in for the platform's domain assembly, which can't be had: only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace Brimerel.MIP.Platform.Domain
{
    public class ValidationError
    {
        public ValidationErrorCategory Category { get; set; }

        public Severity Severity { get; set; }

        public string Property { get; set; }

        public string Message { get; set; }

        public Guid StepId { get; set; }
    }

    public static class ValidationErrorExtensions
    {
        /// <summary>
        /// Puts errors before warnings in place, keeping the order within each, and returns the
        /// same list.
        /// </summary>
        public static List<ValidationError> SortBySeverity(this List<ValidationError> errors)
        {
            var sorted = errors.OrderBy(e => e.Severity).ToList();
            errors.Clear();
            errors.AddRange(sorted);
            return errors;
        }
    }

    public class PreExecutionInformation
    {
        public PreExecutionInformation(PreExecutionInformationType type)
        {
            Type = type;
        }

        public PreExecutionInformationType Type { get; private set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// What a family asks the instrument before a run; this family asks nothing.
    /// </summary>
    public class PreExecutionCheckRequest
    {
    }

    public interface IInstrumentProcedure
    {
        InstrumentAsyncProcedures Procedure { get; }
    }

    /// <summary>
    /// Turns instrument error codes into texts from a family's resources.
    /// </summary>
    public class ErrorProviderBase
    {
        public ErrorProviderBase(ResourceManager resourceManager)
        {
            ResourceManager = resourceManager;
        }

        protected ResourceManager ResourceManager { get; private set; }
    }

    /// <summary>
    /// What a family tells the protocol editor about its protocols.
    /// </summary>
    public interface IProtocolCapabilityKnowledge
    {
        PrecisionMeasurementModeType PrecisionMeasurementModeType { get; }

        bool IsExecutionOrderAdjustable { get; }

        bool IsSettleDelaySelectable { get; }

        bool IsWellIntervalAdjustable { get; }

        bool IsShakeEndTimeModifyVisible { get; }

        int WellIntervalMsMin { get; }

        int WellIntervalMsMax { get; }

        int WellIntervalMsDefault { get; }

        int WellIntervalMsStep { get; }

        bool IsSamplingTimeAdjustable { get; }

        bool IsMeasurementIntervalAdjustable { get; }

        bool IsDynamicRangeAdjustable { get; }

        bool IsLagTimeAdjustable { get; }

        bool IsGasAtmosphereCheckSelectable { get; }

        bool AreShakeSpeedPresetsAvailable { get; }

        bool IsShakeFrequencySelectable { get; }

        IList<int> AvailableShakeSpeedsRpm { get; }

        int DefaultShakeSpeedRPM { get; }

        bool IsShakingForceSelectable { get; }

        int DefaultShakingForce { get; }

        bool IsMeasurementGroupSizeSelectable { get; }

        bool IsSmallerApertureSelectable { get; }

        uint WellMaxFillLimit { get; }

        bool IsFilterPairs { get; }

        bool IsPathLengthCorrectionSelectable(IProtocolStep step);
    }

    public class ReportData
    {
        public ReportType ReportType { get; set; }

        public List<ReportSection> Sections { get; } = new List<ReportSection>();
    }

    public class ReportSection
    {
        public string Header { get; set; }

        public Dictionary<string, string> Data { get; set; }

        public Dictionary<int, TableData> TableDatas { get; } = new Dictionary<int, TableData>();
    }

    public class TableData
    {
        public List<string> Values { get; } = new List<string>();
    }
}
