/*
 * Builds a new protocol step with default settings for the requested step type. Shake, kinetic
 * loop, luminometric, well loop and dispense steps are built here, each with a fresh Guid and
 * defaults from CommonConst. Any other type is handed to the base creator. Whatever step results,
 * a measurement step is switched to single-point measurement before it is returned, so
 * base-created steps get that change too.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    public class DomainStepCreator : Reader.Domain.DomainStepCreator
    {
        /// <summary>
        /// defaultAreaSelection is only passed on to the base creator. measureGroupSize is used
        /// only by the luminometric step and the base call; name is copied into every step built
        /// here.
        /// </summary>
        public override ProtocolStep CreateProtocolStep(StepType protocolStepType, IEnumerable<WellLocation> defaultAreaSelection, string name = null, int measureGroupSize = 1)
        {
            ProtocolStep ps;
            switch (protocolStepType)
            {
                case StepType.Shake:
                    var shakeStep = new ShakeStep()
                    {
                        Id = Guid.NewGuid(),
                        Name = name,
                        ShakeDuration = CommonConst.SHAKE_DURATION_DEFAULT,
                        OnTime = CommonConst.SHAKE_ON_TIME_DEFAULT,
                        OffTime = CommonConst.SHAKE_OFF_TIME_DEFAULT,
                        ShakeType = ShakeType.Orbital,
                        ShakeEnd = ShakeEndType.StopShaking,
                        Frequency = CommonConst.DEFAULT_SHAKING_FREQUENCY_RPM,
                        Force = ShakingForce.Fast,
                    };

                    ps = shakeStep;
                    break;

                case StepType.Kinetic:
                    var kStep = new KineticLoopStep()
                    {
                        Id = Guid.NewGuid(),
                        Name = name,
                        LoopCount = CommonConst.DEFAULT_KINETIC_LOOP_COUNT,
                        IterationInterval = CommonConst.DEFAULT_KINETIC_INTERVAL,
                        TotalDuration = CommonConst.DEFAULT_KINETIC_DURATION,
                        ShakeFrequency = CommonConst.DEFAULT_SHAKING_FREQUENCY_RPM,
                        ShakeForce = ShakingForce.Fast,
                        ShakeOnTime = CommonConst.SHAKE_ON_TIME_DEFAULT,
                        ShakeOffTime = CommonConst.SHAKE_OFF_TIME_DEFAULT,
                    };

                    ps = kStep;
                    break;

                case StepType.Luminometric:
                    // The group size comes from the caller, while KineticCount is fixed at 1 and
                    // the normal sampling time default is used.
                    var lStep = new LuminometricMeasurementStep()
                    {
                        Id = Guid.NewGuid(),
                        Name = name,
                        MeasureGroupSize = measureGroupSize,
                        KineticCount = 1,
                        Normal = true,
                        SamplingTime = CommonConst.LUMINOMETRIC_NORMAL_SAMPLING_TIME_DEFAULT
                    };
                    ps = lStep;
                    break;

                case StepType.WellLoop:
                    var wlStep = new WellLoopStep()
                    {
                        Id = Guid.NewGuid(),
                        Name = name,
                        WellCount = 1
                    };
                    ps = wlStep;
                    break;

                case StepType.Dispense:
                    // Defaults to dispenser 1 at FAST speed. DispensingSpeedCalculator maps FAST
                    // to the medium dispensing speed constant, and only for the 1000 syringe size.
                    // The default volume constant is cast to int for Volume.
                    var dStep = new DispenseStep()
                    {
                        Id = Guid.NewGuid(),
                        Name = name,
                        Dispenser = 1,
                        Volume = (int)CommonConst.DISPENSING_VOLUME_DEFAULT_MICROLITER,
                        PrimeTip = false,
                        MeasurementIteration = 1,
                        Position = DispenserTipPosition.Center,
                        SelectedSpeed = DispensingSpeedSelection.FAST
                    };

                    ps = dStep;
                    break;

                default:
                    // The base call receives the same arguments, so unknown types keep the
                    // caller's name and group size.
                    ps = base.CreateProtocolStep(protocolStepType, defaultAreaSelection, name, measureGroupSize);
                    break;
            }

            // The as cast yields null for any step not derived from MeasurementStep, which leaves
            // such steps unchanged.
            var mStep = ps as MeasurementStep;
            if (mStep != null)
            {
                mStep.SetSinglePointMeasurement();
            }

            return ps;
        }
    }
}
