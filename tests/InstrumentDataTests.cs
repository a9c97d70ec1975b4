/*
 * Checks how a session and the instrument's settings are turned into XML and read back, how
 * reports and error messages are built, and how the Statics helpers convert durations, strings and
 * objects. Most tests build a TestSession, change its session, protocol or module, and pass it to
 * a Helpers writer. They then parse the output with LINQ to XML and compare single element or
 * attribute values. Lookups match on LocalName, so the assertions hold whatever namespace the
 * writers put on the elements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Domain;
using Brimerel.MIP.Reader.Domain;
using Xunit;
using Text = Brimerel.MIP.Reader.AscentBase.Domain.Resources.AscentBase_Domain;

namespace AscentBase.Domain.Tests
{
    public class InstrumentDataTests
    {
        /// <summary>
        /// XmlSerializer only handles public types, so this private empty class makes
        /// SerializeObjectIntoXml fail at the end of StaticsConvertDurationsXmlAndObjects.
        /// </summary>
        private class Plain
        {
        }

        /// <summary>
        /// Serializes the session, finds the one element named Steps at any depth, and returns its
        /// direct children in document order. Single throws if there is no Steps element or more
        /// than one. A true leavePlateIn leaves out the trailing PlateOutStep, as
        /// PlateInAndOutAreAddedOnlyWhereMissing shows.
        /// </summary>
        private static List<XElement> UploadSteps(TestSession t, bool leavePlateIn = false)
        {
            return XElement.Parse(Helpers.ConvertToXml(t.Session, leavePlateIn)).Descendants().Single(e => e.Name.LocalName == "Steps").Elements().ToList();
        }

        private static string Value(XElement step, string name)
        {
            // Single means a missing or repeated field fails the test instead of giving a wrong
            // value.
            return step.Elements().Single(e => e.Name.LocalName == name).Value;
        }

        [Fact]
        public void ResourceTextsComeBackAtRunTime()
        {
            Assert.StartsWith("An error was reported while executing the command '{0}'.", Text.CommandError);
            Assert.Equal("The Excitation wavelength is not supported by the installed filters.", ReturnCodes.GetCode(ReturnCodes.DeviceBusy));
            // Reads every static string property of the resource class by reflection, with a null
            // instance because they are static. A key with no text behind it fails here.
            Assert.All(typeof(Text).GetProperties().Where(p => p.PropertyType == typeof(string)), p => Assert.NotNull(p.GetValue(null)));
        }

        [Fact]
        public void MethodUploadHoldsTheSession()
        {
            var t = new TestSession();
            // Marking one well as a replicate makes it the only Well written under Plates, which
            // is read below with x 5 and y 0.
            t.Session.PlateLayout.Plates[0].Wells[5].Replicate = "S1";
            var area = t.Add<AreaDefinitionStep>(StepType.AreaDefinition);
            // The area holds one well at column 3, row 2. The shake, dispense, kinetic, pause and
            // well-loop steps are added under it, so each is written with the area as its parent.
            area.WellLocations.Add(new WellLocation { Plate = t.Session.PlateLayout.Plates[0], Coordinate = new Point(3, 2) });
            var shake = t.Add<ShakeStep>(StepType.Shake, area);
            (shake.ShakeType, shake.OnTime, shake.OffTime) = (ShakeType.Averaging, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(1));
            var dispense = t.Add<DispenseStep>(StepType.Dispense, area);
            (dispense.Position, dispense.PrimeTip) = (DispenserTipPosition.LeftBottom, true);
            var loop = t.Add<KineticLoopStep>(StepType.Kinetic, area);
            (loop.BackGroundShake, loop.IsContinuousShake) = (true, true);
            t.Add<LuminometricMeasurementStep>(StepType.Luminometric, loop).Normal = false;
            t.Add<PauseStep>(StepType.Pause, area).PauseTime = TimeSpan.FromSeconds(90);
            t.Add<WellLoopStep>(StepType.WellLoop, area).WellCount = 4;

            var root = XElement.Parse(Helpers.ConvertToXml(t.Session, false));
            Assert.Equal("6.4", root.Descendants().Single(e => e.Name.LocalName == "WellBottomDiameter").Value);
            var well = root.Descendants().Single(e => e.Name.LocalName == "Plates").Descendants().Single(e => e.Name.LocalName == "Well");
            Assert.Equal(("5", "0"), (well.Attribute("x").Value, well.Attribute("y").Value));
            // Keyed by element name, because each step type appears once in this upload, counting
            // the PlateIn and PlateOut steps the writer adds. A second step of any type would make
            // ToDictionary throw.
            var steps = UploadSteps(t).ToDictionary(s => s.Name.LocalName);
            Assert.Equal(("3", "2"), (steps["AreaStep"].Descendants().Single(e => e.Name.LocalName == "Well").Attribute("x").Value, steps["AreaStep"].Descendants().Single(e => e.Name.LocalName == "Well").Attribute("y").Value));
            // An Averaging shake is written with IsContinuous false. Its times use xs:duration
            // text, so 2 s becomes PT2S.
            Assert.Equal(("false", "PT2S", "PT1S", "3", "600"), (Value(steps["ShakeStep"], "IsContinuous"), Value(steps["ShakeStep"], "OnTime"), Value(steps["ShakeStep"], "OffTime"), Value(steps["ShakeStep"], "Diameter"), Value(steps["ShakeStep"], "Speed")));
            Assert.Equal(("Left", "2320", "5"), (Value(steps["DispenseStep"], "Position"), Value(steps["DispenseStep"], "TopSpeed"), Value(steps["DispenseStep"], "AutoPrimeVolume")));
            // Steps are written flat, and nesting is kept through the parentId attribute. Here it
            // points at the area step.
            Assert.Equal(("true", "3", area.Id.ToString()), (Value(steps["KineticLoopStep"], "IsContinuous"), Value(steps["KineticLoopStep"], "Diameter"), steps["KineticLoopStep"].Attribute("parentId").Value));
            // A luminometric step with Normal false is written as LuminometricFilterStep.
            // EmPosition 2 is the position of the module's first luminometric filter.
            Assert.Equal("2", steps["LuminometricFilterStep"].Descendants().Single(e => e.Name.LocalName == "Filter").Attribute("EmPosition").Value);
            // 90 s is written as PT1M30S, with minutes split out and not PT90S.
            Assert.Equal("PT1M30S", Value(steps["PauseStep"], "Duration"));
            Assert.Equal(("4", "PT0S"), (Value(steps["WellLoopStep"], "WellCount"), Value(steps["WellLoopStep"], "BlockInterval")));

            // The session length is the JSON command envelope with an empty commandXml slot, plus
            // the XML encoded as a JSON string literal, quotes and escapes included. requestId is
            // int.MaxValue, so the widest request id is counted.
            string xml = Helpers.ConvertToXml(t.Session, false);
            string command = "{\"commandName\":\"UploadMethod\", \"requestId\":2147483647, \"commandXml\":, \"type\":\"command\"}  ";
            Assert.Equal(command.Length + Newtonsoft.Json.JsonConvert.ToString(xml).Length, Helpers.GetSessionLength(t.Session));
        }

        [Fact]
        public void PlateInAndOutAreAddedOnlyWhereMissing()
        {
            var t = new TestSession();
            // A single pause with no plate steps.
            t.Add<PauseStep>(StepType.Pause);
            var steps = UploadSteps(t);
            // The writer wraps the protocol in PlateIn and PlateOut steps.
            Assert.Equal(new[] { "PlateInStep", "PauseStep", "PlateOutStep" }, steps.Select(s => s.Name.LocalName));
            // The index follows upload order, so the pause gets 1 after the PlateIn step inserted
            // at 0.
            Assert.Equal("1", steps[1].Attribute("index").Value);
            Assert.Equal(new[] { "PlateInStep", "PauseStep" }, UploadSteps(t, true).Select(s => s.Name.LocalName));

            // The protocol already starts with PlateIn and ends with PlateOut, so nothing is
            // inserted and the indices stay 0, 1 and 2.
            var framed = new TestSession();
            framed.Add<PlateInStep>(StepType.PlateIn);
            framed.Add<PauseStep>(StepType.Pause);
            framed.Add<PlateOutStep>(StepType.PlateOut);
            Assert.Equal(new[] { "0", "1", "2" }, UploadSteps(framed).Select(s => s.Attribute("index").Value));
        }

        [Fact]
        public void MultipointStepsSendTheirPointsAndDistance()
        {
            var t = new TestSession();
            var step = t.Add<FluorometricFilterMeasurementStep>(StepType.FluorometricFilter);
            // With multipoint off, the helper returns false but still fills count and distance
            // with 1. The upload writes pointDistance 0.
            Assert.False(Helpers.GetPointCountAndDistance(t.Session, Guid.Empty, step.Id, out uint count, out uint distance));
            Assert.Equal((1u, 1u), (count, distance));
            // The step sits at index 1 because the PlateIn step added by the writer is at 0.
            Assert.Equal("0", UploadSteps(t)[1].Elements().Single(e => e.Name.LocalName == "Multipoints").Attribute("pointDistance").Value);

            step.IsMultipoint = true;
            (step.WellPointsXDimension, step.WellPointsYDimension) = (3, 3);
            // Fills a 3 by 3 grid in row order. For example, i 4 gives X 1 and Y 1, and i 8 gives
            // X 2 and Y 2.
            step.WellPoints = Enumerable.Range(0, 9).Select(i => new WellGridPoint { X = i % 3, Y = i / 3 }).ToList();
            var rules = new ResultRules(t.Session);
            // For this grid both ResultRules and Helpers give a count of 3, the grid side, and a
            // distance of 85. Helpers returns the distance as a decimal.
            Assert.True(rules.GetPointCountAndDistance(Guid.Empty, step.Id, out count, out distance));
            Assert.Equal((3u, 85u), (count, distance));
            Assert.Equal(85m, Helpers.GetPointDistance(t.Session, t.Session.PlateLayout.Plates[0].Id, step.Id));
            // Grid point (0,0) is written as (-2,2) and (2,2) as (2,-2). The written points are
            // centred on the well, with y running the other way from the grid index.
            var points = UploadSteps(t)[1].Descendants().Where(e => e.Name.LocalName == "Point").Select(p => (p.Attribute("x").Value, p.Attribute("y").Value)).ToList();
            Assert.Equal(9, points.Count);
            Assert.Equal(("-2", "2"), points[0]);
            Assert.Equal(("2", "-2"), points[8]);
            // With count 3 and distance 85, the offset (170,-170) maps back to grid point (2,0).
            // The offset (85,0) is refused.
            Assert.True(rules.GetWellGridPoint(count, distance, 170, -170, out uint x, out uint y));
            Assert.Equal((2u, 0u), (x, y));
            Assert.False(rules.GetWellGridPoint(count, distance, 85, 0, out _, out _));

            (step.IsMultipoint, step.IsFluoroSpotEquivalentMeasurement) = (false, true);
            // A FluoroSpot-equivalent step reports 3 points at a distance of 106, not the 85 of
            // the multipoint grid. An empty step id is enough to get this answer.
            Assert.True(Helpers.GetPointCountAndDistance(t.Session, Guid.Empty, Guid.Empty, out count, out distance));
            Assert.Equal((3u, 106u), (count, distance));
        }

        [Fact]
        public void FilterSettingsGoOutAndComeBack()
        {
            var t = new TestSession();
            // Writes the module's filter pairs and dispensers 1 and 3. Reading that XML back must
            // give the same pair fields and dispenser numbers.
            string xml = Helpers.ConvertToXmlNonVolatileSettings(t.Module.FilterPairs, new uint[] { 1, 3 });
            Helpers.ConvertFromXml(XElement.Parse(xml), out List<FilterPair> pairs, out List<DispenserParameters> dispensers);

            Assert.Equal(
                t.Module.FilterPairs.Select(p => (p.ExcitationPosition, p.ExcitationWavelength, p.EmissionPosition, p.EmissionWavelength, p.ScalingFactorNormal, p.InstallationDate)),
                pairs.Select(p => (p.ExcitationPosition, p.ExcitationWavelength, p.EmissionPosition, p.EmissionWavelength, p.ScalingFactorNormal, p.InstallationDate)));
            // ScalingFactorSmall is left out of the tuple comparison, so it is checked on its own.
            Assert.Equal(12500m, pairs[0].ScalingFactorSmall);
            Assert.Equal(new uint[] { 1, 3 }, dispensers.Select(d => d.Dispenser));

            // The installation timestamp is replaced with a non-ISO text. The reader does not
            // throw; it leaves the date at default(DateTime).
            Helpers.ConvertFromXml(XElement.Parse(xml.Replace("2026-01-05T08:30:00", "05.01.2026")), out pairs, out _);
            Assert.Equal(default(DateTime), pairs[0].InstallationDate);
        }

        [Fact]
        public void FilterSettingsSeparatePairsFromLuminometricFilters()
        {
            var t = new TestSession();
            // Each flag is passed straight to the ConvertToXml overload, so every call builds a
            // fresh document from the module's filter pairs.
            XElement Settings(bool skip = false, bool delete = false, bool setTime = false, bool scalingOnly = false)
            {
                return XElement.Parse(Helpers.ConvertToXml(t.Module.FilterPairs, skip, delete, setTime, scalingOnly));
            }

            List<string> Names(XElement root, string section)
            {
                // Flattens a section to "name=value" strings taken from the grandchildren of the
                // section element. This lets assertions ignore the per-pair wrapper elements.
                return root.Elements().Single(e => e.Name.LocalName == section).Elements().SelectMany(e => e.Elements()).Select(e => e.Name.LocalName + "=" + e.Value).ToList();
            }

            var plain = Settings();
            Assert.Equal("http://tempuri.org/AscentNonVolatileSettingsSchema.xsd", plain.Name.NamespaceName);
            Assert.Contains("exWavelength=485", Names(plain, "FilterPairs"));
            Assert.Contains("scalingFactorNormal=1.25", Names(plain, "FilterPairs"));
            // Luminometric filters go to a separate Filters section, one entry per filter, apart
            // from the excitation and emission pairs.
            Assert.Equal(new[] { "position=2", "wavelength=560", "scalingFactor=1", "installationDate=2026-02-01T00:00:00" }, Names(plain, "Filters"));
            Assert.Empty(plain.Elements().Single(e => e.Name.LocalName == "Dispensers").Elements());
            // DateTimeSettings is written only when setTime is true.
            Assert.DoesNotContain(plain.Elements(), e => e.Name.LocalName == "DateTimeSettings");

            // Deleting writes the pairs with their wavelengths set to 0.
            Assert.Contains("exWavelength=0", Names(Settings(delete: true), "FilterPairs"));
            Assert.Contains("skipValidationChip=true", Names(Settings(skip: true), "FilterPairs"));
            Assert.Contains(Settings(setTime: true).Elements(), e => e.Name.LocalName == "DateTimeSettings");
            // The scaling-only form drops the wavelength fields but keeps position, scaling factor
            // and installation date.
            Assert.DoesNotContain(Names(Settings(scalingOnly: true), "FilterPairs"), n => n.StartsWith("exWavelength"));
            Assert.Equal(new[] { "position=2", "scalingFactor=1", "installationDate=2026-02-01T00:00:00" }, Names(Settings(scalingOnly: true), "Filters"));

            // The current time is written as ISO text to the second, with no fraction or offset.
            Assert.Contains("<CurrentDateTime>2026-12-14T09:05:00</CurrentDateTime>", Helpers.DateTimeSettingsToXml(new DateTime(2026, 12, 14, 9, 5, 0)));
            // One element is written for each dispenser number given.
            Assert.Equal(2, XElement.Parse(Helpers.ConvertToXmlSelectDispensers(new uint[] { 1, 2 })).Elements().Count());
        }

        [Fact]
        public void ReportsReadResourceTextsAndTables()
        {
            var xml = XElement.Parse("<Reports><ReportSection header=\"REP_Instrument\">"
                + "<Property name=\"REP_CurrentBeam\" value=\"REP_CurrentBeamNormal\"/><Property name=\"Incubating\" value=\"True\"/>"
                + "<Property name=\"Heating\" value=\"false\"/><Property name=\"Lamp\" value=\"\"/><Property name=\"Code\" value=\"REP_Unknown\"/>"
                + "<TableRow a=\"1\" b=\"2\"/><TableRow a=\"3\"/></ReportSection></Reports>");

            // ConvertFromXml fills one ReportData for the Reports root, with a section for each
            // ReportSection.
            Helpers.ConvertFromXml(xml, out List<ReportData> reports);

            var section = Assert.Single(Assert.Single(reports).Sections);
            // Headers, names and values that are resource keys are replaced by their resource
            // text.
            Assert.Equal(Text.REP_Instrument, section.Header);
            Assert.Equal(Text.REP_CurrentBeamNormal, section.Data[Text.REP_CurrentBeam]);
            // "True" and "false" become Yes and No whatever their case, and an empty value becomes
            // N/A. "REP_Unknown" is not a resource key, so it stays literal.
            Assert.Equal((Text.REP_Yes, Text.REP_No, Text.REP_NA, "REP_Unknown"), (section.Data["Incubating"], section.Data["Heating"], section.Data["Lamp"], section.Data["Code"]));
            // Table rows are keyed from 1 in document order. Each row keeps its attribute values
            // in order, so the second row has only one value.
            Assert.Equal(new[] { "1", "2" }, section.TableDatas[1].Values);
            Assert.Equal(new[] { "3" }, section.TableDatas[2].Values);
        }

        [Fact]
        public void ParametersAreWrittenAsParameterSet()
        {
            var parameters = new List<Tuple<string, string, object>> { Tuple.Create("Int32", "Gain", (object)5), Tuple.Create("Boolean", "On", (object)true) };

            // Each tuple becomes a Parameter with parameterType and name attributes. Inside it is
            // a child element named after the type that holds the value, with booleans in lower
            // case.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><ParameterSet><Parameter parameterType=\"Int32\" name=\"Gain\"><Int32>5</Int32></Parameter>"
                + "<Parameter parameterType=\"Boolean\" name=\"On\"><Boolean>true</Boolean></Parameter></ParameterSet>", Helpers.GenerateXMLParameters(parameters));
            // Passing false leaves out the XML declaration.
            Assert.StartsWith("<ParameterSet>", Helpers.GenerateXMLParameters(parameters, false));
        }

        [Fact]
        public void ErrorMessagesNameTheCommandAndTheCode()
        {
            var provider = new ErrorProvider();
            string code4 = ReturnCodes.GetReplyString(4);

            // An error message is the formatted CommandError text, then "Error 4: : ", then the
            // reply string for the code.
            Assert.Equal(string.Format(Text.CommandError, "ExecuteMethod") + "Error 4: : " + code4, provider.GetErrorMessageWithInstrumentName(4, "ExecuteMethod", null, null, true, false));
            // A warning uses CommandWarning and takes its text from GetCode, not from
            // GetReplyString.
            Assert.Equal(string.Format(Text.CommandWarning, "ExecuteMethod") + "Warning 12: : " + ReturnCodes.GetCode(12), provider.GetErrorMessageWithInstrumentName(12, "ExecuteMethod", null, null, false, true));
            // With an instrument name and the final flag false, the message starts with " SN1: "
            // and has no "Error N" part.
            Assert.Equal(" SN1: " + string.Format(Text.CommandError, "Reset") + ": " + code4, provider.GetErrorMessageWithInstrumentName(4, "Reset", "reader", "SN1", true, false, false));
            // Code 0 with no command gives only the "Error 0: " prefix.
            Assert.Equal("Error 0: ", provider.GetErrorMessageWithInstrumentName(0, null, null, null, true, true));
            // InstrumentCapability gives back the bare reply string, with no prefix.
            Assert.Equal(code4, new InstrumentCapability(new TestSession().Instrument).GetErrorMessage(4, false, true));
        }

        [Fact]
        public void StaticsConvertDurationsXmlAndObjects()
        {
            Assert.Equal("PT1H30M", TimeSpan.FromMinutes(90).TranslateTimeSpanToSOAPDuration());
            // A negative span is written as PT0S, and so is TimeSpan.MaxValue.
            Assert.Equal("PT0S", TimeSpan.FromSeconds(-1).TranslateTimeSpanToSOAPDuration());
            Assert.Equal("PT0S", TimeSpan.MaxValue.TranslateTimeSpanToSOAPDuration());
            // The parser accepts lower case and a comma as decimal mark, so "pt1,5s" is 1.5 s.
            Assert.Equal(TimeSpan.FromSeconds(1.5), Statics.TranslateSOAPDurationToTimeSpan("pt1,5s"));
            // PT0S and an empty string both parse to TimeSpan.MaxValue, the reverse of writing
            // MaxValue as PT0S.
            Assert.Equal(TimeSpan.MaxValue, Statics.TranslateSOAPDurationToTimeSpan("PT0S"));
            Assert.Equal(TimeSpan.MaxValue, Statics.TranslateSOAPDurationToTimeSpan(""));

            // Array items are joined with '#'.
            Assert.Equal("1#2#3", Statics.TransformObjectToString(new[] { 1, 2, 3 }));
            Assert.Equal("PT5S", Statics.TransformObjectToString(TimeSpan.FromSeconds(5)));
            Assert.Null(Statics.TransformObjectToString(null));
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under German culture, decimals still use '.' and dates are written month first, so
            // the output does not depend on the current culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Assert.Equal("1.5#01/02/2026 03:04:05", Statics.TransformObjectToString(new object[] { 1.5m, new DateTime(2026, 1, 2, 3, 4, 5) }));
            System.Globalization.CultureInfo.CurrentCulture = culture;

            var document = Statics.TranslateStringToXmlDocument("<a>1</a>");
            // Converting the document back to a string adds a UTF-8 XML declaration.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><a>1</a>", Statics.TranslateXmlDocumentToString(document));
            // Deserializing into XmlDocument returns the same document instance.
            Assert.Same(document, Statics.DeserializeXmlIntoObject(typeof(System.Xml.XmlDocument), document));
            var list = Statics.SerializeObjectIntoXml(new List<int> { 4, 5 });
            // A List<int> survives the XmlSerializer round trip with its order kept.
            Assert.Equal(new List<int> { 4, 5 }, Statics.DeserializeXmlIntoObject(typeof(List<int>), list));
            // Assert.Throws needs the exact Exception type, so the helper must report the
            // serializer failure as a plain Exception.
            Assert.Throws<Exception>(() => Statics.SerializeObjectIntoXml(new Plain()));
        }
    }
}
