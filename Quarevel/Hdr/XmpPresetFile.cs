using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;

namespace Quarevel.Hdr
{
    /// <summary>
    /// Reads and writes the XMP packet of a preset file: one rdf:Description whose attributes in
    /// the presets' namespace hold the processing method ("Method") and the values of its
    /// settings, by name. It is the one reader of presets: a name "*N" is no file but the defaults
    /// of method N, as the preset menus write them.
    /// </summary>
    public static class XmpPresetFile
    {
        public const string PresetNamespace = "http://ns.quarevel.org/presets/1.0/";
        private const string PresetPrefix = "qvp";
        private const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private const string MetaNamespace = "adobe:ns:meta/";
        private const string MethodName = "Method";

        public static void Write(string xmpFileName, int method, IDictionary<string, string> values)
        {
            using (StreamWriter writer = new StreamWriter(xmpFileName, false, new UTF8Encoding(false)))
            {
                Write(writer, method, values);
            }
        }

        public static void Write(TextWriter writer, int method, IDictionary<string, string> values)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (XmlWriter xml = XmlWriter.Create(writer, settings))
            {
                xml.WriteProcessingInstruction("xpacket", "begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"");
                xml.WriteStartElement("x", "xmpmeta", MetaNamespace);
                xml.WriteStartElement("rdf", "RDF", RdfNamespace);
                xml.WriteStartElement("rdf", "Description", RdfNamespace);
                xml.WriteAttributeString("rdf", "about", RdfNamespace, "");
                xml.WriteAttributeString("xmlns", PresetPrefix, null, PresetNamespace);
                xml.WriteAttributeString(PresetPrefix, MethodName, PresetNamespace, method.ToString(CultureInfo.InvariantCulture));
                foreach (KeyValuePair<string, string> value in values)
                    xml.WriteAttributeString(PresetPrefix, value.Key, PresetNamespace, value.Value);
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteProcessingInstruction("xpacket", "end=\"w\"");
            }
            writer.WriteLine();
        }

        /// <summary>
        /// Returns the method of the preset and, when values is given, puts its values in it by
        /// name. A file that can't be read or holds no preset raises XmpSettingsException.
        /// </summary>
        public static int Read(string xmpFileName, IDictionary<string, string> values)
        {
            int method;
            if (xmpFileName.StartsWith("*") && int.TryParse(xmpFileName.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out method))
                return method;

            try
            {
                using (StreamReader reader = new StreamReader(xmpFileName))
                {
                    return Read(reader, xmpFileName, values);
                }
            }
            catch (IOException ex)
            {
                throw NotAPreset(xmpFileName, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw NotAPreset(xmpFileName, ex);
            }
        }

        /// <summary>
        /// Reads a packet from text; name says where it comes from in the message of the error.
        /// </summary>
        public static int Read(TextReader reader, string name, IDictionary<string, string> values)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(reader);
            }
            catch (XmlException ex)
            {
                throw NotAPreset(name, ex);
            }

            XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace("rdf", RdfNamespace);
            foreach (XmlElement description in document.SelectNodes("//rdf:Description", namespaces))
            {
                XmlAttribute methodAttribute = description.GetAttributeNode(MethodName, PresetNamespace);
                int method;
                if (methodAttribute == null)
                    continue;
                if (!int.TryParse(methodAttribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out method))
                    throw NotAPreset(name, null);

                if (values != null)
                {
                    foreach (XmlAttribute attribute in description.Attributes)
                    {
                        if (attribute.NamespaceURI == PresetNamespace && attribute != methodAttribute)
                            values[attribute.LocalName] = attribute.Value;
                    }
                }
                return method;
            }
            throw NotAPreset(name, null);
        }

        private static XmpSettingsException NotAPreset(string name, Exception cause)
        {
            return new XmpSettingsException(string.Format(LocalText.TextMsgErrNotAPreset, name), cause);
        }
    }
}
