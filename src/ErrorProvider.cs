using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Domain.Resources;
using Brimerel.MIP.Reader.AscentBase.Domain.Resources;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    public class ErrorProvider : ErrorProviderBase
    {
        public ErrorProvider()
            : base(AscentBase_Domain.ResourceManager)
        {
        }

        /// <summary>
        /// gets the formatted error message using an error id and productname
        /// </summary>
        /// <param name="errorCode">error id number</param>
        /// <param name="command">command</param>
        /// <param name="productName">product name</param>
        /// <param name="serialNumber">serial number</param>
        /// <param name="isError">true if the state is error</param>
        /// <param name="isWarning">true if the state is warning</param>
        /// <param name="prefix">add Error/Warning prefix to the beginning of the error string</param>
        /// <returns>formatted error message</returns>
        public string GetErrorMessageWithInstrumentName(uint errorCode, string command, string productName, string serialNumber,
            bool isError, bool isWarning, bool prefix = true)
        {
            var errorStr = string.Empty;
            string logMessage = string.Empty;

            // A product name that matches none of the cases still adds the prefix, leaving an
            // empty display name before the serial number.
            if (!string.IsNullOrEmpty(productName))
            {
                string productDisplayName = string.Empty;
                switch (productName)
                {
                    case "Fluoroskan":
                        productDisplayName = Platform_Domain.InstrumentName_Fluoroskan;
                        break;
                    case "FluoroskanFL":
                        productDisplayName = Platform_Domain.InstrumentName_FluoroskanFL;
                        break;
                    case "Luminoskan":
                        productDisplayName = Platform_Domain.InstrumentName_Luminoskan;
                        break;
                    default:
                        break;
                }

                logMessage += $"{productDisplayName} {serialNumber}: ";
            }

            if (!string.IsNullOrEmpty(command))
            {
                if (isError)
                {
                    logMessage += string.Format(AscentBase_Domain.CommandError, command, errorCode);
                }
                else if (isWarning)
                {
                    logMessage += string.Format(AscentBase_Domain.CommandWarning, command, errorCode);
                }

                // The separator is added only when a description follows; with error code 0
                // nothing is looked up, so no trailing ": " appears.
                if (errorCode != 0)
                {
                    errorStr += ": ";
                }
            }

            // The resource key is built from the decimal code, e.g. 12 gives
            // "REP_ErrorLogDescriptionCode_12"; an unknown code appends whatever GetString returns
            // for a missing key.
            if (errorCode != 0) // instrument down does not have an error code
            {
                errorStr += AscentBase_Domain.ResourceManager.GetString("REP_ErrorLogDescriptionCode_" + errorCode);
            }

            // The Error/Warning prefix is placed after the command text but before the
            // description, so the final order is instrument, command, prefix, description.
            if (prefix)
            {
                // When both flags are set, error wins; when neither is set, no prefix is written
                // even if prefix is true.
                if (isError)
                {
                    logMessage += string.Format("{0} {1}: ", Platform_Domain.RunLogError, errorCode);
                }
                else if (isWarning)
                {
                    logMessage += string.Format("{0} {1}: ", Platform_Domain.RunLogWarning, errorCode);
                }
            }

            logMessage += errorStr;

            return logMessage;
        }
    }
}
