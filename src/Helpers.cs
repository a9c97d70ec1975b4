/*
 * Turns reader domain objects into XML command text and parses the reader's XML replies back into
 * models. A session becomes a Session document holding the plate template, the plates, the
 * protocol timing and then the steps. WriteSteps hands each step to one writer per step type, and
 * each writer starts its element through WriteProtocolStep, which leaves that element open for the
 * caller to close. The static fields _stepIndex and _plateInFirst are reset by WriteSteps and read
 * by WriteProtocolStep while one session is written. Filter scaling factors are divided by
 * 1,000,000 on the way out and multiplied by it on the way in. Parameter sets are built by plain
 * string concatenation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.AscentBase.Domain.Resources;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    /// <summary>
    /// Every member is static, so the class is used without an instance. Its only state is the two
    /// static fields that WriteSteps resets each time it starts writing steps.
    /// </summary>
    public class Helpers
    {
        #region Private Constants

        // xml
        private const string XML_HEADER = @"<?xml version=""1.0"" encoding=""utf-8""?>";

        // parameters
        private const string XML_PARAMETER = @"Parameter";
        /// <summary>
        /// Outer element of the GenerateXMLParameters output. XML_PARAMETER names each entry inside
        /// it, and StartTag closes that entry again after writing its value.
        /// </summary>
        private const string XML_PARAMETERSET = @"ParameterSet";

        // STEPS
        private const string NO_TIME = @"PT0S";
        #endregion

        /// <summary>
        /// Counter used as the index of steps written without a domain step, which are the added
        /// PlateIn and PlateOut steps. WriteSteps sets it to 0, raises it once for an added PlateIn
        /// and once per protocol step, skipped types included, so the trailing PlateOut gets the
        /// count of positions.
        /// </summary>
        private static int _stepIndex = 0;

        /// <summary>
        /// True when WriteSteps inserted its own PlateInStep at the front. WriteProtocolStep then
        /// adds one to the OrderNumber of every top-level step, so the inserted step keeps index 0.
        /// </summary>
        private static bool _plateInFirst = false;

        #region Public Static Methods
        /// <summary>
        /// Gets length of XML command for upload sessison as a string
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static int GetSessionLength(Session session)
        {
            // Stays 0 for a null session or when the conversion yields only whitespace, so a
            // missing session gives 0 rather than an exception.
            int length = 0;

            if (session != null)
            {
                // Built with leavePlateInAfterExecution false, so any PlateOutStep that WriteSteps
                // appends is included in the measured length.
                string xml = ConvertToXml(session, false);
                if (!string.IsNullOrWhiteSpace(xml))
                {
                    // JsonConvert.ToString returns the text as a quoted JSON literal with quotes,
                    // backslashes and control characters escaped. The measured length therefore
                    // follows the escaped form, not the raw XML length.
                    string data = Newtonsoft.Json.JsonConvert.ToString(xml);
                    // The envelope has the shape of an UploadMethod command. 2147483647 is
                    // int.MaxValue, which has ten digits, and the two trailing spaces are counted
                    // too. Example: a 500-character escaped literal gives 500 plus the length of
                    // the fixed text around it.
                    length = string.Format("{{\"commandName\":\"UploadMethod\", \"requestId\":2147483647, " +
                        "\"commandXml\":{0}, \"type\":\"command\"}}  ", data)
                    .Length;
                }
            }

            return length;
        }

        /// <summary>
        /// Converts session to string xml 
        /// </summary>
        /// <param name="session"></param>
        /// <param name="leavePlateInAfterExecution"></param>
        /// <returns></returns>
        public static string ConvertToXml(Session session, bool leavePlateInAfterExecution)
        {
            string xml = string.Empty;
            // writeHeader false means no XML declaration and fragment conformance, so the text
            // starts directly at the Session element.
            XmlWriterSettings xmlSettings = CreateXmlSettings(false);
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, xmlSettings))
                {
                    // Root element with a default namespace. The children below are written
                    // without a prefix, so in the output they belong to this namespace as well.
                    // The name attribute is always written empty.
                    writer.WriteStartElement("Session", "http://tempuri.org/AscentSessionSchema.xsd");
                    writer.WriteAttributeString("name", string.Empty);
                    writer.WriteAttributeString("id", session.Id.ToString());

                    writer.WriteStartElement("PlateTemplate");
                    // Only the layout's default template is described here. The first plate's own
                    // template is consulted separately below for acceleration and settle delay.
                    PlateTemplate plateTemplate = session.PlateLayout.DefaultPlateTemplate;
                    writer.WriteAttributeString("id", plateTemplate.Id.ToString());
                    // DotSeparator keeps "." as the decimal mark whatever the thread culture is. A
                    // size of 127.76 is written as "127.76" even where the culture would write
                    // "127,76".
                    writer.WriteElementString("XSize", plateTemplate.PhysicalSizeX.ToString(DotSeparator()));
                    writer.WriteElementString("YSize", plateTemplate.PhysicalSizeY.ToString(DotSeparator()));
                    writer.WriteElementString("ZSize", plateTemplate.PhysicalSizeZ.ToString(DotSeparator()));
                    writer.WriteElementString("WellCountX", plateTemplate.WellCountX.ToString());
                    writer.WriteElementString("WellCountY", plateTemplate.WellCountY.ToString());
                    writer.WriteElementString("A1PositionX", plateTemplate.WellA1PositionX.ToString(DotSeparator()));
                    writer.WriteElementString("A1PositionY", plateTemplate.WellA1PositionY.ToString(DotSeparator()));
                    writer.WriteElementString("WellSpacing", plateTemplate.WellSpacing.ToString(DotSeparator()));
                    writer.WriteElementString("WellTopDiameter", plateTemplate.WellTopDiameter.ToString(DotSeparator()));
                    writer.WriteElementString("WellBottomDiameter", plateTemplate.WellBottomDiameter.ToString(DotSeparator()));
                    writer.WriteElementString("WellDepth", plateTemplate.WellDepth.ToString(DotSeparator()));
                    writer.WriteElementString("WellVolume", plateTemplate.WellVolume.ToString(DotSeparator()));
                    writer.WriteEndElement();

                    // Writes the Plates element between PlateTemplate and Protocol. Nothing is
                    // written there when the layout has no plates.
                    WritePlates(session, writer);

                    writer.WriteStartElement("Protocol");

                    // Acceleration comes from the first plate's template for the instrument's
                    // product id. First throws InvalidOperationException when the layout has no
                    // plates, so at least one plate is a precondition of the whole conversion.
                    writer.WriteElementString("PlateAcceleration",
                        session.PlateLayout.Plates.First().PlateTemplate.GetPlateAcceleration(session.Instrument.InstrumentType.ProductId).ToString());

                    // ExecutionType is left out entirely when no measurement order is set.
                    // SettleDelay and WellInterval, by contrast, fall back to "0".
                    if (session.Protocol.MeasurementOrder.HasValue)
                    {
                        writer.WriteElementString("ExecutionType", session.Protocol.MeasurementOrder.Value.ToString());
                    }

                    if (session.Protocol.UseSettleDelay)
                    {
                        // The delay is written in milliseconds from the first plate's template, so
                        // a 1.5 second delay becomes "1500".
                        writer.WriteElementString("SettleDelay",
                            session.PlateLayout.Plates.First().PlateTemplate.GetSettleDelay().TotalMilliseconds.ToString(DotSeparator()));
                    }
                    else
                    {
                        writer.WriteElementString("SettleDelay", "0");
                    }

                    if (session.Protocol.WellInterval.HasValue)
                    {
                        // Also in milliseconds. TotalMilliseconds is a double, so a fractional
                        // interval such as 0.25 ms keeps its fraction, written with a dot.
                        writer.WriteElementString("WellInterval",
                            session.Protocol.WellInterval.Value.TotalMilliseconds.ToString(DotSeparator()));
                    }
                    else
                    {
                        writer.WriteElementString("WellInterval", "0");
                    }

                    // The Steps element is written only when ProtocolSteps has entries. WriteSteps
                    // then enumerates session.Protocol.Steps and calls First and Last on it, so
                    // that list must not be empty either.
                    if (session.Protocol.ProtocolSteps.Count > 0)
                    {
                        writer.WriteStartElement("Steps");

                        WriteSteps(session, writer, leavePlateInAfterExecution);

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                // The stream is read only after the inner using has disposed the writer, which
                // flushes its buffered output. The bytes are then decoded with the same
                // Encoding.Default the writer was given.
                xml = Encoding.Default.GetString(stream.ToArray());
            }
            return xml;
        }

        /// <summary>
        /// Converts filter pairs to XML string for reader commands
        /// </summary>
        /// <param name="filterPairs"></param>
        /// <param name="skipFilterPairValidation"></param>
        /// <param name="deleteFilter"></param>
        /// <param name="setTime"></param>
        /// <param name="scalingFactorsOnly"></param>
        /// <returns></returns>
        public static string ConvertToXml(IEnumerable<FilterPair> filterPairs, bool skipFilterPairValidation = false,
            bool deleteFilter = false, bool setTime = false, bool scalingFactorsOnly = false)
        {
            string xml = string.Empty;
            XmlWriterSettings xmlSettings = CreateXmlSettings(false);
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, xmlSettings))
                {
                    // Namespaced root for the non-volatile settings command. The filter, dispenser
                    // and optional time sections below follow in this fixed order.
                    writer.WriteStartElement("NonVolatileSettings", "http://tempuri.org/AscentNonVolatileSettingsSchema.xsd");

                    FiltersToXml(writer, filterPairs, skipFilterPairValidation, deleteFilter, scalingFactorsOnly);

                    // With null, the Dispensers element is written empty, so this command always
                    // carries it.
                    DispensersToXml(writer, null);

                    // The time written here is DateTime.UtcNow. The public DateTimeSettingsToXml
                    // overload instead writes the value it is given unchanged.
                    if (setTime)
                    {
                        DateTimeSettingsToXml(writer);
                    }

                    writer.WriteEndElement();
                }
                // As in the session overload, the stream is read only after the writer has been
                // disposed and so flushed.
                xml = Encoding.Default.GetString(stream.ToArray());
            }

            return xml;
        }

        /// <summary>
        /// Converts filter pairs to xml string for non volatile settings command
        /// </summary>
        /// <param name="filterPairs"></param>
        /// <param name="dispensers"></param>
        /// <returns></returns>
        public static string ConvertToXmlNonVolatileSettings(IEnumerable<FilterPair> filterPairs, IEnumerable<uint> dispensers)
        {
            // Unlike ConvertToXml, this writes to a StringWriter with tab indentation and a root
            // element without a namespace. The result is read from the StringWriter as a .NET
            // string.
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "\t",
                    Encoding = Encoding.Default,
                    OmitXmlDeclaration = true,
                    ConformanceLevel = ConformanceLevel.Fragment
                };

                using (XmlWriter writer = XmlWriter.Create(stringWriter, xmlSettings))
                {
                    writer.WriteStartElement("NonVolatileSettings");

                    // Uses the FiltersToXml defaults: validation is not skipped, wavelengths are
                    // kept, both wavelength fields are written, and pairs are split by excitation
                    // wavelength.
                    FiltersToXml(writer, filterPairs);

                    DispensersToXml(writer, dispensers);

                    writer.WriteEndElement();

                    writer.Flush();
                }

                // Read after the XmlWriter's using block has ended, so all of its output is
                // already in the StringWriter.
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Converts DateTime to xml string for non volatile settings command
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static string DateTimeSettingsToXml(DateTime dateTime)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "\t",
                    Encoding = Encoding.Default,
                    OmitXmlDeclaration = true,
                    ConformanceLevel = ConformanceLevel.Fragment
                };

                using (XmlWriter writer = XmlWriter.Create(stringWriter, xmlSettings))
                {
                    writer.WriteStartElement("NonVolatileSettings");

                    writer.WriteStartElement("DateTimeSettings");
                    // The format has no fractional seconds and no zone designator, and the value's
                    // Kind is not consulted, so local and UTC values are written alike.
                    // InvariantCulture keeps the digits and the ":" separator fixed.
                    writer.WriteElementString("CurrentDateTime", dateTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    writer.Flush();
                }

                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Converts selected dispensers to xml string fore reader commands
        /// </summary>
        /// <param name="dispensers"></param>
        /// <returns></returns>
        public static string ConvertToXmlSelectDispensers(IEnumerable<uint> dispensers)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings
                {
                    Indent = true,
                    IndentChars = "\t",
                    Encoding = Encoding.Default,
                    OmitXmlDeclaration = true,
                    ConformanceLevel = ConformanceLevel.Fragment
                };

                using (XmlWriter writer = XmlWriter.Create(stringWriter, xmlSettings))
                {
                    // The root is Dispensers even for null or empty input, which then yields an
                    // empty element. Example: dispensers 1 and 2 give two Dispenser elements, each
                    // holding a lower-case dispenser child with the number.
                    writer.WriteStartElement("Dispensers");

                    if (dispensers != null)
                    {
                        foreach (uint dispenser in dispensers)
                        {
                            writer.WriteStartElement("Dispenser");
                            writer.WriteElementString("dispenser", dispenser.ToString());
                            writer.WriteEndElement();
                        }
                    }

                    writer.WriteEndElement();

                    writer.Flush();
                }

                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Converts nonvolatile settings response to model
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="filterPairs"></param>
        /// <param name="dispensers"></param>
        public static void ConvertFromXml(XElement xml, out List<FilterPair> filterPairs, out List<DispenserParameters> dispensers)
        {
            // Both lists start empty. A reply with none of the three sections therefore yields two
            // empty lists rather than nulls.
            List<FilterPair> filters = new List<FilterPair>();
            List<DispenserParameters> dispenserParameters = new List<DispenserParameters>();

            // Sections are matched by local name only, so the reply's namespace is ignored. Only
            // the first FilterPairs element is read.
            if (xml.Elements().Any(x => { return (x.Name.LocalName == "FilterPairs"); }))
            {
                // fluoro filters
                XElement fPairs = xml.Elements().First(x => { return (x.Name.LocalName == "FilterPairs"); });
                // The foreach casts each child node to XElement, so the section must contain only
                // element children. Each child must carry all seven named values read below, or
                // First throws.
                foreach (XElement fPair in fPairs.Nodes())
                {
                    FilterPair filterPair = new FilterPair();
                    filterPair.ExcitationPosition = Convert.ToInt32(fPair.Elements().First(x => { return (x.Name.LocalName == "exPosition"); }).Value);
                    filterPair.ExcitationWavelength = Convert.ToInt32(fPair.Elements().First(x => { return (x.Name.LocalName == "exWavelength"); }).Value);
                    filterPair.EmissionPosition = Convert.ToInt32(fPair.Elements().First(x => { return (x.Name.LocalName == "emPosition"); }).Value);
                    filterPair.EmissionWavelength = Convert.ToInt32(fPair.Elements().First(x => { return (x.Name.LocalName == "emWavelength"); }).Value);
                    // The reply holds the factor as a decimal fraction, which is scaled by
                    // 1,000,000 for the model; this is the inverse of FiltersToXml. For example,
                    // "0.000123" becomes 123. NumberStyles.Float also accepts exponent forms such
                    // as "1.23E-4".
                    filterPair.ScalingFactorNormal = decimal.Parse(fPair.Elements().First(x => { return (x.Name.LocalName == "scalingFactorNormal"); }).Value, 
                        NumberStyles.Float, CultureInfo.InvariantCulture) * 1000000;
                    filterPair.ScalingFactorSmall = decimal.Parse(fPair.Elements().First(x => { return (x.Name.LocalName == "scalingFactorSmall"); }).Value, 
                        NumberStyles.Float, CultureInfo.InvariantCulture) * 1000000;
                    DateTime dt;
                    // A date that does not match the format exactly is skipped, leaving
                    // InstallationDate as the FilterPair constructor set it. The installationDate
                    // element itself must still exist.
                    if (DateTime.TryParseExact(fPair.Elements().First(x => { return (x.Name.LocalName == "installationDate"); }).Value,
                        "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        filterPair.InstallationDate = dt;
                    }
                    filters.Add(filterPair);
                }
            }
            if (xml.Elements().Any(x => { return (x.Name.LocalName == "Filters"); }))
            {
                // luminometric filters
                XElement fPairs = xml.Elements().First(x => { return (x.Name.LocalName == "Filters"); });
                // Only emission position, wavelength and the normal scaling factor are set, and
                // these entries go into the same list as the fluorometric pairs. When written
                // back, FiltersToXml routes them to Filters only if their excitation wavelength,
                // or excitation position in scaling-factor mode, is zero.
                foreach (XElement filter in fPairs.Nodes())
                {
                    FilterPair filterPair = new FilterPair();
                    filterPair.EmissionPosition = Convert.ToInt32(filter.Elements().First(x => { return (x.Name.LocalName == "position"); }).Value);
                    filterPair.EmissionWavelength = Convert.ToInt32(filter.Elements().First(x => { return (x.Name.LocalName == "wavelength"); }).Value);
                    filterPair.ScalingFactorNormal = decimal.Parse(filter.Elements().First(x => { return (x.Name.LocalName == "scalingFactor"); }).Value,
                       NumberStyles.Float, CultureInfo.InvariantCulture) * 1000000;
                    DateTime dt;
                    if (DateTime.TryParseExact(filter.Elements().First(x => { return (x.Name.LocalName == "installationDate"); }).Value,
                        "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        filterPair.InstallationDate = dt;
                    }
                    filters.Add(filterPair);
                }
            }

            if (xml.Elements().Any(x => { return (x.Name.LocalName == "Dispensers"); }))
            {
                // dispensers
                XElement fPairs = xml.Elements().First(x => { return (x.Name.LocalName == "Dispensers"); });
                foreach (XNode dispenser in fPairs.Nodes())
                {
                    // Only the dispenser number is read from the reply. Every other constructor
                    // argument is a fixed value: zeros, SYRINGE_1000, TIP_40, the middle tip
                    // position and the current local time.
                    DispenserParameters dp = new DispenserParameters(Convert.ToUInt32(
                        ((XElement)dispenser).Elements().First(x => { return (x.Name.LocalName == "dispenser"); }).Value), 0, 0, 0, 0, 0, CommonConst.SYRINGE_1000, CommonConst.TIP_40, 
                        InstrumentTipPosition.Middle, 0, DateTime.Now);
                    dispenserParameters.Add(dp);
                }
            }

            filterPairs = filters;
            dispensers = dispenserParameters;
        }

        /// <summary>
        /// Converts reports response to model
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="reportsList"></param>
        public static void ConvertFromXml(XElement xml, out List<ReportData> reportsList)
        {
            // Each ReportSection element becomes its own ReportData holding exactly one section,
            // always typed ReportType.Date. The list length therefore equals the number of
            // ReportSection children.
            List<ReportData> reportDatas = new List<ReportData>();

            IEnumerable<XElement> reports = xml.Elements("ReportSection");
            foreach (XElement report in reports)
            {
                ReportSection reportSection = new ReportSection();
                ReportData reportData = new ReportData()
                {
                    ReportType = ReportType.Date
                };

                Dictionary<string, string> data = new Dictionary<string, string>();
                IEnumerable<XElement> reportProperties = report.Elements("Property");
                foreach (XElement property in reportProperties)
                {
                    // Both attributes are required. A Property without name or value makes
                    // Attribute return null, and reading Value then throws NullReferenceException.
                    var name = property.Attribute("name").Value;
                    var value = property.Attribute("value").Value;

                    // Values starting with "REP_", in any case, are treated as resource keys and
                    // localized when the key exists. An unknown "REP_" key falls to the else
                    // branch and, not being true, false or empty, is kept as sent.
                    if (value.StartsWith("REP_", StringComparison.InvariantCultureIgnoreCase) &&
                        AscentBase_Domain.ResourceManager.GetString(value) != null)
                    {
                        value = AscentBase_Domain.ResourceManager.GetString(value);
                    }
                    else
                    {
                        // Booleans compare case-insensitively, so "TRUE" and "True" both become
                        // the localized REP_Yes text. An empty value becomes REP_NA.
                        if (value.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                        {
                            value = AscentBase_Domain.REP_Yes;
                        }
                        else if (value.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                        {
                            value = AscentBase_Domain.REP_No;
                        }
                        else if (string.IsNullOrEmpty(value))
                        {
                            value = AscentBase_Domain.REP_NA;
                        }
                    }

                    // Property names are localized when a resource with that key exists; otherwise
                    // the raw name is kept.
                    if (AscentBase_Domain.ResourceManager.GetString(name) != null)
                    {
                        name = AscentBase_Domain.ResourceManager.GetString(name);
                    }

                    // Dictionary.Add throws ArgumentException on a repeated key. The check runs
                    // after localization, so two raw names that translate to the same text also
                    // collide.
                    data.Add(name, value);
                }

                // Rows are keyed from 1 upwards in document order. Each row's cells are its
                // attribute values in attribute order, and the attribute names are dropped.
                int i = 1;
                IEnumerable<XElement> tables = report.Elements("TableRow");
                foreach (XElement tableRow in tables)
                {
                    TableData tableData = new TableData();
                    foreach (XAttribute tableColumn in tableRow.Attributes())
                    {
                        tableData.Values.Add(tableColumn.Value);
                    }
                    reportSection.TableDatas.Add(i, tableData);
                    i++;
                }

                reportSection.Data = data;
                // Unlike property names, the header is not kept raw when no resource matches:
                // ResourceManager.GetString then returns null, so Header becomes null. A missing
                // header attribute throws.
                reportSection.Header = AscentBase_Domain.ResourceManager.GetString(report.Attribute("header").Value);

                reportData.Sections.Add(reportSection);
                reportDatas.Add(reportData);
            }

            reportsList = reportDatas;
        }

        /// <summary>
        /// Adds XML header to parameter string
        /// </summary>
        /// <param name="setParameters"></param>
        /// <param name="insertHeader"></param>
        /// <returns></returns>
        public static string GenerateXMLParameters(List<Tuple<String, String, Object>> setParameters, bool insertHeader = true)
        {
            string xml = string.Empty;

            // StartTag with a list writes every Parameter element in full, closing tags included,
            // so only the ParameterSet wrapper is opened and closed here. Names and values are
            // escaped.
            xml = StartTag(XML_PARAMETERSET) +
                StartTag(XML_PARAMETER, setParameters) +
                EndTag(XML_PARAMETERSET);

            // Example: one tuple ("int", "Gain", 5) gives <ParameterSet><Parameter
            // parameterType="int" name="Gain"><int>5</int></Parameter></ParameterSet>. With
            // insertHeader, the XML_HEADER declaration is put in front. An empty list gives an
            // empty ParameterSet.
            if (insertHeader)
            {
                xml = AddMainFrames(xml);
            }

            return xml;
        }

        /// <summary>
        /// Gets calculated point count and point distance of wells in session's protocol
        /// </summary>
        /// <param name="session"></param>
        /// <param name="plateId"></param>
        /// <param name="stepId"></param>
        /// <param name="wellDiameterPointCount"></param>
        /// <param name="pointDistance"></param>
        public static bool GetPointCountAndDistance(Session session, Guid plateId, Guid stepId, out uint wellDiameterPointCount, out uint pointDistance)
        {
            FluorometricFilterMeasurementStep fluorometricStep;
            // With a real id, a step of another type becomes null through the as cast, and the
            // method falls through to the defaults. Guid.Empty selects the first fluorometric step
            // instead.
            if (stepId != Guid.Empty)
            {
                fluorometricStep = session.Protocol.ProtocolSteps.FirstOrDefault(x => x.Id == stepId) as FluorometricFilterMeasurementStep;
            }
            else
            {
                fluorometricStep = session.Protocol.ProtocolSteps.FirstOrDefault(x => x.Type == StepType.FluorometricFilter) as FluorometricFilterMeasurementStep;
            }

            if (fluorometricStep != null)
            {
                PlateTemplate plateTmplate;
                // With a real plate id, Single throws when no plate, or more than one plate, has
                // that id. Guid.Empty takes the first plate, which needs a non-empty layout.
                if (plateId != Guid.Empty)
                {
                    plateTmplate = session.PlateLayout.Plates.Single(p => p.Id == plateId).PlateTemplate;
                }
                else
                {
                    plateTmplate = session.PlateLayout.Plates.First().PlateTemplate;
                }
                
                // The count is computed before the branches but reaches the caller only when one
                // of the two branches below returns. Otherwise it is overwritten with 1.
                wellDiameterPointCount = (uint)session.GetWellDiameterPointCount(fluorometricStep);
                if (fluorometricStep.IsMultipoint)
                {
                    // Plate height, well depth and bottom diameter are converted from millimetres
                    // to instrument units. The calculator then combines them with the beam and the
                    // point count.
                    pointDistance = MultipointDistanceCalculator.GetPointDistance(fluorometricStep.Beam, wellDiameterPointCount,
                        CommonHelpers.ConvertMmToInstrumentUnits(plateTmplate.PhysicalSizeZ),
                        CommonHelpers.ConvertMmToInstrumentUnits(plateTmplate.WellDepth),
                        CommonHelpers.ConvertMmToInstrumentUnits(plateTmplate.WellBottomDiameter));
                    return true;
                }

                // A null flag counts as false. This branch is reached only for steps that are not
                // multipoint, and it uses only the bottom diameter and the point count.
                if (fluorometricStep.IsFluoroSpotEquivalentMeasurement ?? false)
                {
                    // Use "manual" point distance
                    pointDistance = MultipointDistanceCalculator.CalculatePointDistanceFluorospotEquivalentMeasurement(
                         CommonHelpers.ConvertMmToInstrumentUnits(plateTmplate.WellBottomDiameter), wellDiameterPointCount);
                    return true;
                }
            }

            // Specific step not found or it is not one step - use default values
            wellDiameterPointCount = 1;
            pointDistance = 1;
            // The false result lets GetPointDistance tell these defaults apart from a computed
            // distance.
            return false;
        }

        /// <summary>
        /// Returns point distance
        /// </summary>
        /// <param name="session"></param>
        /// <param name="plateId"></param>
        /// <param name="stepId"></param>
        /// <returns></returns>
        public static decimal GetPointDistance(Session session, Guid plateId, Guid stepId)
        {
            uint wellDiameterPointCount;
            uint pointDistance;
            // Only a computed distance is passed on. When no fluorometric step qualifies, the
            // result is 0, not the default of 1. For example, a plain single-point step makes
            // WriteFluorometricFilterStep write pointDistance="0".
            if (GetPointCountAndDistance(session, plateId, stepId, out wellDiameterPointCount, out pointDistance))
            {
                return pointDistance;
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Creates XML writer settings
        /// </summary>
        /// <param name="writeHeader"></param>
        /// <returns></returns>
        public static XmlWriterSettings CreateXmlSettings(bool writeHeader = true)
        {
            // No indentation, so the session and filter commands come out on one line.
            // Encoding.Default is used both here and when the stream bytes are decoded back into a
            // string.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
            {
                Indent = false,
                Encoding = Encoding.Default
            };

            // writeHeader false drops the declaration and relaxes conformance to fragment level.
            // The default, true, keeps the declaration and document conformance.
            if (!writeHeader)
            {
                xmlWriterSettings.OmitXmlDeclaration = true;
                xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
            }

            return xmlWriterSettings;
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// Converts dateTime to xml settings
        /// </summary>
        /// <param name="writer"></param>
        private static void DateTimeSettingsToXml(XmlWriter writer)
        {
            writer.WriteStartElement("DateTimeSettings");
            // Always the UTC clock at the moment of writing, with second precision only.
            writer.WriteElementString("CurrentDateTime", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts filter pairs to xml settings
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="filterPairs"></param>
        /// <param name="skipFilterPairValidation"></param>
        /// <param name="deleteFilter"></param>
        /// <param name="scalingFactorsOnly"></param>
        private static void FiltersToXml(XmlWriter writer, IEnumerable<FilterPair> filterPairs, bool skipFilterPairValidation = false,
            bool deleteFilter = false, bool scalingFactorsOnly = false)
        {
            // FilterPairs and Filters are both written in every case, empty when the list is null
            // or empty.
            writer.WriteStartElement("FilterPairs");

            if (filterPairs != null && filterPairs.Any())
            {
                if (scalingFactorsOnly)
                {
                    // In scaling-factor mode, a pair counts as fluorometric when its excitation
                    // position is non-zero. Only positions, factors and the date are sent; the
                    // wavelengths are left out.
                    foreach (var filterPair in filterPairs.Where(x => x.ExcitationPosition != 0).ToList())
                    {
                        writer.WriteStartElement("FilterPair");
                        writer.WriteElementString("exPosition", filterPair.ExcitationPosition.ToString());
                        writer.WriteElementString("emPosition", filterPair.EmissionPosition.ToString());
                        // The model stores factors times 1,000,000, and dividing restores the
                        // reply's form, so 123 becomes "0.000123". InvariantCulture keeps the dot
                        // as the decimal mark.
                        writer.WriteElementString("scalingFactorNormal", (filterPair.ScalingFactorNormal / 1000000).ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("scalingFactorSmall", (filterPair.ScalingFactorSmall / 1000000).ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("installationDate", filterPair.InstallationDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                        if (skipFilterPairValidation)
                        {
                            // Written only when validation is skipped, and then always as
                            // lower-case "true". Otherwise the element is absent.
                            writer.WriteElementString("skipValidationChip", skipFilterPairValidation.ToString().ToLower());
                        }
                        writer.WriteEndElement();
                    }
                }
                else
                {
                    // Outside scaling-factor mode, the split uses the excitation wavelength
                    // instead. A pair with a position but a zero wavelength is therefore sent as a
                    // luminometric Filter.
                    foreach (var filterPair in filterPairs.Where(x => x.ExcitationWavelength != 0).ToList())
                    {
                        writer.WriteStartElement("FilterPair");
                        writer.WriteElementString("exPosition", filterPair.ExcitationPosition.ToString());
                        // deleteFilter zeroes only the wavelengths. Positions, factors and dates
                        // are still sent.
                        writer.WriteElementString("exWavelength", deleteFilter ? "0" : filterPair.ExcitationWavelength.ToString());
                        writer.WriteElementString("emPosition", filterPair.EmissionPosition.ToString());
                        writer.WriteElementString("emWavelength", deleteFilter ? "0" : filterPair.EmissionWavelength.ToString());
                        writer.WriteElementString("scalingFactorNormal", (filterPair.ScalingFactorNormal / 1000000).ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("scalingFactorSmall", (filterPair.ScalingFactorSmall / 1000000).ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("installationDate", filterPair.InstallationDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                        if (skipFilterPairValidation)
                        {
                            writer.WriteElementString("skipValidationChip", skipFilterPairValidation.ToString().ToLower());
                        }
                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Filters");

            if (filterPairs != null && filterPairs.Any())
            {
                if (scalingFactorsOnly)
                {
                    // The complement of the condition used for FilterPairs above, so within one
                    // mode each entry goes to exactly one of the two sections.
                    var emFilters = filterPairs.Where(x => x.ExcitationPosition == 0).ToList();
                    if (emFilters.Count > 0)
                    {
                        foreach (var filter in emFilters)
                        {
                            writer.WriteStartElement("Filter");
                            writer.WriteElementString("position", filter.EmissionPosition.ToString());
                            // Luminometric filters carry only the normal factor;
                            // ScalingFactorSmall is not sent for them.
                            writer.WriteElementString("scalingFactor", (filter.ScalingFactorNormal / 1000000).ToString(CultureInfo.InvariantCulture));
                            writer.WriteElementString("installationDate", filter.InstallationDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                            writer.WriteEndElement();
                        }
                    }
                }
                else
                {
                    var emFilters = filterPairs.Where(x => x.ExcitationWavelength == 0).ToList();
                    if (emFilters.Count > 0)
                    {
                        foreach (var filter in emFilters)
                        {
                            writer.WriteStartElement("Filter");
                            writer.WriteElementString("position", filter.EmissionPosition.ToString());
                            // Same deleteFilter rule as for pairs: the wavelength becomes "0"
                            // while the position stays.
                            writer.WriteElementString("wavelength", deleteFilter ? "0" : filter.EmissionWavelength.ToString());
                            writer.WriteElementString("scalingFactor", (filter.ScalingFactorNormal / 1000000).ToString(CultureInfo.InvariantCulture));
                            writer.WriteElementString("installationDate", filter.InstallationDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                            writer.WriteEndElement();
                        }
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts dispensersSettings to xml
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="dispensers"></param>
        private static void DispensersToXml(XmlWriter writer, IEnumerable<uint> dispensers)
        {
            // The element is written even for null or empty input. ConvertToXml passes null here,
            // which produces an empty Dispensers element.
            writer.WriteStartElement("Dispensers");

            if (dispensers != null && dispensers.Any())
            {
                foreach (var dispenser in dispensers)
                {
                    writer.WriteStartElement("Dispenser");

                    writer.WriteElementString("dispenser", dispenser.ToString());

                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts attachedplates to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        private static void WritePlates(Session session, XmlWriter writer)
        {
            // Plates are written in ascending PlateNumber order, whatever their order in the
            // layout list.
            if (session.PlateLayout.Plates.Count > 0)
            {
                writer.WriteStartElement("Plates");
                foreach (var plate in session.PlateLayout.Plates.OrderBy(x => x.PlateNumber))
                {
                    // WritePlateTag closes only its SelectedWells child and leaves Plate open. The
                    // WriteEndElement below closes it, so the two calls must stay paired.
                    WritePlateTag(writer, plate);

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Converts protocol steps to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <param name="leavePlateInAfterExecution"></param>
        private static void WriteSteps(Session session, XmlWriter writer, bool leavePlateInAfterExecution)
        {
            // Both static fields are reset here, so values left by an earlier conversion do not
            // carry into this one's indexes.
            _stepIndex = 0;
            _plateInFirst = false;

            // check if first step is plate in
            if (session.Protocol.Steps.First().Type != StepType.PlateIn)
            {

                // The inserted PlateInStep has no domain step, so WriteProtocolStep gives it a new
                // GUID and the index _stepIndex, which is 0 here. First throws when Steps is
                // empty.
                WriteProtocolStep(writer, null, "PlateInStep");
                writer.WriteEndElement();
                // Raising the counter and setting the flag here shifts every later index by one.
                // Top-level steps get OrderNumber + 1, and the trailing PlateOutStep counts this
                // step too.
                _stepIndex++;
                _plateInFirst = true;
            }

            // Steps are written in list order. Types that the switch does not handle write nothing
            // but still advance _stepIndex.
            foreach (Step step in session.Protocol.Steps)
            {
                switch (step.Type)
                {
                    case StepType.BeamCalibration:
                    case StepType.LuminometricOverthrow:
                        // ignore this steps because these steps can't be send to reader
                        break;
                    case StepType.AreaDefinition:
                        WriteAreaStep(session, writer, step as Brimerel.MIP.Reader.Domain.AreaDefinitionStep);
                        break;
                    case StepType.Dispense:
                        WriteDispenseStep(session, writer, step as Brimerel.MIP.Reader.Domain.DispenseStep);
                        break;
                    case StepType.FluorometricFilter:
                        WriteFluorometricFilterStep(session, writer, step as Brimerel.MIP.Reader.Domain.FluorometricFilterMeasurementStep);
                        break;
                    case StepType.KineticLoop:
                        WriteKineticLoopStep(session, writer, step as Brimerel.MIP.Reader.Domain.KineticLoopStep);
                        break;
                    case StepType.LuminometricFilter:
                        WriteLuminometricFilterStep(session, writer, step as Brimerel.MIP.Reader.Domain.LuminometricMeasurementStep);
                        break;
                    case StepType.Pause:
                        WriteProtocolStep(writer, step as ProtocolStep, "PauseStep");
                        // Duration is omitted when no pause time is set, leaving a PauseStep with
                        // only its id and index attributes.
                        if ((step as PauseStep).PauseTime != null)
                        {
                            writer.WriteElementString("Duration", (step as PauseStep).PauseTime.Value.TranslateTimeSpanToSOAPDuration());
                        }
                        writer.WriteEndElement();
                        break;
                    case StepType.PlateIn:
                        WriteProtocolStep(writer, step as ProtocolStep, "PlateInStep");
                        writer.WriteEndElement();
                        break;
                    case StepType.PlateOut:
                        WriteProtocolStep(writer, step as ProtocolStep, "PlateOutStep");
                        writer.WriteEndElement();
                        break;
                    case StepType.Shake:
                        WriteShakeStep(session, writer, step as Brimerel.MIP.Reader.Domain.ShakeStep);
                        break;
                    case StepType.WellLoop:
                        WriteProtocolStep(writer, step as ProtocolStep, "WellLoopStep");
                        // WellCount is always written. A null BlockInterval becomes the zero
                        // duration.
                        writer.WriteElementString("WellCount", (step as WellLoopStep).WellCount.ToString());
                        if ((step as WellLoopStep).BlockInterval != null)
                        {
                            writer.WriteElementString("BlockInterval", (step as WellLoopStep).BlockInterval.Value.TranslateTimeSpanToSOAPDuration());
                        }
                        else
                        {
                            writer.WriteElementString("BlockInterval", NO_TIME);
                        }
                        writer.WriteEndElement();
                        break;
                }

                // The counter rises for skipped steps too, so it counts list entries, not written
                // elements. Example: an inserted PlateIn plus three steps leaves it at 4, which
                // becomes the trailing PlateOutStep's index.
                _stepIndex++;
            }

            // Check if last step is plate in or plate out - if yes last plate out is forbidden
            if (session.Protocol.Steps.Last().Type != StepType.PlateOut && session.Protocol.Steps.Last().Type != StepType.PlateIn && !leavePlateInAfterExecution)
            {
                // leavePlateInAfterExecution also suppresses this added step. Like the added
                // PlateIn, it gets a new GUID and the current _stepIndex as its index.
                WriteProtocolStep(writer, null, "PlateOutStep");
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Converts AreaStep to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <param name="step"></param>
        private static void WriteAreaStep(Session session, XmlWriter writer, AreaDefinitionStep step)
        {
            // Wells are grouped by plate: Distinct relies on the Plate type's equality, and each
            // group is then filtered by plate id. Plates appear in the order in which their first
            // well appears.
            WriteProtocolStep(writer, step, "AreaStep");
            foreach (var plate in step.WellLocations.Select(x => x.Plate).Distinct().ToList())
            {
                writer.WriteStartElement("Plate");
                writer.WriteAttributeString("id", plate.Id.ToString());
                writer.WriteAttributeString("index", plate.PlateNumber.ToString());
                writer.WriteStartElement("SelectedWells");
                foreach (
                    var wellLocation in
                        step.WellLocations.Where(x => x.Plate.Id == plate.Id).ToList())
                {
                    writer.WriteStartElement("Well");
                    // Attributes are emitted y first, the same order WritePlateTag uses.
                    writer.WriteAttributeString("y", wellLocation.Coordinate.Y.ToString());
                    writer.WriteAttributeString("x", wellLocation.Coordinate.X.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // Closes the AreaStep element that WriteProtocolStep left open.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts DispenseStep to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <param name="step"></param>
        private static void WriteDispenseStep(Session session, XmlWriter writer, DispenseStep step)
        {
            WriteProtocolStep(writer, step, "DispenseStep");
            writer.WriteElementString("Dispenser", step.Dispenser.ToString());
            // Before writing, the position is converted to the reader's tip-position form by
            // ConvertDispenserTipPositionToAscent.
            writer.WriteElementString("Position", step.Position.ConvertDispenserTipPositionToAscent().ToString());
            writer.WriteElementString("Volume", step.Volume.ToString());
            uint slope, startSpeed, topSpeed, aspirateSpeed, cutOffSpeed;
            // The speeds are computed for the 1000 syringe, whatever the step's volume.
            DispensingSpeedCalculator.GetSpeed(step.SelectedSpeed, CommonConst.SYRINGE_1000, out slope, out startSpeed, out topSpeed, out aspirateSpeed, out cutOffSpeed);
            writer.WriteElementString("StartSpeed", startSpeed.ToString());
            writer.WriteElementString("TopSpeed", topSpeed.ToString());
            writer.WriteElementString("AspirateSpeed", aspirateSpeed.ToString());
            writer.WriteElementString("CutOffSpeed", cutOffSpeed.ToString());
            writer.WriteElementString("Slope", slope.ToString());
            if (step.Duration.HasValue)
            {
                writer.WriteElementString("StepDuration", step.Duration.Value.TranslateTimeSpanToSOAPDuration());
            }
            else
            {
                writer.WriteElementString("StepDuration", NO_TIME);
            }
            // A lower-cased bool, "true" or "false". AutoPrimeVolume follows only when priming is
            // on, and it always carries CommonConst.AUTO_PRIME_VOLUME.
            writer.WriteElementString("AutoPrimeTip", step.PrimeTip.ToString().ToLower());
            if (step.PrimeTip)
            {
                writer.WriteElementString("AutoPrimeVolume", CommonConst.AUTO_PRIME_VOLUME.ToString());
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts FluorometricMeasurementStep to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <param name="step"></param>
        private static void WriteFluorometricFilterStep(Session session, XmlWriter writer, FluorometricFilterMeasurementStep step)
        {
            WriteProtocolStep(writer, step, "FluorometricFilterStep");
            // The FilterPairs element is left out when the step has no filters. Each pair is sent
            // only as its two positions, written as attributes.
            if (step.Filters.Count > 0)
            {
                writer.WriteStartElement("FilterPairs");
                foreach (FluorometricFilterPair filter in step.Filters)
                {
                    writer.WriteStartElement("FilterPair");
                    writer.WriteAttributeString("ExPosition", filter.ExcitationPosition.ToString());
                    writer.WriteAttributeString("EmPosition", filter.EmissionPosition.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            // settings
            writer.WriteElementString("Beam", step.Beam.ToString());
            if (step.FilterInterval.HasValue)
            {
                writer.WriteElementString("MeasurementInterval", step.FilterInterval.Value.TranslateTimeSpanToSOAPDuration());
            }
            else
            {
                writer.WriteElementString("MeasurementInterval", NO_TIME);
            }
            if (step.Duration.HasValue)
            {
                writer.WriteElementString("StepDuration", step.Duration.Value.TranslateTimeSpanToSOAPDuration());
            }
            else
            {
                writer.WriteElementString("StepDuration", NO_TIME);
            }
            if (step.SamplingTime.HasValue)
            {
                // Whole milliseconds, omitted when unset. Convert.ToUInt32 rounds half to even, so
                // 12.5 ms becomes 12 and 13.5 ms becomes 14. A value below -0.5 ms throws
                // OverflowException.
                writer.WriteElementString("SamplingTime", Convert.ToUInt32(step.SamplingTime.Value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
            }
            if (step.LagTime.HasValue)
            {
                writer.WriteElementString("LagTime", step.LagTime.Value.TranslateTimeSpanToSOAPDuration());
            }
            else
            {
                writer.WriteElementString("LagTime", NO_TIME);
            }

            // Multipoints is written for every fluorometric step, with the grid dimensions and a
            // distance from GetPointDistance using the first plate. That distance is "0" when the
            // step is neither multipoint nor fluorospot-equivalent.
            writer.WriteStartElement("Multipoints");
            writer.WriteAttributeString("gridX", step.WellPointsXDimension.ToString());
            writer.WriteAttributeString("gridY", step.WellPointsYDimension.ToString());
            writer.WriteAttributeString("pointDistance", GetPointDistance(session, Guid.Empty, step.Id).ToString(DotSeparator()));

            if (step.IsMultipoint)
            {
                foreach (WellGridPoint gridPoint in step.WellPoints)
                {
                    writer.WriteStartElement("Point");
                    int x = 0;
                    int y = 0;
                    // TransformCoordinates maps the grid indexes to x and y using the X dimension.
                    // A false return stops the whole conversion with ArgumentOutOfRangeException.
                    if (!CommonHelpers.TransformCoordinates((uint)step.WellPointsXDimension, (uint)gridPoint.X, (uint)gridPoint.Y, ref x, ref y))
                    {
                        throw new ArgumentOutOfRangeException("Multipont coordinate");
                    }
                    writer.WriteAttributeString("x", x.ToString());
                    // The y coordinate is negated before writing, so a transformed y of 2 is sent
                    // as -2.
                    writer.WriteAttributeString("y", (-y).ToString());
                    writer.WriteEndElement();
                }
            }
            else if (step.IsFluoroSpotEquivalentMeasurement ?? false)
            {
                // Same point output as the multipoint branch. A step flagged as both is handled by
                // the first branch only.
                foreach (WellGridPoint gridPoint in step.WellPoints)
                {
                    writer.WriteStartElement("Point");
                    int x = 0;
                    int y = 0;
                    if (!CommonHelpers.TransformCoordinates((uint)step.WellPointsXDimension, (uint)gridPoint.X, (uint)gridPoint.Y, ref x, ref y))
                    {
                        throw new ArgumentOutOfRangeException("Multipont coordinate");
                    }
                    writer.WriteAttributeString("x", x.ToString());
                    writer.WriteAttributeString("y", (-y).ToString());
                    writer.WriteEndElement();
                }
            }
            // The first close ends Multipoints; the second ends the FluorometricFilterStep element
            // opened by WriteProtocolStep.
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts KineticLoopStep to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <param name="step"></param>
        private static void WriteKineticLoopStep(Session session, XmlWriter writer, KineticLoopStep step)
        {
            WriteProtocolStep(writer, step, "KineticLoopStep");
            // Each field is omitted when null. The shake details follow only when BackGroundShake
            // is true, so false writes just BackgroundShake "false".
            if (step.LoopCount != null)
            {
                writer.WriteElementString("Readings", step.LoopCount.Value.ToString());
            }
            if (step.IterationInterval != null)
            {
                writer.WriteElementString("Interval", step.IterationInterval.Value.TranslateTimeSpanToSOAPDuration());
            }
            if (step.BackGroundShake != null)
            {
                writer.WriteElementString("BackgroundShake", step.BackGroundShake.Value.ToString().ToLower());
            }

            if (step.BackGroundShake != null)
            {
                if (step.BackGroundShake.Value)
                {
                    if (step.IsContinuousShake != null)
                    {
                        writer.WriteElementString("IsContinuous", step.IsContinuousShake.Value.ToString().ToLower());
                    }
                    if (step.ShakeOnTime != null)
                    {
                        writer.WriteElementString("OnTime", step.ShakeOnTime.Value.TranslateTimeSpanToSOAPDuration());
                    }
                    if (step.ShakeOffTime != null)
                    {
                        writer.WriteElementString("OffTime", step.ShakeOffTime.Value.TranslateTimeSpanToSOAPDuration());
                    }
                    if (step.ShakeForce.HasValue)
                    {
                        // Diameter needs both force and frequency. It is computed from the count
                        // of all wells in the layout, not only the selected ones, and the
                        // frequency is also sent as Speed.
                        if (step.ShakeFrequency.HasValue)
                        {
                            writer.WriteElementString("Diameter", 
                                ShakeAmplitudeCalculator.GetShakeAmplitude(
                                    session.PlateLayout.GetAllWells().Count(),
                                    step.ShakeFrequency.Value, 
                                    step.ShakeForce.Value).ToString());
                        }
                    }
                    if (step.ShakeFrequency != null)
                    {
                        writer.WriteElementString("Speed", step.ShakeFrequency.Value.ToString());
                    }
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts LuminometricFilterStep to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <param name="step"></param>
        private static void WriteLuminometricFilterStep(Session session, XmlWriter writer, LuminometricMeasurementStep step)
        {
            WriteProtocolStep(writer, step, "LuminometricFilterStep");
            writer.WriteStartElement("Filters");
            // The Filters element is always written. A Normal step leaves it empty, and its
            // configured filters are not sent.
            if (!step.Normal)
            {
                foreach (LuminometricFilter filter in step.Filters)
                {
                    writer.WriteStartElement("Filter");
                    writer.WriteAttributeString("EmPosition", filter.FilterPosition.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            if (step.FilterInterval.HasValue)
            {
                writer.WriteElementString("MeasurementInterval", step.FilterInterval.Value.TranslateTimeSpanToSOAPDuration());
            }
            else
            {
                writer.WriteElementString("MeasurementInterval", NO_TIME);
            }
            if (step.Duration.HasValue)
            {
                writer.WriteElementString("StepDuration", step.Duration.Value.TranslateTimeSpanToSOAPDuration());
            }
            else
            {
                writer.WriteElementString("StepDuration", NO_TIME);
            }
            // Same whole-millisecond, half-to-even rounding as in WriteFluorometricFilterStep.
            if (step.SamplingTime.HasValue)
            {
                writer.WriteElementString("SamplingTime",
                    Convert.ToUInt32(step.SamplingTime.Value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture));
            }
            if (step.LagTime.HasValue)
            {
                writer.WriteElementString("LagTime", step.LagTime.Value.TranslateTimeSpanToSOAPDuration());
            }
            else
            {
                writer.WriteElementString("LagTime", NO_TIME);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts ShakeStep to xml
        /// </summary>
        /// <param name="session"></param>
        /// <param name="writer"></param>
        /// <param name="step"></param>
        private static void WriteShakeStep(Session session, XmlWriter writer, ShakeStep step)
        {
            WriteProtocolStep(writer, step, "ShakeStep");

            // Duration is written whenever it is set. For continuous shakes, the same value is
            // written again as OnTime below.
            if (step.ShakeDuration != null)
            {
                writer.WriteElementString("Duration", step.ShakeDuration.Value.TranslateTimeSpanToSOAPDuration());
            }

            bool isContinuous = true;
            // Averaging shakes send their on and off times, each omitted when null. Any other
            // shake type is written as continuous, with OffTime fixed at zero.
            if (step.ShakeType == Brimerel.MIP.Reader.Domain.ShakeType.Averaging)
            {
                isContinuous = false;
                writer.WriteElementString("IsContinuous", isContinuous.ToString().ToLower());
                if (step.OnTime != null)
                {
                    writer.WriteElementString("OnTime", step.OnTime.Value.TranslateTimeSpanToSOAPDuration());
                }
                if (step.OffTime != null)
                {
                    writer.WriteElementString("OffTime", step.OffTime.Value.TranslateTimeSpanToSOAPDuration());
                }
            }
            else
            {
                writer.WriteElementString("IsContinuous", isContinuous.ToString().ToLower());
                if (step.ShakeDuration != null)
                {
                    writer.WriteElementString("OnTime", step.ShakeDuration.Value.TranslateTimeSpanToSOAPDuration());
                }
                writer.WriteElementString("OffTime", TimeSpan.Zero.TranslateTimeSpanToSOAPDuration());
            }

            // As in WriteKineticLoopStep, Diameter is written only when both force and frequency
            // are set, and it is based on the layout's total well count.
            if (step.Force.HasValue)
            {
                if (step.Frequency.HasValue)
                {
                    writer.WriteElementString("Diameter", 
                        ShakeAmplitudeCalculator.GetShakeAmplitude(
                            session.PlateLayout.GetAllWells().Count(),
                        step.Frequency.Value, step.Force.Value).ToString());
                }
            }
            if (step.Frequency != null)
            {
                writer.WriteElementString("Speed", step.Frequency.Value.ToString());
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Converts ProtocolStep (of step that don't have special parameters) to xml
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="step"></param>
        /// <param name="stepType"></param>
        private static void WriteProtocolStep(XmlWriter writer, ProtocolStep step, string stepType)
        {
            // Only opens the step element and writes its attributes. The caller adds its own
            // children and must call WriteEndElement, which every writer in this class does.
            writer.WriteStartElement(stepType);
            // Steps without a domain object get a new random GUID, so their ids differ on every
            // conversion.
            writer.WriteAttributeString("id", step != null ? step.Id.ToString() : Guid.NewGuid().ToString());

            // Added steps use the shared _stepIndex: 0 for the front PlateIn, and the counted
            // positions for the trailing PlateOut. Real steps use their OrderNumber.
            int index = _stepIndex;
            // when nul protocol step is send then start index with 0
            if (step != null)
            {
                index = step.OrderNumber;
                // Steps with a parent keep their OrderNumber unchanged; only top-level steps are
                // shifted. Example: with a PlateIn inserted, a top-level step with OrderNumber 2
                // is written with index 3.
                if (_plateInFirst && step.ParentStep == null)
                {
                    // if plate in is added to th beginning, then indexes needs to be shifted
                    index++;
                }
            }
            writer.WriteAttributeString("index", index.ToString());

            if (step != null && step.ParentStep != null)
            {
                // Links a nested step to its parent's id. Top-level steps and added steps carry no
                // parentId.
                writer.WriteAttributeString("parentId", step.ParentStep.Id.ToString());
            }
        }

        /// <summary>
        /// Converts plate to xml
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="plate"></param>
        private static void WritePlateTag(XmlWriter writer, Plate plate)
        {
            writer.WriteStartElement("Plate");
            writer.WriteAttributeString("id", plate.Id.ToString());
            writer.WriteAttributeString("index", plate.PlateNumber.ToString());
            writer.WriteStartElement("SelectedWells");
            // When any well belongs to a replicate, only those wells are listed. A plate with no
            // replicate assignments sends its full well set.
            if (plate.Wells.Any(x => x.Replicate != null))
            {
                // wells that belongs to replicate
                foreach (var well in plate.Wells.Where(x => x.Replicate != null))
                {
                    writer.WriteStartElement("Well");
                    writer.WriteAttributeString("y", well.WellLocationY.ToString());
                    writer.WriteAttributeString("x", well.WellLocationX.ToString());
                    writer.WriteEndElement();
                }
            }
            else
            {
                // if there is no replicate, take every well
                foreach (var well in plate.Wells)
                {
                    writer.WriteStartElement("Well");
                    writer.WriteAttributeString("y", well.WellLocationY.ToString());
                    writer.WriteAttributeString("x", well.WellLocationX.ToString());
                    writer.WriteEndElement();
                }
            }
            // Closes SelectedWells only; the Plate element stays open for WritePlates to close.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds xml to xml structure
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string AddMainFrames(string xml)
        {
            // Prepends only the XML declaration to the given text.
            return XML_HEADER + xml;
        }

        /// <summary>
        /// Creates xml start tag
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        private static string StartTag(string tag, List<Tuple<String, String, Object>> attributes = null)
        {
            if (attributes == null)
            {
                // Without a list this is a bare start tag, used for the ParameterSet wrapper and
                // for each typed value element.
                return string.Format("<{0}>", tag);
            }
            else
            {
                string xml = string.Empty;
                foreach (Tuple<String, String, Object> attribute in attributes)
                {
                    // Each entry's type string serves both as an attribute value and as the name
                    // of the inner value element. It is not escaped, so it must be a valid XML
                    // name. The parameter name is escaped with SecurityElement.Escape.
                    xml += string.Format("<{0} parameterType=\"{1}\" name=\"{2}\">", tag, attribute.Item1, System.Security.SecurityElement.Escape(attribute.Item2));
                    String value = string.Empty;
                    // Booleans are lower-cased to "true" or "false". Other values use their
                    // default ToString, which follows the current culture for numbers. A null
                    // value throws NullReferenceException.
                    if (attribute.Item3 is bool)
                    {
                        value = attribute.Item3.ToString().ToLower();
                    }
                    else
                    {
                        value = attribute.Item3.ToString();
                    }
                    // Escape replaces <, >, &, quotes and apostrophes with entities, so a value
                    // "a<b" is written as "a&lt;b".
                    xml += string.Format("{0}{1}{2}", StartTag(attribute.Item1), System.Security.SecurityElement.Escape(value), EndTag(attribute.Item1));
                    xml += EndTag(XML_PARAMETER);
                }
                return xml;
            }
        }

        /// <summary>
        /// Creates xml end tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private static string EndTag(string tag)
        {
            return string.Format("</{0}>", tag);
        }

        /// <summary>
        /// Uses dot as a decimal separator
        /// </summary>
        /// <returns></returns>
        private static NumberFormatInfo DotSeparator()
        {
            // Builds a new instance on each call with only the decimal separator set. All other
            // properties keep the culture-independent defaults of a new NumberFormatInfo.
            return new NumberFormatInfo()
            {
                NumberDecimalSeparator = "."
            };
        }
        #endregion
    }
}
