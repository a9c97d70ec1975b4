using System;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    /// <summary>
    /// class to convert dispenser speed selection to the corresponding values in steps/sec and steps/sec2
    /// </summary>
    public static class DispensingSpeedCalculator
    {
        /// <summary>
        /// converts the corresponding dispenser speed selection to values in steps/sec and steps/sec2
        /// </summary>
        /// <param name="speed">dispenssing speed selection</param>
        /// <param name="syringeSize">syringe size</param>
        /// <param name="slope">acceleration (steps/sec2)</param>
        /// <param name="startSpeed">start speed (steps/sec)</param>
        /// <param name="topSpeed">top speed (steps/sec)</param>
        /// <param name="aspirateSpeed">aspirate speed (steps/sec)</param>
        /// <param name="cutoffSpeed">cutoff speed (steps/sec)</param>
        public static void GetSpeed(DispensingSpeedSelection speed, uint syringeSize,
            out uint slope, out uint startSpeed, out uint topSpeed, out uint aspirateSpeed, out uint cutoffSpeed)
        {
            // values from Luminoskan/Fluoroskan firmware code
            slope = CommonConst.DISPENSER_SLOPE; //acceleration
            // Start speed is fixed at 1000 steps/s for every selection, so SLOW (580 steps/s top
            // speed) has a top speed below its start speed.
            startSpeed = CommonConst.DISPENSER_START_SPEED;
            // Throws for any syringe size other than 1000 or any selection without a mapped value,
            // so no out value is usable after a failure.
            topSpeed = ConvertSelectionToStepsPerSecond(speed, syringeSize);
            aspirateSpeed = GetAspirateSpeed(syringeSize);
            // The cutoff speed does not depend on speed or syringe size.
            cutoffSpeed = CommonConst.CUTOFF_SPEED;
        }

        /// <summary>
        /// returns the aspiration speeds based on the syringe size
        /// </summary>
        /// <param name="syringeSize">syringe size</param>
        /// <returns>aspiration speed in steps/s</returns>
        public static uint GetAspirateSpeed(uint syringeSize)
        {
            // Only the 1000 syringe is supported; any other size throws instead of returning a
            // default rate.
            if (syringeSize == CommonConst.SYRINGE_1000)
            {
                return CommonConst.ASPIRATE_SPEED_SYRINGE_1000;
            }

            throw new Exception(string.Format("Invalid syringe size {0}", syringeSize));
        }

        /// <summary>
        /// convert the dispenser speed selection to the corresponding value in steps/sec
        /// </summary>
        /// <param name="speed">dispensing speed selection</param>
        /// <param name="syringeSize">syringe size</param>
        /// <returns>speed in steps/sec</returns>
        public static uint ConvertSelectionToStepsPerSecond(DispensingSpeedSelection speed, uint syringeSize)
        {
            // Zero doubles as the "not mapped" marker, so a selection missing from the switch
            // falls through to the invalid-combination exception below.
            uint uiSpeed = 0;
            if (syringeSize == CommonConst.SYRINGE_1000)
            {
                // Rates are multiples of 580: MEDIUM is 2x, FAST 4x, FASTER 7x and FASTEST 10x
                // (5800 steps/s).
                switch (speed)
                {
                    case DispensingSpeedSelection.SLOW:
                        uiSpeed = CommonConst.DISPENSING_SPEED_SYRINGE_1000_TIP_40_LOW;
                        break;
                    case DispensingSpeedSelection.MEDIUM:
                        uiSpeed = CommonConst.DISPENSING_SPEED_SYRINGE_1000_TIP_40_MEDIUM_LOW;
                        break;
                    case DispensingSpeedSelection.FAST:
                        uiSpeed = CommonConst.DISPENSING_SPEED_SYRINGE_1000_TIP_40_MEDIUM;
                        break;
                    case DispensingSpeedSelection.FASTER:
                        uiSpeed = CommonConst.DISPENSING_SPEED_SYRINGE_1000_TIP_40_MEDIUM_HIGH;
                        break;
                    case DispensingSpeedSelection.FASTEST:
                        uiSpeed = CommonConst.DISPENSING_SPEED_SYRINGE_1000_TIP_40_HIGH;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // The syringe size is checked before the speed, so an unsupported size reports the
                // size error even when the speed is also invalid.
                throw new Exception(string.Format("Invalid syringe size {0}", syringeSize));
            }

            if (uiSpeed == 0)
            {
                throw new Exception(string.Format("Invalid speed {0} syringe size {1} combination",
                    speed.ToString(),
                    syringeSize));
            }

            return uiSpeed;
        }
    }
}
