using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    /// <summary>
    /// Picks shaking amplitudes from per-plate tables keyed by speed in RPM, each entry holding
    /// three nullable amplitudes where null means that force is not offered at that speed.
    /// </summary>
    public static class ShakeAmplitudeCalculator
    {
        /// <summary>
        /// Verifies whether we should enable the selectability of Low, Medium, and High options for the Shake Force per the combination of wells count and shaking RPM. 
        /// </summary>
        /// <param name="numberOfWells">Number of wells in plate.</param>
        /// <param name="frequencyRPM">RPM frequency.</param>
        /// <param name="isLowSelectable">GetAvailableShakeForceSelections for Low option</param>
        /// <param name="isMediumSelectable">GetAvailableShakeForceSelections for Medium option</param>
        /// <param name="isHighSelectable">GetAvailableShakeForceSelections for High option</param>
        /// <returns>Flag verifies whether the method has verified the selectability of Low, Medium, and High options successfully.</returns>
        public static bool GetAvailableShakeForceSelections(int numberOfWells, int frequencyRPM,
                                                            out bool isLowSelectable, out bool isMediumSelectable, out bool isHighSelectable)
        {
            // All three outputs are cleared on failure, so callers can read them without checking
            // the result first.
            int? low;
            int? medium;
            int? high;
            // Fails when the well count has no table or the speed is not a key in it.
            if (GetShakeAmplitudes(numberOfWells, frequencyRPM, out low, out medium, out high))
            {
                // A force is selectable only when its table entry has an amplitude.
                isLowSelectable = low != null;
                isMediumSelectable = medium != null;
                isHighSelectable = high != null;
                return true;
            }
            isHighSelectable = false;
            isMediumSelectable = false;
            isLowSelectable = false;
            return false;
        }

        /// <summary>
        /// Gets the Shake Amplitude per the combination of wells count, shaking RPM frequency, and shake force.    
        /// </summary>
        /// <param name="numberOfWells">Number of wells in plate.</param>
        /// <param name="frequencyRPM">RPM frequency</param>
        /// <param name="force">Shake Force selection (low/medium/high).</param>
        /// <returns>Amplitude.</returns>
        public static int? GetShakeAmplitude(int numberOfWells, int frequencyRPM, ShakingForce force)
        {
            // Returns null when the well count or speed has no table entry, when the force has no
            // amplitude, or when the force is not one of the three handled values.
            int? low;
            int? medium;
            int? high;
            if (GetShakeAmplitudes(numberOfWells, frequencyRPM, out low, out medium, out high))
            {
                switch (force)
                {
                    case ShakingForce.High:
                        return high;
                    case ShakingForce.Medium:
                        return medium;
                    case ShakingForce.Low:
                        return low;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all available RPMs per the selected wells count and the force flag.
        /// </summary>
        /// <param name="numberOfWells">Number of wells in the plate.</param>
        /// <param name="force">nullable Shake Force.</param>
        /// <returns>A list of RPMs</returns>
        public static IList<int> GetAvailableShakeSpeedsRpm(int numberOfWells, ShakingForce? force)
        {
            // Returns an empty list when the well count has no table.
            var frequences = new List<int>();
            var frequencesAndAmplitudes = GetFrequencesAndAmplitudes(numberOfWells);
            if (frequencesAndAmplitudes == null)
            {
                return frequences;
            }
            // Speeds come out in ascending RPM order whatever the dictionary's own order is.
            foreach (var x in from x in frequencesAndAmplitudes
                              orderby x.Key
                              select x)
            {
                var amplitudeOptions = x.Value;
                // With no force given, a speed is listed if any of the three amplitudes exists.
                if (force != null)
                {
                    switch (force.Value)
                    {
                        case ShakingForce.High:
                            {
                                if (amplitudeOptions.Item1 != null)
                                {
                                    frequences.Add(x.Key);
                                }
                                break;
                            }

                        case ShakingForce.Medium:
                            {
                                if (amplitudeOptions.Item2 != null)
                                {
                                    frequences.Add(x.Key);
                                }
                                break;
                            }

                        case ShakingForce.Low:
                            {
                                if (amplitudeOptions.Item3 != null)
                                {
                                    frequences.Add(x.Key);
                                }
                                break;
                            }
                    }
                }
                else
                {
                    if ((amplitudeOptions.Item1 != null) || (amplitudeOptions.Item2 != null) || (amplitudeOptions.Item3 != null))
                    {
                        frequences.Add(x.Key);
                    }
                }
            }
            return frequences;
        }

        /// <summary>
        /// Gets Low, Medium, and High Amplitudes per the combination of wells count, and Shaking RPM frequency. 
        /// </summary>
        /// <param name="numberOfWells">Number of wells in plate.</param>
        /// <param name="frequencyRPM">RPM frequency</param>
        /// <param name="high">Amplitude of High Shake Force.</param>
        /// <param name="medium">Amplitude of Medium Shake Force.</param>
        /// <param name="low">Amplitude of Low Shake Force.</param>
        /// <returns>True if the method gets those amplitudes succefuly, otherwise returns false.</returns>
        private static bool GetShakeAmplitudes(int numberOfWells, int frequencyRPM,
                                               out int? low, out int? medium, out int? high)
        {
			// Outputs start as null so a failed lookup leaves no amplitude set.
			high = default(int?);
			medium = default(int?);
			low = default(int?);
            var frequencesAndAmplitudes = GetFrequencesAndAmplitudes(numberOfWells);
            Tuple<int?, int?, int?> amplitudes;
            // The null check covers well counts with no table; the speed must match a key exactly,
            // with no rounding to the nearest speed.
            if ((frequencesAndAmplitudes != null) && frequencesAndAmplitudes.TryGetValue(frequencyRPM, out amplitudes))
            {
                high = amplitudes.Item1;
                medium = amplitudes.Item2;
                low = amplitudes.Item3;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only 6, 12 and 24 wells have their own tables; any count of 48 or more shares one table,
        /// and every other count, including zero and negatives, gives null.
        /// </summary>
        private static Dictionary<int, Tuple<int?, int?, int?>> GetFrequencesAndAmplitudes(int numberOfWells)
        {
            switch (numberOfWells)
            {
                case 6:
                    return CommonConst.FrequencyRPM_AmplitudesMm_6_Well_Plate;
                case 12:
                    return CommonConst.FrequencyRPM_AmplitudesMm_12_Well_Plate;
                case 24:
                    return CommonConst.FrequencyRPM_AmplitudesMm_24_Well_Plate;
                default:
                    if (numberOfWells >= 48)
                    {
                        return CommonConst.FrequencyRPM_AmplitudesMm_48_WellsOrMore_Plate;
                    }
                    break;
            }
            return null;
        }
    }
}
