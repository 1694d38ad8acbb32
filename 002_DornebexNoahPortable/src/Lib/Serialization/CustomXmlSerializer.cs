using System;
using System.IO;
using System.Xml;

namespace Dornebex.Noah.Lib.Serialization
{
    /// <summary>
    /// Writes elements one after another into an XML text; GetXml returns what was written.
    /// </summary>
    public class CustomXmlSerializer
    {
        private readonly StringWriter text = new StringWriter();
        private readonly XmlWriter xml;

        /// <summary>
        /// With fragment, the text has no XML declaration, so it can be placed inside another
        /// document.
        /// </summary>
        public CustomXmlSerializer(bool fragment)
        {
            xml = XmlWriter.Create(text, new XmlWriterSettings
            {
                OmitXmlDeclaration = fragment,
                ConformanceLevel = fragment ? ConformanceLevel.Fragment : ConformanceLevel.Document
            });
        }

        public void WriteStartElement(string name)
        {
            xml.WriteStartElement(name);
        }

        public void WriteEndElement()
        {
            xml.WriteEndElement();
        }

        public void WriteGuid(string name, Guid value)
        {
            xml.WriteElementString(name, value.ToString());
        }

        public string GetXml()
        {
            xml.Flush();
            return text.ToString();
        }
    }
}
