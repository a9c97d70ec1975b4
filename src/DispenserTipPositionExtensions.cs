using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    /// <summary>
    /// Maps a dispense step's tip position to the instrument's tip position.
    /// </summary>
    public static class DispenserTipPositionExtensions
    {
        /// <summary>
        /// Each position goes to the column its name starts with; the default Center is the middle
        /// tip.
        /// </summary>
        public static InstrumentTipPosition ConvertDispenserTipPositionToAscent(this DispenserTipPosition position)
        {
            switch (position)
            {
                case DispenserTipPosition.LeftBottom:
                    return InstrumentTipPosition.Left;
                case DispenserTipPosition.RightBottom:
                    return InstrumentTipPosition.Right;
                default:
                    return InstrumentTipPosition.Middle;
            }
        }
    }
}
