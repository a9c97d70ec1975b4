// Stand-in for the platform's domain assembly, which can't be had: only what the module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The instrument's live state, as the execution engine reads it.
    /// </summary>
    public interface IInstrument
    {
        /// <summary>
        /// In degrees Celsius.
        /// </summary>
        decimal IncubatorTemperature { get; }
    }

    public class InstrumentModel
    {
        public string ProductId { get; set; }
    }

    /// <summary>
    /// A measurement or incubation module with the methods it measures and its filters.
    /// </summary>
    public class InstrumentModule
    {
        public InstrumentModuleType ModuleType { get; set; }

        public MeasurementMethods Methods { get; set; }

        public MeasurementTechnologyTypes Technologies { get; set; }

        public List<FilterPair> FilterPairs { get; } = new List<FilterPair>();
    }

    public class Instrument : IInstrument
    {
        public InstrumentModel InstrumentType { get; set; }

        public List<InstrumentModule> Modules { get; } = new List<InstrumentModule>();

        public List<DispenserParameters> Dispensers { get; } = new List<DispenserParameters>();

        /// <summary>
        /// In tenths of a degree Celsius; zero or less when temperature control is off.
        /// </summary>
        public int IncubatorSetTemperature { get; set; }

        public decimal IncubatorTemperature { get; set; }

        public IEnumerable<FilterPair> GetFilterPairs(InstrumentModuleType moduleType)
        {
            return Modules.Where(m => m.ModuleType == moduleType).SelectMany(m => m.FilterPairs);
        }

        public MeasurementMethods GetMeasurementMethods()
        {
            return Modules.Aggregate(MeasurementMethods.None, (methods, m) => methods | m.Methods);
        }

        public MeasurementTechnologyTypes GetMeasurementTechnologyTypes()
        {
            return Modules.Aggregate(MeasurementTechnologyTypes.None, (types, m) => types | m.Technologies);
        }

        public bool IsIncubatorInstalled()
        {
            return Modules.Any(m => m.ModuleType == InstrumentModuleType.Incubator);
        }
    }

    /// <summary>
    /// An excitation and emission filter pair; a luminometric filter has no excitation side (0).
    /// Scaling factors are held multiplied by 1,000,000.
    /// </summary>
    public class FilterPair
    {
        public int ExcitationPosition { get; set; }

        public int ExcitationWavelength { get; set; }

        public int EmissionPosition { get; set; }

        public int EmissionWavelength { get; set; }

        public decimal ScalingFactorNormal { get; set; }

        public decimal ScalingFactorSmall { get; set; }

        public DateTime InstallationDate { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// One filter in a wheel.
    /// </summary>
    public class Filter
    {
        public int Position { get; set; }

        public int Wavelength { get; set; }

        public int? Bandwidth { get; set; }

        public string Name { get; set; }
    }

    public class DispenserParameters
    {
        public DispenserParameters(uint dispenser, uint primeVolume, uint emptyVolume, uint pullbackVolume, uint primeSpeed,
            uint dispenseSpeed, uint syringeSize, uint tipSize, InstrumentTipPosition tipPosition, uint dispenseOffset,
            DateTime installationDate)
        {
            Dispenser = dispenser;
            PrimeVolume = primeVolume;
            EmptyVolume = emptyVolume;
            PullbackVolume = pullbackVolume;
            PrimeSpeed = primeSpeed;
            DispenseSpeed = dispenseSpeed;
            SyringeSize = syringeSize;
            TipSize = tipSize;
            TipPosition = tipPosition;
            DispenseOffset = dispenseOffset;
            InstallationDate = installationDate;
        }

        public uint Dispenser { get; private set; }

        public uint PrimeVolume { get; private set; }

        public uint EmptyVolume { get; private set; }

        public uint PullbackVolume { get; private set; }

        public uint PrimeSpeed { get; private set; }

        public uint DispenseSpeed { get; private set; }

        public uint SyringeSize { get; private set; }

        public uint TipSize { get; private set; }

        public InstrumentTipPosition TipPosition { get; private set; }

        public uint DispenseOffset { get; private set; }

        public DateTime InstallationDate { get; private set; }
    }

    /// <summary>
    /// Answers what an instrument family can do; the family gives its limits, this base reads the
    /// instrument's dispensers and filters.
    /// </summary>
    public abstract class InstrumentCapabilityBase
    {
        protected InstrumentCapabilityBase(Instrument instrument)
        {
            Instrument = instrument;
        }

        protected Instrument Instrument { get; private set; }

        public abstract bool IsFilterMeasurementCapability { get; }

        public abstract bool IsMultipointMeasurementCapability { get; }

        public abstract bool IsMultipointSelectedByDefault { get; }

        public abstract bool GetMonitoringTemperatureCentiCelsiusLimits(out int defaultValue, out int min, out int max);

        public abstract IList<uint> GetDispencerSyringeSizes();

        public abstract IList<uint> GetDispencerPullbackVolumes(uint syringeSize);

        public abstract uint GetDefaultPullbackVolume(uint syringeSize);

        public abstract bool GetDispenserPrimingVolumeRange(out uint min, out uint max, out uint stepSize, out uint defaultValue, bool prime);

        public abstract bool GetDispensingVolumeRangeFromSyringeSize(int syringeSize, out int min, out int max);

        public abstract int? GetFilterDefaultBandwidth();

        public abstract int GetFilterDefaultWavelength();

        public abstract Range<int> GetFilterBandwidthRange();

        public abstract Range<int> GetFilterWavelengthRange();

        public abstract Range<decimal> GetScalingFactorRange();

        public abstract IEnumerable<FilterTechnologyTypes> GetFilterTechnologies();

        public abstract FilterTechnologyTypes GetDefaultFilterTechnology();

        public abstract int GetFilterNameMaximumLength();

        public abstract string GetInstrumentStringValidationRegexp();

        public abstract int? GetDefaultMeasurementOrder();

        public abstract bool GetDispenserPositionLabels(out string f1, out string l1, out string l2);

        public abstract IList<DispenserTipPosition> GetAvailableDispenserPositions(int dispenser);

        public abstract bool GetShakeTimingMaximumValues(out TimeSpan durationMax, out TimeSpan onTimeMax, out TimeSpan offTimeMax);

        public abstract string GetErrorMessage(int errorCode, bool isError, bool isWarning, bool prefix = true);

        /// <summary>
        /// The installed dispenser with that number, or null.
        /// </summary>
        public DispenserParameters GetDispenserParameters(uint dispenser)
        {
            return Instrument.Dispensers.FirstOrDefault(d => d.Dispenser == dispenser);
        }

        /// <summary>
        /// The volume range of the installed dispenser's syringe; false when no such dispenser is
        /// installed.
        /// </summary>
        public bool GetDispensingVolumeRange(int dispenser, out int min, out int max)
        {
            var parameters = GetDispenserParameters((uint)dispenser);
            if (parameters == null)
            {
                min = max = 0;
                return false;
            }

            return GetDispensingVolumeRangeFromSyringeSize((int)parameters.SyringeSize, out min, out max);
        }

        public IEnumerable<FilterPair> GetFilterPairs(InstrumentModuleType moduleType)
        {
            return Instrument.GetFilterPairs(moduleType);
        }

        /// <summary>
        /// The filters of one wheel of a module, read from its filter pairs, each position once.
        /// </summary>
        public IEnumerable<Filter> GetFilters(InstrumentModuleType moduleType, FilterContainerType container)
        {
            bool emission = container == FilterContainerType.EmissionWheel;
            return GetFilterPairs(moduleType)
                .Select(p => new Filter
                {
                    Position = emission ? p.EmissionPosition : p.ExcitationPosition,
                    Wavelength = emission ? p.EmissionWavelength : p.ExcitationWavelength,
                    Name = p.Name
                })
                .Where(f => f.Position != 0)
                .GroupBy(f => f.Position)
                .Select(g => g.First());
        }
    }
}
