using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    /// <summary>
    /// Contains iOs/MMR specific constants
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public static class CommonConst
    {
        #region SILA const
        /// <summary>
        /// Possible state change commands to indicate to SiLA device that measurement has finished (since actual SiLA command can be used normally only during "active" state)
        /// </summary>
        public const string SILAABORT = "Abort";
        /// <summary>
        /// The silado continue
        /// </summary>
        public const string SILADOCONTINUE = "DoContinue";
        /// <summary>
        /// The silaget device identification
        /// </summary>
        public const string SILAGETDEVICEIDENTIFICATION = "GetDeviceIdentification";
        /// <summary>
        /// The silaget status
        /// </summary>
        public const string SILAGETSTATUS = "GetStatus";
        /// <summary>
        /// The silainitialize
        /// </summary>
        public const string SILAINITIALIZE = "Initialize";
        /// <summary>
        /// The silalock device
        /// </summary>
        public const string SILALOCKDEVICE = "LockDevice";
        /// <summary>
        /// The silapause
        /// </summary>
        public const string SILAPAUSE = "Pause";
        /// <summary>
        /// The silareset
        /// </summary>
        public const string SILARESET = "Reset";
        /// <summary>
        /// The silaunlock device
        /// </summary>
        public const string SILAUNLOCKDEVICE = "UnlockDevice";
        /// <summary>
        /// The siladelay
        /// </summary>
        public const string SILADELAY = "Delay";
        /// <summary>
        /// The silaempty tubes
        /// </summary>
        public const string SILAEMPTYTUBES = "EmptyTubes";
        /// <summary>
        /// The silaexecute method
        /// </summary>
        public const string SILAEXECUTEMETHOD = "ExecuteMethod";
        /// <summary>
        /// The silaget configuration
        /// </summary>
        public const string SILAGETCONFIGURATION = "GetConfiguration";
        /// <summary>
        /// The silaget parameters
        /// </summary>
        public const string SILAGETPARAMETERS = "GetParameters";
        /// <summary>
        /// The silaprepare for input
        /// </summary>
        public const string SILAPREPAREFORINPUT = "PrepareForInput";
        /// <summary>
        /// The silaprepare for output
        /// </summary>
        public const string SILAPREPAREFOROUTPUT = "PrepareForOutput";
        /// <summary>
        /// The silaprime
        /// </summary>
        public const string SILAPRIME = "Prime";
        /// <summary>
        /// The silaset configuration
        /// </summary>
        public const string SILASETCONFIGURATION = "SetConfiguration";
        /// <summary>
        /// The silaset parameters
        /// </summary>
        public const string SILASETPARAMETERS = "SetParameters";
        /// <summary>
        /// The silaupload method
        /// </summary>
        public const string SILAUPLOADMETHOD = "UploadMethod";
        /// <summary>
        /// The silaget instrument report
        /// </summary>
        public const string SILAGETINSTRUMENTREPORT = "GetInstrumentReport";
        /// <summary>
        /// The silaset temperature
        /// </summary>
        public const string SILASETTEMPERATURE = "SetTemperature";
        /// <summary>
        /// The silaget temperature
        /// </summary>
        public const string SILAGETTEMPERATURE = "GetTemperature";
        /// <summary>
        /// The silaparam lock identifier
        /// </summary>
        public const string SILAPARAMLOCKID = "lockId";
        /// <summary>
        /// The silaparam lock timeout
        /// </summary>
        public const string SILAPARAMLOCKTIMEOUT = "lockTimeout";
        /// <summary>
        /// The silaparam event receiver URI
        /// </summary>
        public const string SILAPARAMEVENTRECEIVERURI = "eventReceiverURI";
        /// <summary>
        /// The silaparam PMS identifier
        /// </summary>
        public const string SILAPARAMPMSID = "PMSId";
        /// <summary>
        /// The silaparam configuration level
        /// </summary>
        public const string SILAPARAMCONFIGLEVEL = "configLevel";
        /// <summary>
        /// The silaparam password
        /// </summary>
        public const string SILAPARAMPASSWORD = "password";
        /// <summary>
        /// The silaparam device identifier
        /// </summary>
        public const string SILAPARAMDEVICEID = "deviceId";
        /// <summary>
        /// The silaparam state
        /// </summary>
        public const string SILAPARAMSTATE = "state";
        /// <summary>
        /// The silaparam sub states
        /// </summary>
        public const string SILAPARAMSUBSTATES = "subStates";

        /// <summary>
        /// The silaparam locked
        /// </summary>
        public const string SILAPARAMLOCKED = "locked";
        /// <summary>
        /// The silaparam current time
        /// </summary>
        public const string SILAPARAMCURRENTTIME = "currentTime";
        /// <summary>
        /// The silaparam error handling timeout
        /// </summary>
        public const string SILAPARAMERRORHANDLINGTIMEOUT = "errorHandlingTimeout";
        /// <summary>
        /// The silaparam simulation mode
        /// </summary>
        public const string SILAPARAMSIMULATIONMODE = "simulationMode";
        /// <summary>
        /// The silaparam duration
        /// </summary>
        public const string SILAPARAMDURATION = "duration";

        /// <summary>
        /// The silaparam parameters XML
        /// </summary>
        public const string SILAPARAMPARAMSXML = "paramsXML";
        /// <summary>
        /// The silaparam position
        /// </summary>
        public const string SILAPARAMPOSITION = "position";
        /// <summary>
        /// The silaparam priority
        /// </summary>
        public const string SILAPARAMPRIORITY = "priority";
        /// <summary>
        /// The silaparam request key.
        /// </summary>
        public const string SILAPARAMREQUESTID = "requestId";
        /// <summary>
        /// The silaparam index
        /// </summary>
        public const string SILAPARAMINDEX = "index";
        /// <summary>
        /// The silaparam filename
        /// </summary>
        public const string SILAPARAMFILENAME = "filename";
        /// <summary>
        /// The silaparam import path
        /// </summary>
        public const string SILAPARAMIMPORTPATH = "importPath";
        /// <summary>
        /// The silaparam XML session
        /// </summary>
        public const string SILAPARAMXMLSESSION = "xmlSession";
        /// <summary>
        /// The silaparam configuration XML
        /// </summary>
        public const string SILAPARAMCONFIGXML = "configXML";
        /// <summary>
        /// The silaparam volume set point
        /// </summary>
        public const string SILAPARAMVOLUME = "volume";
        /// <summary>
        /// The silaparam liquid
        /// </summary>
        public const string SILAPARAMLIQUID = "liquid";
        /// <summary>
        /// The parameter device description.
        /// </summary>
        public const string SILAPARAMDEVICEDESCRIPTION = "deviceDescription";

        /// <summary>
        /// The silaparam method name
        /// </summary>
        public const string SILAPARAMMETHODNAME = "methodName";
        /// <summary>
        /// Sila specific date time format
        /// </summary>
        public const string DATETIME_FORMAT = "yyyy-MM-ddTHH:mm:ss";


        // 2019-11-26T09:11:36.713 etc.
        /// <summary>
        /// The date time format ascent timestamp
        /// </summary>
        public const string DATETIME_FORMAT_ASCENT_TIMESTAMP = "yyyy-MM-ddTHH:mm:ss.fff";


        /// <summary>
        /// The default monitoring temperature
        /// </summary>
        public const int DEFAULT_MONITORING_TEMPERATURE_CENTICELSIUS = 200;

        /// <summary>
        /// The minimum monitoring temperature centicelsius
        /// </summary>
        public const int MINIMUM_MONITORING_TEMPERATURE_CENTICELSIUS = 100;
        /// <summary>
        /// The maximum monitoring temperature centicelsius
        /// </summary>
        public const int MAXIMUM_MONITORING_TEMPERATURE_CENTICELSIUS = 450;



        /// <summary>
        /// The SiLA reset timeout counter.
        /// </summary>
        public const int SILA_RESET_TIMEOUT_COUNTER = 70;

        /// <summary>
        /// The SiLA reset wait timeout.
        /// The reset timeout counter 70 * reset wait timeout 500 = 35 seconds
        /// </summary>
        public const int SILA_RESET_WAIT_TIMEOUT = 500;


        #endregion

        #region Sila error codes/levels

        //String constants for Custom error codes
        // Driver ignores the custom codes and should be raised from top (for instance from MMR solution or PNA application)
        /// <summary>
        /// The custom error codes start
        /// </summary>
        public const int CUSTOM_ERROR_CODES_START = 1000;
        /// <summary>
        /// The first warning code
        /// </summary>
        public const int FIRST_WARNING_CODE = 1100;
        /// <summary>
        /// The timeout error code
        /// </summary>
        public const int TIMEOUT_ERROR_CODE = 14; //Will be raised from instrument and thus Driver does not handle it

        /// <summary>
        /// The sburgula buffer size.
        /// </summary>
        public const int SBURGULA_BUFFER_SIZE = 102400;


        /// <summary>
        /// The namespace
        /// </summary>
        public const string NAMESPACE = "http://sila-standard.org";

        #endregion //SiLA error codes/levels

        #region Instrument/experiment const settings

        /// <summary>
        /// The default measurement order
        /// </summary>
        public const MovementType DEFAULT_MEASUREMENT_ORDER = MovementType.ColumnWise;


        /// <summary>
        /// Maximum name length (incl. possible additional signs in instrument code)
        /// </summary>
        public const uint MAXIMUM_NAME_LENGTH = 20;


        /// <summary>
        /// Valid characters in instrument text fields.
        /// Explanation:
        /// ^ means beginning of text, $ end of text.
        /// [] Surround a set of characters. 
        /// \x means hex value that follows.
        /// Ascii 0x20 == 20h = space
        /// Ascii 0x25 == 25h = %
        /// Ascii 0x27 == 27h = '
        /// Ascii 0x7E == 7Eh = Tilde
        /// In plain language, any continuous stream of characters from ascii 20 to ascii 7E, leaving out 26 (&amp;)
        /// so the string given without begin/end markers is: [\x20-\x25\x27-\x7E]+   //The length is restricted in MAXIMUM_NAME_LENGTH
        /// </summary>
        public const string NAME_VALIDATION_REGEXP = @"^[\x20-\x25\x27-\x7E]+$";

        /// <summary>
        /// The instrument separator parms escape
        /// </summary>
        public const char INSTRUMENT_SEPARATOR_PARMS_ESCAPE = '&';
        /// <summary>
        /// The instrument separator parms character
        /// </summary>
        public const char INSTRUMENT_SEPARATOR_PARMS_CHAR = ' ';

        /// <summary>
        /// The minimum well interval milliseconds
        /// </summary>
        public const int MINIMUM_WELL_INTERVAL_MILLISECONDS = 10;

        /// <summary>
        /// The maximum well interval milliseconds
        /// </summary>
        public const int MAXIMUM_WELL_INTERVAL_MILLISECONDS = 60000;

        /// <summary>
        /// The default well interval milliseconds
        /// </summary>
        public const int DEFAULT_WELL_INTERVAL_MILLISECONDS = 10;


        /// <summary>
        /// The well interval step milliseconds
        /// </summary>
        public const int WELL_INTERVAL_STEP_MILLISECONDS = 10;

        /// <summary>
        /// The minimum well count
        /// </summary>
        public const int MINIMUM_WELL_COUNT = 1;


        /// <summary>
        /// Measurement time resolution means how instrument measurement start times are rounded. E.g. resolution 10 ms means that if measurement should start at time 3 ms, measurement starts actually at time 10ms (10ms is the closest measurable time (starting point) in steps of 10ms) This is now also used for general temporal resolution between steps and the step itself may round durations
        /// </summary>
        public const uint TIME_RESOLUTION_MS = 10;



        /// <summary>
        /// The default filter wavelength
        /// </summary>
        public const uint DEFAULT_FILTER_WAVELENGTH = 500;

        /// <summary>
        /// Movements of measurement step in kinetic loop: how many measurement series we allow in kinetic loop
        /// </summary>
        public const uint MEASUREMENT_STEP_MAX_AMOUNT_IN_KINETICLOOP = 1;


        /// <summary>
        /// The dispensing volume when syringe 1 mode active: is set to 80% of well maximum - maximum is set to 80% since if user wants more the use of pipetting functionality should be used instead of machine dispenser
        /// </summary>
        public const uint DISPENSING_WELL_VOLUME_LIMIT_PERCENT = 80;


        /// <summary>
        /// The dispensing volume syringe 1 minimum with new dispenser (prime volume must be at least four times the dispensing volume since two first dispensings are considered excess (and are removed in machine code):
        /// </summary>
        public const uint DISPENSING_VOLUME_SYRINGE_1_MIN_MICROLITER = 4;

        /// <summary>
        /// The dispensing volume syringe 1 maximum: Limits: dispense = prime - 5 (because of automatic over volume in two first dispensings) Dispense volume is removed from prime volume (dispensing volume is too big), if dispensing volume is still too big - at least AUTOCALC_MIN_PRIME_VOLUME the AUTOCALC_MIN_PRIME_VOLUME is used and dispense volume is removed from prime (if dispensing volume still too big - display error (shouldnt happen)
        /// </summary>
        public const uint DISPENSING_VOLUME_SYRINGE_1_MAX_MICROLITER = 995;

        /// <summary>
        /// The default dispensing volume in mode syringe one full e.g. 1000
        /// </summary>
        public const uint DISPENSING_VOLUME_DEFAULT_MICROLITER = 50;

        /// <summary>
        /// The default priming volume in syringe one mode with new disp
        /// </summary>
        public const uint PRIMING_VOLUME_DEFAULT_MICROLITER = 1500;
        /// <summary>
        /// The empty volume default microliter
        /// </summary>
        public const uint EMPTY_VOLUME_DEFAULT_MICROLITER = 800;
        /// <summary>
        /// The priming volume minimum microliter
        /// </summary>
        public const uint PRIMING_VOLUME_MIN_MICROLITER = 100;

        /// <summary>
        /// The priming volume maximum in syringe 1 mode with new disp
        /// </summary>
        public const uint PRIMING_VOLUME_MAX_MICROLITER = 5000;




        /// <summary>
        /// The priming volume increment when mode syringe one full (e.g. 1000)
        /// </summary>
        public const uint PRIMING_VOLUME_INCREMENT = 100;







        /// <summary>
        /// Movements of dispense step in kinetic loop: e.g. one tec 200 cycle with two machine loop iterations. Cannot be more than one kinetic step anyway since supelmental volumes for mixing and fluid motion prevention
        /// </summary>
        public const uint DISPENSE_STEP_MAX_AMOUNT_IN_KINETICLOOP = 1;

        /// <summary>
        /// The dispensing volume syringe divisor limit: if dispensing volume is more than this then divisor is not used for dispensing speed calculation
        /// </summary>
        public const uint DISPENSING_VOLUME_SYRINGE_DIVISOR_LIMIT = 2500; //2.5ml
        /// <summary>
        /// The dispensing volume syringe divisor
        /// </summary>
        public const uint DISPENSING_VOLUME_SYRINGE_DIVISOR = 5; //calculated dispenser speed in Instr. will be divided with this constant if total dispensed volume AKA actual dispensing volume in protocol is less than DISPENSING_VOLUME_SYRINGE_DIVISOR_LIMIT.

        /// <summary>
        /// The default dispense offset microliters
        /// </summary>
        public const uint DEFAULT_DISPENSE_OFFSET = 0;


        #region Instrument Dispenser constants and definitions
        //Moved from InstrumentSettings.cs, since the "limited" division is also used outside Instrument "DLL"

        /// <summary>
        /// The automatic prime default setting
        /// </summary>
        public const AutoPrimeVolume AUTO_PRIME_DEFAULT_SETTING = AutoPrimeVolume.ON;

        /// <summary>
        /// Amount of automatic priming volume - amount added by instrument itself
        /// </summary>
        public const uint AUTO_PRIME_VOLUME = 5;

        /// <summary>
        /// The syringe 1000
        /// </summary>
        public const uint SYRINGE_1000 = 1000;
        /// <summary>
        /// The tip 40
        /// </summary>
        public const uint TIP_40 = 40;
        /// <summary>
        /// The dispenser slope
        /// </summary>
        public const uint DISPENSER_SLOPE = 14; //fixed
        /// <summary>
        /// The dispenser start speed
        /// </summary>
        public const uint DISPENSER_START_SPEED = 1000; //fixed
        /// <summary>
        /// The cutoff speed
        /// </summary>
        public const uint CUTOFF_SPEED = 2700; //fixed
        /// <summary>
        /// The dispensing speed syringe 1000 tip 40 low
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_40_LOW = 580; //"Low"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 40 medium low
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_40_MEDIUM_LOW = 1160; //"Medium - Low"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 40 medium
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_40_MEDIUM = 2320; //"Medium"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 40 medium high
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_40_MEDIUM_HIGH = 4060; //"Medium - High"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 40 high
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_40_HIGH = 5800; //"High"

        /// <summary>
        /// The dispensing speed syringe 1000 tip 25 low
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_25_LOW = 227; //"Low"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 25 medium low
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_25_MEDIUM_LOW = 453; //"Medium - Low"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 25 medium
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_25_MEDIUM = 906; //"Medium"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 25 medium high
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_25_MEDIUM_HIGH = 1586; //"Medium - High"
        /// <summary>
        /// The dispensing speed syringe 1000 tip 25 high
        /// </summary>
        public const uint DISPENSING_SPEED_SYRINGE_1000_TIP_25_HIGH = 2266; //"High"

        /// <summary>
        /// The aspirate speed syringe 1000
        /// </summary>
        public const uint ASPIRATE_SPEED_SYRINGE_1000 = 1500;


        /// <summary>
        /// The steps per syringe movement 837.5 nl per high sensitivity syringe 1000 movement (3000 steps equal around 2.5ml)
        /// </summary>
        public const uint STEPS_PER_SYRINGE = 3000;


        /// <summary>
        /// The syringe size 5 division limit: For syringe 1000 below 2500 the check will be 5 movements per movement amount (based on testing): For smaller volumes: Syringe 1000 being used and dispensing volume is under 2.5ml (DISPENSING_VOLUME_SYRINGE_DIVISOR_LIMIT) add division to capacity (two divisions for 1000 syringe) (cutoff 2.5ml, movements 5, mov per ul 2.67).   Note 2.5ml with disp. speed 1408nl/2 (e.g. DISPENSING_VOLUME_SYRINGE_DIVISOR times smaller than 5 default for syringe 1000) = 10.24ml/min (difference bigger than maximum 10ml of the dispense tip and not good in priming either to not get too big of an excess to be removed)  so every fluid volume less than 2500 needs division based on empirical testing to work well.
        /// </summary>
        public const uint SYRINGE_SIZE_5_DIVISION_LIMIT = 2500; //Syringe 1000 diviser when dispensing volume is smaller than 2500:
        #endregion


        /// <summary>
        /// The single command maximum length
        /// </summary>
        public const uint SINGLE_CMD_MAX_LENGTH = 348;

        /// <summary>
        /// The maximum filter description length interface
        /// </summary>
        public const uint MAXIMUM_FILTER_DESCRIPTION_LENGTH_INTERFACE = 400; //400 characters is interface acceptable filter description size

        /// <summary>
        /// The maximum filter description length
        /// </summary>
        public const uint MAXIMUM_FILTER_DESCRIPTION_LENGTH = 313;



        /// <summary>
        /// The number of filter positions in filter wheel
        /// </summary>
        public const int NUMBER_OF_FILTER_POSITIONS_IN_FILTER_WHEEL = 10;

        /// <summary>
        /// The fluorometric filter maximum number of filterpairs
        /// </summary>
        public const int FLUOROMETRIC_FILTER_MAX_NUMBER_OF_FILTERPAIRS = 2;


        /// <summary>
        /// The minimum kinetic loop cycle count UI (For "kinetic cycles" -EXTRA_FIELD_BUTTON_KINETIC_CYCLES_ENABLE)
        /// </summary>
        public const int MINIMUM_KINETIC_LOOP_COUNT_UI = 2;

        /// <summary>
        /// The maximum kinetic loop count UI (For "kinetic cycles"-EXTRA_FIELD_BUTTON_KINETIC_CYCLES_ENABLE)
        /// </summary>
        public const int MAXIMUM_KINETIC_LOOP_COUNT_UI = 1000;
        /// <summary>
        /// The default kinetic loop count
        /// </summary>
        public const int DEFAULT_KINETIC_LOOP_COUNT = 10;

        /// <summary>
        /// The minimum kinetic loop count
        /// </summary>
        public const int MINIMUM_KINETIC_LOOP_COUNT = 1;

        /// <summary>
        /// The maximum kinetic loop count: = two bytes = 65535
        /// </summary>
        public const int MAXIMUM_KINETIC_LOOP_COUNT = 65535;

        /// <summary>
        /// The default kinetic loop background shake on
        /// </summary>
        public const bool DEFAULT_KINETIC_LOOP_BACKGROUND_SHAKE_ON = false;
        /// <summary>
        /// The default kinetic loop background shake continuous
        /// </summary>
        public const bool DEFAULT_KINETIC_LOOP_BACKGROUND_SHAKE_CONTINUOUS = true;
        #region Shake defaults
        /// <summary>
        /// The default shaking force
        /// </summary>
        public const ShakingForce DEFAULT_SHAKING_FORCE = ShakingForce.MEDIUM;
        /// <summary>
        /// The default shaking frequency RPM
        /// </summary>
        public const int DEFAULT_SHAKING_FREQUENCY_RPM = 600;
        /// <summary>
        /// The default shake type
        /// </summary>
        public const ShakeType DEFAULT_SHAKE_TYPE = ShakeType.Linear;
        /// <summary>
        /// The default shake end type
        /// </summary>
        public const ShakeEndType DEFAULT_SHAKE_END_TYPE = ShakeEndType.StopAfterMeasurement;
        #endregion


        #region Light selector : orbital shaking and background shaking common

        /// <summary>
        /// The spin step size
        /// </summary>
        public const int SPIN_STEP_SIZE = 20;

        /// <summary>
        /// The spin step size big
        /// </summary>
        public const int SPIN_STEP_SIZE_BIG = 100;
        #endregion
        /// <summary>
        /// The default filter bandwidth
        /// </summary>
        public const uint DEFAULT_FILTER_BANDWIDTH = 10;



        /// <summary>
        /// The luminometric filter maximum number of wavelengths
        /// </summary>
        public const int LUMINOMETRIC_FILTER_MAX_NUMBER_OF_WAVELENGTHS = 2;




        /// <summary>
        /// The luminometric filter default (oem Limits: 0-1000. Range: 360-670)
        /// </summary>
        public const uint LUMINOMETRIC_FILTER_DEFAULT_NM = 500;
        /// <summary>
        /// The luminometric emission filter minimum NM
        /// </summary>
        /// <remarks>
        /// Emission wavelength of luminescence assay (BRET - Bioluminescence resonance energy transfer):
        /// Emission Light: filter range 360-670nm used in all current Luminesce Only protocols.
        /// The optimal emission filter wavelength for typical 'single' emission filter protocols is between 360 - 615nm;
        /// OEM testing says that luminescence reading after 615nm drops off sharply, but that may not be relevant for protocols with higher Back Ground corrections (i.e. BRET etc.)
        /// </remarks>
        public const uint LUMINOMETRIC_FILTER_EMISSION_MIN_NM = 360;


        /// <summary>
        /// The luminometric filter maximum NM
        /// </summary>
        public const uint LUMINOMETRIC_FILTER_EMISSION_MAX_NM = 670;


        /// <summary>
        /// The minimum filter bandwidth
        /// </summary>
        public const uint MINIMUM_FILTER_BANDWIDTH = 1;

        /// <summary>
        /// The maximum filter bandwidth
        /// </summary>
        public const uint MAXIMUM_FILTER_BANDWIDTH = 999;



        /// <summary>
        /// The ranges of Signal gain
        /// </summary>
        public static readonly decimal SCALING_FACTOR_MAX = 100000;
        /// <summary>
        /// The scaling factor minimum
        /// </summary>
        public static readonly decimal SCALING_FACTOR_MIN = 0.00001M;




        /// <summary>
        /// The general step maximum duration
        /// </summary>
        public static readonly TimeSpan GENERAL_STEP_MAXIMUM_DURATION = new TimeSpan(23, 59, 59);
        /// <summary>
        /// The general step default duration
        /// </summary>
        public static readonly TimeSpan? GENERAL_STEP_DEFAULT_DURATION = null;






        #region Luminometric measurement step
        /// <summary>
        /// The luminometric normal sampling time minimum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_SAMPLING_TIME_MIN = TimeSpan.FromMilliseconds(20);
        /// <summary>
        /// The luminometric normal sampling time maximum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_SAMPLING_TIME_MAX = TimeSpan.FromMilliseconds(10000);


        /// <summary>
        /// The luminometric normal sampling time default
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_SAMPLING_TIME_DEFAULT = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Sampling time step size when changing settings
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_SAMPLING_TIME_STEP = TimeSpan.FromMilliseconds(10);

        /// <summary>
        /// Luminometric the sampling normal lag time minimum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_LAG_TIME_MIN = TimeSpan.Zero;
        /// <summary>
        /// Luminometric the sampling normal lag time maximum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_LAG_TIME_MAX = TimeSpan.FromMilliseconds(4500);
        /// <summary>
        /// Luminometric the sampling normal lag time default
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_LAG_TIME_DEFAULT = LUMINOMETRIC_NORMAL_LAG_TIME_MIN;
        /// <summary>
        /// Luminometric the sampling normal lag time step
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_LAG_TIME_STEP = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The luminometric normal duration minimum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_DURATION_MIN = TimeSpan.Zero;
        /// <summary>
        /// The luminometric normal duration maximum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_DURATION_MAX = GENERAL_STEP_MAXIMUM_DURATION;
        /// <summary>
        /// The luminometric normal duration default
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_DURATION_DEFAULT = LUMINOMETRIC_NORMAL_DURATION_MIN;
        /// <summary>
        /// The luminometric normal duration step
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_NORMAL_DURATION_STEP = TimeSpan.FromSeconds(1);
        #endregion //Luminometric measurement step

        /// <summary>
        /// The luminometric filter sampling time minimum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_SAMPLING_TIME_MIN = TimeSpan.FromMilliseconds(20);
        /// <summary>
        /// The luminometric filter sampling time maximum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_SAMPLING_TIME_MAX = TimeSpan.FromMilliseconds(10000);

        /// <summary>
        /// The luminometric filter sampling time default
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_SAMPLING_TIME_DEFAULT = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Sampling time step size when changing settings
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_SAMPLING_TIME_STEP = TimeSpan.FromMilliseconds(10);

        /// <summary>
        /// The luminometric filter lag time minimum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_LAG_TIME_MIN = TimeSpan.Zero;

        /// <summary>
        /// The luminometric filter lag time maximum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_LAG_TIME_MAX = TimeSpan.FromMilliseconds(4500);

        /// <summary>
        /// The luminometric filter lag time default
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_LAG_TIME_DEFAULT = LUMINOMETRIC_FILTER_LAG_TIME_MIN;

        /// <summary>
        /// The luminometric filter lag time step
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_LAG_TIME_STEP = TimeSpan.FromSeconds(1);


        /// <summary>
        /// The luminometric filter duration minimum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_DURATION_MIN = TimeSpan.Zero;
        /// <summary>
        /// The luminometric filter duration maximum
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_DURATION_MAX = GENERAL_STEP_MAXIMUM_DURATION;

        /// <summary>
        /// The luminometric filter duration default
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_DURATION_DEFAULT = LUMINOMETRIC_FILTER_DURATION_MIN;
        /// <summary>
        /// The luminometric filter duration step
        /// </summary>
        public static readonly TimeSpan LUMINOMETRIC_FILTER_DURATION_STEP = TimeSpan.FromSeconds(1);


        /// <summary>
        /// Fluorometric filter sampling time minimum 20ms
        /// </summary>
        public static readonly TimeSpan FLUOROMETRIC_FILTER_SAMPLING_TIME_MIN = TimeSpan.FromMilliseconds(20);
        /// <summary>
        /// Fluorometric filter sampling time maximum 1000ms
        /// </summary>
        public static readonly TimeSpan FLUOROMETRIC_FILTER_SAMPLING_TIME_MAX = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Fluorometric filter sampling time default  100ms
        /// </summary>
        public static readonly TimeSpan FLUOROMETRIC_FILTER_SAMPLING_TIME_DEFAULT = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Sampling time step size when changing settings, viz. 10ms
        /// </summary>
        public static readonly TimeSpan FLUOROMETRIC_FILTER_SAMPLING_TIME_STEP = TimeSpan.FromMilliseconds(10);





        #region Shaking


        /// <summary>
        /// The shake duration maximum
        /// </summary>
        public static readonly TimeSpan SHAKE_DURATION_MAX = TimeSpan.FromHours(5);
        /// <summary>
        /// The shake duration minimum
        /// </summary>
        public static readonly TimeSpan SHAKE_DURATION_MIN = TimeSpan.Zero;
        /// <summary>
        /// The shake duration step ms
        /// </summary>
        public static readonly TimeSpan SHAKE_DURATION_STEP_MS = TimeSpan.FromSeconds(1);
        /// <summary>
        /// The shake duration default
        /// </summary>
        public static readonly TimeSpan SHAKE_DURATION_DEFAULT = TimeSpan.FromSeconds(5);



        /// <summary>
        /// The shake on time maximum
        /// </summary>
        public static readonly TimeSpan SHAKE_ON_TIME_MAX = TimeSpan.FromHours(5);
        /// <summary>
        /// The shake on time minimum
        /// </summary>
        public static readonly TimeSpan SHAKE_ON_TIME_MIN = TimeSpan.Zero;

        /// <summary>
        /// The shake on time step ms
        /// </summary>
        public static readonly TimeSpan SHAKE_ON_TIME_STEP_MS = TimeSpan.FromSeconds(1);
        /// <summary>
        /// The shake on time default
        /// </summary>
        public static readonly TimeSpan SHAKE_ON_TIME_DEFAULT = TimeSpan.FromSeconds(5);


        /// <summary>
        /// The shake off time maximum
        /// </summary>
        public static readonly TimeSpan SHAKE_OFF_TIME_MAX = GENERAL_STEP_MAXIMUM_DURATION;
        /// <summary>
        /// The shake off time minimum
        /// </summary>
        public static readonly TimeSpan SHAKE_OFF_TIME_MIN = TimeSpan.Zero;

        /// <summary>
        /// The shake off time step ms
        /// </summary>
        public static readonly TimeSpan SHAKE_OFF_TIME_STEP_MS = TimeSpan.FromSeconds(1);
        /// <summary>
        /// The shake off time default
        /// </summary>
        public static readonly TimeSpan SHAKE_OFF_TIME_DEFAULT = TimeSpan.FromSeconds(5);
        #endregion //Shaking



        /// <summary>
        /// The fluorometric filter lag time minimum
        /// </summary>
        public static readonly TimeSpan FLUOROMETRIC_FILTER_LAG_TIME_MIN = TimeSpan.Zero;
        /// <summary>
        /// The fluorometric filter lag time maximum
        /// </summary>
        public static readonly TimeSpan FLUOROMETRIC_FILTER_LAG_TIME_MAX = TimeSpan.FromMilliseconds(4500);


        /// <summary>
        /// The default interval between kinetic loops
        /// </summary>
        public static readonly TimeSpan DEFAULT_KINETIC_INTERVAL = TimeSpan.Zero;
        /// <summary>
        /// The default kinetic duration or maximum kinetic loop duration
        /// </summary>
        public static readonly TimeSpan? DEFAULT_KINETIC_DURATION = null;
        /// <summary>
        /// The maximum kinetic duration
        /// </summary>
        public static readonly TimeSpan MAXIMUM_KINETIC_DURATION = GENERAL_STEP_MAXIMUM_DURATION;

        /// <summary>
        /// Maximum kinetic loop length = 7 days
        /// </summary>
        public static readonly TimeSpan MAXIMUM_KINETIC_LOOP_DURATION = TimeSpan.FromDays(7);
        #endregion //Instrument/experiment const settings

        #region Mapping constants etc.
        /// <summary>
        /// Defined allowed frequencies in rpm
        /// </summary>
        public static readonly int[] AllowedShakeFrequenciesRPM_UI = new int[] { 60, 120, 180, 240, 300, 360, 420, 480, 540, 600, 660, 720, 780, 840, 900, 960, 1020, 1080, 1140, 1200 };

        #region Shaking mappings
        //Max amplitudes. For each frequency where defined.
        //As currently, listed according to speed list, descending order
        //e.g. above 840 (for 1200, 1140, 1080, 1020, 960, 900) amplitude is 1

        /// <summary>
        /// The maximum shake amplitudes in mm
        /// </summary>
        public static readonly Dictionary<ushort, ushort> MaximumShakeAmplitudesMm = new Dictionary<ushort, ushort>()
				{
		            {1200, 1},
		            {1140, 1},
                    {1080, 1},
                    {1020, 1},
                    {960, 1},
                    {900, 1},
                    {840, 2},
                    {780, 2},
                    {720, 2},
                    {660, 3},
                    {600, 3},
                    {540, 4},
                    {480, 6},
                    {420, 8},
                    {360, 11},
                    {300, 15},
                    {240, 24},
                    {180, 44},
                    {120, 50},
                    {60, 50},
		        };

        #region Maximum shake amplitudes based on plate format and frequency
        //For each plate format, 48 wells or more plate. 
        //The _TUPLE_ includes the maximum amplitudes for that plate format. In order they are, Item1= maxAmplItem1, Item2= maxAmplItem2, Item3= maxAmplItem3
        //For each unsupported frequency for that format - there are no maxAmplitudes
        //As currently, listed according to speed list, descending order


        /// <summary>
        /// The maximum shake amplitudes in mm per frequency for plates with 48 wells or more
        /// </summary>
        public static readonly Dictionary<int, Tuple<int?, int?, int?>> FrequencyRPM_AmplitudesMm_48_WellsOrMore_Plate = new Dictionary<int, Tuple<int?, int?, int?>>
        {
            { 1200, new Tuple<int?, int?, int?>(1,null,null)},
            { 1140, new Tuple<int?, int?, int?>(null,null,null)},
            { 1080, new Tuple<int?, int?, int?>(null,null,null)},
            { 1020, new Tuple<int?, int?, int?>(null,null,null)},
            { 960, new Tuple<int?, int?, int?>(null,null,null)},
            { 900, new Tuple<int?, int?, int?>(1,null,null)},
            { 840, new Tuple<int?, int?, int?>(null,null,null)},
            { 780, new Tuple<int?, int?, int?>(null,null,null)},
            { 720, new Tuple<int?, int?, int?>(null,null,null)},
            { 660, new Tuple<int?, int?, int?>(null,null,null)},
            { 600, new Tuple<int?, int?, int?>(3,2,1)},
            { 540, new Tuple<int?, int?, int?>(null,null,null)},
            { 480, new Tuple<int?, int?, int?>(null,null,null)},
            { 420, new Tuple<int?, int?, int?>(null,null,null)},
            { 360, new Tuple<int?, int?, int?>(null,null,null)},
            { 300, new Tuple<int?, int?, int?>(null,null,null)},
            { 240, new Tuple<int?, int?, int?>(23,13,6)},
            { 180, new Tuple<int?, int?, int?>(null,null,null)},
            { 120, new Tuple<int?, int?, int?>(null,null,null)},
            { 60, new Tuple<int?, int?, int?>(50,25,17)}
        };
        /// <summary>
        /// The maximum shake amplitudes in mm per frequency for 24 well plates
        /// </summary>
        public static readonly Dictionary<int, Tuple<int?, int?, int?>> FrequencyRPM_AmplitudesMm_24_Well_Plate = new Dictionary<int, Tuple<int?, int?, int?>>
        {
            { 1200, new Tuple<int?, int?, int?>(null, null, null)},
            { 1140, new Tuple<int?, int?, int?>(null,null,null)},
            { 1080, new Tuple<int?, int?, int?>(null,null,null)},
            { 1020, new Tuple<int?, int?, int?>(null,null,null)},
            { 960, new Tuple<int?, int?, int?>(null,null,null)},
            { 900, new Tuple<int?, int?, int?>(null ,null,null)},
            { 840, new Tuple<int?, int?, int?>(null,null,null)},
            { 780, new Tuple<int?, int?, int?>(null,null,null)},
            { 720, new Tuple<int?, int?, int?>(null,null,null)},
            { 660, new Tuple<int?, int?, int?>(null,null,null)},
            { 600, new Tuple<int?, int?, int?>(2,null,null)},
            { 540, new Tuple<int?, int?, int?>(null,null,null)},
            { 480, new Tuple<int?, int?, int?>(null,null,null)},
            { 420, new Tuple<int?, int?, int?>(null,null,null)},
            { 360, new Tuple<int?, int?, int?>(null,null,null)},
            { 300, new Tuple<int?, int?, int?>(null,null,null)},
            { 240, new Tuple<int?, int?, int?>(15,8,4)},
            { 180, new Tuple<int?, int?, int?>(null,null,null)},
            { 120, new Tuple<int?, int?, int?>(null,null,null)},
            { 60, new Tuple<int?, int?, int?>(50,25,17)}
        };
        /// <summary>
        /// The maximum shake amplitudes in mm per frequency for 12 well plates
        /// </summary>
        public static readonly Dictionary<int, Tuple<int?, int?, int?>> FrequencyRPM_AmplitudesMm_12_Well_Plate = new Dictionary<int, Tuple<int?, int?, int?>>
        {
            { 1200, new Tuple<int?, int?, int?>(null, null, null)},
            { 1140, new Tuple<int?, int?, int?>(null,null,null)},
            { 1080, new Tuple<int?, int?, int?>(null,null,null)},
            { 1020, new Tuple<int?, int?, int?>(null,null,null)},
            { 960, new Tuple<int?, int?, int?>(null,null,null)},
            { 900, new Tuple<int?, int?, int?>(null ,null,null)},
            { 840, new Tuple<int?, int?, int?>(null,null,null)},
            { 780, new Tuple<int?, int?, int?>(null,null,null)},
            { 720, new Tuple<int?, int?, int?>(null,null,null)},
            { 660, new Tuple<int?, int?, int?>(null,null,null)},
            { 600, new Tuple<int?, int?, int?>(1,null,null)},
            { 540, new Tuple<int?, int?, int?>(null,null,null)},
            { 480, new Tuple<int?, int?, int?>(null,null,null)},
            { 420, new Tuple<int?, int?, int?>(null,null,null)},
            { 360, new Tuple<int?, int?, int?>(null,null,null)},
            { 300, new Tuple<int?, int?, int?>(null,null,null)},
            { 240, new Tuple<int?, int?, int?>(10,5,2)},
            { 180, new Tuple<int?, int?, int?>(null,null,null)},
            { 120, new Tuple<int?, int?, int?>(null,null,null)},
            { 60, new Tuple<int?, int?, int?>(50,25,17)}
        };
        /// <summary>
        /// The maximum shake amplitudes in mm per frequency for 6 well plates
        /// </summary>
        public static readonly Dictionary<int, Tuple<int?, int?, int?>> FrequencyRPM_AmplitudesMm_6_Well_Plate = new Dictionary<int, Tuple<int?, int?, int?>>
        {
            { 1200, new Tuple<int?, int?, int?>(null, null, null)},
            { 1140, new Tuple<int?, int?, int?>(null,null,null)},
            { 1080, new Tuple<int?, int?, int?>(null,null,null)},
            { 1020, new Tuple<int?, int?, int?>(null,null,null)},
            { 960, new Tuple<int?, int?, int?>(null,null,null)},
            { 900, new Tuple<int?, int?, int?>(null ,null,null)},
            { 840, new Tuple<int?, int?, int?>(null,null,null)},
            { 780, new Tuple<int?, int?, int?>(null,null,null)},
            { 720, new Tuple<int?, int?, int?>(null,null,null)},
            { 660, new Tuple<int?, int?, int?>(null,null,null)},
            { 600, new Tuple<int?, int?, int?>(2,null,null)},
            { 540, new Tuple<int?, int?, int?>(null,null,null)},
            { 480, new Tuple<int?, int?, int?>(null,null,null)},
            { 420, new Tuple<int?, int?, int?>(null,null,null)},
            { 360, new Tuple<int?, int?, int?>(null,null,null)},
            { 300, new Tuple<int?, int?, int?>(null,null,null)},
            { 240, new Tuple<int?, int?, int?>(3,2,1)},
            { 180, new Tuple<int?, int?, int?>(null,null,null)},
            { 120, new Tuple<int?, int?, int?>(null,null,null)},
            { 60, new Tuple<int?, int?, int?>(34,18,9)}
        };
        #endregion

        #endregion
        #endregion


    }
}
