/*
 * Converts values between .NET types and text or XML, including TimeSpans to and from xs:duration
 * strings. TransformObjectToString is the general entry point: it picks a format by the value's
 * runtime type, recurses through TransformListToString for arrays and lists, and falls back to
 * ToString when a conversion throws. Durations share one convention across both directions:
 * MaxValue and negatives are written as zero, and empty, zero or negative text is read back as
 * MaxValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
  public static class Statics
  {
    public static CultureInfo MIPCulture
    {
      get
      {
        return CultureInfo.InvariantCulture;
      }
    }

    public static string TranslateTimeSpanToSOAPDuration(
      this TimeSpan timespan)
    {
      // Both MaxValue and negative spans become PT0S, so TimeSpan.FromTicks(-1) is written as
      // PT0S.
      if (timespan == TimeSpan.MaxValue)
        return XmlConvert.ToString(new TimeSpan(0, 0, 0));
      if (timespan.Ticks < 0L)
        return XmlConvert.ToString(new TimeSpan(0, 0, 0));
      return XmlConvert.ToString(timespan);
    }

    public static TimeSpan TranslateSOAPDurationToTimeSpan(
      string duration)
    {
      if (string.IsNullOrEmpty(duration))
        return TimeSpan.MaxValue;
      // A comma decimal separator is turned into a dot, so PT1,5S becomes PT1.5S, which XmlConvert
      // can parse.
      if (duration.Contains(","))
        duration = duration.Replace(",", ".");

      // Upper-casing with the invariant culture lets lower-case input such as pt1.5s parse.
      duration = duration.ToUpper(MIPCulture);
      TimeSpan timeSpan = XmlConvert.ToTimeSpan(duration);
      // PT0S is therefore read back as MaxValue, not as zero.
      if (timeSpan.Ticks <= 0L)
        return TimeSpan.MaxValue;
      return timeSpan;
    }

    public static XmlDocument TranslateStringToXmlDocument(
      string xmlString)
    {
      if (!xmlString.StartsWith("<?xml"))
        xmlString = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xmlString;
      XmlDocument xmlDocument = new XmlDocument();
      // With no resolver, external resources such as DTDs are not fetched while the XML loads.
      xmlDocument.XmlResolver = null;
      xmlDocument.LoadXml(xmlString);
      return xmlDocument;
    }

    public static string TranslateXmlDocumentToString(XmlDocument xmldoc)
    {
      return xmldoc.OuterXml;
    }

    public static object DeserializeXmlIntoObject(Type type, XmlDocument xmlContent)
    {
      if (type == typeof (XmlDocument))
        return xmlContent;
      // Deserialization starts at the root element, so the XML declaration and any prolog are
      // skipped.
      return new XmlSerializer(type).Deserialize(new XmlNodeReader(xmlContent.DocumentElement));
    }

    public static XmlDocument SerializeObjectIntoXml(object toSerialize)
    {
      // The Serializable check comes first, so a type that also carries DataContract still goes
      // through XmlSerializer; each branch rewinds the stream to 0 before loading it.
      if (toSerialize.GetType().IsSerializable)
      {
        XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
        MemoryStream memoryStream = new MemoryStream();
        xmlSerializer.Serialize(memoryStream, toSerialize);
        XmlDocument xmlDocument = new XmlDocument();
        memoryStream.Position = 0L;
        xmlDocument.Load(memoryStream);
        return xmlDocument;
      }
      if (toSerialize.GetType().GetCustomAttributes(typeof (DataContractAttribute), true).Any())
      {
        DataContractSerializer contractSerializer = new DataContractSerializer(toSerialize.GetType());
        MemoryStream memoryStream = new MemoryStream();
        contractSerializer.WriteObject(memoryStream, toSerialize);
        XmlDocument xmlDocument = new XmlDocument();
        memoryStream.Position = 0L;
        xmlDocument.Load(memoryStream);
        return xmlDocument;
      }
      throw new Exception("Object is not serializable");
    }

    public static string TransformObjectToString(object toTransform)
    {
      if (toTransform == null)
        return null;
      Type type = toTransform.GetType();
      string str = null;
      // Branch order matters: string and XmlDocument are matched before the IList test, and
      // primitives and primitive-backed enums return plain ToString, so an int[] {1, 2} becomes
      // 1#2.
      try
      {
        // Decimal and DateTime use MIPCulture, so the text does not depend on the machine's locale.
        if (type == typeof (decimal))
          str = ((decimal) toTransform).ToString(MIPCulture);
        else if (type == typeof (string))
          str = (string) toTransform;
        else if (type == typeof (TimeSpan))
          str = TranslateTimeSpanToSOAPDuration((TimeSpan) toTransform);
        else if (type == typeof (DateTime))
          str = ((DateTime) toTransform).ToString(MIPCulture);
        else if (type == typeof (XmlDocument))
          str = Statics.TranslateXmlDocumentToString((XmlDocument) toTransform);
        else if (type.IsArray || toTransform is IList || type.IsGenericType && typeof (List<>) == type.GetGenericTypeDefinition())
          str = Statics.TransformListToString(toTransform, type);
        else if (type.IsEnum && type.GetEnumUnderlyingType().IsPrimitive || type.IsPrimitive)
          return toTransform.ToString();
        else if (type.IsSerializable || type.GetCustomAttributes(typeof (DataContractAttribute), true).Any())
          str = Statics.TranslateXmlDocumentToString(Statics.SerializeObjectIntoXml(toTransform));
        else
          str = toTransform.ToString();
      }
      catch (Exception)
      {
        // If a branch throws, such as a serializer rejecting the type, the value falls back to
        // ToString.
        str = toTransform.ToString();
      }
      return str;
    }

    private static string TransformListToString(object toTransform, Type type)
    {
      // Each element is prefixed with #, and the first # is cut at the end, so {1, 2, 3} gives
      // 1#2#3. An empty collection yields null, and a null element adds an empty field, as in
      // a##b.
      string str = null;
      if (type.IsArray)
      {
        foreach (object element in (Array) toTransform)
          str = str + "#" + Statics.TransformObjectToString(element);
      }
      else
      {
        foreach (object element in (IList) toTransform)
          str = str + "#" + Statics.TransformObjectToString(element);
      }
      if (str != null && str.Length > 0)
        str = str.Substring(1);
      return str;
    }
  }
}
