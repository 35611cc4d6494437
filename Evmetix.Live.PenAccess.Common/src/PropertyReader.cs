/*
 * Keeps a string-to-string settings map backed by a flat XML file whose root holds one element per
 * setting. The constructor loads the file's top-level elements into the map. Callers then read or
 * change entries and call Save, which rewrites the whole file from the map and creates its
 * directory if needed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.Common
{
    internal class PropertyReader
    {
        private string _filePath;
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Read properties from a file in properties xml format. Data can be accessed with the GetProperty() method by passing the tag value. 
        /// A non-existing name or faulty format results in an empty container.
        /// </summary>
        /// <param name="filePath">The path of the file that is to be read.</param>
        public PropertyReader(string filePath)
        {
            _filePath = filePath;
            var doc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            try
            {
                var propFile = new FileInfo(filePath);
                if (propFile.Exists)
                {
                    doc.Load(filePath);
                }
                else
                {
                    // A missing file leaves the map empty.
                    return;
                }
            }
            catch (System.Exception e)
            {
                PAFLogger.Info("Failed to load properties file", e);
                // On a load failure an empty settings root is added, so the loop below finds no
                // entries.
                doc.AppendChild(doc.CreateElement("settings"));
            }
            XmlNode root = doc.DocumentElement;
            XmlNodeList nodes = root.ChildNodes;
            foreach (XmlNode node in nodes)
            {
                // Only element children are read, and comments, text nodes and attributes are
                // ignored; an element's whole inner text, including the text of nested elements,
                // becomes its value.
                if (node.NodeType == XmlNodeType.Element)
                {
                    // A repeated element name keeps the last value.
                    _properties[node.Name] = node.InnerText;
                }
            }
        }

        public Dictionary<string, string> GetProperties()
        {
            // Returns the live map, so changes a caller makes to it are saved too.
            return _properties;
        }

        public void SetProperty(string name, string value)
        {
            _properties[name] = value;
        }

        public bool HasProperty(string name)
        {
            return _properties.Keys.Contains(name);
        }

        public string GetProperty(string name)
        {
            // Throws KeyNotFoundException for an unknown name; check with HasProperty first.
            return _properties[name];
        }

        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("settings");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, string> pair in _properties)
            {
                // Each key becomes an element name, so a key that is not a valid XML name throws
                // here.
                XmlElement element = doc.CreateElement(pair.Key);
                element.InnerText = pair.Value;
                root.AppendChild(element);
                doc.CreateNode(XmlNodeType.Text, "\n", "");
                root.AppendChild(element);
            }
            var dir = new FileInfo(_filePath);
            // The parent directory is created first, since XmlDocument.Save does not create
            // directories.
            dir.Directory.Create();
            doc.Save(_filePath);
        }
    }
}
