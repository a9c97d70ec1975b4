/*
 * Turns numeric device return codes into localized descriptions: each constant is a code value,
 * and GetReplyString passes it on to GetCode, which looks it up in the resources.
 */
using Brimerel.MIP.Reader.AscentBase.Domain.Resources;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
  public class ReturnCodes
  {
    public const int Success = 1;
    public const int AsyncCmdAccepted = 2;
    public const int AsyncCmdFinished = 3;
    public const int DeviceBusy = 4;
    public const int LockIdError = 5;
    public const int RequestIdError = 6;
    public const int DeviceIdError = 7;
    public const int CertificateCheckError = 8;
    public const int CommandNotAllowed = 9;
    public const int EventReceivedInvalidData = 10;
    public const int InvalidCmdParameter = 11;
    public const int FinishedWithWarning = 12;
    public const int ErrorInPreviousCmdExecution = 13;

    public static string GetCode(int returnCode)
    {
      // The key is a fixed prefix plus the number, so code 4 looks up
      // REP_ErrorLogDescriptionCode_4; ResourceManager.GetString returns null when no such key
      // exists.
      return AscentBase_Domain.ResourceManager.GetString("REP_ErrorLogDescriptionCode_" + returnCode);
    }

    public static string GetReplyString(int returnCode)
    {
      return ReturnCodes.GetCode(returnCode);
    }
  }
}
