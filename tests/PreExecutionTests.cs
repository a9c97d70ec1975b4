/*
 * Checks the checks run just before a protocol executes. CheckBeforeExecution on a TestSession and
 * the PreExecution methods of the rules add PreExecutionInformation items, each with a type and a
 * message. The tests assert which message appears and at which level: Error for beam, method and
 * path-length problems, and Warning for temperature problems. Each case starts from a fresh
 * session, so one change cannot leak into the next. Temperatures on the protocol and instrument
 * are kept in tenths of a degree, so 370 shows in messages as 37.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Domain;
using Brimerel.MIP.Reader.Domain;
using Xunit;
using ReaderText = Brimerel.MIP.Reader.Domain.Resources.Reader_Domain;
using Text = Brimerel.MIP.Reader.AscentBase.Domain.Resources.AscentBase_Domain;

namespace AscentBase.Domain.Tests
{
    public class PreExecutionTests
    {
        /// <summary>
        /// Baseline protocol with a monitoring temperature of 370 (37.0), a fluorometric
        /// measurement and a dispense. It passes every check and only gets the prime reminder.
        /// </summary>
        private static TestSession WithDispenseAndMeasurement()
        {
            var t = new TestSession();
            t.Protocol.MonitoringTemperature = 370;
            t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter);
            t.Add<DispenseStep>(StepType.Dispense);
            return t;
        }

        private static void HasMessage(List<PreExecutionInformation> information, PreExecutionInformationType type, string message)
        {
            Assert.Contains(information, i => i.Type == type && i.Message == message);
        }

        [Fact]
        public void ReadyProtocolPassesWithPrimeReminder()
        {
            var information = WithDispenseAndMeasurement().CheckBeforeExecution(true);

            // The prime confirmation, at Information level, is the only item, so every other check
            // must pass on the baseline.
            var reminder = Assert.Single(information);
            Assert.Equal((PreExecutionInformationType.Information, Text.RulesInfoPrimeConfirmation), (reminder.Type, reminder.Message));
        }

        [Fact]
        public void BeamRefusals()
        {
            // A Small beam is refused because the measurement needs a Normal beam. A null beam
            // reports the current beam as N/A.
            HasMessage(WithDispenseAndMeasurement().CheckBeforeExecution(false, BeamType.Small), PreExecutionInformationType.Error, string.Format(Text.ValidationBeamFailed, BeamType.Normal));
            HasMessage(WithDispenseAndMeasurement().CheckBeforeExecution(false, null), PreExecutionInformationType.Error, Text.REP_CurrentBeam + " " + Text.REP_NA);

            // A 48 by 32 plate does not allow the normal beam, so a measurement that uses it is an
            // error.
            var t = new TestSession(48, 32);
            t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter);
            HasMessage(t.CheckBeforeExecution(false), PreExecutionInformationType.Error, Text.RulesErrorNormalBeamNotAllowed);
        }

        [Fact]
        public void TemperatureRefusals()
        {
            // Applies one change to the instrument of a fresh baseline and expects the given
            // message as a Warning.
            void Check(System.Action<Instrument> change, string message)
            {
                var t = WithDispenseAndMeasurement();
                change(t.Instrument);
                HasMessage(t.CheckBeforeExecution(false), PreExecutionInformationType.Warning, message);
            }

            // Removing the incubator module means temperature control is not supported.
            Check(i => i.Modules.RemoveAll(m => m.ModuleType == InstrumentModuleType.Incubator), ReaderText.PreExecutionTemperatureControlNotSupported);
            // A set temperature of 0 means temperature control is not enabled.
            Check(i => i.IncubatorSetTemperature = 0, ReaderText.PreExecutionTemperatureControlNotEnabled);
            // A set temperature of 390 against the protocol's 370 is reported as 39 and 37,
            // dividing by ten.
            Check(i => i.IncubatorSetTemperature = 390, string.Format(ReaderText.PreExecutionInvalidTemperatureControlParameters, 39m, 37m));
            // IncubatorTemperature is already in degrees, so 38.5 is compared with the protocol's
            // 37.
            Check(i => i.IncubatorTemperature = 38.5m, string.Format(ReaderText.PreExecutionInvalidActualTemperature, 38.5m, 37m));

            var withoutMonitoring = WithDispenseAndMeasurement();
            // With no monitoring temperature and the incubator off, the check must still run
            // without throwing. No messages are asserted.
            withoutMonitoring.Protocol.MonitoringTemperature = null;
            withoutMonitoring.Instrument.IncubatorSetTemperature = 0;
            withoutMonitoring.CheckBeforeExecution(true);
        }

        [Fact]
        public void MissingMeasurementMethodIsRefused()
        {
            var t = WithDispenseAndMeasurement();
            t.Protocol.ProtocolSteps[0].Name = "Fluorescence";
            // The module offers only luminometric methods, so the fluorometric step cannot run.
            // The message names it by the step name set just above.
            t.Module.Methods = MeasurementMethods.Luminometric;
            var information = new List<PreExecutionInformation>();

            Assert.False(t.Rules.PreExecutionValidate(t.Instrument, true, information));
            HasMessage(information, PreExecutionInformationType.Error, string.Format(Text.RulesErrorMeasureMethodOrTechnologyMissing, "Fluorescence"));
        }

        [Fact]
        public void PathLengthCorrectionNeedsBlanks()
        {
            var t = new TestSession();
            t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter).PathLengthCorrection = true;
            var information = new List<PreExecutionInformation>();

            // Path length correction needs at least one blank well, so the check fails first.
            Assert.False(t.Rules.PreExecutionProtocolCheck(true, information));
            HasMessage(information, PreExecutionInformationType.Error, Text.RulesErrorPlcBlankNeeded);
            t.Session.PlateLayout.Plates[0].Wells[0].IsBlank = true;
            // The list is cleared so the second check starts empty. After one well is marked
            // blank, the check passes.
            information.Clear();
            Assert.True(t.Rules.PreExecutionProtocolCheck(true, information));
        }
    }
}
