// Stand-in for the platform's reader assembly, which can't be had: only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// The protocol rules every reader family shares; a family gives its own limits and step checks.
    /// </summary>
    public abstract class ReaderProtocolRules
    {
        private readonly List<StepType> stepTypes = new List<StepType>();

        protected ReaderProtocolRules(Session session)
        {
            CurrentSession = session;
            GetRulesFromInstrument(session.Instrument);
        }

        public Session CurrentSession { get; private set; }

        public IProtocolCapabilityKnowledge CapabilityKnowledge { get; protected set; }

        public InstrumentCapabilityBase InstrumentCapability { get; protected set; }

        protected bool IsMultipointMeasurementAllowed
        {
            get { return InstrumentCapability.IsMultipointMeasurementCapability; }
        }

        protected bool IsMicroDropTemplate
        {
            get { return CurrentSession.PlateLayout.DefaultPlateTemplate.Type == PlateTemplateType.MicroDrop; }
        }

        public abstract void GetKineticLoopLimits(out int min, out int max);

        public abstract bool ValidateProtocolRoot(Protocol protocol, List<ValidationError> errors);

        public abstract bool ValidateStep(IProtocolStep step, List<ValidationError> errors);

        public abstract PreExecutionCheckRequest GetPreExecutionCheckRequest(bool checkPlateBeforeExecution);

        public abstract bool PreExecutionValidate(IInstrument actualInstrument, bool checkPlateBeforeExecution, List<PreExecutionInformation> infos);

        public abstract void GetWellCountLimits(out int min, out int max);

        public abstract int GetWellIntervalCentiseconds();

        public abstract IList<int> GetAvailableShakeSpeedsRpm(int? force);

        public abstract bool GetLagTimeLimits(out TimeSpan min, out TimeSpan max, out bool isZeroAllowed, Guid stepId, List<ValidationError> errors = null);

        public abstract bool IsLagTimeValid(TimeSpan lagTime, Guid stepId, List<ValidationError> errors);

        public abstract bool GetKineticIntervalLimits(out TimeSpan min, out TimeSpan max, out bool isZeroAllowed, out bool isApplicable, Guid stepId, List<ValidationError> errors = null);

        public abstract bool IsKineticIntervalValid(TimeSpan kineticInterval, Guid stepId, List<ValidationError> errors);

        public abstract bool GetAvailableShakeForceSelections(int shakeSpeedRPM, out bool isLowSelectable, out bool isMediumSelectable, out bool isHighSelectable);

        public abstract bool GetMultiPointControlVisibility(Guid stepId);

        public abstract bool GetFluoroSpotEquivalentMeasurementControlVisibility(Guid stepId);

        public abstract bool GetSamplingTimeUILimits(out TimeSpan min, out TimeSpan max, Guid stepId);

        public abstract bool GetSamplingTimeSpinStepSize(out int stepSize, Guid stepId, bool spinUp = false);

        public abstract bool IsSamplingTimeValid(TimeSpan samplingTime, Guid stepId, List<ValidationError> errors);

        public abstract bool GetDispenseVolumeLimits(uint dispenser, out uint min, out uint max, Guid stepId = default(Guid));

        public abstract bool GetAbsoluteDispenseVolumeLimits(uint dispenser, out uint min, out uint max);

        public abstract uint GetMaximumDispenseVolumeFromWell();

        public abstract bool IsValidTipPosition(uint dispenser, IProtocolStep dispenseStep, bool acceptDefaultPositions = true);

        public abstract bool CanDispenseStepHaveMeasurementIteration(Guid stepId, bool mustHaveMeasurement = false);

        public abstract bool GetDispenseStepMeasurementIterationLimits(Guid stepId, out uint min, out uint max, bool mustHaveMeasurement = false);

        /// <summary>
        /// Fills a new step with a family's defaults; the platform itself adds none.
        /// </summary>
        public virtual void InitializeStep(ProtocolStep step)
        {
        }

        /// <summary>
        /// Validates every step of the protocol, and with checkPlateBeforeExecution that there are
        /// plates to run on.
        /// </summary>
        public virtual bool PreExecutionProtocolCheck(bool checkPlateBeforeExecution, List<PreExecutionInformation> errors)
        {
            bool result = true;
            if (checkPlateBeforeExecution && CurrentSession.PlateLayout.Plates.Count == 0)
            {
                errors.Add(new PreExecutionInformation(PreExecutionInformationType.Error) { Message = Reader_Domain.PreExecutionNoPlates });
                result = false;
            }

            foreach (var step in CurrentSession.Protocol.ProtocolSteps)
            {
                var stepErrors = new List<ValidationError>();
                result &= ValidateStep(step, stepErrors);
                errors.AddRange(stepErrors.Select(e => new PreExecutionInformation(
                    e.Severity == Severity.Error ? PreExecutionInformationType.Error : PreExecutionInformationType.Warning) { Message = e.Message }));
            }

            return result;
        }

        /// <summary>
        /// Reports a step of a type the instrument can't run.
        /// </summary>
        public bool CanHaveProtocolStep(IProtocolStep step, List<ValidationError> errors)
        {
            if (stepTypes.Contains(step.Type))
            {
                return true;
            }

            errors.Add(new ValidationError { Category = ValidationErrorCategory.Other, Severity = Severity.Error, Property = nameof(IProtocolStep.Type), Message = string.Format(Reader_Domain.RulesErrorStepTypeNotSupported, step.Type), StepId = step.Id });
            return false;
        }

        /// <summary>
        /// Registers the step types every instrument runs, and the measurement and dispense steps
        /// that its modules and dispensers allow.
        /// </summary>
        protected virtual void GetRulesFromInstrument(Instrument instrument)
        {
            AddStepType(StepType.PlateIn);
            AddStepType(StepType.PlateOut);
            AddStepType(StepType.Pause);
            AddStepType(StepType.DefineArea);
            AddStepType(StepType.KineticLoop);
            AddStepType(StepType.ShakeControl);
            MeasurementMethods methods = instrument.GetMeasurementMethods();
            if (methods.HasFlag(MeasurementMethods.Fluorometric))
            {
                AddStepType(StepType.FluorometricFilterMeasurement);
            }

            if (methods.HasFlag(MeasurementMethods.Luminometric))
            {
                AddStepType(StepType.LuminometricMeasurement);
            }

            if (instrument.Dispensers.Count > 0)
            {
                AddStepType(StepType.Dispense);
            }
        }

        protected void AddStepType(StepType stepType)
        {
            stepTypes.Add(stepType);
        }

        /// <summary>
        /// Group size and kinetic count are at least 1.
        /// </summary>
        protected virtual bool ValidateMeasurementStep(MeasurementStep step, List<ValidationError> errors)
        {
            if (step.MeasureGroupSize >= 1 && step.KineticCount >= 1)
            {
                return true;
            }

            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Error, Property = nameof(MeasurementStep.MeasureGroupSize), Message = Reader_Domain.RulesErrorMeasurementCountsMissing, StepId = step.Id });
            return false;
        }

        protected virtual bool ValidatePauseStep(PauseStep step, List<ValidationError> errors)
        {
            if (!(step.PauseTime < TimeSpan.Zero))
            {
                return true;
            }

            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(PauseStep.PauseTime), Message = Reader_Domain.RulesErrorPauseTimeNegative, StepId = step.Id });
            return false;
        }

        /// <summary>
        /// The area selects wells, each inside its plate's grid.
        /// </summary>
        protected bool ValidateAreaStep(AreaDefinitionStep step, List<ValidationError> errors)
        {
            string message = null;
            if (step.WellLocations.Count == 0)
            {
                message = Reader_Domain.RulesErrorAreaNoWells;
            }
            else if (step.WellLocations.Any(w => w.Coordinate.X < 0 || w.Coordinate.Y < 0
                || w.Coordinate.X >= w.Plate.PlateTemplate.WellCountX || w.Coordinate.Y >= w.Plate.PlateTemplate.WellCountY))
            {
                message = Reader_Domain.RulesErrorAreaWellOutsidePlate;
            }

            if (message == null)
            {
                return true;
            }

            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(AreaDefinitionStep.WellLocations), Message = message, StepId = step.Id });
            return false;
        }

        /// <summary>
        /// The monitoring temperature lies within the instrument's limits, when it has any.
        /// </summary>
        protected bool ValidateTemperatureMonitoring(Protocol protocol, List<ValidationError> errors)
        {
            int temperature = protocol.MonitoringTemperature ?? 0;
            if (!protocol.MonitoringTemperature.HasValue || !InstrumentCapability.GetMonitoringTemperatureCentiCelsiusLimits(out _, out int min, out int max)
                || (temperature >= min && temperature <= max))
            {
                return true;
            }

            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(Protocol.MonitoringTemperature), Message = string.Format(Reader_Domain.RulesErrorTemperatureOutOfRange, min / 10m, max / 10m), StepId = protocol.Id });
            return false;
        }

        /// <summary>
        /// The duration, on and off times are within the instrument's maximums, when it has any.
        /// </summary>
        protected bool ValidateMaximumShakeTimes(ShakeStep step, out ValidationError error)
        {
            error = null;
            return !InstrumentCapability.GetShakeTimingMaximumValues(out TimeSpan durationMax, out TimeSpan onTimeMax, out TimeSpan offTimeMax)
                || (IsShakeTimeWithin(step.Id, nameof(ShakeStep.ShakeDuration), step.ShakeDuration, durationMax, ref error)
                    && IsShakeTimeWithin(step.Id, nameof(ShakeStep.OnTime), step.OnTime, onTimeMax, ref error)
                    && IsShakeTimeWithin(step.Id, nameof(ShakeStep.OffTime), step.OffTime, offTimeMax, ref error));
        }

        /// <summary>
        /// The background shake's on and off times are within the instrument's maximums.
        /// </summary>
        protected bool ValidateMaximumShakeTimes(KineticLoopStep step, ref ValidationError error)
        {
            return !InstrumentCapability.GetShakeTimingMaximumValues(out _, out TimeSpan onTimeMax, out TimeSpan offTimeMax)
                || (IsShakeTimeWithin(step.Id, nameof(KineticLoopStep.ShakeOnTime), step.ShakeOnTime, onTimeMax, ref error)
                    && IsShakeTimeWithin(step.Id, nameof(KineticLoopStep.ShakeOffTime), step.ShakeOffTime, offTimeMax, ref error));
        }

        protected int GetNumberOfWellsInPlate()
        {
            return CurrentSession.PlateLayout.DefaultPlateTemplate.GetWellCount();
        }

        protected static ShakingForce? ToShakingForce(int? force)
        {
            return (ShakingForce?)force;
        }

        protected MeasurementStep GetMeasurementStep(Guid stepId)
        {
            return CurrentSession.GetProtocolStep(stepId) as MeasurementStep ?? throw new ArgumentException("No measurement step " + stepId);
        }

        /// <summary>
        /// The wells one group of the step measures when its area selects fewer than the group
        /// size; 0 when the step has no area.
        /// </summary>
        protected int GetSelectedWellsCount(MeasurementStep step)
        {
            var area = step.GetAncestor(StepType.DefineArea, true) as AreaDefinitionStep;
            if (area == null || area.WellLocations.Count == 0)
            {
                return 0;
            }

            return Math.Min(area.WellLocations.GroupBy(w => w.Plate.Id).Max(g => g.Count()), step.MeasureGroupSize ?? 1);
        }

        /// <summary>
        /// A measurement step corrects for the path length.
        /// </summary>
        protected bool IsPlcSelected()
        {
            return CurrentSession.Protocol.ProtocolSteps.OfType<MeasurementStep>().Any(s => s.PathLengthCorrection);
        }

        /// <summary>
        /// Path length correction needs microplates.
        /// </summary>
        protected bool IsPlcPlateTemplateValid()
        {
            return CurrentSession.PlateLayout.Plates.All(p => p.PlateTemplate.Type == PlateTemplateType.Microplate);
        }

        /// <summary>
        /// Path length correction needs a blank well on every plate.
        /// </summary>
        protected bool CheckPlcBlanks()
        {
            return CurrentSession.PlateLayout.Plates.All(p => p.Wells.Any(w => w.IsBlank));
        }

        protected bool IsNormalBeamSelected()
        {
            return CurrentSession.Protocol.ProtocolSteps.OfType<FluorometricFilterMeasurementStep>().Any(s => s.Beam == BeamType.Normal);
        }

        /// <summary>
        /// Narrows the forces a family offers by plate: drops on a micro-drop plate take the low
        /// force only. The product needs no narrowing of its own here.
        /// </summary>
        protected void GetAvailableShakeForceSelections(string productId, PlateTemplate template, ref bool isLowSelectable, ref bool isMediumSelectable, ref bool isHighSelectable)
        {
            if (template.Type == PlateTemplateType.MicroDrop)
            {
                isMediumSelectable = false;
                isHighSelectable = false;
            }
        }

        private static bool IsShakeTimeWithin(Guid stepId, string property, TimeSpan? time, TimeSpan max, ref ValidationError error)
        {
            if (!(time > max))
            {
                return true;
            }

            error = new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = property, Message = string.Format(Reader_Domain.RulesErrorShakeTimeTooLong, max), StepId = stepId };
            return false;
        }
    }
}
