using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
  /// <summary>
  /// <see cref="IProtocolCapabilityKnowledge"/> for Ascent
  /// </summary>
  public class ProtocolCapabilityKnowledge : IProtocolCapabilityKnowledge
  {
    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.PrecisionMeasurementModeType"/>
    /// </summary>
    public PrecisionMeasurementModeType PrecisionMeasurementModeType
    {
      get
      {
        return PrecisionMeasurementModeType.Disabled;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsExecutionOrderAdjustable"/>
    /// </summary>
    public bool IsExecutionOrderAdjustable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsSettleDelaySelectable"/>
    /// </summary>
    public bool IsSettleDelaySelectable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsWellIntervalAdjustable"/>
    /// </summary>
    public bool IsWellIntervalAdjustable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsShakeEndTimeModifyVisible"/>
    /// </summary>
    public bool IsShakeEndTimeModifyVisible
    {
      get { return false; }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.WellIntervalMsMin"/>
    /// </summary>
    public int WellIntervalMsMin
    {
      get
      {
        // Well interval ranges from 10 to 60000 ms in steps of 10; the default sits at the
        // minimum.
        return CommonConst.MINIMUM_WELL_INTERVAL_MILLISECONDS;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.WellIntervalMsMax"/>
    /// </summary>
    public int WellIntervalMsMax
    {
      get
      {
        return CommonConst.MAXIMUM_WELL_INTERVAL_MILLISECONDS;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.WellIntervalMsDefault"/>
    /// </summary>
    public int WellIntervalMsDefault
    {
      get
      {
        return CommonConst.DEFAULT_WELL_INTERVAL_MILLISECONDS;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.WellIntervalMsStep"/>
    /// </summary>
    public int WellIntervalMsStep
    {
      get
      {
        return CommonConst.WELL_INTERVAL_STEP_MILLISECONDS;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsSamplingTimeAdjustable"/>
    /// </summary>
    public bool IsSamplingTimeAdjustable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsMeasurementIntervalAdjustable"/>
    /// </summary>
    public bool IsMeasurementIntervalAdjustable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsDynamicRangeAdjustable"/>
    /// </summary>
    public bool IsDynamicRangeAdjustable
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsLagTimeAdjustable"/>
    /// </summary>
    public bool IsLagTimeAdjustable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsGasAtmosphereCheckSelectable"/>
    /// </summary>
    public bool IsGasAtmosphereCheckSelectable
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.AreShakeSpeedPresetsAvailable"/>
    /// </summary>
    public bool AreShakeSpeedPresetsAvailable
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsShakeFrequencySelectable"/>
    /// </summary>
    public bool IsShakeFrequencySelectable
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.AvailableShakeSpeedsRpm"/>
    /// </summary>
    public IList<int> AvailableShakeSpeedsRpm
    {
      get
      {
        // A new list is built on every read, so changes made by a caller do not alter the shared
        // constant.
        return CommonConst.AllowedShakeFrequenciesRPM_UI.ToList();
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.DefaultShakeSpeedRPM"/>
    /// </summary>
    public int DefaultShakeSpeedRPM
    {
      get
      {
        // The default speed is meant to be one of the frequencies in AvailableShakeSpeedsRpm.
        return CommonConst.DEFAULT_SHAKING_FREQUENCY_RPM;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsShakingForceSelectable"/>
    /// </summary>
    public bool IsShakingForceSelectable
    {
      get
      {
        // Force and frequency are alternative ways of choosing the shaking; they are not applied
        // together.
        return true; // Can only act as a alternative to speed frequency.
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.DefaultShakingForce"/>
    /// </summary>
    public int DefaultShakingForce
    {
      get
      {
        // Force level 2 corresponds to 1200 RPM, not to the 600 RPM default speed.
        return 2; // 1200 RPM
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsMeasurementGroupSizeSelectable"/>
    /// </summary>
    public bool IsMeasurementGroupSizeSelectable
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsSmallerApertureSelectable"/>
    /// </summary>
    public bool IsSmallerApertureSelectable
    {
      get { return false; }
    }   

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.WellMaxFillLimit"/>
    /// </summary>
    public uint WellMaxFillLimit
    {
      get
      {
        // The upper limit for filling a well.
        return CommonConst.DISPENSING_WELL_VOLUME_LIMIT_PERCENT;
      }
    }

    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsFilterPairs"/>
    /// </summary>
    public bool IsFilterPairs
    {
      get { return true; }
    }
    
    /// <summary>
    /// <see cref="IProtocolCapabilityKnowledge.IsPathLengthCorrectionSelectable"/>
    /// </summary>    
    public bool IsPathLengthCorrectionSelectable(IProtocolStep step)
    {
      // No step type allows path length correction on this model.
      return false;
    }
  }
}
