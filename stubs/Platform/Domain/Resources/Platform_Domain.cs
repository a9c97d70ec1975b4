// Stand-in for the platform's domain resources, which can't be had: plain texts.
namespace Brimerel.MIP.Platform.Domain.Resources
{
    public static class Platform_Domain
    {
        public const string InstrumentName_Fluoroskan = "Fluorometer";

        public const string InstrumentName_FluoroskanFL = "Fluorometer and luminometer";

        public const string InstrumentName_Luminoskan = "Luminometer";

        public const string RunLogError = "Error";

        public const string RunLogWarning = "Warning";
    }
}
