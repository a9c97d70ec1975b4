/*
 * Runs Ascent-specific checks before a protocol executes, adding error or warning entries to the
 * shared information list and returning false to stop. PreCheck compares the beam of every
 * fluorometric filter step with the beam the engine reports, then hands over to the rules'
 * protocol check. Check runs the rules' validation against the actual instrument. Only if that
 * passes does it run the temperature check, which compares the protocol's monitoring temperature
 * with the incubator's set and actual temperatures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
  public class PreExecutionChecker : ReaderPreExecutionChecker<ProtocolRules>
  {
    /// <summary>
    /// <see cref="ReaderPreExecutionChecker.PreCheck"/>
    /// </summary>
    protected override bool PreCheck(IExecutionEngine engine, Session session, ProtocolRules rules,
      bool checkPlateBeforeExecution, List<PreExecutionInformation> information)
    {
      // A deferred query, enumerated once by Any and again by the loop; it selects steps by their
      // Type value.
      var filterSteps = session.Protocol.ProtocolSteps.Where(x=> x.Type == StepType.FluorometricFilterMeasurement);
      if (filterSteps.Any())
      {
        var beam = engine.GetBeamType();
        // Item2 holds the reported beam; when Item1 is false, any filter step produces a "not
        // available" error.
        if (beam.Item1)
        {
          // Cast assumes every step of that Type is a FluorometricFilterMeasurementStep; a step of
          // another class would throw here.
          foreach (var filterStep in filterSteps.Cast<FluorometricFilterMeasurementStep>())
          {
            var stepBeam = filterStep.Beam;

            if (stepBeam != beam.Item2)
            {
              information.Add(new PreExecutionInformation(PreExecutionInformationType.Error) { Message = string.Format(Resources.AscentBase_Domain.ValidationBeamFailed, stepBeam.ToString()) });
              // Returns on the first mismatch, so at most one beam error is reported and the rules
              // check is skipped.
              return false;
            }
          }
        }
        else
        {
          information.Add(new PreExecutionInformation(PreExecutionInformationType.Error) { Message = string.Format("{0} {1}", Resources.AscentBase_Domain.REP_CurrentBeam, Resources.AscentBase_Domain.REP_NA) });
          return false;
        }
      }

      // Reached only when there are no filter steps or all of them match the instrument beam.
      return rules.PreExecutionProtocolCheck(checkPlateBeforeExecution, information);
    }

    /// <summary>
    /// <see cref="ReaderPreExecutionChecker.Check"/>
    /// </summary>
    protected override bool Check(IExecutionEngine engine, Session session, ProtocolRules rules, bool checkPlateBeforeExecution,
      List<PreExecutionInformation> information)
    {
      bool ok = rules.PreExecutionValidate(engine.GetActualInstrument(), checkPlateBeforeExecution, information);

      if (ok)
      {
        // Temperature warnings are added only after rule validation passes.
        ok = CheckTemperature(engine, session, information);
      }

      return ok;
    }

    private static bool CheckTemperature(IExecutionEngine engine, Session session,
      List<PreExecutionInformation> information)
    {
      bool ok = true;

      // A protocol without a monitoring temperature leaves nothing to check.
      if (!session.Protocol.MonitoringTemperature.HasValue)
        return true;

      var instrument = engine.GetInstrument();

      if (!instrument.IsIncubatorInstalled())
      {        
        information.Add(new PreExecutionInformation(PreExecutionInformationType.Warning)
        {
          Message = Reader.Domain.Resources.Reader_Domain.PreExecutionTemperatureControlNotSupported
        });
        return false;
      }

      // The stored value is divided by 10, so 370 becomes 37.0; the set temperature below is
      // scaled the same way.
      decimal temperature = (decimal)session.Protocol.MonitoringTemperature.Value / 10;
      
      if (instrument.IsIncubatorInstalled())
      {
        int setTemp = instrument.IncubatorSetTemperature;
        if (setTemp > 0)
        {
          decimal deviceSet = (decimal)setTemp / 10;

          // A warning needs a gap strictly greater than 1. Against 37.0, a set value of 385 gives
          // 38.5, a gap of 1.5, which warns; 380 gives exactly 1.0 and passes.
          if (Math.Abs(deviceSet - temperature) > 1)
          {
            information.Add(new PreExecutionInformation(PreExecutionInformationType.Warning)
            {
              Message =
                string.Format(Reader.Domain.Resources.Reader_Domain.PreExecutionInvalidTemperatureControlParameters,
                  deviceSet, temperature)
            });
            return false;
          }
        }
        else
        {
          information.Add(new PreExecutionInformation(PreExecutionInformationType.Warning)
          {
            Message = Reader.Domain.Resources.Reader_Domain.PreExecutionTemperatureControlNotEnabled
          });
          // Unlike the other cases, this branch does not return, so the actual temperature is
          // still checked and a second warning may follow.
          ok = false;
        }
      }

      // Read from the actual instrument and compared without dividing by 10, unlike the protocol
      // and set values.
      decimal actualTemp = engine.GetActualInstrument().IncubatorTemperature;

      if (Math.Abs(actualTemp - temperature) > 1)
      {        
        information.Add(new PreExecutionInformation(PreExecutionInformationType.Warning)
        {
          Message = string.Format(Reader.Domain.Resources.Reader_Domain.PreExecutionInvalidActualTemperature, actualTemp, temperature)
        });
        // Although every entry here is a warning, each one makes the method return false.
        return false;
      }

      return ok;
    }
  }
}
