/*
 * Wraps an XmlDocument as a tree of ConfigSetting views. Indexing by name moves to a child
 * element, creating it when absent. Each value is a string in that element's value attribute, and
 * int and float values are read and written in the invariant culture. All changes stay in memory
 * until Save writes the whole document.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace VECTOR
{
    // XML settings file: Settings["A"]["B"].Value / intValue / floatValue / boolValue, Save(path)
    public class Xmlconfig
    {
        private XmlDocument doc = new XmlDocument();
        public ConfigSetting Settings;

        public Xmlconfig(string path, bool create)
        {
            if (File.Exists(path))
                doc.Load(path);
            else if (create)
                doc.AppendChild(doc.CreateElement("xml_config"));
            else
                throw new FileNotFoundException("Settings file not found", path);
            Settings = new ConfigSetting(doc.DocumentElement);
        }

        public void Save(string path)
        {
            doc.Save(path);
        }
    }

    public class ConfigSetting
    {
        private XmlElement node;

        public ConfigSetting(XmlElement node)
        {
            this.node = node;
        }

        public ConfigSetting this[string name]
        {
            get
            {
                // node[name] finds the first child element with that name. Merely reading a new
                // name therefore adds an empty element, which Save then writes.
                XmlElement child = node[name];
                if (child == null)
                    child = (XmlElement)node.AppendChild(node.OwnerDocument.CreateElement(name));
                return new ConfigSetting(child);
            }
        }

        public string Value
        {
            // A missing attribute reads as an empty string. intValue, floatValue and boolValue
            // then throw FormatException for a setting that was never written.
            get { return node.GetAttribute("value"); }
            set { node.SetAttribute("value", value); }
        }

        public int intValue
        {
            get { return int.Parse(Value, CultureInfo.InvariantCulture); }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public float floatValue
        {
            get { return float.Parse(Value, CultureInfo.InvariantCulture); }
            // The "R" format writes a float that parses back to the same value; for example, 0.1f
            // is stored as "0.1".
            set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        public bool boolValue
        {
            get { return bool.Parse(Value); }
            // bool.ToString gives "True" or "False", and bool.Parse reads either back regardless
            // of case.
            set { Value = value.ToString(); }
        }
    }
}
