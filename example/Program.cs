// The host's part: builds an instrument and a session as the platform does, joins the module's
// classes to them and prints what they answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Domain;
using Brimerel.MIP.Reader.Domain;
using DomainStepCreator = Brimerel.MIP.Reader.AscentBase.Domain.DomainStepCreator;

// Sets up a reader with a fluorometric and luminometric filter module (two filter pairs), an
// incubator and one dispenser, and a 96-well plate whose first row holds samples. It then builds a
// five-step protocol with two steps inside a kinetic loop, initializing each step as it is added.
// Finally it prints, in order: per-step and protocol validation, a pre-execution check, the method
// as XML, a write and read-back of the non-volatile settings, and an error text.
var module = new InstrumentModule
{
    ModuleType = InstrumentModuleType.LuminometricTransmission,
    Methods = MeasurementMethods.Fluorometric | MeasurementMethods.Luminometric,
    Technologies = MeasurementTechnologyTypes.Filter
};
// The FITC pair uses position 1 on both the excitation and emission wheels, at 485 and 538 nm.
module.FilterPairs.Add(new FilterPair { ExcitationPosition = 1, ExcitationWavelength = 485, EmissionPosition = 1, EmissionWavelength = 538, ScalingFactorNormal = 1000000, ScalingFactorSmall = 500000, InstallationDate = new DateTime(2026, 1, 5), Name = "FITC" });
// Excitation position and wavelength stay 0, which makes this a luminometric pair. Filters at
// position 0 are dropped, so the excitation wheel lists only the FITC filter while the emission
// wheel lists positions 1 and 2.
module.FilterPairs.Add(new FilterPair { EmissionPosition = 2, EmissionWavelength = 560, ScalingFactorNormal = 1000000, InstallationDate = new DateTime(2026, 1, 5), Name = "Luc" });
// IncubatorSetTemperature is in tenths of a degree, so 370 means 37.0 °C. IncubatorTemperature is
// in whole degrees (37.2 °C).
var instrument = new Instrument { InstrumentType = new InstrumentModel { ProductId = "reader" }, IncubatorSetTemperature = 370, IncubatorTemperature = 37.2m };
instrument.Modules.Add(module);
// This module is what makes IsIncubatorInstalled true. Its Methods are None, so it adds nothing to
// the instrument's measurement methods.
instrument.Modules.Add(new InstrumentModule { ModuleType = InstrumentModuleType.Incubator });
// Arguments in order: dispenser 1, prime volume 1500, empty volume 800, pullback 2, prime and
// dispense speeds 0, syringe 1000, tip 40, middle tip, offset 0. Dispense volume ranges are later
// looked up from syringe size 1000.
instrument.Dispensers.Add(new DispenserParameters(1, 1500, 800, 2, 0, 0, 1000, 40, InstrumentTipPosition.Middle, 0, DateTime.Today));

var template = new PlateTemplate
{
    Id = Guid.NewGuid(), Type = PlateTemplateType.Microplate, PhysicalSizeX = 127.76m, PhysicalSizeY = 85.48m, PhysicalSizeZ = 14.4m,
    WellCountX = 12, WellCountY = 8, WellA1PositionX = 14.38m, WellA1PositionY = 11.24m, WellSpacing = 9m, WellTopDiameter = 6.96m,
    WellBottomDiameter = 6.4m, WellDepth = 10.9m, WellVolume = 340m, WellDiameterNormalBeamPointCount = 3, WellDiameterSmallBeamPointCount = 5
};
var layout = new PlateLayout { DefaultPlateTemplate = template };
// Wells are created on first access from the template's 12 x 8 grid, giving 96 wells with
// WellLocationY running from 0 to 7.
layout.Plates.Add(new Plate { Id = Guid.NewGuid(), PlateNumber = 1, PlateTemplate = template });
// Only row 0 is marked, i.e. 12 wells. With replicates present, GetMaximumNumberOfWellsToMeasure
// counts 12 instead of 96.
foreach (var well in layout.Plates[0].Wells.Where(w => w.WellLocationY == 0))
{
    well.Replicate = "Sample";
}

// MonitoringTemperature is also in tenths, matching the incubator setting.
var session = new Session { Id = Guid.NewGuid(), Instrument = instrument, PlateLayout = layout, Protocol = new Protocol { Id = Guid.NewGuid(), MonitoringTemperature = 370 } };
var rules = new ProtocolRules(session);
var creator = new DomainStepCreator();
// OrderNumber is the number of siblings already added under the same parent. The top-level steps
// get 0, 1 and 2, and the two loop children restart at 0 and 1. Each step is appended to the flat
// list before InitializeStep runs.
ProtocolStep Add(StepType type, string name, ProtocolStep parent = null)
{
    var step = creator.CreateProtocolStep(type, null, name);
    step.ParentStep = parent;
    step.OrderNumber = session.Protocol.ProtocolSteps.Count(s => s.ParentStep == parent);
    session.Protocol.ProtocolSteps.Add(step);
    rules.InitializeStep(step);
    return step;
}

Add(StepType.Shake, "Mix");
Add(StepType.FluorometricFilterMeasurement, "Fluorescence");
var loop = Add(StepType.KineticLoop, "Kinetics");
Add(StepType.Dispense, "Substrate", loop);
Add(StepType.LuminometricMeasurement, "Luminescence", loop);

Console.WriteLine("1. Validation");
// The flat list keeps insertion order, so the loop's children print right after the loop.
foreach (var step in session.Protocol.ProtocolSteps)
{
    // A new list for each step keeps messages from carrying over to the next step.
    var errors = new List<ValidationError>();
    Console.WriteLine($"  {step.Name} ({step.Type}): {rules.ValidateStep(step, errors)}{string.Concat(errors.Select(e => "\n    " + e.Message))}");
}

var rootErrors = new List<ValidationError>();
Console.WriteLine($"  Protocol: {rules.ValidateProtocolRoot(session.Protocol, rootErrors)}{string.Concat(rootErrors.Select(e => "\n    " + e.Message))}");

var information = new List<PreExecutionInformation>();
bool ready = new PreExecutionChecker().CheckBeforeExecution(new StandInExecutionEngine(instrument, BeamType.Normal), session, rules, true, information);
Console.WriteLine($"2. Pre-execution check: {ready}{string.Concat(information.Select(i => $"\n  {i.Type}: {i.Message}"))}");

Console.WriteLine($"3. Method upload ({Helpers.GetSessionLength(session)} characters as a command):\n{Helpers.ConvertToXml(session, false)}");

string settings = Helpers.ConvertToXmlNonVolatileSettings(module.FilterPairs, instrument.Dispensers.Select(d => d.Dispenser));
// Parses the XML just written and rebuilds the filter pairs and dispensers, so the printout shows
// what survives the round trip.
Helpers.ConvertFromXml(XElement.Parse(settings), out List<FilterPair> filters, out List<DispenserParameters> dispensers);
Console.WriteLine($"4. Non-volatile settings:\n{settings}\n  Read back: {string.Join(", ", filters.Select(f => $"ex {f.ExcitationPosition}/{f.ExcitationWavelength} nm em {f.EmissionPosition}/{f.EmissionWavelength} nm"))}; dispensers {string.Join(", ", dispensers.Select(d => d.Dispenser))}");

Console.WriteLine($"5. Error message:\n{new ErrorProvider().GetErrorMessageWithInstrumentName(4, "ExecuteMethod", null, null, true, false)}");
