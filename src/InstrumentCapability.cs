/*
 * Reports fixed Ascent hardware limits and defaults through the InstrumentCapabilityBase
 * overrides: filter and multipoint support, monitoring temperature, dispenser syringe, pullback,
 * priming and dispensing volumes, filter, scaling and shaking ranges. Most values come from
 * CommonConst, and a few are literals written in this class. SYRINGE_1000 is the only known
 * syringe size. The pullback methods throw for any other size, while the dispensing range method
 * returns false with zero bounds. The other out-parameter methods always fill every output and
 * return true.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
  /// <summary>
  /// <see cref="InstrumentCapabilityBase"/> for Ascent
  /// </summary>
  public class InstrumentCapability : InstrumentCapabilityBase
  {
    /// <summary>
    /// Creates a new instance of the <see cref="InstrumentCapability"/> class.
    /// </summary>
    public InstrumentCapability(Instrument instrument) : base(instrument) { }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.IsFilterMeasurementCapability"/>
    /// </summary>
    public override bool IsFilterMeasurementCapability { get { return true; } }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.IsMultipointMeasurementCapability"/>
    /// </summary>
    public override bool IsMultipointMeasurementCapability { get { return true; } }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.IsMultipointSelectedByDefault"/>
    /// </summary>
    public override bool IsMultipointSelectedByDefault { get { return false; } }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetMonitoringTemperatureCentiCelsiusLimits"/>
    /// </summary>
    public override bool GetMonitoringTemperatureCentiCelsiusLimits(out int defaultValue, out int min, out int max)
    {
      // All three limits are taken from CommonConst, and the method always returns true, so
      // callers always receive limits from this class.
      defaultValue = CommonConst.DEFAULT_MONITORING_TEMPERATURE_CENTICELSIUS;
      min = CommonConst.MINIMUM_MONITORING_TEMPERATURE_CENTICELSIUS;
      max = CommonConst.MAXIMUM_MONITORING_TEMPERATURE_CENTICELSIUS;
      return true;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDispencerSyringeSizes"/>
    /// </summary>
    public override IList<uint> GetDispencerSyringeSizes()
    {
      // A single-entry list; SYRINGE_1000 is the only size the other syringe methods accept.
      return new List<uint> { CommonConst.SYRINGE_1000 };
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDispencerPullbackVolumes"/>
    /// </summary>
    public override IList<uint> GetDispencerPullbackVolumes(uint syringeSize)
    {
      switch (syringeSize)
      {
        case CommonConst.SYRINGE_1000:
          // Eleven selectable values, 0 through 10 in steps of one; the default of 2 from
          // GetDefaultPullbackVolume lies within this list.
          return new List<uint> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
      }

      // Any size other than SYRINGE_1000 falls out of the switch and reaches this throw, so
      // callers should pass a size taken from GetDispencerSyringeSizes.
      throw new System.Exception("Device doesn't support syringe size " + syringeSize);
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDefaultPullbackVolume"/>
    /// </summary>
    public override uint GetDefaultPullbackVolume(uint syringeSize)
    {
      switch (syringeSize)
      {
        case CommonConst.SYRINGE_1000:
          return 2;
      }

      // Same rule as the pullback list: an unknown size throws instead of returning a default.
      throw new System.Exception("Device doesn't support syringe size " + syringeSize);
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDispenserPrimingVolumeRange"/>
    /// </summary>
    public override bool GetDispenserPrimingVolumeRange(out uint min, out uint max, out uint stepSize, out uint defaultValue, bool prime)
    {
      min = CommonConst.PRIMING_VOLUME_MIN_MICROLITER;
      max = CommonConst.PRIMING_VOLUME_MAX_MICROLITER;
      // Only the default depends on prime: true selects the priming default and false the emptying
      // default, while min, max and step are shared by both.
      defaultValue = prime ? CommonConst.PRIMING_VOLUME_DEFAULT_MICROLITER : CommonConst.EMPTY_VOLUME_DEFAULT_MICROLITER;
      stepSize = CommonConst.PRIMING_VOLUME_INCREMENT;
      return true;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDispensingVolumeRangeFromSyringeSize"/>
    /// </summary>
    public override bool GetDispensingVolumeRangeFromSyringeSize(int syringeSize, out int min, out int max)
    {
      bool res = false;
      // The size arrives as int, while the other syringe methods take uint; an unknown size
      // returns false instead of throwing.
      if (syringeSize == CommonConst.SYRINGE_1000)
      {
        min = (int)CommonConst.DISPENSING_VOLUME_SYRINGE_1_MIN_MICROLITER;
        max = (int)CommonConst.DISPENSING_VOLUME_SYRINGE_1_MAX_MICROLITER; // Actual max 990µl for 1ml car.
        res = true;
      }
      else
      {
        // C# requires every out parameter to be assigned on each path, so the unsupported branch
        // still sets both bounds to 0.
        min = max = 0;
      }

      return res;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetFilterDefaultBandwidth"/>
    /// </summary>
    public override int? GetFilterDefaultBandwidth()
    {
      // Declared nullable, but this override always returns a value.
      return (int)CommonConst.DEFAULT_FILTER_BANDWIDTH;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetFilterDefaultWavelength"/>
    /// </summary>
    public override int GetFilterDefaultWavelength()
    {
      return (int)CommonConst.DEFAULT_FILTER_WAVELENGTH;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetFilterBandwidthRange"/>
    /// </summary>
    public override Range<int> GetFilterBandwidthRange()
    {
      return new Range<int>((int)CommonConst.MINIMUM_FILTER_BANDWIDTH, (int)CommonConst.MAXIMUM_FILTER_BANDWIDTH); // Device supports 1 - 9.99nm
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetFilterWavelengthRange"/>
    /// </summary>
    public override Range<int> GetFilterWavelengthRange()
    {
      // Literal bounds rather than CommonConst values, so changing the range means editing this
      // line.
      return new Range<int>(360, 670);
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetScalingFactorRange"/>
    /// </summary>
    public override Range<decimal> GetScalingFactorRange()
    {
      return new Range<decimal>(CommonConst.SCALING_FACTOR_MIN, CommonConst.SCALING_FACTOR_MAX);
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetFilterTechnologies"/>
    /// </summary>
    public override IEnumerable<FilterTechnologyTypes> GetFilterTechnologies()
    {
      return new List<FilterTechnologyTypes> { FilterTechnologyTypes.MonochromatorGrating };
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDefaultFilterTechnology"/>
    /// </summary>
    public override FilterTechnologyTypes GetDefaultFilterTechnology()
    {
      return FilterTechnologyTypes.MonochromatorGrating;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetFilterNameMaximumLength"/>
    /// </summary>
    public override int GetFilterNameMaximumLength()
    {
      return (int)CommonConst.MAXIMUM_FILTER_DESCRIPTION_LENGTH;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetInstrumentStringValidationRegexp"/>
    /// </summary>
    public override string GetInstrumentStringValidationRegexp()
    {
      // Accepts one or more characters from 0x20 to 0x7E, excluding 0x26. Because of the anchors
      // and +, every character must match and an empty string fails.
      return "^[\\x20-\\x25\\x27-\\x7E]+$";
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDefaultMeasurementOrder"/>
    /// </summary>
    public override int? GetDefaultMeasurementOrder()
    {
      // Declared nullable, but this override always returns 3.
      return 3;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetDispenserPositionLabels"/>
    /// </summary>
    public override bool GetDispenserPositionLabels(out string f1, out string l1, out string l2)
    {
      // Each label is a fixed one-letter string, and the method always returns true.
      f1 = "Y";
      l1 = "X";
      l2 = "M";
      return true;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetAvailableDispenserPositions"/>
    /// </summary>
    public override IList<DispenserTipPosition> GetAvailableDispenserPositions(int dispenser)
    {
      // The dispenser argument is not used, so every dispenser gets the same three positions in
      // this order.
      return new List<DispenserTipPosition>
      {
        DispenserTipPosition.MiddleTop,       // within 0.89 - 1.5mm       
        DispenserTipPosition.LeftBottom,      // within 0.6  - 0.89        
        DispenserTipPosition.RightBottom,     // within 0    - 0.6 
      };
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetShakeTimingMaximumValues"/>
    /// </summary>
    public override bool GetShakeTimingMaximumValues(out System.TimeSpan durationMax, out System.TimeSpan onTimeMax, out System.TimeSpan offTimeMax)
    {
      durationMax = CommonConst.SHAKE_DURATION_MAX;
      onTimeMax = CommonConst.SHAKE_ON_TIME_MAX;
      offTimeMax = CommonConst.SHAKE_OFF_TIME_MAX;
      return true;
    }

    /// <summary>
    /// <see cref="InstrumentCapabilityBase.GetErrorMessage"/>
    /// </summary>
    public override string GetErrorMessage(int errorCode, bool isError, bool isWarning, bool prefix = true)
    {
        // Only errorCode shapes the text; isError, isWarning and prefix are ignored, so the same
        // code always yields the same reply string.
        return ReturnCodes.GetReplyString(errorCode);
    }
  }
}
