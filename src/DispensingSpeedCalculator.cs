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
            slope = 14; //acceleration
            // Start speed is fixed at 1000 steps/s for every selection, so SLOW (580 steps/s top
            // speed) has a top speed below its start speed.
            startSpeed = 1000;
            // Throws for any syringe size other than 1000 or any selection without a mapped value,
            // so no out value is usable after a failure.
            topSpeed = ConvertSelectionToStepsPerSecond(speed, syringeSize);
            aspirateSpeed = GetAspirateSpeed(syringeSize);
            // Cutoff speed is 2700 steps/s in decimal, kept as the hex literal; it does not depend
            // on speed or syringe size.
            cutoffSpeed = 0x00000a8c;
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
            if (syringeSize == 1000)
            {
                return 1500;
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
            if (syringeSize == 1000)
            {
                // Rates are multiples of 580: MEDIUM is 2x, FAST 4x, FASTER 7x and FASTEST 10x
                // (5800 steps/s).
                switch (speed)
                {
                    case DispensingSpeedSelection.SLOW:
                        uiSpeed = 580;
                        break;
                    case DispensingSpeedSelection.MEDIUM:
                        uiSpeed = 1160;
                        break;
                    case DispensingSpeedSelection.FAST:
                        uiSpeed = 2320;
                        break;
                    case DispensingSpeedSelection.FASTER:
                        uiSpeed = 4060;
                        break;
                    case DispensingSpeedSelection.FASTEST:
                        uiSpeed = 5800;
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
