using System;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using log4net;

namespace CaltaLia.NET
{
    /// <summary>
    /// Reading and validating XML files.
    /// </summary>
    public static class XMLSupport
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Text of the node found by xpath below parent, else def (also for an empty text when defaultIfEmpty is set).
        /// </summary>
        public static string ReadNode(XmlDocument doc, XmlNode parent, string xpath, string def, XmlNamespaceManager nsManager, bool defaultIfEmpty = false)
        {
            // Prefixed names in xpath need a matching nsManager.
            XmlNode node = parent.SelectSingleNode(xpath, nsManager);
            // A node whose text is empty returns "" unless defaultIfEmpty is set.
            if (node == null || (defaultIfEmpty && string.IsNullOrEmpty(node.InnerText)))
            {
                return def;
            }
            return node.InnerText;
        }

        /// <summary>
        /// Value of the attribute of node, else def (also for an empty value when defaultIfEmpty is set).
        /// </summary>
        public static string ReadAttribute(XmlDocument doc, XmlNode node, string name, string def, bool defaultIfEmpty = false)
        {
            string value = SWUtil.readXmlAttribute(node, name, def);
            return (defaultIfEmpty && string.IsNullOrEmpty(value)) ? def : value;
        }

        /// <summary>
        /// True when the XML file is valid against the XSD file.
        /// </summary>
        public static bool ValidateXML(string xmlFile, string xsdFile)
        {
            bool valid = true;
            XmlReaderSettings settings = new XmlReaderSettings();
            // The schema is loaded here. An unreadable XSD throws before the XML file is opened.
            settings.Schemas.Add(null, xsdFile);
            settings.ValidationType = ValidationType.Schema;
            // With a handler set, validation errors come here instead of being thrown, so every
            // error is logged and reading goes on.
            settings.ValidationEventHandler += (sender, e) =>
            {
                log.Error("XML validation of " + xmlFile + ": " + e.Message);
                valid = false;
            };
            using (XmlReader reader = XmlReader.Create(xmlFile, settings))
            {
                // Validation happens only as nodes are read, so the whole file is read. Malformed
                // XML throws XmlException to the caller.
                while (reader.Read())
                {
                }
            }
            return valid;
        }
    }
}
