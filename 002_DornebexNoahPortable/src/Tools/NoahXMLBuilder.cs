/*
 * Builds an XML string in memory through an XmlWriter over a StringWriter. The writer uses tab
 * indentation, CRLF newlines and no declaration. The constructor opens the root element. Callers
 * nest StartElement/EndElement and WriteValue. Close ends the root, then flushes and closes the
 * writer. Call GetXML after Close or Dispose.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace Dornebex.Noah.Portable.Tools
{
    public class NoahXMLBuilder : IDisposable
    {
        private readonly StringWriter stringWriter = null;
        private XmlWriter xml = null;

        public NoahXMLBuilder(string rootNode, bool indent = true)
        {
            stringWriter = new StringWriter();
            xml = XmlWriter.Create(stringWriter, new XmlWriterSettings
            {
                Indent = indent,
                IndentChars = "\t",
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = true,
                NewLineChars = "\r\n",
                WriteEndDocumentOnClose = true
            });

            xml.WriteStartElement(rootNode);
        }

        public void StartElement(string name)
        {
            xml.WriteStartElement(name);
        }

        public void EndElement()
        {
            xml.WriteEndElement();
        }

        public void WriteValue(string name, string value)
        {
            this.StartElement(name);
            // A null or empty value leaves the element with no text, written as e.g. <Name />.
            if (!string.IsNullOrEmpty(value))
            {
                xml.WriteString(value);
            }

            this.EndElement();
        }

        public void Close()
        {
            // Ends the root element the constructor opened.
            xml.WriteEndElement();
            xml.Flush();
            xml.Close();
        }

        public void Dispose()
        {
            if (xml != null)
            {
                // Skips Close when it was already called, so Dispose after Close is harmless.
                if (xml.WriteState != WriteState.Closed)
                {
                    Close();
                }
                // Later Dispose calls do nothing; stringWriter is kept so GetXML still works.
                xml = null;
            }
        }

        /// <summary>
        /// Ottiene il contenuto XML. Prima di invocare occorre chiamare il metodo Close() per chiudere il documento XML correttamente.
        /// </summary>
        public string GetXML()
        {
            return stringWriter.ToString();
        }
    }
}
