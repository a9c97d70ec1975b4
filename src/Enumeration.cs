/*
 * Declares four enumerations naming instrument kinds, non-volatile setting kinds,
 * parameter-setting kinds and step events; they contain no logic and share no state.
 */
namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    public enum InstrumentType
    {
        BasicSuppliance = 0,
        Dispenser = 1,
        Pipettor = 2,
        Washer = 3,
        ReaderImager = 4,
        Shaker = 5,
        Stacker = 6,
        Hotel = 7,
        Incubator = 8,
        LidHander = 9,
        Sealer = 10,
        Peeler = 11,
        Piercer = 12,
        CapperDecapper = 13,
        CodeReader = 14,
        CodeLabeler = 15,
        RFIDReaderWriter = 16,
        Centrifuge = 17,
        ConveyorBelt = 18,
        Robot = 19,
        HeatingCoolingUnit = 20,
        AnalyticalInstrument = 21,
        SyringePump = 22,
        Valve = 23,
        Evaporator = 24,
        Balance = 25,
        PumpLiquid = 26,
        VacuumPump = 27,
        AcousticDispenser = 28,
        TubePicherPuncher = 29,
        PCRCycler = 30,
        Camera = 31,
        /// <summary>
        /// Numbering jumps from 31 to 901 and later to 1000, so an integer in those gaps cast to
        /// InstrumentType gives a value with no named member.
        /// </summary>
        DigitalIO = 901,
        AnalogIO = 902,
        MotorController = 903,
        Custom = 1000
    }

    public enum NonVolatileSettingType
    {
        None = 0,                    // Not a file.
        Filter = 1,                  // Filter file.
        DispenserParameter = 2,      // Dispenser Parameter
        DispenserModule = 3,         // Dispenser module
        /// <summary>
        /// End has the highest value, one above DispenserModule.
        /// </summary>
        End = 4
    }

    public enum SetParametersType
    {
        None = 0x0000,
        IncubatorSetTemperature = 0x0001,
        Dispensers = 0x0002
    }

    public enum StepEvent
    {
        /// <summary>
        /// These members get implicit values 0 to 3 in declaration order, so inserting or
        /// reordering members changes their numeric values.
        /// </summary>
        None,
        StepStarted,
        StepEnded,
        IterationChanged
    }
}
