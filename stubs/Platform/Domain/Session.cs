// Stand-in for the platform's domain assembly, which can't be had: only what the module calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// What the platform runs: an instrument, the plates and the protocol.
    /// </summary>
    public class Session
    {
        public Guid Id { get; set; }

        public Instrument Instrument { get; set; }

        public PlateLayout PlateLayout { get; set; }

        public Protocol Protocol { get; set; }

        public bool IsExecutingOrExecuted { get; set; }

        public ProtocolStep GetProtocolStep(Guid stepId)
        {
            return Protocol.GetStep(stepId);
        }
    }

    /// <summary>
    /// ProtocolSteps is the flat list of all steps in order, children included.
    /// </summary>
    public class Protocol
    {
        public Guid Id { get; set; }

        public List<ProtocolStep> ProtocolSteps { get; } = new List<ProtocolStep>();

        public IList<ProtocolStep> Steps
        {
            get { return ProtocolSteps; }
        }

        /// <summary>
        /// In tenths of a degree Celsius.
        /// </summary>
        public int? MonitoringTemperature { get; set; }

        public TimeSpan? WellInterval { get; set; }

        public bool UseSettleDelay { get; set; }

        public MovementType? MeasurementOrder { get; set; }

        public ProtocolStep GetStep(Guid stepId)
        {
            return ProtocolSteps.FirstOrDefault(s => s.Id == stepId);
        }

        /// <summary>
        /// Adds the steps whose parent is the given step, and with recursive their descendants too.
        /// </summary>
        public void GetChildren(Step parent, List<Step> children, bool recursive)
        {
            foreach (var step in ProtocolSteps.Where(s => s.ParentStep != null && s.ParentStep.Id == parent.Id))
            {
                children.Add(step);
                if (recursive)
                {
                    GetChildren(step, children, true);
                }
            }
        }

        public bool IsLoopWithMultipleDispenses()
        {
            return ProtocolSteps.Where(s => s.Type == StepType.KineticLoop).Any(loop => CountDescendants(loop, c => c.Type == StepType.Dispense) > 1);
        }

        /// <summary>
        /// How many steps inside the given step, at any depth, match.
        /// </summary>
        internal int CountDescendants(Step parent, Func<Step, bool> predicate)
        {
            var children = new List<Step>();
            GetChildren(parent, children, true);
            return children.Count(predicate);
        }
    }

    public class PlateLayout
    {
        public PlateTemplate DefaultPlateTemplate { get; set; }

        public List<Plate> Plates { get; } = new List<Plate>();

        public IEnumerable<Well> GetAllWells()
        {
            return Plates.SelectMany(p => p.Wells);
        }

        /// <summary>
        /// The most wells any one plate measures: its replicate wells, or all its wells when none
        /// belongs to a replicate.
        /// </summary>
        public int GetMaximumNumberOfWellsToMeasure()
        {
            return Plates.Select(p => p.Wells.Any(w => w.Replicate != null) ? p.Wells.Count(w => w.Replicate != null) : p.Wells.Count)
                .DefaultIfEmpty(0).Max();
        }
    }

    public class Plate
    {
        private List<Well> wells;

        public Guid Id { get; set; }

        public int PlateNumber { get; set; }

        public PlateTemplate PlateTemplate { get; set; }

        /// <summary>
        /// Every well of the template's grid, made on first use.
        /// </summary>
        public List<Well> Wells
        {
            get
            {
                return wells ?? (wells = Enumerable.Range(0, PlateTemplate.WellCountY)
                    .SelectMany(y => Enumerable.Range(0, PlateTemplate.WellCountX).Select(x => new Well { WellLocationX = x, WellLocationY = y }))
                    .ToList());
            }
        }
    }

    public class Well
    {
        public int WellLocationX { get; set; }

        public int WellLocationY { get; set; }

        /// <summary>
        /// The replicate the well belongs to; null for a well that is not used.
        /// </summary>
        public string Replicate { get; set; }

        public bool IsBlank { get; set; }
    }

    public class WellLocation
    {
        public Plate Plate { get; set; }

        public Point Coordinate { get; set; }
    }

    /// <summary>
    /// A plate type's geometry in millimetres and microlitres.
    /// </summary>
    public class PlateTemplate
    {
        public Guid Id { get; set; }

        public PlateTemplateType Type { get; set; }

        public decimal PhysicalSizeX { get; set; }

        public decimal PhysicalSizeY { get; set; }

        public decimal PhysicalSizeZ { get; set; }

        public int WellCountX { get; set; }

        public int WellCountY { get; set; }

        public decimal WellA1PositionX { get; set; }

        public decimal WellA1PositionY { get; set; }

        public decimal WellSpacing { get; set; }

        public decimal WellTopDiameter { get; set; }

        public decimal WellBottomDiameter { get; set; }

        public decimal WellDepth { get; set; }

        public decimal WellVolume { get; set; }

        /// <summary>
        /// The most measurement points across a well for each beam.
        /// </summary>
        public int WellDiameterNormalBeamPointCount { get; set; }

        public int WellDiameterSmallBeamPointCount { get; set; }

        public bool? IsFluoroSpotEquivalentMeasurementEnabled { get; set; }

        public TimeSpan SettleDelay { get; set; }

        /// <summary>
        /// Plate acceleration by instrument product.
        /// </summary>
        public Dictionary<string, int> PlateAccelerations { get; } = new Dictionary<string, int>();

        public int WellCount
        {
            get { return WellCountX * WellCountY; }
        }

        public int GetWellCount()
        {
            return WellCount;
        }

        /// <summary>
        /// 0, the instrument's own default, for a product without an acceleration of its own.
        /// </summary>
        public int GetPlateAcceleration(string productId)
        {
            return PlateAccelerations.TryGetValue(productId, out int acceleration) ? acceleration : 0;
        }

        public TimeSpan GetSettleDelay()
        {
            return SettleDelay;
        }
    }
}
