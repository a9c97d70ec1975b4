/*
 * Builds a complete in-memory session for tests: an instrument with a filter-based module holding
 * two filter pairs, an incubator module and a dispenser, plus one plate on a template with
 * configurable well counts, and rules over that session. Tests add steps through Add, which orders
 * each step among its siblings and initialises it with the rules. They then call Validate or
 * CheckBeforeExecution, which assert the boolean outcome and return the collected errors or
 * information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Domain;
using Brimerel.MIP.Reader.Domain;
using DomainStepCreator = Brimerel.MIP.Reader.AscentBase.Domain.DomainStepCreator;

namespace AscentBase.Domain.Tests
{
    /// <summary>
    /// A session as the platform builds it: an instrument with one fluorometric pair, one
    /// luminometric filter, a dispenser and an incubator, one plate, and rules over them.
    /// </summary>
    public class TestSession
    {
        /// <summary>
        /// The defaults give a 12 by 8 plate; the counts go only into the shared template, so both
        /// the layout default and plate 1 use them.
        /// </summary>
        public TestSession(int wellCountX = 12, int wellCountY = 8)
        {
            Module = new InstrumentModule
            {
                ModuleType = InstrumentModuleType.LuminometricTransmission,
                Methods = MeasurementMethods.Fluorometric | MeasurementMethods.Luminometric,
                Technologies = MeasurementTechnologyTypes.Filter
            };
            Module.FilterPairs.Add(new FilterPair { ExcitationPosition = 1, ExcitationWavelength = 485, EmissionPosition = 1, EmissionWavelength = 538, ScalingFactorNormal = 1250000, ScalingFactorSmall = 12500, InstallationDate = new DateTime(2026, 1, 5, 8, 30, 0), Name = "FITC" });
            // This pair sets only emission fields and leaves the excitation fields unset, matching
            // a luminometric filter rather than a fluorometric pair.
            Module.FilterPairs.Add(new FilterPair { EmissionPosition = 2, EmissionWavelength = 560, ScalingFactorNormal = 1000000, InstallationDate = new DateTime(2026, 2, 1), Name = "Luc" });
            Instrument = new Instrument { InstrumentType = new InstrumentModel { ProductId = "reader" }, IncubatorSetTemperature = 370, IncubatorTemperature = 37m };
            Instrument.Modules.Add(Module);
            Instrument.Modules.Add(new InstrumentModule { ModuleType = InstrumentModuleType.Incubator });
            Instrument.Dispensers.Add(new DispenserParameters(1, 1500, 800, 2, 0, 0, 1000, 40, InstrumentTipPosition.Middle, 0, DateTime.Today));
            Template = new PlateTemplate
            {
                Id = Guid.NewGuid(), Type = PlateTemplateType.Microplate, PhysicalSizeX = 127.76m, PhysicalSizeY = 85.48m, PhysicalSizeZ = 14.4m,
                WellCountX = wellCountX, WellCountY = wellCountY, WellA1PositionX = 14.38m, WellA1PositionY = 11.24m, WellSpacing = 9m,
                WellTopDiameter = 6.96m, WellBottomDiameter = 6.4m, WellDepth = 10.9m, WellVolume = 340m,
                WellDiameterNormalBeamPointCount = 3, WellDiameterSmallBeamPointCount = 5
            };
            var layout = new PlateLayout { DefaultPlateTemplate = Template };
            layout.Plates.Add(new Plate { Id = Guid.NewGuid(), PlateNumber = 1, PlateTemplate = Template });
            Session = new Session { Id = Guid.NewGuid(), Instrument = Instrument, PlateLayout = layout, Protocol = new Protocol { Id = Guid.NewGuid() } };
            // The rules are created last, once the session already holds its instrument, layout
            // and protocol.
            Rules = new ProtocolRules(Session);
        }

        public InstrumentModule Module { get; }

        public Instrument Instrument { get; }

        public PlateTemplate Template { get; }

        public Session Session { get; }

        public ProtocolRules Rules { get; }

        /// <summary>
        /// This reads through Session, so steps added here land in the same protocol the rules and
        /// checker see.
        /// </summary>
        public Protocol Protocol
        {
            get { return Session.Protocol; }
        }

        /// <summary>
        /// Creates a step with the module's creator, places it and initialises it with the rules.
        /// </summary>
        public T Add<T>(StepType type, ProtocolStep parent = null) where T : ProtocolStep
        {
            var step = new DomainStepCreator().CreateProtocolStep(type, null, type.ToString());
            step.ParentStep = parent;
            // The order number is the count of steps already under the same parent, taken before
            // the add, so it is zero-based in insertion order: with two top-level steps present, a
            // third gets 2.
            step.OrderNumber = Protocol.ProtocolSteps.Count(s => s.ParentStep == parent);
            Protocol.ProtocolSteps.Add(step);
            // Initialisation runs only after the step is in the protocol with its parent and order
            // set.
            Rules.InitializeStep(step);
            // If the creator returns a different step type for this StepType, the cast throws
            // InvalidCastException.
            return (T)step;
        }

        public List<ValidationError> Validate(IProtocolStep step, bool expected)
        {
            var errors = new List<ValidationError>();
            // The test fails unless ValidateStep returns the expected result; the errors are still
            // returned so callers can inspect them.
            Xunit.Assert.Equal(expected, Rules.ValidateStep(step, errors));
            return errors;
        }

        public List<PreExecutionInformation> CheckBeforeExecution(bool expected, BeamType? beam = BeamType.Normal)
        {
            var information = new List<PreExecutionInformation>();
            // The beam choice, which may be null, is handed to the execution engine; the test
            // fails unless the checker's result matches expected.
            Xunit.Assert.Equal(expected, new PreExecutionChecker().CheckBeforeExecution(new StandInExecutionEngine(Instrument, beam), Session, Rules, true, information));
            return information;
        }
    }
}
