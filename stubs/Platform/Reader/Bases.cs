// Stand-in for the platform's reader assembly, which can't be had: only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    /// <summary>
    /// The device-facing engine the platform hands to the pre-execution check.
    /// </summary>
    public interface IExecutionEngine
    {
        /// <summary>
        /// Whether the beam could be read, and the beam.
        /// </summary>
        Tuple<bool, BeamType> GetBeamType();

        Instrument GetInstrument();

        IInstrument GetActualInstrument();
    }

    /// <summary>
    /// Stands in for the device-facing execution engine, which drives a real instrument: it reports
    /// the instrument, beam and temperatures it was constructed with. A null beam is one that could
    /// not be read.
    /// </summary>
    public class StandInExecutionEngine : IExecutionEngine
    {
        private readonly Instrument instrument;

        private readonly BeamType? beam;

        public StandInExecutionEngine(Instrument instrument, BeamType? beam)
        {
            this.instrument = instrument;
            this.beam = beam;
        }

        public Tuple<bool, BeamType> GetBeamType()
        {
            return Tuple.Create(beam.HasValue, beam ?? BeamType.Normal);
        }

        public Instrument GetInstrument()
        {
            return instrument;
        }

        public IInstrument GetActualInstrument()
        {
            return instrument;
        }
    }

    /// <summary>
    /// Runs a family's checks before a protocol starts: PreCheck, then Check when it passed.
    /// </summary>
    public abstract class ReaderPreExecutionChecker<T> where T : ReaderProtocolRules
    {
        public bool CheckBeforeExecution(IExecutionEngine engine, Session session, T rules, bool checkPlateBeforeExecution,
            List<PreExecutionInformation> information)
        {
            return PreCheck(engine, session, rules, checkPlateBeforeExecution, information)
                && Check(engine, session, rules, checkPlateBeforeExecution, information);
        }

        protected abstract bool PreCheck(IExecutionEngine engine, Session session, T rules, bool checkPlateBeforeExecution,
            List<PreExecutionInformation> information);

        protected abstract bool Check(IExecutionEngine engine, Session session, T rules, bool checkPlateBeforeExecution,
            List<PreExecutionInformation> information);
    }

    /// <summary>
    /// Reads a family's measurement results.
    /// </summary>
    public abstract class ReaderResultRules
    {
        protected ReaderResultRules(Session session)
        {
            CurrentSession = session;
        }

        public Session CurrentSession { get; private set; }

        public abstract bool GetPointCountAndDistance(Guid plateId, Guid stepId, out uint wellDiameterPointCount, out uint pointDistance);

        public abstract bool GetWellGridPoint(uint wellDiameterPointCount, uint pointDistance, int x, int y, out uint wpX, out uint wpY);
    }

    /// <summary>
    /// Creates the steps every reader family shares: area, pause, plate in and out, and the
    /// fluorometric filter measurement.
    /// </summary>
    public class DomainStepCreator
    {
        public virtual ProtocolStep CreateProtocolStep(StepType protocolStepType, IEnumerable<WellLocation> defaultAreaSelection, string name = null, int measureGroupSize = 1)
        {
            ProtocolStep step;
            switch (protocolStepType)
            {
                case StepType.DefineArea:
                    step = new AreaDefinitionStep { WellLocations = (defaultAreaSelection ?? Enumerable.Empty<WellLocation>()).ToList() };
                    break;
                case StepType.Pause:
                    step = new PauseStep();
                    break;
                case StepType.PlateIn:
                    step = new PlateInStep();
                    break;
                case StepType.PlateOut:
                    step = new PlateOutStep();
                    break;
                case StepType.FluorometricFilterMeasurement:
                    step = new FluorometricFilterMeasurementStep { MeasureGroupSize = measureGroupSize, KineticCount = 1 };
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(protocolStepType), protocolStepType, "No shared step of this type.");
            }

            step.Id = Guid.NewGuid();
            step.Name = name;
            return step;
        }
    }
}
