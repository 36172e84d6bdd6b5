/*
 * Extension helpers for LINQ to XML elements: deep copying, reading attributes as strings or time
 * spans with fallbacks, and running an XSLT over an element. The attribute readers share one rule.
 * A null element, a missing attribute or, for time spans, a value that fails to convert gives the
 * caller's default instead of an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using QuabeNix.Foundation;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
    public static class XmlExtensions
    {
        [UsedImplicitly]
        public static XElement Copy(this XElement value)
        {
            // Serializing and reparsing gives a separate tree with no parent that shares no nodes
            // with the original.
            return XElement.Parse(value.ToString());
        }

        public static string GetAttribute(this XElement element, XName name)
        {
            // A missing attribute or null element gives an empty string, not null.
            return element.GetAttribute(name, string.Empty);
        }

        public static string GetAttribute(this XElement element, XName name, string defaultValue)
        {
            if (element == null) return defaultValue;
            var attribute = element.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value;
        }

        public static TimeSpan GetTimeSpan(this XElement element, string name)
        {
            // The default here is a zero TimeSpan.
            return element.GetTimeSpan(name, new TimeSpan());
        }

        public static TimeSpan GetTimeSpan(this XElement element, string name, TimeSpan defaultValue)
        {
            if (element == null) return defaultValue;

            var attribute = element.Attribute(name);
            if (attribute == null) return defaultValue;

            try
            {
                // The cast reads XML duration text, so PT1H30M gives 1:30:00; any other text
                // throws and falls back to the default.
                return (TimeSpan)attribute;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static TimeSpan? GetTimeSpan0(this XElement element, string name)
        {
            // Because the default here is null, callers can tell an absent or unreadable value
            // from zero.
            return element.GetTimeSpan0(name, null);
        }

        public static TimeSpan? GetTimeSpan0(this XElement element, string name, TimeSpan? defaultValue)
        {
            if (element == null) return defaultValue;

            var attribute = element.Attribute(name);
            if (attribute == null) return defaultValue;

            try
            {
                return (TimeSpan)attribute;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        [UsedImplicitly]
        public static string TransformWith(this XElement value, string xsl)
        {
            // The transform output is written as UTF-8 into memory and then read back as a string.
            using (var outputStream = new MemoryStream())
            using (var outputWriter = new XmlTextWriter(outputStream, Encoding.UTF8))
            using (var xslReader = new StringReader(xsl))
            {
                var transform = new XslCompiledTransform();

                transform.Load(XmlReader.Create(xslReader));
                transform.Transform(value.CreateReader(), null, outputWriter);

                outputWriter.Flush();

                using (TextReader output = new StreamReader(outputStream))
                {
                    // Writing left the stream position at the end, so without this rewind
                    // ReadToEnd would return an empty string.
                    outputStream.Seek(0, SeekOrigin.Begin);
                    return output.ReadToEnd();
                }
            }
        }
    }
}
