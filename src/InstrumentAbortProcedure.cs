/*
 * Describes an abort request as an instrument procedure; the constructor fixes Procedure to Abort,
 * and the private setter keeps outside code from changing it.
 */
using Brimerel.MIP.Platform.Domain;
  
namespace Brimerel.MIP.Reader.AscentBase.Domain
{
  public class InstrumentAbortProcedure : IInstrumentProcedure
  {
    #region properties

    public InstrumentAsyncProcedures Procedure {  get; private set; }

    #endregion properties

    #region constructor

    public InstrumentAbortProcedure()
    {
      Procedure = InstrumentAsyncProcedures.Abort;
    }

    #endregion constructor
  }
}
