using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Automation.PluginAccessibility
{
    /// <summary>
    /// A name and value pair of a command or of an object that the plug-in reports.
    /// </summary>
    [Serializable]
    public class PluginObjectProperty
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }

        /// <summary>
        /// For XmlSerializer only.
        /// </summary>
        public PluginObjectProperty()
        {
        }

        public PluginObjectProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// An object that the plug-in reports, as XmlSerializer reads it:
    /// &lt;PluginObject&gt;&lt;Properties&gt;&lt;PluginObjectProperty Name="" Value="" /&gt;...
    /// </summary>
    [Serializable]
    public class PluginObject
    {
        public List<PluginObjectProperty> Properties { get; set; }

        public PluginObject()
        {
            Properties = new List<PluginObjectProperty>();
        }

        /// <summary>
        /// Takes the properties of the PluginObject element in xml. Text that is not such an
        /// element throws InvalidOperationException.
        /// </summary>
        public void SetPluginObject(string xml)
        {
            XmlSerializer xs = new XmlSerializer(typeof(PluginObject));
            using (StringReader reader = new StringReader(xml))
            {
                Properties = ((PluginObject)xs.Deserialize(reader)).Properties;
            }
        }
    }
}
