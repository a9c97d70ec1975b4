using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    /// <summary>
    /// Rules for one reader family: it holds no state of its own apart from the capability objects
    /// set in the constructor, and reads everything else from the session held by the base class.
    /// </summary>
    public class ProtocolRules : ReaderProtocolRules
    {
        /// <summary>
        /// Rounding direction for the millisecond-to-centisecond overload of ToCentiSeconds; Down
        /// is passed on to CommonHelpers as true and is the default.
        /// </summary>
        protected enum Round
        {
            Up,
            Down
        }

        /// <summary>
        /// Both capability objects are created here from the session and its instrument, and later
        /// validation relies on them being set: dispensing limits, filter initialization and tip
        /// positions read InstrumentCapability, while free-volume and filter-pair decisions read
        /// CapabilityKnowledge.
        /// </summary>
        public ProtocolRules(Session session)
            : base(session)
        {
            CapabilityKnowledge = new ProtocolCapabilityKnowledge();
            InstrumentCapability = new InstrumentCapability(session.Instrument);
        }

        /// <summary>
        /// Returns the UI loop-count range only; ValidateKineticLoopStep combines these UI
        /// constants with the non-UI constants and applies the tighter of each pair.
        /// </summary>
        public override void GetKineticLoopLimits(out int min, out int max)
        {
            min = CommonConst.MINIMUM_KINETIC_LOOP_COUNT_UI;
            max = CommonConst.MAXIMUM_KINETIC_LOOP_COUNT_UI;
        }

        /// <summary>
        /// Runs three protocol-level checks in a fixed order and stops at the first failure:
        /// temperature monitoring, the protocol well interval against every measurement step, then
        /// the total session length. Later checks therefore add no errors when an earlier one
        /// fails.
        /// </summary>
        public override bool ValidateProtocolRoot(Protocol protocol, List<ValidationError> errors)
        {
            if (!ValidateTemperatureMonitoring(protocol, errors))
            {
                return false;
            }

            if (!ValidateProtocolWellInterval(protocol, errors))
            {
                return false;
            }

            // The session length must fit SBURGULA_BUFFER_SIZE. Exceeding it makes the protocol
            // invalid even when no error list is supplied. Here it is only a Warning, but
            // PreExecutionProtocolCheck reports the same condition as an Error.
            int sessionLength = Helpers.GetSessionLength(CurrentSession);
            if (sessionLength > CommonConst.SBURGULA_BUFFER_SIZE)
            {
                if (errors != null)
                {
                    string message = string.Format(Resources.AscentBase_Domain.RulesErrorSburgulaBufferLimit, sessionLength, CommonConst.SBURGULA_BUFFER_SIZE);
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Other, Severity = Severity.Warning, Property = string.Empty, Message = message, StepId = protocol.Id });
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Dispatches on step.Type and casts with as, so a step object whose runtime class does not
        /// match its Type reaches the validator as null. A type that is not listed throws instead
        /// of returning false.
        /// </summary>
        public override bool ValidateStep(IProtocolStep step, List<ValidationError> errors)
        {
            bool result = false;
            switch (step.Type)
            {
                case StepType.ShakeControl:
                    result = ValidateShakeStep(step as ShakeStep, errors);
                    break;
                case StepType.KineticLoop:
                    result = ValidateKineticLoopStep(step as KineticLoopStep, errors);
                    break;
                case StepType.DefineArea:
                    result = ValidateAreaStep(step as AreaDefinitionStep, errors);
                    break;
                case StepType.Pause:
                    result = ValidatePauseStep(step as PauseStep, errors);
                    break;
                case StepType.PlateIn:
                    result = ValidatePlateInStep(step as PlateInStep, errors);
                    break;
                case StepType.PlateOut:
                    result = ValidatePlateOutStep(step as PlateOutStep, errors);
                    break;
                case StepType.Dispense:
                    result = ValidateDispenseStep(step as DispenseStep, errors);
                    break;
                case StepType.FluorometricFilterMeasurement:
                    result = ValidateFluorometricFilterMeasurement(step as FluorometricFilterMeasurementStep, errors);
                    break;
                case StepType.LuminometricMeasurement:
                    result = ValidateLuminometricMeasurement(step as LuminometricMeasurementStep, errors);
                    break;
                case StepType.WellLoop:
                    result = ValidateWellLoopStep(step as WellLoopStep, errors);
                    break;
                default: throw new ArgumentOutOfRangeException("No implementation of this step type validation.");
            }

            // The non-short-circuit &= makes CanHaveProtocolStep run, and add its own errors, even
            // when the type-specific validation already failed.
            result &= CanHaveProtocolStep(step, errors);
            errors = errors.SortBySeverity();
            return result;
        }

        /// <summary>
        /// No pre-execution request is ever built here. The method only enforces that a session,
        /// when present, carries a protocol, and otherwise returns null, including when
        /// CurrentSession is null.
        /// </summary>
        public override PreExecutionCheckRequest GetPreExecutionCheckRequest(bool checkPlateBeforeExecution)
        {
            if (CurrentSession != null && CurrentSession.Protocol == null)
            {
                throw new Exception("Session must have protocol");
            }

            return null;
        }

        /// <summary>
        /// Checks every measurement step against the measurement methods and technology types that
        /// CurrentSession.Instrument reports, not against actualInstrument. The first unsupported
        /// step adds one error and ends the check. If any dispense step exists, a prime
        /// confirmation notice is added, and the result stays true.
        /// </summary>
        public override bool PreExecutionValidate(IInstrument actualInstrument, bool checkPlateBeforeExecution, List<PreExecutionInformation> infos)
        {
            MeasurementMethods methods = CurrentSession.Instrument.GetMeasurementMethods();
            MeasurementTechnologyTypes technologyTypes = CurrentSession.Instrument.GetMeasurementTechnologyTypes();
            // The Where filter keeps only measurement steps, so the foreach cast to
            // MeasurementStep holds for each remaining item.
            foreach (MeasurementStep measurementStep in CurrentSession.Protocol.ProtocolSteps.Where(s => s.IsMeasurementStep()))
            {
                if (!measurementStep.Validate(methods, technologyTypes))
                {
                    PreExecutionInformation info = new PreExecutionInformation(PreExecutionInformationType.Error)
                    {
                        Message = string.Format(Resources.AscentBase_Domain.RulesErrorMeasureMethodOrTechnologyMissing, measurementStep.Name)
                    };

                    infos.Add(info);
                    return false;
                }
            }

            if (CurrentSession.Protocol.ProtocolSteps.Any(s => s.Type == StepType.Dispense))
            {
                PreExecutionInformation message = new PreExecutionInformation(PreExecutionInformationType.Information)
                {
                    Message = Resources.AscentBase_Domain.RulesInfoPrimeConfirmation
                };

                infos.Add(message);
            }

            return true;
        }

        /// <summary>
        /// Unlike ValidateProtocolRoot, every check here runs and appends its own error, so the
        /// caller receives all problems at once. The result starts from the base check and any
        /// failing rule sets it to false.
        /// </summary>
        public override bool PreExecutionProtocolCheck(bool checkPlateBeforeExecution, List<PreExecutionInformation> errors)
        {
            bool result = base.PreExecutionProtocolCheck(checkPlateBeforeExecution, errors);

            if (CurrentSession != null)
            {
                if (CurrentSession.Protocol == null)
                {
                    throw new Exception("Session must have protocol");
                }

                // Same buffer limit as in ValidateProtocolRoot, but reported with Error type so
                // that execution is blocked.
                int length = Helpers.GetSessionLength(CurrentSession);
                if (length > CommonConst.SBURGULA_BUFFER_SIZE)
                {
                    string message = string.Format(Resources.AscentBase_Domain.RulesErrorSburgulaBufferLimit, length, CommonConst.SBURGULA_BUFFER_SIZE);
                    PreExecutionInformation info = new PreExecutionInformation(PreExecutionInformationType.Error) { Message = message };
                    errors.Add(info);
                    result = false;
                }

                Protocol protocol = CurrentSession.Protocol;

                // The three PLC rules are independent and may each add an error: the plate
                // template must be valid, a loop must not contain more than one dispense, and
                // blanks must be present.
                if (IsPlcSelected())
                {
                    if (!IsPlcPlateTemplateValid())
                    {
                        PreExecutionInformation info = new PreExecutionInformation(PreExecutionInformationType.Error)
                        {
                            Message = Resources.AscentBase_Domain.RulesErrorPlcTemplateNotValid
                        };

                        errors.Add(info);
                        result = false;
                    }

                    if (protocol.IsLoopWithMultipleDispenses())
                    {
                        PreExecutionInformation info = new PreExecutionInformation(PreExecutionInformationType.Error)
                        {
                            Message = Resources.AscentBase_Domain.RulesErrorPlcMultipleDispense
                        };

                        errors.Add(info);
                        result = false;
                    }

                    if (!CheckPlcBlanks())
                    {
                        PreExecutionInformation info = new PreExecutionInformation(PreExecutionInformationType.Error)
                        {
                            Message = Resources.AscentBase_Domain.RulesErrorPlcBlankNeeded
                        };

                        errors.Add(info);
                        result = false;
                    }
                }

                // Normal beam is rejected when the default plate template has 384 or more wells;
                // ValidateFluorometricFilterMeasurement applies the same threshold while editing,
                // as a warning.
                if (IsNormalBeamSelected() && CurrentSession.PlateLayout != null)
                {
                    if (CurrentSession.PlateLayout.DefaultPlateTemplate != null && CurrentSession.PlateLayout.DefaultPlateTemplate.WellCount >= 384)
                    {
                        PreExecutionInformation info = new PreExecutionInformation(PreExecutionInformationType.Error)
                        {
                            Message = Resources.AscentBase_Domain.RulesErrorNormalBeamNotAllowed
                        };

                        errors.Add(info);
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The upper bound is the default template's well count, so PlateLayout and
        /// DefaultPlateTemplate must be set before this is called.
        /// </summary>
        public override void GetWellCountLimits(out int min, out int max)
        {
            min = CommonConst.MINIMUM_WELL_COUNT;
            max = CurrentSession.PlateLayout.DefaultPlateTemplate.WellCount;
        }

        /// <summary>
        /// The protocol-wide well interval in centiseconds. Callers treat 0 as "no well interval
        /// set" and skip the checks and calculations that depend on it.
        /// </summary>
        public override int GetWellIntervalCentiseconds()
        {
            return ToCentiSeconds(CurrentSession.Protocol.WellInterval);
        }

        /// <summary>
        /// Micro-drop templates are looked up as 96-well plates whatever their real well count. The
        /// same substitution is used by the shake validators and by
        /// GetAvailableShakeForceSelections, so all of them agree.
        /// </summary>
        public override IList<int> GetAvailableShakeSpeedsRpm(int? force)
        {
            int wellCount = IsMicroDropTemplate ? 96 : GetNumberOfWellsInPlate();
            ShakingForce? shakingForce = ToShakingForce(force);
            return ShakeAmplitudeCalculator.GetAvailableShakeSpeedsRpm(wellCount, shakingForce);
        }

        /// <summary>
        /// Zero lag time is always reported as allowed. The limits are computed in centiseconds,
        /// and the result is false when either limit is negative or min exceeds max. The error is
        /// added only if a list is passed.
        /// </summary>
        public override bool GetLagTimeLimits(out TimeSpan min, out TimeSpan max, out bool isZeroAllowed, Guid stepId, List<ValidationError> errors = null)
        {
            var result = true;
            isZeroAllowed = true;

            MeasurementStep step = GetMeasurementStep(stepId);

            int minLagTime, maxLagTime;
            GetLagTimeLimits(out minLagTime, out maxLagTime, step);

            if (minLagTime < 0 || maxLagTime < 0 || minLagTime > maxLagTime)
            {
                if (errors != null)
                {
                    errors.Add(
                        new ValidationError
                        {
                            Category = ValidationErrorCategory.Range,
                            Severity = Severity.Error,
                            Property = nameof(MeasurementStep.LagTime),
                            Message = Resources.AscentBase_Domain.RulesErrorIntervalCanNotCalculateLimits,
                            StepId = step.Id
                        });
                }

                result = false;
            }

            // Both out values are converted even after a failure, so they are always assigned.
            // Callers must look at the return value to know whether the range is meaningful.
            min = FromCentiSeconds(minLagTime).Value;
            max = FromCentiSeconds(maxLagTime).Value;

            return result;
        }

        /// <summary>
        /// Both checks run: the range check against the derived limits, which does nothing for a
        /// zero lag time, and the granularity check. Unlike the limit getters, this method writes
        /// to errors directly and needs a non-null list.
        /// </summary>
        public override bool IsLagTimeValid(TimeSpan lagTime, Guid stepId, List<ValidationError> errors)
        {
            var step = GetMeasurementStep(stepId);
            var result = IsLagTimeValid(ToCentiSeconds(lagTime), step, errors);

            // The instrument accepts only whole multiples of 20 ms here. For example, 140 ms
            // passes and 150 ms fails.
            if (!IsValidInstrumentTimeValue(lagTime))
            {
                errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.Range,
                        Severity = Severity.Warning,
                        Property = nameof(MeasurementStep.LagTime),
                        Message = Resources.AscentBase_Domain.RulesErrorTimeNotInFullCentiseconds,
                        StepId = step.Id
                    });

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Like GetLagTimeLimits, but limits that do not apply (non-kinetic steps) are returned as
        /// 0..0 with isApplicable false and no error. Only a crossed range of an applicable
        /// interval is reported; negative limits are not checked here.
        /// </summary>
        public override bool GetKineticIntervalLimits(out TimeSpan min, out TimeSpan max, out bool isZeroAllowed, out bool isApplicable, Guid stepId, List<ValidationError> errors = null)
        {
            var result = true;
            isZeroAllowed = true;

            MeasurementStep step = GetMeasurementStep(stepId);

            int minKineticInterval, maxKineticInterval;
            GetKineticIntervalLimits(out minKineticInterval, out maxKineticInterval, out isApplicable, step);

            if (isApplicable && minKineticInterval > maxKineticInterval)
            {
                if (errors != null)
                {
                    errors.Add(
                        new ValidationError
                        {
                            Category = ValidationErrorCategory.Range,
                            Severity = Severity.Warning,
                            Property = nameof(MeasurementStep.KineticInterval),
                            Message = Resources.AscentBase_Domain.RulesErrorKineticIntervalCanNotCalculateLimits,
                            StepId = step.Id
                        });
                }

                result = false;
            }

            min = FromCentiSeconds(minKineticInterval).Value;
            max = FromCentiSeconds(maxKineticInterval).Value;

            return result;
        }

        /// <summary>
        /// The same pattern as IsLagTimeValid. Note that the granularity error added here has no
        /// Property set, unlike the range errors.
        /// </summary>
        public override bool IsKineticIntervalValid(TimeSpan kineticInterval, Guid stepId, List<ValidationError> errors)
        {
            var step = GetMeasurementStep(stepId);
            var result = IsKineticIntervalValid(ToCentiSeconds(kineticInterval), step, errors);

            if (!IsValidInstrumentTimeValue(kineticInterval))
            {
                errors.Add(
                    new ValidationError
                    {
                        Category = ValidationErrorCategory.Range,
                        Severity = Severity.Warning,
                        Message = Resources.AscentBase_Domain.RulesErrorTimeNotInFullCentiseconds,
                        StepId = step.Id
                    });

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Works in two stages. The amplitude calculator sets the three flags from the well count
        /// and speed, and then the product-specific overload can narrow them through ref using the
        /// instrument product id and the default plate template. The return value comes from the
        /// calculator stage only.
        /// </summary>
        public override bool GetAvailableShakeForceSelections(int shakeSpeedRPM, out bool isLowSelectable, out bool isMediumSelectable, out bool isHighSelectable)
        {
            var result = ShakeAmplitudeCalculator.GetAvailableShakeForceSelections(IsMicroDropTemplate ? 96 : GetNumberOfWellsInPlate(), shakeSpeedRPM, out isLowSelectable, out isMediumSelectable, out isHighSelectable);
            GetAvailableShakeForceSelections(CurrentSession.Instrument.InstrumentType.ProductId, CurrentSession.PlateLayout.DefaultPlateTemplate, ref isLowSelectable, ref isMediumSelectable, ref isHighSelectable);
            return result;
        }

        /// <summary>
        /// The multipoint control is shown only when all of these hold. Multipoint must be allowed;
        /// the step must be a fluorometric filter step; the beam's effective diameter must not be
        /// negative; the step must be outside any kinetic loop; and every plate must be a
        /// microplate with at most 96 wells that fits more than one point across the well diameter
        /// for the chosen beam.
        /// </summary>
        public override bool GetMultiPointControlVisibility(Guid stepId)
        {
            if (IsMultipointMeasurementAllowed)
            {
                var step = CurrentSession.GetProtocolStep(stepId);

                if (step.Type == StepType.FluorometricFilterMeasurement)
                {
                    var filterStep = step as FluorometricFilterMeasurementStep;
                    // Only the first plate's template is used for the beam-diameter check, and
                    // First throws when the layout has no plates. The later check covers all
                    // plates.
                    var template = CurrentSession.PlateLayout.Plates.First().PlateTemplate;

                    // Template dimensions are given in millimetres and converted to instrument
                    // units before the diameter calculation; a negative result means the beam does
                    // not fit, and the control is hidden.
                    if (MultipointDistanceCalculator.GetBeamEffectiveDiameterMm(filterStep.Beam, CommonHelpers.ConvertMmToInstrumentUnits(template.PhysicalSizeZ), CommonHelpers.ConvertMmToInstrumentUnits(template.WellDepth), CommonHelpers.ConvertMmToInstrumentUnits(template.WellBottomDiameter)) < 0)
                    {
                        return false;
                    }

                    if (filterStep != null && !filterStep.IsInsideKineticLoop())
                    {
                        var beam = filterStep.Beam;
                        // The beam type selects which point count is compared: Normal uses the
                        // normal-beam count and any other beam uses the small-beam count. A count
                        // of 1 or less means multipoint is pointless for that plate.
                        if (CurrentSession.PlateLayout.Plates.All(p => p.PlateTemplate.Type == PlateTemplateType.Microplate && p.PlateTemplate.GetWellCount() <= 96 && (beam == BeamType.Normal ? p.PlateTemplate.WellDiameterNormalBeamPointCount : p.PlateTemplate.WellDiameterSmallBeamPointCount) > 1))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Shown only for fluorometric filter steps outside kinetic loops, and only when every
        /// plate template has IsFluoroSpotEquivalentMeasurementEnabled set to true. A null value
        /// counts as not enabled.
        /// </summary>
        public override bool GetFluoroSpotEquivalentMeasurementControlVisibility(Guid stepId)
        {
            if (IsMultipointMeasurementAllowed)
            {
                var step = CurrentSession.GetProtocolStep(stepId);

                if (step.Type == StepType.FluorometricFilterMeasurement)
                {
                    var filterStep = step as FluorometricFilterMeasurementStep;
                    if (filterStep != null && !filterStep.IsInsideKineticLoop())
                    {
                        if (CurrentSession.PlateLayout.Plates.All(p => p.PlateTemplate.IsFluoroSpotEquivalentMeasurementEnabled.HasValue && p.PlateTemplate.IsFluoroSpotEquivalentMeasurementEnabled.Value))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// These UI limits are the fixed per-type constants, not the values derived from the step's
        /// other timings that GetSamplingTimeLimits returns. The method always reports success
        /// unless the step type throws.
        /// </summary>
        public override bool GetSamplingTimeUILimits(out TimeSpan min, out TimeSpan max, Guid stepId)
        {
            var step = GetMeasurementStep(stepId);

            min = GetMinSamplingTime(step);
            max = GetMaxSamplingTime(step);

            return true;
        }

        /// <summary>
        /// Always returns true; the step size comes from GetSpinStepSize and depends on the current
        /// sampling time for luminometric steps.
        /// </summary>
        public override bool GetSamplingTimeSpinStepSize(out int stepSize, Guid stepId, bool spinUp = false)
        {
            var step = GetMeasurementStep(stepId);

            stepSize = GetSpinStepSize(step, spinUp);

            return true;
        }

        /// <summary>
        /// The base initialization runs first. After that, only measurement steps get default
        /// filters taken from the instrument; every other step type is left as the base produced
        /// it.
        /// </summary>
        public override void InitializeStep(ProtocolStep step)
        {
            base.InitializeStep(step);

            switch (step.Type)
            {
                case StepType.LuminometricMeasurement: InitializeLuminometricFilters(step as LuminometricMeasurementStep); break;
                case StepType.FluorometricFilterMeasurement: InitializeFluorometricFilters(step as FluorometricFilterMeasurementStep); break;
            }
        }

        /// <summary>
        /// The public check does not run the pre-execution fit tests, so while editing only
        /// granularity and range against the derived limits are verified.
        /// </summary>
        public override bool IsSamplingTimeValid(TimeSpan samplingTime, Guid stepId, List<ValidationError> errors)
        {
            return IsSamplingTimeValid(samplingTime, stepId, errors, false);
        }

        /// <summary>
        /// Combines three limits. Min is the dispenser's absolute minimum. Max is the smaller of
        /// the dispenser's maximum and the per-well fill limit. For an existing dispense step, max
        /// is further capped by the volume still free after the other dispenses, and min is lowered
        /// to keep min &lt;= max. Example: dispenser 5..500, well limit 240, free volume 100 gives
        /// 5..100; free volume 0 gives 0..0.
        /// </summary>
        public override bool GetDispenseVolumeLimits(uint dispenser, out uint min, out uint max, Guid stepId = default(Guid))
        {
            uint absoluteMinVolume, absoluteMaxVolume;
            bool result = GetAbsoluteDispenseVolumeLimits(dispenser, out absoluteMinVolume, out absoluteMaxVolume);

            uint maxLimit = GetMaximumDispenseVolumeFromWell();
            min = absoluteMinVolume;
            max = Math.Min(absoluteMaxVolume, maxLimit);

            // With an unknown dispenser the out values are still set (min 0, max equal to the well
            // limit) before returning false.
            if (!result)
            {
                return false;
            }

            if (stepId != default(Guid))
            {
                if (CurrentSession != null && CurrentSession.Protocol != null)
                {
                    var step = CurrentSession.Protocol.GetStep(stepId);

                    if (step != null && step.Type == StepType.Dispense)
                    {
                        var dispense = step as DispenseStep;
                        if (dispense != null)
                        {
                            uint freeVolume = CumulativeDispenseCalculator.GetFreeVolume(CurrentSession, CapabilityKnowledge.WellMaxFillLimit, dispense);
                            max = Math.Min(max, freeVolume);
                            min = Math.Min(max, min);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Converts the capability's int range to uint. When the dispenser is unknown, the range
        /// becomes 0..int.MaxValue, which is effectively unbounded, and false is returned so
        /// callers can tell.
        /// </summary>
        public override bool GetAbsoluteDispenseVolumeLimits(uint dispenser, out uint min, out uint max)
        {
            bool result = InstrumentCapability.GetDispensingVolumeRange(
                (int)dispenser, out int minVolume, out int maxVolume);

            if (result)
            {
                min = (uint)minVolume;
                max = (uint)maxVolume;

                return result;
            }

            min = 0;
            max = int.MaxValue;

            return result;
        }

        /// <summary>
        /// Integer arithmetic: the well volume is multiplied by
        /// DISPENSING_WELL_VOLUME_LIMIT_PERCENT before dividing by 100, so only the final result is
        /// truncated. For example, 350 and a percentage of 90 give 315. Throws when no session,
        /// layout or default template exists.
        /// </summary>
        public override uint GetMaximumDispenseVolumeFromWell()
        {
            if (CurrentSession == null || CurrentSession.PlateLayout == null || CurrentSession.PlateLayout.DefaultPlateTemplate == null)
            {
                throw new Exception("Current session not set or platelayout does not exist");
            }

            return ((uint)CurrentSession.PlateLayout.DefaultPlateTemplate.WellVolume * CommonConst.DISPENSING_WELL_VOLUME_LIMIT_PERCENT) / 100;
        }

        /// <summary>
        /// Only dispense steps are accepted; anything else throws ArgumentException. The step's
        /// stored position is checked against the dispenser's tip-position capability.
        /// </summary>
        public override bool IsValidTipPosition(uint dispenser, IProtocolStep dispenseStep, bool acceptDefaultPositions = true)
        {
            var step = dispenseStep as DispenseStep;
            if (!(dispenseStep is DispenseStep))
            {
                throw new ArgumentException("Step is not dispense step");
            }

            var position = step.Position;

            return IsValidTipPosition(dispenser, position, acceptDefaultPositions);
        }

        /// <summary>
        /// True only for a dispense step that sits inside a kinetic loop. With mustHaveMeasurement,
        /// the enclosing kinetic loop must also contain at least one measurement step among the
        /// children that GetChildren collects for it.
        /// </summary>
        public override bool CanDispenseStepHaveMeasurementIteration(Guid stepId, bool mustHaveMeasurement = false)
        {
            var result = false;
            if (CurrentSession != null && CurrentSession.Protocol != null)
            {
                var step = CurrentSession.Protocol.GetStep(stepId);

                if (step != null && step.Type == StepType.Dispense)
                {
                    var dispense = step as DispenseStep;

                    if (dispense != null && dispense.IsInsideKineticLoop())
                    {
                        if (mustHaveMeasurement)
                        {
                            var kineticLoop = dispense.GetAncestor(StepType.KineticLoop, true) as KineticLoopStep;
                            if (kineticLoop != null)
                            {
                                List<Step> steps = new List<Step>();
                                CurrentSession.Protocol.GetChildren(kineticLoop, steps, true);
                                result = steps.Any(c => c.Type.IsMeasurementStepType());
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Min is always 1. A maximum exists only when the enclosing kinetic loop is count-based:
        /// it has a LoopCount and no TotalDuration. The maximum is that loop count. In every other
        /// case max is 0 and the result is false, so duration-based loops give no iteration limit.
        /// </summary>
        public override bool GetDispenseStepMeasurementIterationLimits(Guid stepId, out uint min, out uint max, bool mustHaveMeasurement = false)
        {
            min = 1;

            if (CurrentSession != null && CurrentSession.Protocol != null)
            {
                var step = CurrentSession.Protocol.GetStep(stepId);

                if (step != null && step.Type == StepType.Dispense)
                {
                    var dispense = step as DispenseStep;

                    if (dispense != null && dispense.IsInsideKineticLoop())
                    {
                        if (dispense.GetAncestor(StepType.KineticLoop, true) is KineticLoopStep kineticLoop)
                        {
                            if (!kineticLoop.TotalDuration.HasValue)
                            {
                                if (kineticLoop.LoopCount.HasValue)
                                {
                                    if (mustHaveMeasurement)
                                    {
                                        List<Step> steps = new List<Step>();
                                        CurrentSession.Protocol.GetChildren(kineticLoop, steps, true);
                                        if (steps.Any(c => c.Type.IsMeasurementStepType()))
                                        {
                                            max = (uint)kineticLoop.LoopCount.Value;
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        max = (uint)kineticLoop.LoopCount.Value;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached for every case that does not return a limit above, including a missing
            // session, a non-dispense step, or a loop with no measurement step when one is
            // required.
            max = 0;
            return false;
        }

        /// <summary>
        /// Works in centiseconds. Failing to derive the limits adds a warning and leaves the result
        /// false. A value below the minimum is reported in preference to a value above the maximum,
        /// and the messages show milliseconds (centiseconds × 10). The pre-execution fit tests then
        /// run in a chain, each only if the previous one passed, so at most one fit error is added.
        /// </summary>
        protected bool IsSamplingTimeValid(int samplingTime, MeasurementStep step, List<ValidationError> errors, bool preExecutiontests = false)
        {
            int minSamplingTime, maxSamplingTime;
            bool result = GetSamplingTimeLimits(out minSamplingTime, out maxSamplingTime, step);

            // The result is false here when the derived maximum fell below the type's minimum
            // sampling time, meaning no valid sampling time exists for the other settings.
            if (result)
            {
                if (samplingTime < minSamplingTime)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = string.Format(Resources.AscentBase_Domain.RulesErrorTimeTooShortMs, minSamplingTime * 10), StepId = step.Id });
                    result = false;
                }

                if (result && samplingTime > maxSamplingTime)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = string.Format(Resources.AscentBase_Domain.RulesErrorTimeTooLongMs, maxSamplingTime * 10), StepId = step.Id });
                    result = false;
                }
            }
            else
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = Resources.AscentBase_Domain.RulesErrorSamplingTimeCanNotCalculateLimits, StepId = step.Id });
            }

            if (preExecutiontests)
            {
                if (result)
                {
                    result = step.IsInsideFilterInterval(samplingTime);
                    if (!result)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = Resources.AscentBase_Domain.RulesErrorSamplingTimeNoFitFilterInterval, StepId = step.Id });
                    }
                }

                if (result)
                {
                    int wellInterval = GetWellIntervalCentiseconds();
                    // A well interval of 0 means none is set, so any sampling time fits; otherwise
                    // one sampling must not exceed the well interval. For example, an interval of
                    // 50 cs rejects a sampling time of 60 cs.
                    result = wellInterval == 0 || samplingTime <= wellInterval;
                    if (!result)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = Resources.AscentBase_Domain.RulesErrorSamplingTimeNoFitWellInterval, StepId = step.Id });
                    }
                }

                if (result)
                {
                    result = step.IsInsideKineticInterval(samplingTime);
                    if (!result)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = Resources.AscentBase_Domain.RulesErrorSamplingTimeNoFitKineticInterval, StepId = step.Id });
                    }
                }

                if (result)
                {
                    result = step.IsInsideGroupInterval(samplingTime);
                    if (!result)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = Resources.AscentBase_Domain.RulesErrorSampligTimeNoFitGroupInterval, StepId = step.Id });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Starts from the base result, then validates each timing value only when it is set or
        /// positive. Every check runs, so errors from all timings accumulate. Sampling time is
        /// checked in pre-execution mode, so the fit tests against the filter, well, kinetic and
        /// group intervals apply during step validation too.
        /// </summary>
        protected override bool ValidateMeasurementStep(MeasurementStep step, List<ValidationError> errors)
        {
            bool result = base.ValidateMeasurementStep(step, errors);

            if (step.SamplingTime.HasValue && !IsSamplingTimeValid(step.SamplingTime.Value, step.Id, errors, true))
            {
                result = false;
            }

            int lagTime = step.GetLagTimeCentiseconds();
            if (lagTime > 0 && !IsLagTimeValid(lagTime, step, errors))
            {
                result = false;
            }

            int filterInterval = step.GetFilterIntervalCentiseconds();
            if (filterInterval > 0 && !IsFilterIntervalValid(filterInterval, step, errors))
            {
                result = false;
            }

            // The well interval belongs to the protocol, not the step, yet it is validated against
            // each measurement step, because its limits depend on that step's group size and
            // timings.
            int wellInterval = GetWellIntervalCentiseconds();
            if (wellInterval > 0 && !IsWellIntervalValid(wellInterval, step, errors))
            {
                result = false;
            }

            int kineticInterval = step.GetKineticIntervalCentiseconds();
            if (kineticInterval > 0 && !IsKineticIntervalValid(kineticInterval, step, errors))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds a cap on top of the base checks: a pause longer than GENERAL_STEP_MAXIMUM_DURATION
        /// is rejected; a pause with no value is left to the base.
        /// </summary>
        protected override bool ValidatePauseStep(PauseStep step, List<ValidationError> errors)
        {
            var result = base.ValidatePauseStep(step, errors);

            if (step.PauseTime.HasValue)
            {
                if (step.PauseTime.Value > CommonConst.GENERAL_STEP_MAXIMUM_DURATION)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(PauseStep.PauseTime), Message = string.Format(Resources.AscentBase_Domain.RulesErrorStepMaxDuration, CommonConst.GENERAL_STEP_MAXIMUM_DURATION), StepId = step.Id });
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Plate-in steps have no rules of their own here; the generic CanHaveProtocolStep check in
        /// ValidateStep still runs.
        /// </summary>
        protected bool ValidatePlateInStep(PlateInStep step, List<ValidationError> errors)
        {
            return true;
        }

        /// <summary>
        /// Same as plate-in: always valid at this level.
        /// </summary>
        protected bool ValidatePlateOutStep(PlateOutStep step, List<ValidationError> errors)
        {
            return true;
        }

        /// <summary>
        /// Checks run in this order: the maximum shake times, the speed against the allowed UI
        /// list, the force chain, then the duration rules. The force chain runs only when the speed
        /// is allowed, because the amplitude lookup needs a listed speed. All failures accumulate
        /// in errors.
        /// </summary>
        protected bool ValidateShakeStep(ShakeStep step, List<ValidationError> errors)
        {
            var result = true;

            ValidationError validationError;
            if (!ValidateMaximumShakeTimes(step, out validationError))
            {
                errors.Add(validationError);
                result = false;
            }

            var shakeSpeedRpm = step.GetShakeSpeedRpm();

            if (!CommonConst.AllowedShakeFrequenciesRPM_UI.Contains(shakeSpeedRpm))
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.Frequency), Message = Resources.AscentBase_Domain.RulesErrorShakeInvalidSpeed, StepId = step.Id });
                result = false;
            }
            else if (step.Force.HasValue)
            {
                // A null amplitude means the calculator has no amplitude for this well count,
                // speed and force combination.
                int? shakeAmplitude = ShakeAmplitudeCalculator.GetShakeAmplitude(IsMicroDropTemplate ? 96 : GetNumberOfWellsInPlate(), shakeSpeedRpm, step.Force.Value);
                if (!shakeAmplitude.HasValue)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.Force), Message = Resources.AscentBase_Domain.RulesErrorShakeForceNotValid, StepId = step.Id });
                    result = false;
                }
                else
                {
                    // Recomputes which forces the plate allows at this frequency, including the
                    // product-specific restrictions, so the selected force can be compared with
                    // them.
                    GetAvailableShakeForceSelections(step.Frequency.Value, out bool isLowSelectable, out bool isMediumSelectable, out bool isHighSelectable);

                    var isSelectable = true;

                    // Any force value other than the three listed keeps isSelectable true.
                    switch (step.Force.Value)
                    {
                        case ShakingForce.High:
                            isSelectable = isHighSelectable;
                            break;
                        case ShakingForce.Medium:
                            isSelectable = isMediumSelectable;
                            break;
                        case ShakingForce.Low:
                            isSelectable = isLowSelectable;
                            break;
                    }

                    if (!isSelectable)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.Force), Message = Resources.AscentBase_Domain.RulesErrorShakeInvalidForceForPlate, StepId = step.Id });
                        result = false;
                    }

                    // When no force at all is selectable, the speed itself is unusable for this
                    // plate, so a frequency error is added in addition to the force error above.
                    if (!(isLowSelectable || isMediumSelectable || isHighSelectable))
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.Frequency), Message = Resources.AscentBase_Domain.RulesErrorShakeInvalidSpeedForPlate, StepId = step.Id });
                        result = false;
                    }

                    // The maximum-amplitude table is keyed by rpm as ushort. A speed missing from
                    // the table is reported as its own error rather than being treated as
                    // unlimited.
                    if (CommonConst.MaximumShakeAmplitudesMm.TryGetValue((ushort)shakeSpeedRpm, out ushort amplitude))
                    {
                        if (shakeAmplitude > amplitude)
                        {
                            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.Force), Message = Resources.AscentBase_Domain.RulesErrorShakeAmplitudeGreaterThanInstrumentCapable, StepId = step.Id });
                            result = false;
                        }
                    }
                    else
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.Force), Message = Resources.AscentBase_Domain.RulesErrorShakeSpeedNotFoundInSpeedAmplitudeTable, StepId = step.Id });
                        result = false;
                    }
                }
            }
            else
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.Force), Message = Resources.AscentBase_Domain.RulesErrorShakeForceNotSelected, StepId = step.Id });
                result = false;
            }

            // The minimum duration is two full shake periods: 2 divided by the value that RPMToHz
            // returns, in seconds. For example, a value of 2 gives 1 second.
            if (step.ShakeDuration.HasValue)
            {
                // A speed of 0 skips all duration rules, which also avoids dividing by zero.
                if (shakeSpeedRpm > 0)
                {
                    var minShakeDuration = TimeSpan.FromSeconds(2 / shakeSpeedRpm.RPMToHz());

                    if (step.ShakeDuration < minShakeDuration)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.ShakeDuration), Message = Resources.AscentBase_Domain.RulesErrorShakeDurationTooShortForSpeed, StepId = step.Id });
                        result = false;
                    }

                    // For intermittent shaking, one on+off cycle, or the on-time alone if off-time
                    // is unset, must last at least the minimum duration.
                    if (step.ShakeType == ShakeType.Intermittent)
                    {
                        if (step.OnTime.HasValue)
                        {
                            TimeSpan onTime = step.OnTime.Value;
                            if (step.OffTime.HasValue)
                            {
                                onTime += step.OffTime.Value;
                            }

                            if (onTime < minShakeDuration)
                            {
                                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.OnTime), Message = Resources.AscentBase_Domain.RulesErrorShakeOnTimeTooShort, StepId = step.Id });
                                result = false;
                            }
                        }
                        else
                        {
                            // OnTime is known to be missing in this branch, so the no-value error
                            // is reported against OnTime.
                            if (!step.OnTime.HasValue)
                            {
                                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.OnTime), Message = Resources.AscentBase_Domain.RulesErrorShakeOnTimeNoValue, StepId = step.Id });
                                result = false;
                            }

                            if (!step.OffTime.HasValue)
                            {
                                if (step.OnTime.HasValue && step.OnTime.Value < step.ShakeDuration)
                                {
                                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.OffTime), Message = Resources.AscentBase_Domain.RulesErrorShakeOnTimeNoValue, StepId = step.Id });
                                    result = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A shake step without a duration is invalid regardless of speed.
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(ShakeStep.ShakeDuration), Message = Resources.AscentBase_Domain.RulesErrorShakeDurationNoValue, StepId = step.Id });
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Checks the loop in this order: a positive duration or loop count must exist; the loop
        /// count range; loops implied by duration and interval; the duration cap; interval versus
        /// duration; background shaking; and the number of measurement children. Every failure is
        /// collected.
        /// </summary>
        protected bool ValidateKineticLoopStep(KineticLoopStep step, List<ValidationError> errors)
        {
            ValidationError errorOutValue = null;
            bool result = true;

            // Both an unset or zero count and a zero duration leave the loop without an end
            // condition.
            if (step.GetTotalDurationCentiseconds() == 0 && (!step.LoopCount.HasValue || step.LoopCount.Value == 0))
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.LoopCount), Message = Resources.AscentBase_Domain.RulesErrorKineticLoopNoLoopCountOrDuration, StepId = step.Id });
                result = false;
            }

            if (step.LoopCount.HasValue)
            {
                // The effective range is the intersection of the two constant pairs: the larger
                // minimum and the smaller maximum. A count of 0 is not reported as under the
                // minimum here, because the earlier check already covers a missing end condition.
                int minLoopCount = Math.Max(CommonConst.MINIMUM_KINETIC_LOOP_COUNT, CommonConst.MINIMUM_KINETIC_LOOP_COUNT_UI);
                if (step.LoopCount.Value > 0 && step.LoopCount.Value < minLoopCount)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.LoopCount), Message = string.Format(Resources.AscentBase_Domain.RulesErrorLoopCountUnderMin, minLoopCount), StepId = step.Id });
                    result = false;
                }

                var maxLoopCount = Math.Min(CommonConst.MAXIMUM_KINETIC_LOOP_COUNT, CommonConst.MAXIMUM_KINETIC_LOOP_COUNT_UI);
                if (step.LoopCount.Value > maxLoopCount)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.LoopCount), Message = string.Format(Resources.AscentBase_Domain.RulesErrorLoopCountOverMax, maxLoopCount), StepId = step.Id });
                    result = false;
                }

                if (step.TotalDuration.HasValue)
                {
                    if (step.IterationInterval.HasValue)
                    {
                        // Both values are rounded to whole milliseconds so that integer division
                        // can give the implied iteration count.
                        int total = Convert.ToInt32(step.TotalDuration.Value.TotalMilliseconds);
                        int interval = Convert.ToInt32(step.IterationInterval.Value.TotalMilliseconds);
                        if (interval == 0)
                        {
                            if (total != 0)
                            {
                                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.IterationInterval), Message = Resources.AscentBase_Domain.RulesErrorKineticIntervalNotZero, StepId = step.Id });
                                result = false;
                            }
                        }
                        else
                        {
                            // One iteration at time zero plus one per full interval. Example:
                            // total 60000 ms with interval 7000 ms gives 8 + 1 = 9 loops.
                            // Exceeding the maximum is one of the few Error-severity results in
                            // this class.
                            var loops = (total / interval) + 1;
                            if (total > 0 && interval > 0 && loops > maxLoopCount)
                            {
                                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Error, Property = nameof(KineticLoopStep.TotalDuration), Message = string.Format(Resources.AscentBase_Domain.RulesErrorKineticLoopCountTooBig, maxLoopCount, loops), StepId = step.Id });
                                result = false;
                            }
                        }
                    }
                }
            }
            else if (step.IterationInterval.HasValue)
            {
                // Without a loop count, a zero interval would give no pacing at all, so it is
                // rejected.
                if (step.IterationInterval.Value == TimeSpan.Zero)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.IterationInterval), Message = Resources.AscentBase_Domain.RulesErrorKineticIntervalNotZero, StepId = step.Id });
                    result = false;
                }
            }

            // The duration cap and the rule that the interval must not exceed the total duration
            // apply whether or not a loop count is set.
            if (step.TotalDuration.HasValue)
            {
                if (step.TotalDuration.Value > CommonConst.MAXIMUM_KINETIC_LOOP_DURATION)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.TotalDuration), Message = string.Format(Resources.AscentBase_Domain.RulesErrorKineticLoopDurationTooLong, CommonConst.MAXIMUM_KINETIC_LOOP_DURATION), StepId = step.Id });
                    result = false;
                }

                if (step.IterationInterval.HasValue)
                {
                    if (step.IterationInterval.Value.TotalMilliseconds > step.TotalDuration.Value.TotalMilliseconds)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.TotalDuration), Message = Resources.AscentBase_Domain.RulesErrorKineticIntervalLongerThanTotalDuration, StepId = step.Id });
                        result = false;
                    }
                }
            }

            // Background shaking inside the loop repeats the shake-step rules using ShakeFrequency
            // and ShakeForce. A missing force here gets the generic no-value message instead of
            // the shake-specific one.
            if (step.BackGroundShake.HasValue)
            {
                if (step.BackGroundShake.Value)
                {
                    int shakeSpedRpm = step.GetShakeSpeedRpm();
                    if (!CommonConst.AllowedShakeFrequenciesRPM_UI.Contains(shakeSpedRpm))
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.ShakeFrequency), Message = Resources.AscentBase_Domain.RulesErrorShakeInvalidSpeed, StepId = step.Id });
                        result = false;
                    }
                    else
                    {
                        if (step.ShakeForce.HasValue)
                        {
                            int? shakeAmplitude = ShakeAmplitudeCalculator.GetShakeAmplitude(IsMicroDropTemplate ? 96 : GetNumberOfWellsInPlate(), shakeSpedRpm, step.ShakeForce.Value);
                            if (!shakeAmplitude.HasValue)
                            {
                                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.ShakeForce), Message = Resources.AscentBase_Domain.RulesErrorShakeForceNotValid, StepId = step.Id });
                                result = false;
                            }
                            else
                            {
                                GetAvailableShakeForceSelections(step.ShakeFrequency.Value, out bool isLowSelectable, out bool isMediumSelectable, out bool isHighSelectable);

                                var isSelectable = true;

                                switch (step.ShakeForce.Value)
                                {
                                    case ShakingForce.High:
                                        isSelectable = isHighSelectable;
                                        break;
                                    case ShakingForce.Medium:
                                        isSelectable = isMediumSelectable;
                                        break;
                                    case ShakingForce.Low:
                                        isSelectable = isLowSelectable;
                                        break;
                                }

                                if (!isSelectable)
                                {
                                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.ShakeForce), Message = Resources.AscentBase_Domain.RulesErrorShakeInvalidForceForPlate, StepId = step.Id });
                                    result = false;
                                }

                                if (!(isLowSelectable || isMediumSelectable || isHighSelectable))
                                {
                                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.ShakeFrequency), Message = Resources.AscentBase_Domain.RulesErrorShakeInvalidSpeedForPlate, StepId = step.Id });
                                    result = false;
                                }

                                if (CommonConst.MaximumShakeAmplitudesMm.TryGetValue((ushort)shakeSpedRpm, out ushort amplitude))
                                {
                                    if (shakeAmplitude > amplitude)
                                    {
                                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.ShakeForce), Message = Resources.AscentBase_Domain.RulesErrorShakeAmplitudeGreaterThanInstrumentCapable, StepId = step.Id });
                                        result = false;
                                    }
                                }
                                else
                                {
                                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.ShakeForce), Message = Resources.AscentBase_Domain.RulesErrorShakeSpeedNotFoundInSpeedAmplitudeTable, StepId = step.Id });
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(KineticLoopStep.ShakeForce), Message = Resources.AscentBase_Domain.RulesErrorNoValue, StepId = step.Id });
                            result = false;
                        }
                    }

                    // The maximum shake times limit applies only when shaking is not continuous; a
                    // missing IsContinuousShake counts as not continuous.
                    if (!step.IsContinuousShake.HasValue || !step.IsContinuousShake.Value)
                    {
                        if (!ValidateMaximumShakeTimes(step, ref errorOutValue))
                        {
                            errors.Add(errorOutValue);
                            result = false;
                        }
                    }
                }
            }

            // Limits how many measurement steps a kinetic loop may hold; "ChildAmount" is a fixed
            // property key, not a member name.
            if (CurrentSession != null && !step.IsMeasurementStepAmountAllowed(CurrentSession, CommonConst.MEASUREMENT_STEP_MAX_AMOUNT_IN_KINETICLOOP))
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = "ChildAmount", Message = Resources.AscentBase_Domain.RulesErrorKineticLoopTooManyDescendants, StepId = step.Id });
                result = false;
            }

            return result;
        }

        protected bool ValidateDispenseStep(DispenseStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (CurrentSession != null)
            {
                // Dispensers and tip positions must pair consistently across all dispense steps.
                // This branch is entered when another step uses the same position with a different
                // dispenser, or the same dispenser at a different position.
                if (CurrentSession.Protocol.ProtocolSteps.Any(x => x.Type == StepType.Dispense && x.Id != step.Id && ((((DispenseStep)x).Dispenser != step.Dispenser && ((DispenseStep)x).Position == step.Position) || (((DispenseStep)x).Dispenser == step.Dispenser && ((DispenseStep)x).Position != step.Position))))
                {
                    // With a conflict of the same dispenser at a different position only, no step
                    // matches here, so Position is flagged. Likewise, a conflict of a different
                    // dispenser at the same position flags Dispenser below.
                    if (!CurrentSession.Protocol.ProtocolSteps.Any(x => x.Type == StepType.Dispense && ((DispenseStep)x).Dispenser != step.Dispenser && ((DispenseStep)x).Position == step.Position))
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Position), Message = Resources.AscentBase_Domain.RulesErrorDispensePositionWrong, StepId = step.Id });
                        result = false;
                    }

                    if (!CurrentSession.Protocol.ProtocolSteps.Any(x => x.Type == StepType.Dispense && ((DispenseStep)x).Dispenser == step.Dispenser && ((DispenseStep)x).Position != step.Position))
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Dispenser), Message = Resources.AscentBase_Domain.RulesErrorDispenseSelectedDispenserWrong, StepId = step.Id });
                        result = false;
                    }
                }

                // Dispensing is refused when any plate in the layout is a reservoir or has fewer
                // than 6 or more than 384 wells.
                if (CurrentSession.PlateLayout != null && CurrentSession.PlateLayout.Plates != null && CurrentSession.PlateLayout.Plates.Any(p => p.PlateTemplate.Type == PlateTemplateType.Reservoir || p.PlateTemplate.GetWellCount() < 6 || p.PlateTemplate.GetWellCount() > 384))
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Message = Resources.AscentBase_Domain.RulesErrorPlateTemplateNotValidForDispense, StepId = step.Id });
                    result = false;
                }
            }

            // Stops early when the pairing or plate checks failed. The remaining checks depend on
            // a usable plate, and GetMaximumDispenseVolumeFromWell throws without a default
            // template.
            if (!result)
            {
                return false;
            }

            // Inside a kinetic loop, the dispense must name an iteration of 1 or more, the loop
            // must not hold too many dispenses, and for count-based loops the iteration must not
            // exceed the loop count.
            if (step.IsInsideKineticLoop())
            {
                if (step.MeasurementIteration < 1)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.MeasurementIteration), Message = Resources.AscentBase_Domain.RulesErrorNoValue, StepId = step.Id });
                    result = false;
                }

                // IsInsideKineticLoop has just returned true, so the ancestor lookup is expected
                // to find the loop; TotalDuration is read from it without a null check.
                var kineticLoop = step.GetAncestor(StepType.KineticLoop, true) as KineticLoopStep;
                if (!CumulativeDispenseCalculator.IsDispenseStepAmountAllowed(CurrentSession, kineticLoop, CommonConst.DISPENSE_STEP_MAX_AMOUNT_IN_KINETICLOOP))
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = "DispenserStepAmount", Message = Resources.AscentBase_Domain.RulesErrorDispenseTooManyStepsInKineticLoop, StepId = step.Id });
                    result = false;
                }
                if (!kineticLoop.TotalDuration.HasValue)
                {
                    if (kineticLoop.LoopCount.HasValue)
                    {
                        if (kineticLoop.LoopCount.Value < step.MeasurementIteration)
                        {
                            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.MeasurementIteration), Message = string.Format(Resources.AscentBase_Domain.RulesErrorDispenseIterationBeyondLoopCount, kineticLoop.LoopCount.Value), StepId = step.Id });
                            result = false;
                        }
                    }
                }
            }

            // Volume rules need the dispenser's parameters. An unknown dispenser skips them all
            // and reports the dispenser as not found.
            var dispenser = InstrumentCapability.GetDispenserParameters((uint)step.Dispenser);
            if (dispenser != null)
            {
                GetAbsoluteDispenseVolumeLimits((uint)step.Dispenser, out uint minVolume, out uint maxVolume);
                if (step.Volume < minVolume)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Volume), Message = string.Format(Resources.AscentBase_Domain.RulesErrorDispenseVolumeBelowMin, minVolume), StepId = step.Id });
                    result = false;
                }

                if (step.Volume > maxVolume)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Volume), Message = string.Format(Resources.AscentBase_Domain.RulesErrorDispenseVolumeOverMax, maxVolume), StepId = step.Id });
                    result = false;
                }

                // Dispensers whose syringe size reaches SYRINGE_SIZE_5_DIVISION_LIMIT accept only
                // volumes that are whole multiples of DISPENSING_VOLUME_SYRINGE_DIVISOR.
                if (dispenser.SyringeSize >= CommonConst.SYRINGE_SIZE_5_DIVISION_LIMIT && ((uint)step.Volume % CommonConst.DISPENSING_VOLUME_SYRINGE_DIVISOR) != 0)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Volume), Message = string.Format(Resources.AscentBase_Domain.RulesErrorDispenseVolumeNotEven, CommonConst.SYRINGE_SIZE_5_DIVISION_LIMIT, CommonConst.DISPENSING_VOLUME_SYRINGE_DIVISOR), StepId = step.Id });
                    result = false;
                }

                // Independent of the dispenser range, a single dispense must fit the well's fill
                // limit.
                uint wellVolume = GetMaximumDispenseVolumeFromWell();
                if (step.Volume > wellVolume)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Volume), Message = string.Format(Resources.AscentBase_Domain.RulesErrorDispenseVolumeTooBig, wellVolume), StepId = step.Id });
                    result = false;
                }

                // Cumulative overflow is computed over the whole session, so the error lands on
                // the step being validated even when other dispense steps cause it.
                if (CumulativeDispenseCalculator.IsOverflow(CurrentSession, CommonConst.DISPENSING_WELL_VOLUME_LIMIT_PERCENT))
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Volume), Message = Resources.AscentBase_Domain.RulesErrorDispenseOverflowOtherSteps, StepId = step.Id });
                    result = false;
                }
            }
            else
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(DispenseStep.Dispenser), Message = string.Format(Resources.AscentBase_Domain.RulesErrorDispenserNotFound, step.Dispenser), StepId = step.Id });
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Looks up the dispenser's tip-position capability and lets the position decide whether it
        /// is valid, accepting default positions unless told otherwise.
        /// </summary>
        protected bool IsValidTipPosition(uint dispenser, DispenserTipPosition position, bool acceptDefaultPositions = true)
        {
            var dispenserCapabilities = InstrumentCapability.GetDispenserParameters(dispenser);
            return position.IsValid(dispenserCapabilities.TipPosition, acceptDefaultPositions);
        }

        /// <summary>
        /// The filter pairs are checked first, and the timing checks run only when the filters are
        /// valid. The beam rules below run either way.
        /// </summary>
        protected bool ValidateFluorometricFilterMeasurement(FluorometricFilterMeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (ValidateFluorometricFilterStepFilters(step, errors))
            {
                if (!ValidateMeasurementStep(step, errors))
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            if (CurrentSession != null)
            {
                if (IsNormalBeamSelected() && CurrentSession.PlateLayout != null && CurrentSession.PlateLayout.DefaultPlateTemplate != null)
                {
                    if (CurrentSession.PlateLayout.DefaultPlateTemplate.WellCount >= 384)
                    {
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = "BeamPosition", Message = Resources.AscentBase_Domain.RulesErrorNormalBeamNotAllowed, StepId = step.Id });
                        result = false;
                    }
                }

                // Every fluorometric filter step in the protocol must use the same beam. One step
                // with a different beam puts a warning on the step being validated.
                if (CurrentSession.Protocol.ProtocolSteps.Where(x => x.Type == StepType.FluorometricFilterMeasurement && ((FluorometricFilterMeasurementStep)x).Beam != step.Beam).Count() != 0)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = "BeamPosition", Message = Resources.AscentBase_Domain.RulesErrorFluorometricFilterBeamPositionWrong, StepId = step.Id });
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Wavelength and filter checks come first, and the timing checks run only when they pass.
        /// </summary>
        protected bool ValidateLuminometricMeasurement(LuminometricMeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (ValidateLuminometricStepWavelengths(step, errors))
            {
                if (!ValidateMeasurementStep(step, errors))
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// A well loop needs a well count no larger than the wells in the plate; this method sets
        /// no lower bound.
        /// </summary>
        protected bool ValidateWellLoopStep(WellLoopStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (step.WellCount.HasValue)
            {
                int max = GetNumberOfWellsInPlate();

                if (step.WellCount > max)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(step.WellCount), Message = string.Format(Resources.AscentBase_Domain.RulesErrorWellCountOverNumberOfWells, max), StepId = step.Id });
                    result = false;
                }
            }
            else
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(step.WellCount), Message = Resources.AscentBase_Domain.RulesErrorNoValue, StepId = step.Id });
                result = false;
            }

            return result;
        }

        protected override void GetRulesFromInstrument(Instrument instrument)
        {
            base.GetRulesFromInstrument(instrument);
            // Well loops are allowed for this reader family in addition to the step types the base
            // takes from the instrument.
            AddStepType(StepType.WellLoop);
        }

        /// <summary>
        /// Converts milliseconds to centiseconds at TIME_RESOLUTION_MS, rounding down by default;
        /// Round.Up is passed to CommonHelpers as false.
        /// </summary>
        protected int ToCentiSeconds(double milliSeconds, Round upDown = Round.Down)
        {
            return CommonHelpers.ToCentiSeconds(milliSeconds, CommonConst.TIME_RESOLUTION_MS, upDown == Round.Down);
        }

        protected int ToCentiSeconds(TimeSpan? span)
        {
            return CommonHelpers.ToCentiSeconds(span, CommonConst.TIME_RESOLUTION_MS);
        }

        /// <summary>
        /// Per-type cap on sampling time. Luminometric steps use separate constants in Normal and
        /// filter mode. Any other type throws, and so does every caller that reaches this with a
        /// non-measurement type.
        /// </summary>
        protected virtual TimeSpan GetMaxSamplingTime(MeasurementStep step)
        {
            switch (step.Type)
            {
                case StepType.FluorometricFilterMeasurement:
                    return CommonConst.FLUOROMETRIC_FILTER_SAMPLING_TIME_MAX;
                case StepType.LuminometricMeasurement:
                    return (step as LuminometricMeasurementStep).Normal ? CommonConst.LUMINOMETRIC_NORMAL_SAMPLING_TIME_MAX : CommonConst.LUMINOMETRIC_FILTER_SAMPLING_TIME_MAX;
                default:
                    throw new NotImplementedException("No maximum sampling time defined for this method");
            }
        }

        /// <summary>
        /// Per-type floor on sampling time, with the same Normal/filter split and the same
        /// exception for unknown types.
        /// </summary>
        protected virtual TimeSpan GetMinSamplingTime(MeasurementStep step)
        {
            switch (step.Type)
            {
                case StepType.FluorometricFilterMeasurement:
                    return CommonConst.FLUOROMETRIC_FILTER_SAMPLING_TIME_MIN;
                case StepType.LuminometricMeasurement:
                    return (step as LuminometricMeasurementStep).Normal ? CommonConst.LUMINOMETRIC_NORMAL_SAMPLING_TIME_MIN : CommonConst.LUMINOMETRIC_FILTER_SAMPLING_TIME_MIN;
                default:
                    throw new NotImplementedException("No minimum sampling time defined for this method");
            }
        }

        /// <summary>
        /// Fluorometric steps always use the small step. A luminometric step uses the small step
        /// when the sampling time is below the default, or when it equals the default and the spin
        /// goes down; otherwise it uses the big step. At the default, spinning up gives the big
        /// step and spinning down gives the small one. SamplingTime must be set.
        /// </summary>
        protected virtual int GetSpinStepSize(MeasurementStep step, bool spinUp = false)
        {
            switch (step.Type)
            {
                case StepType.FluorometricFilterMeasurement:
                    return CommonConst.SPIN_STEP_SIZE;
                case StepType.LuminometricMeasurement:
                    if (step.SamplingTime.Value.TotalMilliseconds == CommonConst.LUMINOMETRIC_NORMAL_SAMPLING_TIME_DEFAULT.TotalMilliseconds && !spinUp || step.SamplingTime.Value.TotalSeconds < CommonConst.LUMINOMETRIC_NORMAL_SAMPLING_TIME_DEFAULT.TotalSeconds)
                    {
                        return CommonConst.SPIN_STEP_SIZE;
                    }

                    return CommonConst.SPIN_STEP_SIZE_BIG;
                default:
                    throw new NotImplementedException("No minimum sampling time defined for this method");
            }
        }

        /// <summary>
        /// Per-type ceiling on lag time, capping the derived maximum in GetMaximumLagTime.
        /// </summary>
        protected virtual TimeSpan GetMaxLagTime(MeasurementStep step)
        {
            switch (step.Type)
            {
                case StepType.FluorometricFilterMeasurement:
                    return CommonConst.FLUOROMETRIC_FILTER_LAG_TIME_MAX;
                case StepType.LuminometricMeasurement:
                    return (step as LuminometricMeasurementStep).Normal ? CommonConst.LUMINOMETRIC_NORMAL_LAG_TIME_MAX : CommonConst.LUMINOMETRIC_FILTER_LAG_TIME_MAX;
                default:
                    throw new NotImplementedException("No maximum lag time defined for this method");
            }
        }

        /// <summary>
        /// Per-type floor on lag time, returned as the minimum by GetLagTimeLimits.
        /// </summary>
        protected virtual TimeSpan GetMinLagTime(MeasurementStep step)
        {
            switch (step.Type)
            {
                case StepType.FluorometricFilterMeasurement:
                    return CommonConst.FLUOROMETRIC_FILTER_LAG_TIME_MIN;
                case StepType.LuminometricMeasurement:
                    return (step as LuminometricMeasurementStep).Normal ? CommonConst.LUMINOMETRIC_NORMAL_LAG_TIME_MIN : CommonConst.LUMINOMETRIC_FILTER_LAG_TIME_MIN;
                default:
                    throw new NotImplementedException("No minimum lag time defined for this method");
            }
        }

        /// <summary>
        /// Both the granularity check and the range check run, so a badly rounded value outside the
        /// range produces two errors.
        /// </summary>
        protected bool IsSamplingTimeValid(TimeSpan samplingTime, Guid stepId, List<ValidationError> errors, bool preExecutiontests = false)
        {
            var step = GetMeasurementStep(stepId);
            var result = true;

            if (!IsValidInstrumentTimeValue(samplingTime))
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.SamplingTime), Message = Resources.AscentBase_Domain.RulesErrorTimeNotInFullCentiseconds, StepId = step.Id });
                result = false;
            }

            if (!IsSamplingTimeValid(ToCentiSeconds(samplingTime), step, errors, preExecutiontests))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The cast truncates fractional milliseconds before the modulo, so 140.7 ms is tested as
        /// 140 ms.
        /// </summary>
        protected bool IsValidInstrumentTimeValue(TimeSpan span)
        {
            if (((int)span.TotalMilliseconds % 20) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The minimum is the fixed per-type constant; the maximum comes from the other timings,
        /// and the return value says whether that maximum reaches the minimum.
        /// </summary>
        protected bool GetSamplingTimeLimits(out int min, out int max, MeasurementStep step)
        {
            min = ToCentiSeconds(GetMinSamplingTime(step));
            max = GetMaximumSamplingTime(step, out bool isValid);

            return isValid;
        }

        /// <summary>
        /// No validity flag here; IsLagTimeValid treats a maximum of 0 or less as an impossible
        /// timing combination.
        /// </summary>
        protected void GetLagTimeLimits(out int min, out int max, MeasurementStep step)
        {
            min = ToCentiSeconds(GetMinLagTime(step));
            max = GetMaximumLagTime(step);
        }

        /// <summary>
        /// A filter interval exists only with more than one wavelength. Its minimum is one sampling
        /// time, because each wavelength must finish sampling before the next filter starts.
        /// </summary>
        protected void GetFilterIntervalLimits(out int min, out int max, out bool isApplicable, MeasurementStep step)
        {
            if (step.GetNumberOfWavelengths() > 1)
            {
                min = GetSamplingTimeCs(step);
                max = GetMaximumFilterInterval(step);
                isApplicable = true;
            }
            else
            {
                min = max = 0;
                isApplicable = false;
            }
        }

        /// <summary>
        /// A well interval applies only to groups of more than one well. Its minimum is the time
        /// needed to measure one well.
        /// </summary>
        protected void GetWellIntervalLimits(out int min, out int max, out bool isApplicable, MeasurementStep step)
        {
            if ((step.MeasureGroupSize ?? 0) > 1)
            {
                min = GetWellMeasurementTime(step);
                max = GetMaximumWellInterval(step);
                isApplicable = true;
            }
            else
            {
                max = min = 0;
                isApplicable = false;
            }
        }

        /// <summary>
        /// For a one-well group with kinetic measurement, a well is measured for the whole kinetic
        /// series. Example: kinetic interval 100 cs, count 5, multipoint time 30 cs gives 100×4 +
        /// 30 = 430. Without an interval it gives 30×5 = 150. Otherwise it is one multipoint
        /// measurement.
        /// </summary>
        protected int GetWellMeasurementTime(MeasurementStep step)
        {
            int min;
            if (step.MeasureGroupSize.Value == 1 && step.IsKineticMeasurement())
            {
                var kineticInterval = step.GetKineticIntervalCentiseconds();
                if (kineticInterval > 0)
                {
                    min = kineticInterval * (step.KineticCount.Value - 1);
                    min += GetMultipointMeasurementTime(step);
                }
                else
                {
                    min = GetMultipointMeasurementTime(step) * step.KineticCount.Value;
                }
            }
            else
            {
                min = GetMultipointMeasurementTime(step);
            }

            return min;
        }

        /// <summary>
        /// A group of N wells has N−1 well intervals, fewer if fewer wells are selected. They plus
        /// one multipoint measurement must fit one kinetic interval. Example: group 8, kinetic
        /// limit 1000 cs, multipoint 20 cs gives (1000−20)/7 = 140. When there is no gap, the group
        /// interval limit is used instead.
        /// </summary>
        protected int GetMaximumWellInterval(MeasurementStep step)
        {
            int max;
            var wellsToMeasure = GetSelectedWellsCount(step);
            var multiplyer = (step.MeasureGroupSize ?? 0) - 1;
            if (wellsToMeasure > 0 && wellsToMeasure < multiplyer)
            {
                multiplyer = wellsToMeasure;
            }

            if (multiplyer > 0)
            {
                max = GetKineticIntervalLimit(step);
                // An int.MaxValue limit means unbounded and is returned unchanged rather than
                // reduced by arithmetic.
                if (max < int.MaxValue)
                {
                    max -= GetMultipointMeasurementTime(step);
                    max /= multiplyer;
                }
            }
            else
            {
                max = GetGroupIntervalLimit(step);
            }

            return max;
        }

        /// <summary>
        /// Uses the step's kinetic interval when set; 0 means unset, so the derived maximum is
        /// used.
        /// </summary>
        protected int GetKineticIntervalLimit(MeasurementStep step)
        {
            var result = step.GetKineticIntervalCentiseconds();
            if (result == 0)
            {
                result = GetMaximumKineticInterval(step);
            }

            return result;
        }

        /// <summary>
        /// The kinetic series must fit the group interval: lag, then count−1 intervals, then one
        /// final sweep. Example: group 5000 cs, lag 200, sweep 300, count 4 gives (5000−200−300)/3
        /// = 1500. With count 1 or less, only the lag is subtracted.
        /// </summary>
        protected int GetMaximumKineticInterval(MeasurementStep step)
        {
            var result = GetGroupIntervalLimit(step);
            if (result < int.MaxValue)
            {
                result -= step.GetLagTimeCentiseconds();
                var count = step.KineticCount == null ? 0 : step.KineticCount.Value - 1;
                if (count > 0)
                {
                    result -= GetGroupSingleSweepMeasurementTime(step);
                    result /= count;
                }
            }

            return result;
        }

        /// <summary>
        /// "wellCount" here is the number of measured points per well. With a kinetic interval on a
        /// single-well group, the points' settle delays and samplings plus the filter gaps must fit
        /// one kinetic interval. Example: interval 1000, 2 points, settle 10, sampling 50, 3
        /// wavelengths gives (1000−20−100)/4 = 220. Otherwise the bound is worked back from the
        /// well interval limit.
        /// </summary>
        protected int GetMaximumFilterInterval(MeasurementStep step)
        {
            var numberOfWavelengths = step.GetNumberOfWavelengths();
            int wellCount = step.WellPoints.Count;
            int wavelengthMultiplyer = numberOfWavelengths - 1;
            int minFilterIntervals = wellCount * wavelengthMultiplyer;
            int minSettleDelays = wellCount * GetSettleDelayTimeCs(step);
            int minMeasurements = wellCount * GetSamplingTimeCs(step);
            int kineticCount = step.KineticCount == null ? 1 : step.KineticCount.Value;
            var multiplyer = step.IsGroupSingleWell() ? kineticCount : 1;

            int result;
            if (multiplyer > 1 && step.GetKineticIntervalCentiseconds() > 0)
            {
                result = step.GetKineticIntervalCentiseconds() - minSettleDelays;
                if (minFilterIntervals > 0)
                {
                    result -= minMeasurements;
                    result /= minFilterIntervals;
                }
                else
                {
                    result /= wellCount;
                }
            }
            else
            {
                // Works back from one well's time slot: remove the lag and split across kinetic
                // repeats for single-well groups, split across points, remove the settle delay,
                // then remove one sampling and share the rest among the wavelength gaps.
                result = GetWellIntervalLimit(step);
                if (result < int.MaxValue)
                {
                    if (step.IsGroupSingleWell())
                    {
                        result -= step.GetLagTimeCentiseconds();
                        result /= multiplyer;
                    }

                    result /= wellCount;
                    result -= GetSettleDelayTimeCs(step);
                    if (step.GetNumberOfWavelengths() > 1)
                    {
                        result -= step.GetSamplingTimeCentiseconds();
                        result /= step.GetNumberOfWavelengths() - 1;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the time available to one well. Single-well groups use the group interval, or the
        /// step duration shared across groups. Other groups use the first set value in this order:
        /// the protocol well interval, the kinetic interval, the group interval, the step duration.
        /// The value is then reduced by lag and divided by kinetic count and group size. Example:
        /// 60000 cs over 10 groups, lag 0, count 3, size 4 gives 500.
        /// </summary>
        protected int GetWellIntervalLimit(MeasurementStep step)
        {
            int result;
            if (step.IsGroupSingleWell())
            {
                result = step.GetGroupIntervalCentiseconds();
                if (result == 0)
                {
                    result = GetStepMaximumDuration(step);
                    if (result < int.MaxValue)
                    {
                        result /= GetGroupCount(step);
                    }
                }
            }
            else
            {
                result = GetWellIntervalCentiseconds();
                if (result == 0)
                {
                    result = step.GetKineticIntervalCentiseconds();
                    if (result == 0)
                    {
                        result = step.GetGroupIntervalCentiseconds();
                        if (result == 0)
                        {
                            result = GetStepMaximumDuration(step);
                            if (result < int.MaxValue)
                            {
                                result /= GetGroupCount(step);
                                result -= step.GetLagTimeCentiseconds();
                                result /= step.KineticCount.Value;
                                result /= step.MeasureGroupSize.Value;
                            }
                        }
                        else
                        {
                            result -= step.GetLagTimeCentiseconds();
                            result /= step.KineticCount.Value;
                            result /= step.MeasureGroupSize.Value;
                        }
                    }
                    else
                    {
                        result /= step.MeasureGroupSize.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Kinetic interval limits apply only to kinetic steps. The minimum is one full sweep of
        /// the group, because the next repetition cannot start before the sweep ends.
        /// </summary>
        protected void GetKineticIntervalLimits(out int min, out int max, out bool isApplicable, MeasurementStep step)
        {
            if (step.IsKineticMeasurement())
            {
                min = GetGroupSingleSweepMeasurementTime(step);
                max = GetMaximumKineticInterval(step);
                isApplicable = true;
            }
            else
            {
                min = max = 0;
                isApplicable = false;
            }
        }

        /// <summary>
        /// The lag must fit in the group interval together with the group's measurements, and the
        /// per-type cap also applies. Example: group interval 3000 cs with 1000 cs of measurement
        /// gives 2000, then the smaller of that and the cap.
        /// </summary>
        protected int GetMaximumLagTime(MeasurementStep step)
        {
            int result = GetGroupIntervalLimit(step);
            if (result < int.MaxValue)
            {
                result -= GetGroupMeasurementTime(step);
            }

            var maxLagTime = ToCentiSeconds(GetMaxLagTime(step));
            return Math.Min(result, maxLagTime);
        }

        /// <summary>
        /// A derived maximum above the type's cap is clamped and valid, and this also covers the
        /// unbounded int.MaxValue. A maximum below the type's floor is invalid and returned
        /// unchanged. Anything in between is rounded down onto the sampling-time grid.
        /// </summary>
        protected int GetMaximumSamplingTime(MeasurementStep step, out bool isValid)
        {
            var result = CalculateMaximumSamplingTime(step);
            var maxSamplingTime = ToCentiSeconds(GetMaxSamplingTime(step));
            if (result > maxSamplingTime)
            {
                result = maxSamplingTime;
                isValid = true;
            }
            else
            {
                var minSamplingTime = ToCentiSeconds(GetMinSamplingTime(step));
                if (result < minSamplingTime)
                {
                    isValid = false;
                }
                else
                {
                    result = TruncateToValidSamplingTime(result, step);
                    isValid = true;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Uses the tightest enclosing interval. For multiple wavelengths with a filter interval,
        /// one sampling must fit that interval. Otherwise, for groups of several wells, a set well
        /// interval is shared by all points and wavelengths after settle delays. Example: 500 cs, 2
        /// points, settle 10, 2 wavelengths gives 480/4 = 120. Otherwise the outer limits decide.
        /// </summary>
        protected int CalculateMaximumSamplingTime(MeasurementStep step)
        {
            int result = int.MaxValue;
            if (step.IsMultiWavelength() && step.GetFilterIntervalCentiseconds() > 0)
            {
                result = step.GetFilterIntervalCentiseconds();
            }
            else if (!step.IsGroupSingleWell() && GetWellIntervalCentiseconds() > 0)
            {
                result = GetWellIntervalCentiseconds() - (step.WellPoints.Count * GetSettleDelayTimeCs(step));
                result /= step.WellPoints.Count * step.GetNumberOfWavelengths();
            }
            else
            {
                result = GetMaxSamplingTimeFromOuterLimits(step);
            }

            return result;
        }

        /// <summary>
        /// Outer limits are tried in this order: kinetic interval (only with more than one repeat),
        /// then group interval, then step duration.
        /// </summary>
        protected int GetMaxSamplingTimeFromOuterLimits(MeasurementStep step)
        {
            int result = int.MaxValue;
            if (step.KineticCount.HasValue && step.KineticCount.Value > 1 && step.GetKineticIntervalCentiseconds() > 0)
            {
                result = GetMaxSamplingTimeFromKineticInterval(step);
            }
            else if (step.GetGroupIntervalCentiseconds() > 0)
            {
                result = GetMaxSamplingTimeFromGroupInterval(step);
            }
            else
            {
                result = GetMaxSamplingTimeFromStepDuration(step);
            }

            return result;
        }

        /// <summary>
        /// One kinetic interval must hold every point of every well in the group. Example: interval
        /// 2000 cs, group 4, 1 point, settle 10, 2 wavelengths gives (2000−40)/8 = 245.
        /// </summary>
        protected int GetMaxSamplingTimeFromKineticInterval(MeasurementStep step)
        {
            int result = step.GetKineticIntervalCentiseconds();
            if (result > 0)
            {
                var multiplyer = step.MeasureGroupSize.Value * step.WellPoints.Count;
                result -= multiplyer * GetSettleDelayTimeCs(step);
                result /= multiplyer * step.GetNumberOfWavelengths();
            }
            else
            {
                result = int.MaxValue;
            }

            return result;
        }

        /// <summary>
        /// One group interval holds the lag once, then every point of every well for every kinetic
        /// repeat, each with its settle delay and one sampling per wavelength.
        /// </summary>
        protected int GetMaxSamplingTimeFromGroupInterval(MeasurementStep step)
        {
            int result = step.GetGroupIntervalCentiseconds();
            if (result > 0)
            {
                var wellMultiplyer = step.MeasureGroupSize.Value * step.WellPoints.Count;
                var kineticMultiplyer = (step.KineticCount == null ? 1 : step.KineticCount.Value);
                result -= step.GetLagTimeCentiseconds();
                result -= wellMultiplyer * kineticMultiplyer * GetSettleDelayTimeCs(step);
                result /= wellMultiplyer * kineticMultiplyer * step.GetNumberOfWavelengths();
            }
            else
            {
                result = int.MaxValue;
            }

            return result;
        }

        /// <summary>
        /// The step duration holds all measurements. Inside a well loop, the loop's well count is
        /// used. Otherwise, groups × wells per group × points are used, with the group size
        /// standing in when no wells are selected and the lag counted once per group. Example:
        /// 60000 cs, 3 groups of 4, 1 point, lag 100, no settle, 1 wavelength gives (60000−300)/12
        /// = 4975.
        /// </summary>
        protected int GetMaxSamplingTimeFromStepDuration(MeasurementStep step)
        {
            int result = GetStepMaximumDuration(step);
            if (result < int.MaxValue)
            {
                if (step.IsInsideWellLoop())
                {
                    var wellCount = ((step.GetAncestor(StepType.WellLoop, true) as WellLoopStep).WellCount.Value * step.WellPoints.Count);
                    var multiplyer = step.KineticCount == null ? 1 : step.KineticCount.Value;
                    result -= step.GetLagTimeCentiseconds();
                    result -= wellCount * multiplyer * GetSettleDelayTimeCs(step);
                    result /= wellCount * multiplyer * step.GetNumberOfWavelengths();
                }
                else
                {
                    var groupCount = GetGroupCount(step);
                    var wellsToMeasure = GetSelectedWellsCount(step);
                    if (wellsToMeasure == 0)
                    {
                        wellsToMeasure = step.MeasureGroupSize.Value;
                    }

                    var wellCount = groupCount * wellsToMeasure * step.WellPoints.Count;
                    var multiplyer = step.KineticCount == null ? 1 : step.KineticCount.Value;
                    result -= groupCount * step.GetLagTimeCentiseconds();
                    result -= wellCount * multiplyer * GetSettleDelayTimeCs(step);
                    result /= wellCount * multiplyer * step.GetNumberOfWavelengths();
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the step's group interval when set; 0 means unset, so it falls back to the derived
        /// maximum.
        /// </summary>
        protected int GetGroupIntervalLimit(MeasurementStep step)
        {
            int result = step.GetGroupIntervalCentiseconds();
            if (result == 0)
            {
                result = GetMaximumGroupInterval(step);
            }

            return result;
        }

        /// <summary>
        /// N groups have N−1 intervals, and the last group still needs its full execution time.
        /// Example: duration 10000 cs, 5 groups, execution 2000 gives (10000−2000)/4 = 2000. With
        /// one group, or an unbounded duration, the duration is returned as is.
        /// </summary>
        protected int GetMaximumGroupInterval(MeasurementStep step)
        {
            int result = GetStepMaximumDuration(step);
            int groupMultiplyer = GetGroupCount(step) - 1;
            if (result < int.MaxValue && groupMultiplyer > 0)
            {
                result -= GetGroupExecutionTime(step);
                result /= groupMultiplyer;
            }

            return result;
        }

        /// <summary>
        /// Rounds up so a partial last group still counts: 96 wells in groups of 10 gives 10
        /// groups.
        /// </summary>
        protected int GetGroupCount(MeasurementStep step)
        {
            return (int)Math.Ceiling((double)GetNumberOfWellsToMeasure(step) / step.MeasureGroupSize.Value);
        }

        /// <summary>
        /// A group runs its lag first and then its measurements.
        /// </summary>
        protected int GetGroupExecutionTime(MeasurementStep step)
        {
            return step.GetLagTimeCentiseconds() + GetGroupMeasurementTime(step);
        }

        /// <summary>
        /// For kinetic steps, the sweep is repeated KineticCount times. With an interval, count−1
        /// intervals plus the final sweep are used; without one, the sweeps run back to back.
        /// Example: sweep 300, count 4 gives 3×1000 + 300 = 3300 with interval 1000, or 1200 with
        /// none.
        /// </summary>
        protected int GetGroupMeasurementTime(MeasurementStep step)
        {
            var result = GetGroupSingleSweepMeasurementTime(step);
            if (step.IsKineticMeasurement())
            {
                var kineticInterval = step.GetKineticIntervalCentiseconds();
                if (kineticInterval > 0)
                {
                    var interval = (step.KineticCount.Value - 1) * kineticInterval;
                    result += interval;
                }
                else
                {
                    result *= step.KineticCount.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// A single-well group takes one multipoint measurement. A larger group takes size−1 well
        /// intervals plus the last well, or size back-to-back measurements when no well interval is
        /// set.
        /// </summary>
        protected int GetGroupSingleSweepMeasurementTime(MeasurementStep step)
        {
            var result = GetMultipointMeasurementTime(step);
            if (!step.IsGroupSingleWell())
            {
                var wellInterval = GetWellIntervalCentiseconds();
                if (wellInterval > 0)
                {
                    var interval = (step.MeasureGroupSize.Value - 1) * wellInterval;
                    result += interval;
                }
                else
                {
                    result *= step.MeasureGroupSize.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Each measured point of a well takes the same single-point time.
        /// </summary>
        protected int GetMultipointMeasurementTime(MeasurementStep step)
        {
            return GetSinglePointMeasurementTime(step) * step.WellPoints.Count;
        }

        /// <summary>
        /// One point is the settle delay plus sampling for each wavelength. With a filter interval,
        /// the wavelengths are spaced by that interval and the last one adds its own sampling.
        /// Example: settle 10, 3 wavelengths, interval 60, sampling 50 gives 10+120+50 = 180;
        /// without an interval it gives 10+150 = 160.
        /// </summary>
        protected int GetSinglePointMeasurementTime(MeasurementStep step)
        {
            var result = GetSettleDelayTimeCs(step);
            var numberOfWavelengths = step.GetNumberOfWavelengths();
            if (numberOfWavelengths > 1)
            {
                var filterInterval = step.GetFilterIntervalCentiseconds();
                if (filterInterval > 0)
                {
                    var interval = filterInterval * (numberOfWavelengths - 1);
                    result += interval + GetSamplingTimeCs(step);
                }
                else
                {
                    result += GetSamplingTimeCs(step) * numberOfWavelengths;
                }
            }
            else
            {
                result += GetSamplingTimeCs(step);
            }

            return result;
        }

        /// <summary>
        /// An unset sampling time is replaced by the type's minimum, so time estimates never assume
        /// zero-length sampling.
        /// </summary>
        protected virtual int GetSamplingTimeCs(MeasurementStep step)
        {
            var result = step.GetSamplingTimeCentiseconds();
            if (result == 0)
            {
                result = ToCentiSeconds(GetMinSamplingTime(step));
            }

            return result;
        }

        /// <summary>
        /// Settle delay counts only when the protocol enables it and the step is not read from the
        /// bottom; the delay comes from the default plate template.
        /// </summary>
        protected int GetSettleDelayTimeCs(MeasurementStep step)
        {
            int settleDelay = 0;
            if (CurrentSession != null && CurrentSession.Protocol != null)
            {
                if (CurrentSession.Protocol.UseSettleDelay && !step.IsBottomReading())
                {
                    settleDelay = ToCentiSeconds(CurrentSession.PlateLayout.DefaultPlateTemplate.GetSettleDelay());
                }
            }

            return settleDelay;
        }

        /// <summary>
        /// With an enclosing area definition that lists wells, the busiest plate decides, as the
        /// largest number of selected wells on any one plate. Otherwise the plate layout reports
        /// its own maximum.
        /// </summary>
        protected int GetNumberOfWellsToMeasure(MeasurementStep step)
        {
            int result = 0;
            var areaSelection = step.GetAncestor(StepType.DefineArea, true) as AreaDefinitionStep;
            if (areaSelection != null && areaSelection.WellLocations.Count > 0)
            {
                result = areaSelection.WellLocations.GroupBy(w => w.Plate.Id).Max(g => g.Count());
            }
            else
            {
                result = CurrentSession.PlateLayout.GetMaximumNumberOfWellsToMeasure();
            }

            return result;
        }

        /// <summary>
        /// A step duration of 0 means no limit and returns the int.MaxValue sentinel that the
        /// interval helpers test for. A set duration is capped by the per-type maximum.
        /// </summary>
        protected int GetStepMaximumDuration(MeasurementStep step)
        {
            var maxDuration = step.GetDurationCentiseconds();
            if (maxDuration == 0)
            {
                return int.MaxValue;
            }

            var maxstepduration = ToCentiSeconds(GetMaxStepDuration(step));
            return Math.Min(maxDuration, maxstepduration);
        }

        /// <summary>
        /// Per-type ceiling for a step's duration; luminometric steps again split by Normal mode.
        /// </summary>
        protected virtual TimeSpan GetMaxStepDuration(MeasurementStep step)
        {
            switch (step.Type)
            {
                case StepType.FluorometricFilterMeasurement:
                    return CommonConst.GENERAL_STEP_MAXIMUM_DURATION;
                case StepType.LuminometricMeasurement:
                    return (step as LuminometricMeasurementStep).Normal ? CommonConst.LUMINOMETRIC_NORMAL_DURATION_MAX : CommonConst.LUMINOMETRIC_FILTER_DURATION_MAX;
                default:
                    throw new NotImplementedException("No maximum step duration defined for this method");
            }
        }

        /// <summary>
        /// Does nothing for a zero lag time. A maximum of 0 or less means the other timings leave
        /// no room for any lag, which is reported as a timing-combination problem rather than a
        /// range. Limits are shown as hh:mm:ss with tenths, after converting centiseconds to
        /// non-negative milliseconds.
        /// </summary>
        protected bool IsLagTimeValid(int lagTime, MeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (lagTime > 0)
            {
                GetLagTimeLimits(out int minLimit, out int maxLimit, step);
                if (maxLimit <= 0)
                {
                    errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.LagTime), Message = Resources.AscentBase_Domain.RulesErrorTimingCombination, StepId = step.Id });
                    result = false;
                }
                else
                {
                    if (minLimit > lagTime)
                    {
                        var milliseconds = Math.Max(minLimit * 10, 0);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.LagTime), Message = string.Format(Resources.AscentBase_Domain.RulesErrorIntervalTooShort, span.ToString(@"hh\:mm\:ss\.f")), StepId = step.Id });
                        result = false;
                    }

                    if (maxLimit < lagTime)
                    {
                        var milliseconds = Math.Max(maxLimit * 10, 0);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.LagTime), Message = string.Format(Resources.AscentBase_Domain.RulesErrorIntervalTooLong, span.ToString(@"hh\:mm\:ss\.f")), StepId = step.Id });
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checked only when the step has several wavelengths; the messages show hundredths of a
        /// second, unlike the lag and kinetic checks.
        /// </summary>
        protected bool IsFilterIntervalValid(int filterInterval, MeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (filterInterval > 0)
            {
                GetFilterIntervalLimits(out int minLimit, out int maxLimit, out bool isApplicable, step);
                if (isApplicable)
                {
                    if (minLimit > filterInterval)
                    {
                        var milliseconds = Math.Max(minLimit * 10, 0);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.FilterInterval), Message = string.Format(Resources.AscentBase_Domain.RulesErrorIntervalTooShort, span.ToString(@"hh\:mm\:ss\.ff")), StepId = step.Id });
                        result = false;
                    }

                    if (maxLimit < filterInterval)
                    {
                        var milliseconds = Math.Max(maxLimit * 10, 0);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.FilterInterval), Message = string.Format(Resources.AscentBase_Domain.RulesErrorIntervalTooLong, span.ToString(@"hh\:mm\:ss\.ff")), StepId = step.Id });
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checked only for steps with a group size whose groups hold more than one well. A
        /// negative maximum means the well interval cannot fit the other timings. Range messages
        /// are given in milliseconds.
        /// </summary>
        protected bool IsWellIntervalValid(int wellInterval, MeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (wellInterval > 0)
            {
                if (step.MeasureGroupSize.HasValue)
                {
                    GetWellIntervalLimits(out int minLimit, out int maxLimit, out bool isApplicable, step);
                    if (isApplicable)
                    {
                        if (maxLimit < 0)
                        {
                            errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = "WellInterval", Message = Resources.AscentBase_Domain.RulesErrorTimingCombination, StepId = step.Id });
                            result = false;
                        }
                        else
                        {
                            var interval = step.GetGroupIntervalCentiseconds();
                            if (minLimit > wellInterval)
                            {
                                var milliseconds = Math.Max(minLimit * 10, 0);
                                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = "WellInterval", Message = string.Format(Resources.AscentBase_Domain.RulesErrorTimeTooShortMs, milliseconds), StepId = step.Id });
                                result = false;
                            }

                            if (maxLimit < wellInterval)
                            {
                                var milliseconds = Math.Max(maxLimit * 10, 0);
                                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = "WellInterval", Message = string.Format(Resources.AscentBase_Domain.RulesErrorTimeTooLongMs, milliseconds), StepId = step.Id });
                                result = false;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checked only for kinetic steps, against one group sweep as minimum and the derived
        /// maximum; messages use hh:mm:ss with tenths.
        /// </summary>
        protected bool IsKineticIntervalValid(int kineticInterval, MeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (kineticInterval > 0)
            {
                GetKineticIntervalLimits(out int minLimit, out int maxLimit, out bool isApplicable, step);
                if (isApplicable)
                {
                    if (minLimit > kineticInterval)
                    {
                        var milliseconds = Math.Max(minLimit * 10, 0);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.KineticInterval), Message = string.Format(Resources.AscentBase_Domain.RulesErrorIntervalTooShort, span.ToString(@"hh\:mm\:ss\.f")), StepId = step.Id });
                        result = false;
                    }

                    if (maxLimit < kineticInterval)
                    {
                        var milliseconds = Math.Max(maxLimit * 10, 0);
                        TimeSpan span = new TimeSpan(0, 0, 0, 0, milliseconds);
                        errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(MeasurementStep.KineticInterval), Message = string.Format(Resources.AscentBase_Domain.RulesErrorIntervalTooLong, span.ToString(@"hh\:mm\:ss\.f")), StepId = step.Id });
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Normal luminometric mode uses no filters. Otherwise there must be between one and
        /// LUMINOMETRIC_FILTER_MAX_NUMBER_OF_WAVELENGTHS filters, and each must exist on the
        /// instrument.
        /// </summary>
        private bool ValidateLuminometricStepWavelengths(LuminometricMeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (step.Normal)
            {
                result = true; // ignore filters -> nothing to validate
            }
            else if (step.Filters != null && step.Filters.Count > CommonConst.LUMINOMETRIC_FILTER_MAX_NUMBER_OF_WAVELENGTHS)
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(LuminometricMeasurementStep.Filters), Message = string.Format(Resources.AscentBase_Domain.RulesErrorTooManyWavelengths, CommonConst.LUMINOMETRIC_FILTER_MAX_NUMBER_OF_WAVELENGTHS), StepId = step.Id });
                result = false;
            }
            else if (step.Filters != null && step.Filters.Count > 0)
            {
                if (!ValidateLuminometricFiltersAgainstInstrument(step, errors))
                {
                    result = false;
                }
            }
            else
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(LuminometricMeasurementStep.Filters), Message = Resources.AscentBase_Domain.RulesErrorLuminoNoFiltersNoWLs, StepId = step.Id });
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Skipped for sessions that are executing or have executed, so stored results stay valid
        /// after the instrument changes. Instrument candidates are emission-only pairs, with
        /// excitation position 0. Only the first unmatched filter is reported.
        /// </summary>
        private bool ValidateLuminometricFiltersAgainstInstrument(LuminometricMeasurementStep step, List<ValidationError> errors)
        {
            if (CurrentSession != null && CurrentSession.IsExecutingOrExecuted)
            {
                return true;
            }

            var filters = step.Filters;
            var instrumentFilters = CurrentSession.Instrument.GetFilterPairs(InstrumentModuleType.LuminometricTransmission).Where(x => x.EmissionPosition != 0 && x.ExcitationPosition == 0).ToList();
            var wrongFilter = filters.FirstOrDefault(filter => !instrumentFilters.Any(instrumentFilter => filter.IsCorresponding(instrumentFilter)));
            if (wrongFilter != null)
            {
                errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Range,
                    Severity = Severity.Warning,
                    Property = nameof(LuminometricMeasurementStep.Filters),
                    Message = string.Format(Resources.AscentBase_Domain.RulesErrorInvalidLuminometricFilter, wrongFilter.FilterPosition, wrongFilter.Wavelength),
                    StepId = step.Id,
                });
            }

            return wrongFilter == null;
        }

        /// <summary>
        /// No filters or too many each add an error. Zero positions or wavelengths make the step
        /// invalid and skip the instrument comparison. Only complete pairs are compared with the
        /// instrument.
        /// </summary>
        private bool ValidateFluorometricFilterStepFilters(FluorometricFilterMeasurementStep step, List<ValidationError> errors)
        {
            bool result = true;
            if (step.Filters == null || step.Filters.Count == 0)
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(FluorometricFilterMeasurementStep.Filters), Message = Resources.AscentBase_Domain.ProtocolRules_NoFilterPairsSpecified, StepId = step.Id });
                result = false;
            }
            else if (step.Filters.Count > CommonConst.FLUOROMETRIC_FILTER_MAX_NUMBER_OF_FILTERPAIRS)
            {
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Range, Severity = Severity.Warning, Property = nameof(FluorometricFilterMeasurementStep.Filters), Message = string.Format(Resources.AscentBase_Domain.RulesErrorTooManyFilterPairs, CommonConst.FLUOROMETRIC_FILTER_MAX_NUMBER_OF_FILTERPAIRS), StepId = step.Id });
                result = false;
            }
            else
            {
                foreach (FluorometricFilterPair filter in step.Filters)
                {
                    if (filter.EmissionPosition == 0 || filter.ExcitationPosition == 0 || filter.EmissionWavelength == 0 || filter.ExcitationWavelength == 0)
                    {
                        result = false;
                    }
                }

                if (result && !ValidateFluorometricFiltersAgainstInstrument(step, errors))
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Each pair must match an instrument filter pair exactly on all four positions and
        /// wavelengths. The check is skipped once the session is executing or executed, and only
        /// the first mismatch is reported.
        /// </summary>
        private bool ValidateFluorometricFiltersAgainstInstrument(FluorometricFilterMeasurementStep step, List<ValidationError> errors)
        {
            if (CurrentSession != null && CurrentSession.IsExecutingOrExecuted)
            {
                return true;
            }

            var filters = step.Filters;
            var instrumentFilterPairs = CurrentSession.Instrument.GetFilterPairs(InstrumentModuleType.LuminometricTransmission);

            var wrongPair = filters.FirstOrDefault(pair => !(instrumentFilterPairs.Any(instrumentPairs =>
                pair.EmissionPosition == instrumentPairs.EmissionPosition
                && pair.EmissionWavelength == instrumentPairs.EmissionWavelength
                && pair.ExcitationPosition == instrumentPairs.ExcitationPosition
                && pair.ExcitationWavelength == instrumentPairs.ExcitationWavelength)));
            if (wrongPair != null)
            {
                errors.Add(new ValidationError
                {
                    Category = ValidationErrorCategory.Range,
                    Severity = Severity.Warning,
                    Property = "FilterPairs",
                    Message = string.Format(
                        Resources.AscentBase_Domain.RulesErrorInvalidFilterPair,
                        wrongPair.ExcitationPosition,
                        wrongPair.ExcitationWavelength,
                        wrongPair.EmissionPosition,
                        wrongPair.EmissionWavelength),
                    StepId = step.Id
                });
            }

            return wrongPair == null;
        }

        /// <summary>
        /// Wraps the shared helper so lag and kinetic limits can be turned back into TimeSpans.
        /// </summary>
        private TimeSpan? FromCentiSeconds(int centiseconds)
        {
            return CommonHelpers.FromCentiSeconds(centiseconds);
        }

        /// <summary>
        /// Returns how far a millisecond value is off the sampling grid, which grows coarser with
        /// size: 10 ms below 1 s, 100 ms below 10 s, and 1 s above. Example: 1234 gives 4, 5678
        /// gives 78, and 25600 gives 600.
        /// </summary>
        private int CalculateSamplingTimeRemainder(int milliseconds)
        {
            int result = 0;
            if (milliseconds < 1000)
            {
                result = milliseconds % 10;
            }
            else if (milliseconds < 10000)
            {
                result = milliseconds % 100;
            }
            else
            {
                result = milliseconds % 1000;
            }

            return result;
        }

        /// <summary>
        /// Zero remainder means the value lies on the sampling grid.
        /// </summary>
        private bool IsValidSamplingTimeValue(TimeSpan samplingTime)
        {
            if (CalculateSamplingTimeRemainder((int)samplingTime.TotalMilliseconds) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same grid test for a centisecond value, scaled to milliseconds first.
        /// </summary>
        private bool IsValidSamplingTimeValue(int centiSeconds)
        {
            if (CalculateSamplingTimeRemainder(centiSeconds * 10) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clamps to the type's range, otherwise rounds down onto the grid. Example: 1234 cs is
        /// 12340 ms, the remainder 340 leaves 12000 ms, and the result is 1200 cs. The unbounded
        /// sentinel becomes the type's maximum.
        /// </summary>
        private int TruncateToValidSamplingTime(int centiSeconds, MeasurementStep step)
        {
            var maxSamplingTime = GetMaxSamplingTime(step);
            if (centiSeconds < int.MaxValue)
            {
                double samplingTime = centiSeconds * 10;
                if (samplingTime > maxSamplingTime.TotalMilliseconds)
                {
                    samplingTime = maxSamplingTime.TotalMilliseconds;
                }
                else if (samplingTime < GetMinSamplingTime(step).TotalMilliseconds)
                {
                    samplingTime = GetMinSamplingTime(step).TotalMilliseconds;
                }
                else
                {
                    samplingTime -= CalculateSamplingTimeRemainder((int)samplingTime);
                }

                return ToCentiSeconds(samplingTime);
            }
            else
            {
                return ToCentiSeconds(maxSamplingTime);
            }
        }

        /// <summary>
        /// The protocol-wide well interval must suit every measurement step. All stops at the first
        /// step that fails. Step errors go into a scratch list, and the first one's message is
        /// raised as one protocol-level warning keyed to the protocol id.
        /// </summary>
        private bool ValidateProtocolWellInterval(Protocol protocol, List<ValidationError> errors)
        {
            var measurementSteps = protocol.ProtocolSteps.Where(x => x.IsMeasurementStep()).Select(x => x as MeasurementStep);
            List<ValidationError> stepErrors = new List<ValidationError>();
            var wellIntervalCentiseconds = ToCentiSeconds(protocol.WellInterval);
            var allowedWellInterval = measurementSteps.All(x => IsWellIntervalValid(wellIntervalCentiseconds, x, stepErrors));

            if (!allowedWellInterval)
            {
                var stepError = stepErrors.Count > 0 ? stepErrors[0].Message : Resources.AscentBase_Domain.RulesErrorInvalidWellInterval;
                errors.Add(new ValidationError { Category = ValidationErrorCategory.Other, Message = stepError, Property = nameof(Protocol.WellInterval), Severity = Severity.Warning, StepId = protocol.Id });
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null filter list is left alone. The default is the instrument pair with both positions
        /// set and the lowest excitation position, copied into a new pair with a fresh id. It
        /// replaces the first existing filter or becomes the only one. The query is deferred and
        /// re-evaluated for each First call.
        /// </summary>
        private void InitializeFluorometricFilters(FluorometricFilterMeasurementStep step)
        {
            if (step.Filters == null)
            {
                return;
            }

            var instrumentFilter = CurrentSession.Instrument.GetFilterPairs(InstrumentModuleType.LuminometricTransmission)
                .Where(x => x.EmissionPosition != 0 && x.ExcitationPosition != 0)
                .OrderBy(x => x.ExcitationPosition);

            if (instrumentFilter.FirstOrDefault() == null)
                return;

            var initializedFilters = new FluorometricFilterPair()
            {
                Id = Guid.NewGuid(),
                EmissionPosition = instrumentFilter.First().EmissionPosition,
                EmissionWavelength = instrumentFilter.First().EmissionWavelength,
                ExcitationPosition = instrumentFilter.First().ExcitationPosition,
                ExcitationWavelength = instrumentFilter.First().ExcitationWavelength,
                ScalingFactorNormal = instrumentFilter.First().ScalingFactorNormal,
                ScalingFactorSmall = instrumentFilter.First().ScalingFactorSmall,
                InstallationDate = instrumentFilter.First().InstallationDate,
                Name = instrumentFilter.First().Name,
            };
            
            if (step.Filters.Count == 0)
            {
                step.Filters.Add(initializedFilters);
            }
            else
            {
                step.Filters[0] = initializedFilters;
            }
        }

        /// <summary>
        /// Picks the lowest-position emission filter as the single default and replaces the whole
        /// filter list with it. Without filter-pair support it reads the emission wheel, with a
        /// missing bandwidth becoming 0. With filter pairs it uses emission-only pairs. When the
        /// instrument has none, the step is left unchanged.
        /// </summary>
        private void InitializeLuminometricFilters(LuminometricMeasurementStep step)
        {
            if (CapabilityKnowledge.IsFilterPairs == false)
            {
                var instrumentFilter = InstrumentCapability.GetFilters(InstrumentModuleType.LuminometricTransmission, FilterContainerType.EmissionWheel).OrderBy(x => x.Position).FirstOrDefault();
                if (instrumentFilter == null)
                    return;

                var initializedFilters = new LuminometricFilter()
                {
                    Id = Guid.NewGuid(),
                    FilterPosition = instrumentFilter.Position,
                    Wavelength = instrumentFilter.Wavelength,
                    Bandwidth = instrumentFilter.Bandwidth ?? 0,
                    Name = instrumentFilter.Name
                };
                step.Filters = new List<LuminometricFilter>() { initializedFilters };
            }
            else
            {
                var instrumentFilter = InstrumentCapability.GetFilterPairs(InstrumentModuleType.LuminometricTransmission).Where(x => x.EmissionPosition != 0 && x.ExcitationPosition == 0).OrderBy(x => x.EmissionPosition).FirstOrDefault();
                if (instrumentFilter == null)
                    return;

                var initializedFilters = new LuminometricFilter()
                {
                    Id = Guid.NewGuid(),
                    FilterPosition = instrumentFilter.EmissionPosition,
                    Wavelength = instrumentFilter.EmissionWavelength,
                    Name = instrumentFilter.Name
                };
                step.Filters = new List<LuminometricFilter>() { initializedFilters };
            }
        }
    }
}
