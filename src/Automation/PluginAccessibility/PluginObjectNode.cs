/*
 * Turns an XML reply into up to three PluginObject values and a list of item strings.
 * ConvertStringToXML parses the string with external resolution turned off, then
 * LoadFromXmlNodeList assigns the children of the document's first child node by position: the
 * first to objNode, the second to objParent, the third to objItem, and the fourth's children to
 * Items. Each object is filled by PluginObject.SetPluginObject from its node's outer XML.
 * Positions that are absent leave the constructor's nulls in place, and Items stays null unless a
 * fourth node exists.
 */
using Automation.ObjectModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Automation.PluginAccessibility
{
    /// <summary>
    /// This class implements methods for creating PluginObjectNode from serialized xml data
    /// </summary>
    public class PluginObjectNode
    {
        #region Properties

        public PluginObject objNode { get; set; }
        public PluginObject objParent { get; set; }
        public PluginObject objItem { get; set; }
        public List<string> Items { get; set; }
        public List<string> SearchCriteria { get; set; }
        #endregion

        #region Constructor

        public PluginObjectNode()
        {
            // SearchCriteria starts empty, while Items is not created here and stays null until
            // DeserializeItems runs.
            SearchCriteria = new List<string>();
            objItem = null;
            objParent = null;
            objNode = null;
        }

        #endregion

        #region Methods

        public void ConvertStringToXML(String xmlString, PluginCommandType commandType = PluginCommandType.CAPTURE_OBJECT_NODE)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the string
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);
            LoadFromXmlNodeList(doc.ChildNodes[0].ChildNodes);
        }

        private PluginObject DeserializePluginObject(String xmlString)
        {
            PluginObject obj = new PluginObject();
            obj.SetPluginObject(xmlString);
            return obj;
        }

        private void LoadFromXmlNodeList(XmlNodeList nodeList)
        {
            // Each count check guards one position, so a reply with two child nodes sets objNode
            // and objParent only.
            if (nodeList.Count > 0)
                objNode = DeserializePluginObject(nodeList[0].OuterXml);
            if (nodeList.Count > 1)
                objParent = DeserializePluginObject(nodeList[1].OuterXml);
            if (nodeList.Count > 2)
                objItem = DeserializePluginObject(nodeList[2].OuterXml);
            if (nodeList.Count > 3)
                DeserializeItems(nodeList[3].ChildNodes);
        }

        private void DeserializeItems(XmlNodeList items)
        {
            // Each call starts a new list and replaces any earlier Items; every child adds the
            // value of its first attribute, so a child with no attributes fails here.
            Items = new List<string>();
            foreach(XmlNode item in items)
                Items.Add(item.Attributes[0].Value);
        
        }

        /// <summary>
        /// This function deserialize the xml string given to it and returns the corresponding object of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        private T DeserializeObject<T>(String xmlString)
        {
            // Any failure, such as malformed XML or a type XmlSerializer cannot handle, returns
            // default(T), which is null for reference types, instead of throwing.
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(xmlString))
                {
                    T deserializedObject = (T)xs.Deserialize(reader);
                    return deserializedObject;
                }
            }
            catch 
            {
                return default(T);
            }
        }

        #endregion
    }
}
