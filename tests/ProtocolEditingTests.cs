/*
 * Checks the editing rules for protocol steps: how steps are created and set up, the validation
 * message for each bad setting, protocol-wide limits, and the limit queries used by the editor.
 * Most tests define a local Check function. It builds a fresh TestSession, adds one step, applies
 * one change and expects a given message from Validate with false as its second argument. Other
 * tests call the Rules limit methods and the shake, dispense and capability tables directly, so
 * the numbers there must match what validation enforces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Domain;
using Brimerel.MIP.Reader.Domain;
using Xunit;
using Text = Brimerel.MIP.Reader.AscentBase.Domain.Resources.AscentBase_Domain;

namespace AscentBase.Domain.Tests
{
    public class ProtocolEditingTests
    {
        private static void HasMessage(List<ValidationError> errors, string message)
        {
            Assert.Contains(errors, e => e.Message == message);
        }

        [Theory]
        [InlineData(3, 2)]
        [InlineData(4, 3)]
        [InlineData(6, 4)]
        [InlineData(12, 8)]
        public void CreatedAndInitializedProtocolValidates(int wellCountX, int wellCountY)
        {
            // Plate sizes of 6, 12, 24 and 96 wells. Each step type, with its defaults, must
            // validate on each of them.
            var t = new TestSession(wellCountX, wellCountY);
            t.Add<PlateInStep>(StepType.PlateIn);
            t.Add<ShakeStep>(StepType.Shake);
            t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilterMeasurement);
            var loop = t.Add<KineticLoopStep>(StepType.Kinetic);
            t.Add<DispenseStep>(StepType.Dispense, loop);
            t.Add<LuminometricMeasurementStep>(StepType.Luminometric, loop);
            t.Add<WellLoopStep>(StepType.WellLoop);
            t.Add<PauseStep>(StepType.Pause);
            t.Add<PlateOutStep>(StepType.PlateOut);

            foreach (var step in t.Protocol.ProtocolSteps)
            {
                // Every step, including the dispense and luminometric steps inside the kinetic
                // loop, must validate with no errors. After that the protocol root is validated
                // too.
                Assert.Empty(t.Validate(step, true));
            }

            Assert.True(t.Rules.ValidateProtocolRoot(t.Protocol, new List<ValidationError>()));
        }

        [Fact]
        public void CreatorHandsOtherTypesToThePlatformAndMakesMeasurementsSinglePoint()
        {
            var step = (FluorometricFilterMeasurementStep)new Brimerel.MIP.Reader.AscentBase.Domain.DomainStepCreator()
                .CreateProtocolStep(StepType.FluorometricFilter, null, "F", 4);

            // The last argument becomes MeasureGroupSize. A new measurement is set to a single
            // grid point.
            Assert.Equal(4, step.MeasureGroupSize);
            Assert.Equal(1, step.WellPointsXDimension);
            Assert.Single(step.WellPoints);
        }

        [Fact]
        public void InitializeStepTakesTheInstrumentsFirstFilters()
        {
            var t = new TestSession();
            var fluorometric = t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilterMeasurement);
            var luminometric = t.Add<LuminometricMeasurementStep>(StepType.Luminometric);

            var pair = Assert.Single(fluorometric.Filters);
            // A new fluorometric step takes the module's first filter pair. A new luminometric
            // step takes the first luminometric filter, at position 2 with 560.
            Assert.Equal((1, 485, 1, 538, "FITC"), (pair.ExcitationPosition, pair.ExcitationWavelength, pair.EmissionPosition, pair.EmissionWavelength, pair.Name));
            var filter = Assert.Single(luminometric.Filters);
            Assert.Equal((2, 560), (filter.FilterPosition, filter.Wavelength));
        }

        [Fact]
        public void ShakeStepErrors()
        {
            void Check(Action<ShakeStep> change, string message, PlateTemplateType type = PlateTemplateType.Microplate)
            {
                var t = new TestSession();
                t.Template.Type = type;
                var step = t.Add<ShakeStep>(StepType.Shake);
                change(step);
                HasMessage(t.Validate(step, false), message);
            }

            // 610 is not one of the available speeds (60, 240, 600, 900, 1200).
            Check(s => s.Frequency = 610, Text.RulesErrorShakeInvalidSpeed);
            Check(s => s.Force = null, Text.RulesErrorShakeForceNotSelected);
            // At 1200 rpm only the High force is available, so Medium is refused.
            Check(s => (s.Frequency, s.Force) = (1200, ShakingForce.Medium), Text.RulesErrorShakeForceNotValid);
            // No change is made here; the default force is simply not allowed on a MicroDrop
            // plate.
            Check(s => { }, Text.RulesErrorShakeInvalidForceForPlate, PlateTemplateType.MicroDrop);
            Check(s => s.ShakeDuration = null, Text.RulesErrorShakeDurationNoValue);
            // A 0.1 s duration is too short for the default speed.
            Check(s => s.ShakeDuration = TimeSpan.FromSeconds(0.1), Text.RulesErrorShakeDurationTooShortForSpeed);
            // An intermittent on-time of 0.05 s is under the minimum.
            Check(s => (s.ShakeType, s.OnTime, s.OffTime) = (ShakeType.Intermittent, TimeSpan.FromSeconds(0.05), TimeSpan.FromSeconds(0.05)), Text.RulesErrorShakeOnTimeTooShort);
            Check(s => (s.ShakeType, s.OnTime) = (ShakeType.Intermittent, null), Text.RulesErrorShakeOnTimeNoValue);
            // A 6 h shake is longer than SHAKE_DURATION_MAX.
            Check(s => s.ShakeDuration = TimeSpan.FromHours(6), string.Format(Brimerel.MIP.Reader.Domain.Resources.Reader_Domain.RulesErrorShakeTimeTooLong, CommonConst.SHAKE_DURATION_MAX));
        }

        [Fact]
        public void ShakeForcesFollowTheAmplitudeTable()
        {
            var t = new TestSession();
            var step = t.Add<ShakeStep>(StepType.Shake);
            (step.Frequency, step.Force) = (1200, ShakingForce.High);

            Assert.Empty(t.Validate(step, true));
            // For 1200 rpm only High is offered, which matches the validation above.
            Assert.True(t.Rules.GetAvailableShakeForceSelections(1200, out bool low, out bool medium, out bool high));
            Assert.Equal((false, false, true), (low, medium, high));
            // High allows every speed; Low stops at 600.
            Assert.Equal(new[] { 60, 240, 600, 900, 1200 }, t.Rules.GetAvailableShakeSpeedsRpm((int)ShakingForce.High));
            Assert.Equal(new[] { 60, 240, 600 }, t.Rules.GetAvailableShakeSpeedsRpm((int)ShakingForce.Low));
            // On a 96-well plate at 600 rpm, High gives amplitude 3 and Low gives 1.
            Assert.Equal(3, ShakeAmplitudeCalculator.GetShakeAmplitude(96, 600, ShakingForce.High));
            Assert.Equal(1, ShakeAmplitudeCalculator.GetShakeAmplitude(96, 600, ShakingForce.Low));
            // No amplitude is given for a 5-well plate. A speed of 610 also gets no force
            // selections.
            Assert.Null(ShakeAmplitudeCalculator.GetShakeAmplitude(5, 600, ShakingForce.Low));
            Assert.False(ShakeAmplitudeCalculator.GetAvailableShakeForceSelections(96, 610, out low, out medium, out high));
            // A 1 by 1 plate with no force selected gives no speeds.
            Assert.Empty(new TestSession(1, 1).Rules.GetAvailableShakeSpeedsRpm(null));
        }

        [Fact]
        public void KineticLoopErrors()
        {
            void Check(Action<TestSession, KineticLoopStep> change, string message)
            {
                var t = new TestSession();
                var step = t.Add<KineticLoopStep>(StepType.Kinetic);
                change(t, step);
                HasMessage(t.Validate(step, false), message);
            }

            // The loop count must be from 2 to 1000. A null count with no total duration is also
            // refused.
            Check((t, s) => s.LoopCount = 1, string.Format(Text.RulesErrorLoopCountUnderMin, 2));
            Check((t, s) => s.LoopCount = 1001, string.Format(Text.RulesErrorLoopCountOverMax, 1000));
            Check((t, s) => s.LoopCount = null, Text.RulesErrorKineticLoopNoLoopCountOrDuration);
            // The iteration interval must not be longer than the total duration.
            Check((t, s) => (s.TotalDuration, s.IterationInterval) = (TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(20)), Text.RulesErrorKineticIntervalLongerThanTotalDuration);
            // Background shaking inside the loop checks the same speed list as a shake step.
            Check((t, s) => (s.BackGroundShake, s.ShakeFrequency) = (true, 610), Text.RulesErrorShakeInvalidSpeed);
            // Two measurement steps inside one kinetic loop are too many.
            Check((t, s) =>
            {
                t.Add<LuminometricMeasurementStep>(StepType.Luminometric, s);
                t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter, s);
            }, Text.RulesErrorKineticLoopTooManyDescendants);
        }

        [Fact]
        public void DispenseStepErrors()
        {
            void Check(Action<TestSession, DispenseStep> change, string message)
            {
                var t = new TestSession();
                var loop = t.Add<KineticLoopStep>(StepType.Kinetic);
                var step = t.Add<DispenseStep>(StepType.Dispense, loop);
                change(t, step);
                HasMessage(t.Validate(step, false), message);
            }

            // Volumes must be from 4 to 272 per well.
            Check((t, s) => s.Volume = 2, string.Format(Text.RulesErrorDispenseVolumeBelowMin, 4));
            Check((t, s) => s.Volume = 300, string.Format(Text.RulesErrorDispenseVolumeTooBig, 272));
            // A second dispense of 250 outside the loop, added to this step's default volume,
            // overflows the well.
            Check((t, s) => t.Add<DispenseStep>(StepType.Dispense).Volume = 250, Text.RulesErrorDispenseOverflowOtherSteps);
            // Only dispenser 1 is installed in the test instrument.
            Check((t, s) => s.Dispenser = 2, string.Format(Text.RulesErrorDispenserNotFound, 2));
            // The default loop count is 10, so iteration 11 is out of range.
            Check((t, s) => s.MeasurementIteration = 11, string.Format(Text.RulesErrorDispenseIterationBeyondLoopCount, 10));
            // A second dispense in the same kinetic loop is refused.
            Check((t, s) => t.Add<DispenseStep>(StepType.Dispense, s.ParentStep), Text.RulesErrorDispenseTooManyStepsInKineticLoop);
            // MiddleTop is not an allowed tip position for a dispense outside a loop.
            Check((t, s) => t.Add<DispenseStep>(StepType.Dispense).Position = DispenserTipPosition.MiddleTop, Text.RulesErrorDispensePositionWrong);
            // Dispensing is not allowed on a Reservoir plate.
            Check((t, s) => t.Template.Type = PlateTemplateType.Reservoir, Text.RulesErrorPlateTemplateNotValidForDispense);
        }

        [Fact]
        public void FluorometricStepErrors()
        {
            void Check(Action<TestSession, FluorometricFilterMeasurementStep> change, string message, int wellCountX = 12)
            {
                var t = new TestSession(wellCountX);
                var step = t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter);
                change(t, step);
                HasMessage(t.Validate(step, false), message);
            }

            // A step with no filter pairs is refused.
            Check((t, s) => s.Filters.Clear(), Text.ProtocolRules_NoFilterPairsSpecified);
            // With two more pairs added there are three, over the limit of 2.
            Check((t, s) => s.Filters.AddRange(new[] { s.Filters[0], s.Filters[0] }), string.Format(Text.RulesErrorTooManyFilterPairs, 2));
            // Changing the emission wavelength gives a pair the module lacks. The message lists
            // both positions and both wavelengths.
            Check((t, s) => s.Filters[0].EmissionWavelength = 600, string.Format(Text.RulesErrorInvalidFilterPair, 1, 485, 1, 600));
            // A second measurement step that uses the Small beam sets the beam position wrong.
            Check((t, s) => t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter).Beam = BeamType.Small, Text.RulesErrorFluorometricFilterBeamPositionWrong);
            // 48 by 32 is the plate where the normal beam is not allowed.
            Check((t, s) => t.Template.WellCountY = 32, Text.RulesErrorNormalBeamNotAllowed, 48);
        }

        [Fact]
        public void LuminometricStepErrors()
        {
            void Check(Action<LuminometricMeasurementStep> change, string message)
            {
                var t = new TestSession();
                var step = t.Add<LuminometricMeasurementStep>(StepType.Luminometric);
                change(step);
                HasMessage(t.Validate(step, false), message);
            }

            // In filter mode (Normal false) at least one filter is needed.
            Check(s => (s.Normal, s.Filters) = (false, new List<LuminometricFilter>()), Text.RulesErrorLuminoNoFiltersNoWLs);
            // Wavelength 500 at position 2 does not match an installed filter.
            Check(s => (s.Normal, s.Filters[0].Wavelength) = (false, 500), string.Format(Text.RulesErrorInvalidLuminometricFilter, 2, 500));
            Check(s => s.SamplingTime = TimeSpan.FromMilliseconds(10), Text.RulesErrorTimeNotInFullCentiseconds);
            // 10 ms is under the 20 ms minimum sampling time.
            Check(s => s.SamplingTime = TimeSpan.FromMilliseconds(10), string.Format(Text.RulesErrorTimeTooShortMs, 20));
            // 20 s is over the 10000 ms maximum.
            Check(s => s.SamplingTime = TimeSpan.FromSeconds(20), string.Format(Text.RulesErrorTimeTooLongMs, 10000));
            // 5 s is over the lag limit, which the message shows as "00:00:04.5".
            Check(s => s.LagTime = TimeSpan.FromSeconds(5), string.Format(Text.RulesErrorIntervalTooLong, "00:00:04.5"));
        }

        [Fact]
        public void WellLoopAndPauseErrors()
        {
            var t = new TestSession();
            var wellLoop = t.Add<WellLoopStep>(StepType.WellLoop);
            wellLoop.WellCount = 97;
            // The well count cannot go over the 96 wells of the plate. A null count gives the
            // no-value error.
            HasMessage(t.Validate(wellLoop, false), string.Format(Text.RulesErrorWellCountOverNumberOfWells, 96));
            wellLoop.WellCount = null;
            HasMessage(t.Validate(wellLoop, false), Text.RulesErrorNoValue);

            var pause = t.Add<PauseStep>(StepType.Pause);
            pause.PauseTime = TimeSpan.FromHours(25);
            // A 25 h pause is longer than GENERAL_STEP_MAXIMUM_DURATION.
            HasMessage(t.Validate(pause, false), string.Format(Text.RulesErrorStepMaxDuration, CommonConst.GENERAL_STEP_MAXIMUM_DURATION));
        }

        [Fact]
        public void ProtocolRootErrors()
        {
            var t = new TestSession();
            var errors = new List<ValidationError>();
            // 500 (50.0) is out of range for the monitoring temperature.
            t.Protocol.MonitoringTemperature = 500;
            Assert.False(t.Rules.ValidateProtocolRoot(t.Protocol, errors));

            t.Protocol.MonitoringTemperature = 370;
            // With a measure group size of 4, a 500 ms well interval is under the 1000 ms that
            // this group size needs.
            t.Protocol.WellInterval = TimeSpan.FromMilliseconds(500);
            t.Add<LuminometricMeasurementStep>(StepType.Luminometric).MeasureGroupSize = 4;
            errors.Clear();
            Assert.False(t.Rules.ValidateProtocolRoot(t.Protocol, errors));
            HasMessage(errors, string.Format(Text.RulesErrorTimeTooShortMs, 1000));

            var big = new TestSession(48, 32);
            // Adds plates 2 to 4, giving four 48 by 32 plates. This makes the upload longer than
            // the 102400 limit, and the message reports the length from GetSessionLength.
            for (int i = 2; i <= 4; i++)
            {
                big.Session.PlateLayout.Plates.Add(new Plate { Id = Guid.NewGuid(), PlateNumber = i, PlateTemplate = big.Template });
            }

            big.Add<PlateInStep>(StepType.PlateIn);
            errors.Clear();
            Assert.False(big.Rules.ValidateProtocolRoot(big.Protocol, errors));
            HasMessage(errors, string.Format(Text.RulesErrorSburgulaBufferLimit, Helpers.GetSessionLength(big.Session), 102400));
        }

        [Fact]
        public void TimingLimitsFollowTheStep()
        {
            var t = new TestSession();
            var step = t.Add<LuminometricMeasurementStep>(StepType.Luminometric);
            var errors = new List<ValidationError>();

            Assert.True(t.Rules.GetLagTimeLimits(out TimeSpan min, out TimeSpan max, out _, step.Id));
            // Lag time may be from 0 to 4.5 s.
            Assert.Equal((TimeSpan.Zero, TimeSpan.FromMilliseconds(4500)), (min, max));
            Assert.False(t.Rules.IsLagTimeValid(TimeSpan.FromMilliseconds(1010), step.Id, errors));
            HasMessage(errors, Text.RulesErrorTimeNotInFullCentiseconds);

            // Kinetic interval limits do not apply until KineticCount is set.
            t.Rules.GetKineticIntervalLimits(out _, out _, out _, out bool applicable, step.Id);
            Assert.False(applicable);
            step.KineticCount = 3;
            // Once the count is 3, the minimum interval is 1 s, so 500 ms is refused. The message
            // shows the limit as "00:00:01.0".
            Assert.True(t.Rules.GetKineticIntervalLimits(out min, out _, out _, out applicable, step.Id));
            Assert.True(applicable);
            Assert.Equal(TimeSpan.FromSeconds(1), min);
            errors.Clear();
            Assert.False(t.Rules.IsKineticIntervalValid(TimeSpan.FromMilliseconds(500), step.Id, errors));
            HasMessage(errors, string.Format(Text.RulesErrorIntervalTooShort, "00:00:01.0"));

            Assert.True(t.Rules.GetSamplingTimeUILimits(out min, out max, step.Id));
            // Sampling time may be from 20 ms to 10 s, so 11 s is refused.
            Assert.Equal((TimeSpan.FromMilliseconds(20), TimeSpan.FromSeconds(10)), (min, max));
            Assert.False(t.Rules.IsSamplingTimeValid(TimeSpan.FromSeconds(11), step.Id, errors));
            var fluorometric = t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter);
            // For a fluorometric step the sampling spinner moves in steps of 20.
            Assert.True(t.Rules.GetSamplingTimeSpinStepSize(out int stepSize, fluorometric.Id));
            Assert.Equal(20, stepSize);
            (fluorometric.KineticCount, fluorometric.Duration) = (3, TimeSpan.FromMinutes(1));
            // With 3 kinetic reads and a 1 minute duration, the fluorometric step allows at most a
            // 300 ms interval.
            Assert.True(t.Rules.GetKineticIntervalLimits(out _, out max, out _, out _, fluorometric.Id));
            Assert.Equal(TimeSpan.FromMilliseconds(300), max);
        }

        [Fact]
        public void DispenseLimitsFollowTheWellAndTheLoop()
        {
            var t = new TestSession();
            var loop = t.Add<KineticLoopStep>(StepType.Kinetic);
            var step = t.Add<DispenseStep>(StepType.Dispense, loop);
            t.Add<DispenseStep>(StepType.Dispense).Volume = 200;

            // The well holds 272. Another dispense already adds 200, so this step may use 4 to 72.
            // Dispenser 2 has no limits and returns false.
            Assert.True(t.Rules.GetDispenseVolumeLimits(1, out uint min, out uint max, step.Id));
            Assert.Equal((4u, 72u), (min, max));
            Assert.False(t.Rules.GetAbsoluteDispenseVolumeLimits(2, out _, out _));

            // The default tip position is valid in the loop, LeftBottom is not, and a step that is
            // not a dispense throws ArgumentException.
            Assert.True(t.Rules.IsValidTipPosition(1, step));
            step.Position = DispenserTipPosition.LeftBottom;
            Assert.False(t.Rules.IsValidTipPosition(1, step));
            Assert.Throws<ArgumentException>(() => t.Rules.IsValidTipPosition(1, loop));

            Assert.True(t.Rules.CanDispenseStepHaveMeasurementIteration(step.Id));
            // With the true flag, a measurement iteration is allowed only after a measurement is
            // added to the loop. The iterations then run from 1 to the loop's 10.
            Assert.False(t.Rules.CanDispenseStepHaveMeasurementIteration(step.Id, true));
            t.Add<LuminometricMeasurementStep>(StepType.Luminometric, loop);
            Assert.True(t.Rules.GetDispenseStepMeasurementIterationLimits(step.Id, out uint first, out uint last, true));
            Assert.Equal((1u, 10u), (first, last));
            // Once the loop runs by total duration, there are no iteration limits.
            loop.TotalDuration = TimeSpan.FromMinutes(1);
            Assert.False(t.Rules.GetDispenseStepMeasurementIterationLimits(step.Id, out _, out _));
        }

        [Fact]
        public void MultipointControlsShowForSuitablePlates()
        {
            var t = new TestSession();
            var step = t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter);

            // Multipoint controls are shown by default. The FluoroSpot control is shown only when
            // the template enables it.
            Assert.True(t.Rules.GetMultiPointControlVisibility(step.Id));
            Assert.False(t.Rules.GetFluoroSpotEquivalentMeasurementControlVisibility(step.Id));
            t.Template.IsFluoroSpotEquivalentMeasurementEnabled = true;
            Assert.True(t.Rules.GetFluoroSpotEquivalentMeasurementControlVisibility(step.Id));
            // A 2 mm well bottom hides the multipoint controls, and so does placing the step
            // inside a kinetic loop.
            t.Template.WellBottomDiameter = 2m;
            Assert.False(t.Rules.GetMultiPointControlVisibility(step.Id));
            t.Template.WellBottomDiameter = 6.4m;
            step.ParentStep = t.Add<KineticLoopStep>(StepType.Kinetic);
            Assert.False(t.Rules.GetMultiPointControlVisibility(step.Id));
        }

        [Fact]
        public void CapabilityAnswersAgreeWithTheRules()
        {
            var t = new TestSession();
            var knowledge = new ProtocolCapabilityKnowledge();
            var capability = new InstrumentCapability(t.Instrument);

            // The default speed and force must have an amplitude on a 96-well plate. Every speed
            // the rules offer must also be in the capability list.
            Assert.NotNull(ShakeAmplitudeCalculator.GetShakeAmplitude(96, knowledge.DefaultShakeSpeedRPM, (ShakingForce)knowledge.DefaultShakingForce));
            Assert.All(t.Rules.GetAvailableShakeSpeedsRpm(null), speed => Assert.Contains(speed, knowledge.AvailableShakeSpeedsRpm));
            // Dispenser 1 takes 4 to 995. A syringe size of 500 has no pullback table and throws.
            Assert.True(capability.GetDispensingVolumeRange(1, out int min, out int max));
            Assert.Equal((4, 995), (min, max));
            Assert.Contains(capability.GetDefaultPullbackVolume(1000), capability.GetDispencerPullbackVolumes(1000));
            Assert.Throws<Exception>(() => capability.GetDispencerPullbackVolumes(500));
            // A plate of 96 wells allows a well count from 1 to 96.
            t.Rules.GetWellCountLimits(out min, out max);
            Assert.Equal((1, 96), (min, max));
        }

        [Fact]
        public void DispensingSpeedsDependOnSelectionAndSyringe()
        {
            // FASTEST on a 1000 syringe gives the five speed values checked here. SLOW on a 2500
            // syringe, and a selection value that is not defined, both throw.
            DispensingSpeedCalculator.GetSpeed(DispensingSpeedSelection.FASTEST, 1000, out uint slope, out uint start, out uint top, out uint aspirate, out uint cutoff);
            Assert.Equal((14u, 1000u, 5800u, 1500u, 2700u), (slope, start, top, aspirate, cutoff));
            Assert.Throws<Exception>(() => DispensingSpeedCalculator.ConvertSelectionToStepsPerSecond(DispensingSpeedSelection.SLOW, 2500));
            Assert.Throws<Exception>(() => DispensingSpeedCalculator.ConvertSelectionToStepsPerSecond((DispensingSpeedSelection)99, 1000));
        }
    }
}
